/*
 * Builds and starts the web host: Serilog logging, an Npgsql EF Core context, scoped repositories
 * and business services, singleton clients for object storage, Stripe, Twilio, email, Firebase and
 * Redis, JWT bearer authentication with role policies, and Hangfire jobs kept in the same
 * PostgreSQL database. Every registration has to happen before builder.Build. After the build, one
 * scope seeds the database and registers recurring jobs, then the middleware pipeline is set up
 * and the app runs. Stripe and Twilio are configured through their static SDK globals at startup,
 * and ApiBaseHandler points the Twilio client at a configured base URL.
 */
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.IdentityModel.Tokens;
using Hangfire;
using Hangfire.PostgreSql;
using Serilog;
using Solvono.Business.Abstract;
using Solvono.Business.Abstract.BackgroundJobsService;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.Business.Abstract.SuperAdmin.SubAdmin;
using Solvono.Business.Common.Abstract;
using Solvono.Business.Common.Concrete;
using Solvono.Business.Concrete;
using Solvono.Business.Concrete.BackgroundJobs;
using Solvono.Business.Concrete.JwtToken;
using Solvono.Business.Concrete.SuperAdmin;
using Solvono.Business.Concrete.SuperAdmin.SubAdmin;
using Solvono.Business.Configuration;
using Solvono.DataObject.DTOs.GoogleStorage;
using Solvono.DataObject.DTOs.Twillio;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.DataSeeder;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Repositories.Concrete;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Repositories.Concrete.UnitOfWork;
using Solvono.Infrastructure.Services.EmailService;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Infrastructure.Services.Redis;
using Solvono.Infrastructure.Services.Stripe;
using Solvono.Infrastructure.Services.Twillio;
using Solvono.Presentation.Middlewares;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.PaswordEncryption;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Stripe;
using StackExchange.Redis;
using Stripe;
using Twilio;
using Twilio.Clients;

var builder = WebApplication.CreateBuilder(args);

#region Logging
// The logger is built from configuration and set as the static Log.Logger before the host exists,
// so startup code can already log; UseSerilog then routes framework logging through it.
Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(builder.Configuration).CreateLogger();
builder.Host.UseSerilog();
// Lets classes inject Serilog's ILogger directly, alongside the framework's ILogger<T>.
builder.Services.AddSingleton(Log.Logger);
#endregion

#region Database
// DateTime values are written as the code gives them (timestamp without time zone)
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
// AddDbContext registers the context as scoped. The same "DefaultConnection" string also backs
// Hangfire's storage further down.
builder.Services.AddDbContext<ApplicationDbContext>(options =>
    options.UseNpgsql(builder.Configuration.GetConnectionString("DefaultConnection")));
#endregion

#region Repositories and helpers
// Scoped, so within one request every service that takes ApplicationDbContext gets the same
// instance.
builder.Services.AddScoped<IUnitOfWork, UnitOfWork>();
// Open generic registration: asking for IGenericRepository<T> yields GenericRepository<T> for any
// entity T.
builder.Services.AddScoped(typeof(IGenericRepository<>), typeof(GenericRepository<>));
builder.Services.AddScoped<IUserRepository, UserRepository>();
builder.Services.AddScoped<ICategoryRepository, CategoryRepository>();
builder.Services.AddScoped<IFoodRepository, FoodRepository>();
builder.Services.AddScoped<IBannerRepository, BannerRepository>();
builder.Services.AddScoped<IBillingRepository, BillingRepository>();
builder.Services.AddScoped<ITaxRepository, TaxRepository>();
builder.Services.AddScoped<IPromotionRepository, PromotionRepository>();
builder.Services.AddScoped<IGeofencingRepository, GeofencingRepository>();
builder.Services.AddScoped<IAdminNotificationRepository, AdminNotificationRepository>();
builder.Services.AddScoped<IRoleModulePermissionRepository, RoleModulePermissionRepository>();
builder.Services.AddScoped<IOrderRepository, OrderRepository>();
builder.Services.AddScoped<IPaymentMethodRepository, PaymentMethodRepository>();
builder.Services.AddScoped<IPaymentTransactionRepository, PaymentTransactionRepository>();
builder.Services.AddScoped<IPublicRepository, PublicRepository>();
builder.Services.AddScoped<IKitchenRepository, KitchenRepository>();
builder.Services.AddScoped<IRiderRepository, RiderRepository>();
builder.Services.AddScoped<ICustomerRepository, CustomerRepository>();
// Singletons live for the whole app. One of them holding a scoped service would keep that service
// past its request.
builder.Services.AddSingleton<ITimeZoneHelper, TimeZoneHelper>();
builder.Services.AddSingleton<PasswordConfiguration>();
builder.Services.AddSingleton<IPaginationHelper, PaginationHelper>();
#endregion

#region Outside services (their hosts are settings: loopback stand-ins in local runs and tests)
// Binds the "GoogleCloudStorage" section so services can take
// IOptions<GoogleCloudStorageConfigOptions>.
builder.Services.Configure<GoogleCloudStorageConfigOptions>(builder.Configuration.GetSection("GoogleCloudStorage"));
builder.Services.AddSingleton<IObjectStorageService, GoogleCloudStorageService>();
// The StripeSettings section must exist. Get returns null without it, and the next line would then
// throw at startup.
var stripeSettings = builder.Configuration.GetSection("StripeSettings").Get<StripeSettings>();
// Sets the process-wide key that Stripe SDK service classes use when they are not given their own
// client.
StripeConfiguration.ApiKey = stripeSettings.SecretKey;
if (!string.IsNullOrEmpty(builder.Configuration["StripeSettings:ApiBase"]))
{
    // Replaces the global Stripe client with the same key but the configured API base, so every
    // Stripe call made through the global client goes there.
    StripeConfiguration.StripeClient = new StripeClient(stripeSettings.SecretKey, apiBase: builder.Configuration["StripeSettings:ApiBase"]);
}
// Registers the already-bound settings object itself, so StripeService can inject StripeSettings
// without IOptions.
builder.Services.AddSingleton(stripeSettings);
builder.Services.AddSingleton<IStripeService, StripeService>();
builder.Services.Configure<TwilioSettings>(builder.Configuration.GetSection("Twilio"));
// Sets Twilio's global credentials. When Twilio:ApiBaseUrl is set, the default REST client is
// swapped for one whose HTTP calls pass through ApiBaseHandler.
TwilioClient.Init(builder.Configuration["Twilio:AccountSid"], builder.Configuration["Twilio:AuthToken"]);
if (!string.IsNullOrEmpty(builder.Configuration["Twilio:ApiBaseUrl"]))
{
    TwilioClient.SetRestClient(new TwilioRestClient(builder.Configuration["Twilio:AccountSid"], builder.Configuration["Twilio:AuthToken"],
        httpClient: new Twilio.Http.SystemNetHttpClient(new System.Net.Http.HttpClient(new ApiBaseHandler(new Uri(builder.Configuration["Twilio:ApiBaseUrl"]))))));
}
builder.Services.AddSingleton<ITwilioService, TwilioService>();
builder.Services.AddSingleton<ISmsService, SmsService>();
builder.Services.AddSingleton<IEmailService, EmailService>();
// The factory runs on first resolve and reads the service account path from configuration at that
// moment.
builder.Services.AddSingleton<IFirebaseNotificationService>(_ => new FirebaseNotificationService(builder.Configuration["Firebase:ServiceAccountPath"]));
// Forwards the concrete type to the same singleton, so injecting FirebaseNotificationService or
// its interface gives one shared instance rather than two.
builder.Services.AddSingleton(sp => (FirebaseNotificationService)sp.GetRequiredService<IFirebaseNotificationService>());
// Connect runs synchronously on first resolve, and the resulting multiplexer is shared app-wide.
// IDistributedCache below opens its own connection from the same string.
builder.Services.AddSingleton<IConnectionMultiplexer>(_ => ConnectionMultiplexer.Connect(builder.Configuration["Redis:Configuration"]));
builder.Services.AddStackExchangeRedisCache(options =>
{
    options.Configuration = builder.Configuration["Redis:Configuration"];
    // InstanceName prefixes every key written through IDistributedCache. The logout check in token
    // validation reads through IDistributedCache as well, so it sees the same prefix.
    options.InstanceName = builder.Configuration["Redis:InstanceName"];
});
builder.Services.AddSingleton<IRedisCacheService, RedisCacheService>();
#endregion

#region Services
builder.Services.AddAutoMapper(cfg => cfg.AddProfile<AutoMapperProfile>());
builder.Services.AddScoped<IJwtToken, JwtToken>();
builder.Services.AddScoped<IUserTimeZone, UserTimeZone>();
builder.Services.AddScoped<IAuthService, AuthService>();
builder.Services.AddScoped<IPublicService, PublicService>();
builder.Services.AddScoped<IOrderService, OrderService>();
builder.Services.AddScoped<IPaymentService, PaymentService>();
// Stripe.net, imported above, also defines classes named PaymentMethodService, CustomerService and
// RefundService. The fully qualified names keep these registrations on the app's own types.
builder.Services.AddScoped<IPaymentMethodService, Solvono.Business.Concrete.PaymentMethodService>();
builder.Services.AddScoped<INotificationService, NotificationService>();
builder.Services.AddScoped<IRiderService, RiderService>();
builder.Services.AddScoped<ICustomerService, Solvono.Business.Concrete.CustomerService>();
builder.Services.AddScoped<ICommonService, CommonService>();
builder.Services.AddScoped<IAdminNotificationService, AdminNotificationService>();
builder.Services.AddScoped<IBannerService, BannerService>();
builder.Services.AddScoped<IBillingService, Solvono.Business.Concrete.SuperAdmin.BillingService>();
builder.Services.AddScoped<IDashboardService, DashboardService>();
builder.Services.AddScoped<IFAQService, FAQService>();
builder.Services.AddScoped<IGeofencingService, GeofencingService>();
builder.Services.AddScoped<IPromotionService, PromotionService>();
builder.Services.AddScoped<IRefundService, Solvono.Business.Concrete.SuperAdmin.RefundService>();
builder.Services.AddScoped<IReportsService, ReportsService>();
builder.Services.AddScoped<ISuperAdminService, SuperAdminService>();
builder.Services.AddScoped<ITaxService, Solvono.Business.Concrete.SuperAdmin.TaxService>();
builder.Services.AddScoped<IRoleManagmentService, RoleManagmentService>();
builder.Services.AddScoped<IUserManagmentService, UserManagmentService>();
builder.Services.AddScoped<IKitchenService, KitchenService>();
builder.Services.AddScoped<IFoodService, FoodService>();
builder.Services.AddScoped<ICategoryService, CategoryService>();
// Resolved right after the build to register recurring Hangfire jobs.
builder.Services.AddScoped<IJobSchedulerService, JobSchedulerService>();
#endregion

#region Authentication and policies
// JWT bearer is the default scheme, so [Authorize] and the policies below authenticate with it
// unless a scheme is named.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options =>
    {
        // Issuer, audience, lifetime and signature are all checked. If JwtToken:Token is missing,
        // Encoding.GetBytes throws on null the first time these options are built.
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuer = true,
            ValidateAudience = true,
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            ValidIssuer = builder.Configuration["JwtToken:Issuer"],
            ValidAudience = builder.Configuration["JwtToken:Audience"],
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(builder.Configuration["JwtToken:Token"]))
        };
        // a token that auth/logout marked "invalid" in the distributed cache (AuthService.UserLogoutAsync) is refused
        options.Events = new JwtBearerEvents
        {
            OnTokenValidated = async context =>
            {
                // The cache key is the raw encoded token. This lookup runs on every authenticated
                // request, one cache round trip each. A missing key or any value other than
                // "invalid" lets the token through.
                if (await context.HttpContext.RequestServices.GetRequiredService<IDistributedCache>().GetStringAsync(context.SecurityToken.UnsafeToString()) == "invalid")
                    context.Fail("The token was logged out.");
            }
        };
    });

// Role names as InitialSeeder writes them
builder.Services.AddAuthorization(options =>
{
    // Sub-admins carry the name of the role the super admin gave them (RoleManagment), so every role but the app users' is an admin role
    options.AddPolicy("AdminsOnlyPolicy", policy => policy.RequireAssertion(context => context.User.Identity?.IsAuthenticated == true
        && !context.User.IsInRole("Kitchen") && !context.User.IsInRole("Rider") && !context.User.IsInRole("Customers")));
    // RequireRole with several roles passes when the user has any one of them.
    options.AddPolicy("AppUsersPolicy", policy => policy.RequireRole("Kitchen", "Rider", "Customers"));
    options.AddPolicy("CustomerPolicy", policy => policy.RequireRole("Customers"));
    options.AddPolicy("KitchenPolicy", policy => policy.RequireRole("Kitchen"));
    options.AddPolicy("RiderPolicy", policy => policy.RequireRole("Rider"));
    // Every token carries its user's role (JwtToken.GenerateToken), the sub-admins' own names included, so all users are the signed-in ones
    options.AddPolicy("SolvonoAllUsersPolicy", policy => policy.RequireAuthenticatedUser());
});
#endregion

#region Background jobs (Hangfire, storage in the same PostgreSQL)
// Hangfire keeps jobs in the application's database. AddHangfireServer runs the job worker as a
// hosted service inside this same process.
builder.Services.AddHangfire(config => config.UsePostgreSqlStorage(options => options.UseNpgsqlConnection(builder.Configuration.GetConnectionString("DefaultConnection"))));
builder.Services.AddHangfireServer();
#endregion

// Makes the current HttpContext injectable into services that are not controllers.
builder.Services.AddHttpContextAccessor();
builder.Services.AddControllers();

// Service registrations are fixed from here on.
var app = builder.Build();

// A scope is needed because ApplicationDbContext and IJobSchedulerService are scoped. Disposing
// the scope disposes the context used for seeding. Both calls run before app.Run, so no request
// reaches an unseeded database.
using (var scope = app.Services.CreateScope())
{
    InitialSeeder.Seeder(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
    scope.ServiceProvider.GetRequiredService<IJobSchedulerService>().RecurringJobs();
}

// Placed first so it times and logs the whole pipeline after it, auth failures included.
app.UseSerilogRequestLogging();
// With no RequestTimeoutSeconds setting the limit is 100 seconds; a setting of 30 gives 30
// seconds. It sits ahead of authentication, so the limit also covers the token and cache check.
app.UseRequestTimeout(TimeSpan.FromSeconds(builder.Configuration.GetValue("RequestTimeoutSeconds", 100)));
// Authentication must come before authorization, or the policies would see an anonymous user.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

// Blocks until the host shuts down.
app.Run();

// Sends each request to the configured base URL, keeping its path and query (Twilio's client has no base URL setting)
public class ApiBaseHandler(Uri baseUri) : DelegatingHandler(new HttpClientHandler())
{
    /// <summary>
    /// Runs for every request the Twilio HTTP client sends. The handler owns its inner
    /// HttpClientHandler, which performs the actual send.
    /// </summary>
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // PathAndQuery starts with a slash, so any path in the base URI is replaced and only its
        // scheme, host and port are kept. For example, a request for /a/b?c=1 goes to the base
        // host at /a/b?c=1, and any fragment is dropped.
        request.RequestUri = new Uri(baseUri, request.RequestUri.PathAndQuery);
        return base.SendAsync(request, cancellationToken);
    }
}
