/*
 * Builds the state of an authentication service from dependency injection. The unit of work, JWT
 * token helper, mapper, time zone helper and logger go to BaseService, and every other dependency
 * is kept in a readonly field here. Only the password configuration gets a fallback, and the
 * Stripe public key is read from configuration once, at construction.
 */
using AutoMapper;
using Google.Apis.Auth;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Services.EmailService;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Infrastructure.Services.Twillio;
using Solvono.Shared.Helpers.PaswordEncryption;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Stripe;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Solvono.Business.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Business.Abstract.JwtToken;
using Microsoft.IdentityModel.Tokens;

namespace Solvono.Business.Concrete
{
    public partial class AuthService : BaseService, IAuthService
    {
        private readonly IUserRepository _userRepository;
        private readonly IKitchenRepository _kitchenRepository;
        private readonly IRiderRepository _riderRepository;
        private readonly ICustomerRepository _customerRepository;
        private readonly IPublicRepository _publicRepository;
        /// <summary>
        /// Never null once the constructor has run, because a missing injected configuration is
        /// replaced with a default instance.
        /// </summary>
        private readonly PasswordConfiguration _passwordconfig;
        private readonly ISmsService _smsService;
        private readonly IConfiguration _config;
        private readonly IObjectStorageService _objectStorageService;
        private readonly IEmailService _emailService;
        private readonly IDistributedCache _cache;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IFirebaseNotificationService _firebaseNotificationService;
        /// <summary>
        /// Copied from configuration once, so a later change to the setting is not seen by this
        /// instance; it is null when the key is absent.
        /// </summary>
        private readonly string _publicKey;
        private readonly ITwilioService _twilioService;

        /// <summary>
        /// The base constructor runs before this body. Apart from the password configuration, no
        /// argument is null-checked, so a null dependency is stored as is and only fails when it is
        /// first used.
        /// </summary>
        public AuthService(IUserRepository userRepository, IKitchenRepository kitchenRepository, IRiderRepository riderRepository, ICustomerRepository customerRepository, IPublicRepository publicRepository, IUnitOfWork unitOfWork, IMapper mapper, ITimeZoneHelper timeZoneHelper, ISmsService smsService, IConfiguration config, IFirebaseNotificationService firebaseNotificationService, IObjectStorageService objectStorageService, IEmailService emailService, IDistributedCache cache, PasswordConfiguration passwordConfig, IJwtToken jwtToken, ILogger logger, IHttpContextAccessor httpContextAccessor, ITwilioService twilioService) : base(unitOfWork,jwtToken,mapper,timeZoneHelper,logger)
        {
            _userRepository = userRepository;
            _kitchenRepository = kitchenRepository;
            _riderRepository = riderRepository;
            _customerRepository = customerRepository;
            _publicRepository = publicRepository;
            _smsService = smsService;
            _objectStorageService = objectStorageService;
            _config = config;
            _emailService = emailService;
            _cache = cache;
            // The fallback means callers can leave the password configuration unregistered and
            // still get default settings.
            _passwordconfig = passwordConfig ?? new PasswordConfiguration();
            _httpContextAccessor = httpContextAccessor;
            _firebaseNotificationService = firebaseNotificationService;
            // Reads through the _config field, so this line must stay after the field is assigned
            // above, or the indexer would be called on null.
            _publicKey = _config["StripeSettings:PublicKey"];
            _twilioService = twilioService;

        }
    }
}
