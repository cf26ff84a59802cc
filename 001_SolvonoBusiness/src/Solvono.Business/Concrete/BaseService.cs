/*
 * Base class that gives derived services a unit of work, mapper, JWT token service, time-zone
 * helper and logger through read-only protected properties. Which ones are set depends on the
 * constructor used; the rest stay null.
 */
using AutoMapper;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Shared.Helpers.TimeZoneHelper;

namespace Solvono.Business.Concrete
{
    public class BaseService
    {
        /// <summary>
        /// Set only by the first two constructors; the five-argument constructor leaves this field
        /// null.
        /// </summary>
        private IUnitOfWork unitOfWork;
        private IMapper mapper;

        protected IUnitOfWork _unitOfWork { get; }
        protected IJwtToken _jwtToken { get; }
        protected IMapper _mapper { get; }
        protected ITimeZoneHelper _timeZoneHelper { get; }
        protected Serilog.ILogger _logger { get; }

        // Initialize Base Service
        public BaseService(IUnitOfWork unitOfWork, IMapper mapper)
        {
            _unitOfWork = this.unitOfWork = unitOfWork;
            _mapper = this.mapper = mapper;
            // Uses the process-wide Serilog logger, since no logger is passed in.
            _logger = Serilog.Log.Logger;
        }

        /// <summary>
        /// Leaves _timeZoneHelper and _logger null.
        /// </summary>
        public BaseService(IUnitOfWork unitOfWork, IJwtToken jwtToken, IMapper mapper)
        {
            _unitOfWork = this.unitOfWork = unitOfWork;
            _jwtToken = jwtToken;
            _mapper = this.mapper = mapper;
        }

        public BaseService(IUnitOfWork unitOfWork, IJwtToken jwtToken, IMapper mapper, ITimeZoneHelper timeZoneHelper, Serilog.ILogger logger)
        {
            _unitOfWork = unitOfWork;
            _jwtToken = jwtToken;
            _mapper = mapper;
            _timeZoneHelper = timeZoneHelper;
            _logger = logger;
        }
    }
}
