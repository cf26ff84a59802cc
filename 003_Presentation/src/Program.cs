using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Serilog;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.DataSeeder;
using Solvono.Presentation.Middlewares;

var builder = WebApplication.CreateBuilder(args);

#region Logging
Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(builder.Configuration).CreateLogger();
builder.Host.UseSerilog();
builder.Services.AddSingleton(Log.Logger);
#endregion

#region Database
// DateTime values are written as the code gives them (timestamp without time zone)
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
builder.Services.AddDbContext<ApplicationDbContext>(options =>
    options.UseNpgsql(builder.Configuration.GetConnectionString("DefaultConnection")));
#endregion

#region Authentication and policies
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options =>
    {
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
    });

// Role names as InitialSeeder writes them
builder.Services.AddAuthorization(options =>
{
    options.AddPolicy("AdminsOnlyPolicy", policy => policy.RequireRole("SuperAdmin", "Sub-Admin"));
    options.AddPolicy("AppUsersPolicy", policy => policy.RequireRole("Kitchen", "Rider", "Customers"));
    options.AddPolicy("CustomerPolicy", policy => policy.RequireRole("Customers"));
    options.AddPolicy("KitchenPolicy", policy => policy.RequireRole("Kitchen"));
    options.AddPolicy("RiderPolicy", policy => policy.RequireRole("Rider"));
    options.AddPolicy("SolvonoAllUsersPolicy", policy => policy.RequireRole("SuperAdmin", "Sub-Admin", "Kitchen", "Rider", "Customers"));
});
#endregion

builder.Services.AddHttpContextAccessor();
builder.Services.AddControllers();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    InitialSeeder.Seeder(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
}

app.UseSerilogRequestLogging();
app.UseRequestTimeout(TimeSpan.FromSeconds(builder.Configuration.GetValue("RequestTimeoutSeconds", 100)));
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();
