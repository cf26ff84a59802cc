/*
 * Exposes the time zone helper through two calls. One lists the system time zones in a
 * ResponseDto. The other is a diagnostic that converts the current UTC time into a given user time
 * zone and back, logging each step. ITimeZoneHelper does all the conversions; this class only
 * arranges the calls, logs and packages the results.
 */
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Response;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Serilog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Business.Concrete
{
    public class UserTimeZone : IUserTimeZone
    {
        private readonly ITimeZoneHelper _timeZoneHelper;
        private readonly ILogger _logger;
        public UserTimeZone(ITimeZoneHelper timeZoneHelper, ILogger logger)
        {
            _timeZoneHelper = timeZoneHelper;
            _logger = logger;
        }

        /// <summary>
        /// The return type is object because the result is either a
        /// ResponseDto&lt;List&lt;string&gt;&gt; or, on an unexpected error, the Exception itself.
        /// </summary>
        public async Task<object> GetTimeZonesWithFormattedNames(CancellationToken cancellationToken)
        {
            var response = new ResponseDto<List<string>>();

            try
            {
                _logger.Information("Reacched utz.cs GetTimeZonesWithFormattedNames 25L");

                var timeZonesWithFormattedNames = _timeZoneHelper.GetSystemTimeZones();

                response.Status = 200;
                response.Message = "Available timezones list";
                response.Data = timeZonesWithFormattedNames.ToList();

                // The work is synchronous; Task.FromResult only wraps the response that is already
                // built.
                return await Task.FromResult(response);
            }
            catch (OperationCanceledException)
            {
                _logger.Error("GetTimeZonesWithFormattedNames OperationCanceledException: Request was canceled.");

                // Cancellation maps to 408 rather than 500 and leaves Data null.
                return await Task.FromResult(new ResponseDto<List<string>>
                {
                    Status = 408, // Request Timeout
                    Message = "Request timed out.",
                    Data = null
                });
            }
            catch (Exception ex)
            {   
                _logger.Error(ex, "An error occurred in GetTimeZonesWithFormattedNames");
                // The exception object itself is returned as the result, so the caller receives an
                // Exception instead of a ResponseDto with a Status.
                return ex;
            }            
        }

        /// <summary>
        /// Builds an ExpandoObject whose properties are added as each step completes: TimeNow and
        /// UtcTimeNow first, then each conversion block's results only if that block does not
        /// throw.
        /// </summary>
        public async Task<ExpandoObject> TestConversions(string usertimezone, CancellationToken cancellationToken)
        {
            dynamic response = new ExpandoObject();

            var timeNow = DateTime.Now;
            var timeNowUtc = DateTime.UtcNow;
            response.TimeNow = timeNow;
            response.UtcTimeNow = timeNowUtc;

            _logger.Information("Time Now: " + timeNow.ToString() + "; UTC Time Now: " + timeNowUtc.ToString());
            
            int countSuccessfulConversions = 0;
            int countTimeConversions = 0;

            // Each conversion has its own try, so a failure in one is logged and the other still
            // runs. The failed block's properties are simply absent from the response.
            try
            {
                _logger.Information("Converting : ConvertUtcToUserLocalTime: " + timeNowUtc.ToString());
                var timeConvertedToLocal = _timeZoneHelper.ConvertUtcToUserLocalTime(usertimezone, timeNowUtc);
                _logger.Information("Converted : ConvertUtcToUserLocalTime : " + timeConvertedToLocal.ToString());
               
                response.ConvertUtcToUserLocalTime = timeConvertedToLocal;

                countSuccessfulConversions++;
            }
            catch (Exception ex)
            {
                _logger.Error("Error while Converting : ConvertUtcToUserLocalTime. "+ ex.Message);
            }

            try
            {
                // The UTC-to-local conversion is repeated here so this round-trip block does not
                // rely on the first block's result.
                var userLocalTime = _timeZoneHelper.ConvertUtcToUserLocalTime(usertimezone, timeNowUtc);
                response.ConvertUserLocalTimeToUtc_User = userLocalTime;

                _logger.Information("Converting : ConvertUserLocalTimeToUtc: " + userLocalTime.ToString());
                var utcAgain = _timeZoneHelper.ConvertUserLocalTimeToUtc(usertimezone, userLocalTime);
                _logger.Information("Converted :  ConvertUserLocalTimeToUtc : " + utcAgain.ToString());
                response.ConvertUserLocalTimeToUtc_User_To_UTC = utcAgain;
                countTimeConversions++;
            }
            catch (Exception ex)
            {
                _logger.Error("Error while Converting :  ConvertUserLocalTimeToUtc. " + ex.Message);
            }

            return response;
        }
    }
}
