/*
 * Declares the asynchronous contract for account work: password and Google, Apple or Facebook
 * sign-in, customer and kitchen registration, contact requests, mail verification, password reset
 * and change, and deactivation. Each member returns a task of CustomHttpResponse wrapping its
 * payload.
 */
using System.Threading.Tasks;
using Solvono.Shared.Helpers.HttpResultHelper;
using Solvono.Business.Dtos.CustomerDtos.Request;
using Solvono.Business.Dtos.UserDtos.Request;
using Solvono.Business.Dtos.UserDtos.Response;
using Solvono.Infrastructure.Services.EmailService;
using Microsoft.AspNetCore.Http;

namespace Solvono.Business.Abstract
{
    public interface IAuthService
    {
        /// <summary>
        /// Also receives the current HttpContext, so implementations can use request state during
        /// login.
        /// </summary>
        Task<CustomHttpResponse<UserResponse>> LoginAsync(LoginRequest request, HttpContext httpContext);
        Task<CustomHttpResponse<bool>> CustomerRegisterAsync(CustomerCreateRequest customerPostDto);
        Task<CustomHttpResponse<ContactResponse>> ContactAsync(ContactRequest request);
        Task<CustomHttpResponse<string>> VerifyMailAsync(VerifyMailRequest request);
        Task<CustomHttpResponse<bool>> ForgotPasswordMail(PasswordResetRequest passwordResetRequest);
        Task<CustomHttpResponse<string>> VerifyForgotPasswordMail(PasswordTokenVerifiyRequest resetPasswordRequest);
        Task<CustomHttpResponse<bool>> ResendVerificationMail(VerifyResendMailRequest resendMailRequest);
        Task<CustomHttpResponse<string>> ChangePasswordAsync(ChangeRequest changeRequest);
        Task<CustomHttpResponse<bool>> KitchenSelfRegister(KitchenSelfRegisterRequest request);
        /// <summary>
        /// Takes no parameters, so callers never name the account to deactivate.
        /// </summary>
        Task<CustomHttpResponse<string>> DeActivateAccount();
        Task<CustomHttpResponse<string>> GoogleLogin(GoogleLoginRequest request);
        Task<CustomHttpResponse<string>> AppleLogin(AppleLoginRequest request);
        /// <summary>
        /// Yields a bool payload, whereas the Google and Apple logins yield a string.
        /// </summary>
        Task<CustomHttpResponse<bool>> FacebookLogin(FacebookLoginRequest request);

    }
}
