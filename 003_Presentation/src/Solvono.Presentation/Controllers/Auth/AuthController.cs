/*
 * Exposes the authentication HTTP endpoints under the auth prefix. These cover kitchen, rider and
 * customer registration, password and social sign-in, token refresh, OTP checks, password reset
 * and change, current-user lookup, logout and SMS OTP. Apart from logout's empty-token check, each
 * action only forwards its bound input, if any, and the request's cancellation token to the
 * injected auth service, then returns that service's response as is. The controller keeps no state
 * beyond that service. The user lookup gets its ID from the base controller's claim-reading
 * property.
 */
using System.Security.Claims;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Auth;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Solvono.Presentation.Controllers.Auth;


/// <summary>
/// The literal prefix means each action template is appended to it, for example auth/login.
/// </summary>
[Route("auth")]
[ApiController]
public class AuthController : BaseController
{
    /// <summary>
    /// Assigned once through constructor injection and used by every action.
    /// </summary>
    private readonly IAuthService _authService;
    public AuthController(IAuthService authService)
    {
        _authService = authService;
    }

    /// <summary>
    /// Kitchen and rider registration bind from form fields, so clients must post form data.
    /// Customer registration below expects a JSON body instead.
    /// </summary>
    [HttpPost("register-kitchen")]
    public Task<DataObject.DTOs.Response.ResponseDto<string>> RegisterKitchen([FromForm] KitchenRegistrationDto registrationDto, CancellationToken cancellationToken)
    {
        return _authService.RegisterKitchenAsync(registrationDto, cancellationToken);
    }

    [HttpPost("register-rider")]
    public Task<DataObject.DTOs.Response.ResponseDto<string>> RegisterRider([FromForm] RiderRegistrationDto registrationDto, CancellationToken cancellationToken)
    {
        return _authService.RegisterRiderAsync(registrationDto, cancellationToken);
    }

    [HttpPost("register-customer")]
    public Task<DataObject.DTOs.Response.ResponseDto<string>> RegisterCustomer([FromBody] CustomerRegistrationDto registrationDto, CancellationToken cancellationToken)
    {
        return _authService.RegisterCustomerAsync(registrationDto, cancellationToken);
    }

    /// <summary>
    /// With no binding attribute, the ApiController convention binds this complex DTO from the
    /// request body. The -all variant below takes the same DTO but calls a separate service method,
    /// and the Apple pair follows the same pattern.
    /// </summary>
    [HttpPost("google-signin")]
    public Task<DataObject.DTOs.Response.ResponseDto<LoginResponseDto>> GoogleSignIn(GoogleSignInDto googleSignInDto, CancellationToken cancellationToken)
    {
        return _authService.GoogleSignInAsync(googleSignInDto, cancellationToken);
    }

    [HttpPost("google-signin-all")]
    public Task<DataObject.DTOs.Response.ResponseDto<LoginResponseDto>> GoogleSignInAll(GoogleSignInDto googleSignInDto, CancellationToken cancellationToken)
    {
        return _authService.GoogleSignInForAllAsync(googleSignInDto, cancellationToken);
    }

    [HttpPost("apple-signin")]
    public Task<DataObject.DTOs.Response.ResponseDto<LoginResponseDto>> AppleSignIn(AppleSignInDto appleSignInDto, CancellationToken cancellationToken)
    {
        return _authService.AppleSignInAsync(appleSignInDto, cancellationToken);
    }

     [HttpPost("apple-signin-all")]
    public Task<DataObject.DTOs.Response.ResponseDto<LoginResponseDto>> AppleSignInForAll(AppleSignInDto appleSignInDto, CancellationToken cancellationToken)
    {
        return _authService.AppleSignInForAllAsync(appleSignInDto, cancellationToken);
    }

    [HttpPost("login")]
    public Task<DataObject.DTOs.Response.ResponseDto<LoginResponseDto>> Login([FromBody] UserLoginDto loginDto, CancellationToken cancellationToken)
    {
        return _authService.LoginAsync(loginDto, cancellationToken);
    }

    [HttpPost("adminlogin")]
    public Task<DataObject.DTOs.Response.ResponseDto<LoginResponseDto>> AdminLogin([FromBody] AdminUserLoginDto loginDto, CancellationToken cancellationToken)
    {
        return _authService.AdminLoginAsync(loginDto, cancellationToken);
    }


    /// <summary>
    /// FromBody on a plain string means the body must be a bare JSON string literal such as
    /// "abc123", not an object that wraps the token.
    /// </summary>
    [HttpPost("refresh-token")]
    public Task<DataObject.DTOs.Response.ResponseDto<string>> RefreshToken([FromBody] string refreshToken, CancellationToken cancellationToken)
    {
        return _authService.RefreshTokenAsync(refreshToken, cancellationToken);
    }


    [HttpPost("verify-otp")]
    public Task<DataObject.DTOs.Response.ResponseDto<string>> VerifyOTP(VerifyDto verifyDto, CancellationToken cancellationToken)
    {   
        return _authService.VerifyOTPAsync(verifyDto, cancellationToken);
    }

    /// <summary>
    /// Takes no payload. The Authorize attribute rejects unauthenticated requests before the
    /// service is called.
    /// </summary>
    [Authorize]
    [HttpPost("verify-account")]
    public Task<DataObject.DTOs.Response.ResponseDto<string>> VerifyAccount(CancellationToken cancellationToken)
    {
        return _authService.VerifyAccountAsync(cancellationToken);
    }


    /// <summary>
    /// A simple string parameter with no attribute is bound from the query string under
    /// ApiController conventions, as in auth/forgotpassword?email=...
    /// </summary>
    [HttpPost("forgotpassword")]
    public Task<DataObject.DTOs.Response.ResponseDto<string>> ForgotPassword(string email, CancellationToken cancellationToken)
    {
        return _authService.ForgotPasswordAsync(email, cancellationToken);
    }










    /// <summary>
    /// Also reads the email from the query string and needs no sign-in, unlike resetpasswordupdate
    /// below.
    /// </summary>
    [HttpPost("resetpassword")]
    public Task<DataObject.DTOs.Response.ResponseDto<string>> ResetPassword(string email, CancellationToken cancellationToken)
    {
        return _authService.ResetPasswordAsync(email, cancellationToken);
    }




    [Authorize]
    [HttpPost("resetpasswordupdate")]
    public Task<DataObject.DTOs.Response.ResponseDto<string>> ResetPasswordUpdate(ChangePasswordDto changePasswordDto, CancellationToken cancellationToken)
    {
        return _authService.ResetPasswordUpdateAsync(changePasswordDto, cancellationToken);
    }

    [Authorize]
    [HttpPost("changepassword")]
    public Task<DataObject.DTOs.Response.ResponseDto<string>> ChangePassword(UserPasswordChangeDto changePasswordDto, CancellationToken cancellationToken)
    {
        return _authService.ChangePasswordAsync(changePasswordDto, cancellationToken);
    }

    [Authorize]
    [HttpPost("change-previous-password")]
    public Task<DataObject.DTOs.Response.ResponseDto<string>> ChangePreviousPassword(AppUserPasswordChangeDto changePasswordDto, CancellationToken cancellationToken)
    {
        return _authService.ChangePreviousPasswordAsync(changePasswordDto, cancellationToken);
    }

    /// <summary>
    /// The service's dynamic object is serialized as JSON. By default ASP.NET Core writes a null
    /// result as 204 No Content.
    /// </summary>
    [Authorize]
    [HttpGet("User")]
    public Task<System.Dynamic.ExpandoObject?> Get(CancellationToken cancellationToken)
    {
        // UserId throws before the service runs if the token has no GUID user claim.
        return _authService.UserAsync(UserId, cancellationToken);
    }


    [Authorize]
    [HttpPost("logout")]
    public async Task<DataObject.DTOs.Response.ResponseDto<string>> Logout(string? deviceToken, CancellationToken cancellationToken)
    {
        // Only the two listed casings of the scheme prefix are removed, so "Bearer abc" yields
        // "abc". A missing header turns into an empty string.
        var token = Request.Headers["Authorization"].ToString().Replace("Bearer ", "").Replace("bearer ", "");
        // The 400 is only the DTO's Status field. The object is returned normally, and the service
        // is never called.
        if (string.IsNullOrEmpty(token))
        {
            return new DataObject.DTOs.Response.ResponseDto<string> { Status = 400, Message = "Invalid token" };
        }
        // Passes the optional device token from the query string together with the raw access
        // token.
        return await _authService.UserLogoutAsync(deviceToken , token, cancellationToken);
    }


    #region SMS Authentication

    /// <summary>
    /// Send OTP to phone number
    /// </summary>
    /// <param name="to">Phone DTO containing the phone number</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Response containing phone details</returns>
    [HttpPost("send-otp")]
    public Task<DataObject.DTOs.Response.ResponseDto<PhoneDetailDto>> SendOTP([FromBody] PhoneDto to, CancellationToken cancellationToken)
    {
        // Returns phone details rather than a bare message. The verify-sms-otp action below takes
        // the phone number and code.
        return _authService.SendOTP(to, cancellationToken);
    }

    /// <summary>
    /// Verify SMS OTP
    /// </summary>
    /// <param name="verifySMSDto">DTO containing phone number and OTP</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Response containing verification result</returns>
    [HttpPost("verify-sms-otp")]
    public Task<DataObject.DTOs.Response.ResponseDto<object>> VerifySmsOtp([FromBody] VerifySMSDto verifySMSDto, CancellationToken cancellationToken)
    {
        return _authService.VerifySMSOtpAsync(verifySMSDto, cancellationToken);
    }

    #endregion
}
