using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Response;
using System.Dynamic;

namespace Solvono.Business.Abstract
{
    /// <summary>
    /// Same name and namespace as the other IAuthService, but the members and result wrapper
    /// differ. Here results come in ResponseDto, and most members take a CancellationToken.
    /// </summary>
    public interface IAuthService
    {
        /// <summary>
        /// Registers a new kitchen.
        /// </summary>
        /// <param name="registrationDto">Details of the user to register.</param>
        /// <param name="cancellationToken">A token to signal the request cancellation.</param>
        /// <returns>Response DTO containing registered User.</returns>
        Task<ResponseDto<string>> RegisterKitchenAsync(KitchenRegistrationDto registrationDto, CancellationToken cancellationToken);



        /// <summary>
        /// Same shape as kitchen and customer registration: a registration DTO in, a string payload
        /// out.
        /// </summary>
        Task<ResponseDto<string>> RegisterRiderAsync(RiderRegistrationDto registrationDto, CancellationToken cancellationToken);

        /// <summary>
        /// Registers a new customer on registration.
        /// </summary>
        /// <param name="registrationDto">Details of the user to register.</param>
        /// <param name="cancellationToken">A token to signal the request cancellation.</param>
        /// <returns>Response DTO containing registered User.</returns>
        Task<ResponseDto<string>> RegisterCustomerAsync(CustomerRegistrationDto registrationDto, CancellationToken cancellationToken);




        /// <summary>
        /// Logs in a customer
        /// </summary>
        /// <param name="loginDto">Login credentials.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Response DTO containing JWT token.</returns>
        Task<ResponseDto<LoginResponseDto>> LoginAsync(UserLoginDto loginDto, CancellationToken cancellationToken);


        /// <summary>
        /// Logs in a super admin
        /// </summary>
        /// <param name="loginDto">Login credentials.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Response DTO containing JWT token.</returns>
        Task<ResponseDto<LoginResponseDto>> AdminLoginAsync(AdminUserLoginDto loginDto, CancellationToken cancellationToken);


        /// <summary>
        /// Refreshes a JWT token for a customer
        /// </summary>
        /// <param name="refreshToken">The refresh token.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Response DTO containing new tokens.</returns>
        Task<ResponseDto<string>> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken);

        /// <summary>
        /// GoogleSignInAsync and GoogleSignInForAllAsync share input and result types, so a caller
        /// picks between them only by name.
        /// </summary>
        Task<ResponseDto<LoginResponseDto>> GoogleSignInAsync(GoogleSignInDto googleSignInDto, CancellationToken cancellationToken);
        Task<ResponseDto<LoginResponseDto>> GoogleSignInForAllAsync(GoogleSignInDto googleSignInDto, CancellationToken cancellationToken);
        /// <summary>
        /// Signs in an Apple user.
        /// </summary>
        /// <param name="appleSignInDto">Apple Sign-In credentials.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Response DTO containing JWT token.</returns>
        Task<ResponseDto<LoginResponseDto>> AppleSignInAsync(AppleSignInDto appleSignInDto, CancellationToken cancellationToken);
        /// <summary>
        /// Mirrors AppleSignInAsync in input and result types, just as the Google pair do.
        /// </summary>
        Task<ResponseDto<LoginResponseDto>> AppleSignInForAllAsync(AppleSignInDto appleSignInDto, CancellationToken cancellationToken);


        /// <summary>
        /// Logs out a User
        /// </summary>
        /// <param name="deviceToken">Device Token, if any</param>
        /// <param name="token">Refresh token.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Response DTO containing logout status.</returns>
        Task<ResponseDto<string>> UserLogoutAsync(string deviceToken, string token, CancellationToken cancellationToken);


        /// <summary>
        /// Checks if a User ID is available
        /// </summary>
        /// <param name="userId">User ID to check.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>True if available, false otherwise.</returns>
        Task<bool> IsUserIdAvailableAsync(Guid userId, CancellationToken cancellationToken);

        #region Common Auth Methods

        // Confirm Email or OTP
        Task<ResponseDto<string>> VerifyOTPAsync(VerifyDto verifyDto, CancellationToken cancellationToken);
        /// <summary>
        /// Takes only a cancellation token, so the account to verify is not passed in.
        /// </summary>
        Task<ResponseDto<string>> VerifyAccountAsync(CancellationToken cancellationToken);

        // Forgot Password
        Task<ResponseDto<string>> ForgotPasswordAsync(string email, CancellationToken cancellationToken);
        /// <summary>
        /// Same signature as ForgotPasswordAsync (an email and a token), so the compiler cannot
        /// flag a call to the wrong one.
        /// </summary>
        Task<ResponseDto<string>> ResetPasswordAsync(string email, CancellationToken cancellationToken);
        /// <summary>
        /// Takes ChangePasswordDto, not the UserPasswordChangeDto used by ChangePasswordAsync.
        /// </summary>
        Task<ResponseDto<string>> ResetPasswordUpdateAsync(ChangePasswordDto changePasswordDto, CancellationToken cancellationToken);


        // Change Password
        Task<ResponseDto<string>> ChangePasswordAsync(UserPasswordChangeDto changePasswordDto, CancellationToken cancellationToken);
        /// <summary>
        /// Takes AppUserPasswordChangeDto, a third password DTO distinct from both of the others.
        /// </summary>
        Task<ResponseDto<string>> ChangePreviousPasswordAsync(AppUserPasswordChangeDto changePasswordDto, CancellationToken cancellationToken);



        // Get User Details
        Task<ExpandoObject> UserAsync(Guid userId, CancellationToken cancellationToken);

        #endregion


        #region Sms OTP

        /// <summary>
        /// Unlike the other members, the cancellation token here is optional and defaults to none.
        /// </summary>
        Task<ResponseDto<PhoneDetailDto>> SendOTP(PhoneDto to, CancellationToken cancellationToken = default);
        /// <summary>
        /// The result is dynamic, so member access on its data is only checked at run time.
        /// </summary>
        Task<ResponseDto<dynamic>> VerifySMSOtpAsync(VerifySMSDto verifySMSDto, CancellationToken cancellationToken = default);

        #endregion
    }
}
