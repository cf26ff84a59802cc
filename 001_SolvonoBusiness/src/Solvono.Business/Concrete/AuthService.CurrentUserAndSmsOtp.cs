/*
 * Looks up a user record by id and runs the phone-verification step of signup. SendOTP texts a
 * code and stores it as an unverified phone-verification record. VerifySMSOtpAsync later compares
 * a submitted code with that record and marks it verified if the code is at most five minutes old.
 * Both OTP methods find the record by phone number through the user repository and persist through
 * the shared unit of work, so SendOTP must have run for a number before VerifySMSOtpAsync can
 * succeed. A nested static helper builds notification text for new customer, rider and kitchen
 * registrations.
 */
using System;
using Solvono.Business.Abstract;
using Solvono.Infrastructure.Repositories.Abstract;
using AutoMapper;
using System.Linq.Expressions;
using Solvono.DataObject.Entities;
using Microsoft.AspNetCore.Http;
using Google.Apis.Auth;
using Microsoft.Extensions.Configuration;
using System.Security.Claims;
using Google.Apis.Auth.OAuth2;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using System.Security.Cryptography;
using Solvono.DataObject.DTOs.Auth;
using Solvono.Shared.Helpers.GeneralHelpers;
using Solvono.Shared.Enums;
using Microsoft.AspNetCore.Mvc;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Kitchen;
using Newtonsoft.Json;
using System.Net.Mail;
using NetTopologySuite.Geometries;
using NetTopologySuite;
using Solvono.DataObject.DTOs;
using Solvono.Infrastructure.Extensions;
using Microsoft.EntityFrameworkCore;
using System.Dynamic;
using Microsoft.CSharp.RuntimeBinder;

namespace Solvono.Business.Concrete
{
    public partial class AuthService : BaseService, IAuthService
    {
        /// <summary>
        /// Returns a dynamic object whose single member, user, holds the entity loaded by id, so
        /// callers read it as result.user. Unlike the other methods here, it signals failure by
        /// throwing: a missing user raises InvalidOperationException, and cancellation is logged
        /// and then rethrown with its original stack.
        /// </summary>
        public async Task<System.Dynamic.ExpandoObject> UserAsync(Guid userId, CancellationToken cancellationToken)
        {
            try
            {
                dynamic data = new System.Dynamic.ExpandoObject();
                data.user = await _userRepository.GetByIdAsync(userId,
                        cancellationToken: cancellationToken);

                if (data.user == null)
                {
                    throw new InvalidOperationException("User not found!");
                }

                return data;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("\n\n OperationCanceledException in UserAsync");
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Outcomes are 409 when the number already has a verified record, 404 when the SMS could
        /// not be sent, 200 once a fresh record is saved, 408 on cancellation and 500 on any other
        /// error. The generated code is never handed back to the caller; otp is null in every
        /// response.
        /// </summary>
        public async Task<ResponseDto<PhoneDetailDto>> SendOTP(PhoneDto to,
                                                CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<PhoneDetailDto>();
            try
            {
                // Check if the phone number is already verified
                var existingVerification = await _userRepository.GetByPhoneNumberAsync(to.phone, cancellationToken);

                // A verified record blocks a new code and returns its details with 409. An
                // unverified record for the number is deleted by phone number before the
                // replacement is created.
                if (existingVerification != null)
                {
                    if (existingVerification.IsVerified)
                    {
                        // Phone number already verified
                        response.Status = 409; // Conflict
                        response.Message = "Account Already exists! Please try a different phone number.";
                        response.Data = new PhoneDetailDto
                        {
                            PhoneNumber = existingVerification.PhoneNumber,
                            otp = null,
                            UserSignupAs = existingVerification.UserSignupAs,
                            IsVerified = existingVerification.IsVerified
                        };

                        return response;
                    }
                    else
                    {
                        // If there are unverified records, delete them
                        await _userRepository.DeletePhoneVerificationByPhoneAsync(to.phone, cancellationToken);
                    }
                }

                // The SMS service both produces the code and sends it. No new record is created
                // unless it reports success.
                var (sent, otp) = await _twilioService.SendSmsAsync(to.phone, cancellationToken);
                if (!sent)
                {
                    response.Status = 404;
                    response.Message = "Failed to send OTP to the user.";
                    return response;
                }

                // CreatedAt is stamped in UTC and starts the five-minute window that
                // VerifySMSOtpAsync checks. The code is stored as a string so it can be compared
                // directly with the submitted text.
                var phoneVerification = new PhoneVerfication
                {
                    PhoneNumber = to.phone,
                    OTP = otp.ToString(),
                    CreatedAt = DateTime.UtcNow,
                    UserSignupAs = to.UserSignupAs,
                    IsVerified = false,
                };

                await _userRepository.AddPhoneVerficationAsync(phoneVerification, cancellationToken);

                // The added record only reaches storage through this save; without it the verify
                // step would find nothing for this number.
                await _unitOfWork.SaveChangesAsync();

                response.Data = new PhoneDetailDto
                {
                    PhoneNumber = to.phone,
                    otp = null,
                    UserSignupAs = to.UserSignupAs,
                    IsVerified = false
                };
                response.Status = 200;
                response.Message = "Sent OTP to the user successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during SendOTP.");
                // Cancellation maps to 408 and any other failure to 500 with the exception message
                // appended, so the caller always receives a response object rather than an
                // exception.
                response.Status = 408; // Request Timeout
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during SendOTP.");
                response.Status = 500; // Internal Server Error
                response.Message = "An unexpected error occurred: " + ex.Message;
            }

            return response;
        }
        /// <summary>
        /// Checks a code against the phone-verification record that SendOTP stored for the same
        /// number. Codes are compared as exact strings, so any difference, even a trailing space,
        /// fails with 409, which is the same status returned when no record exists.
        /// </summary>
        public async Task<ResponseDto<object>> VerifySMSOtpAsync(VerifySMSDto verifySMSDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<object>();

            try
            {
                // Step 1: Retrieve the verification record by phone number
                var latestRecord = await _userRepository.GetByPhoneNumberAsync(verifySMSDto.phone, cancellationToken);

                if (latestRecord == null)
                {
                    response.Status = 409;
                    response.Message = "Account not found! Please register first";
                    return response;
                }

                // Step 3: Validate the OTP
                if (verifySMSDto.OTP != latestRecord.OTP)
                {
                    response.Status = 409; // Conflict
                    response.Message = $"The OTP you entered is invalid."; // Invalid OTP
                    return response;
                }

                // Step 4: Check OTP expiry
                var currentTime = DateTime.UtcNow;
                // The window is inclusive: with CreatedAt at 12:00:00 UTC, the code is accepted at
                // 12:05:00 and rejected at 12:05:01.
                var otpSentTime = DateTime.Parse(latestRecord.CreatedAt.ToString());
                var expiryDuration = TimeSpan.FromMinutes(5);

                if (otpSentTime.Add(expiryDuration) >= currentTime)
                {
                    // OTP verified successfully
                    response.Status = 200;
                    response.Message = "SMS one time OTP verified successfully!";

                    // Update verification status
                    latestRecord.IsVerified = true;
                    // Only a matching, unexpired code reaches this update. The IsVerified flag it
                    // sets is what makes SendOTP answer 409 for this number from then on.
                    await _userRepository.UpdatePhoneVerificationAsync(latestRecord, cancellationToken);
                }
                else
                {
                    // OTP expired
                    response.Status = 401; // Unauthorized - expired
                    response.Message = $"Apologies, the entered SMS OTP is expired. Please attempt\u00A0again.";
                    return response;
                }

                // Persists the IsVerified change. The mismatch and expiry branches return before
                // this point, so nothing is written for them.
                await _unitOfWork.SaveChangesAsync();
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during SendOTP.");
                response.Status = 408; // Request Timeout
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during SendOTP.");
                response.Status = 500; // Internal Server Error
                response.Message = "An unexpected error occurred: " + ex.Message;
            }

            return response;
        }
    
    /// <summary>
    /// Builds the text for registration notifications. Each method returns the body on its own plus
    /// a data dictionary with Type, Title and Body entries. The title is only reachable through the
    /// dictionary, and Type tells the receiver which kind of registration it is.
    /// </summary>
    public static class NotificationHelper
        {
            public static (string Body, Dictionary<string, string> Data) GetCustomerRegistrationNotification(string customerName)
            {
                string title = "New Customer Registration Request";
                string body = $"{customerName} has requested to be added to the kitchen app. Please review and process the request.";
            
                var data = new Dictionary<string, string>
                {
                    { "Type", "CustomerRegistration" },
                    { "Title", title },
                    { "Body", body }
                };
            
                return (body, data);
            }
        
            public static (string body, Dictionary<string, string> data) GetRiderRegistrationNotification(string riderName)
            {
                string title = "New Rider Registration Request";
                string body = $"{riderName} has requested to be added to the kitchen app. Please review and process the request.";
            
                var data = new Dictionary<string, string>
                {
                    { "Type", "RiderRegistration" },
                    { "Title", title },
                    { "Body", body }
                };
            
                return (body, data);
            }
        
            public static (string body, Dictionary<string, string> data) GetKitchenRegistrationNotification(string kitchenName)
            {
                // Unlike the customer and rider variants, the kitchen title includes the submitted
                // name.
                string title = $"New Kitchen Request From {kitchenName}";
                string body = $"{kitchenName} has requested a new kitchen app. Please review and process the request.";
            
                var data = new Dictionary<string, string>
                {
                    { "Type", "KitchenRegistration" },
                    { "Title", title },
                    { "Body", body }
                };
            
                return (body, data);
            }
        }

    }
}
