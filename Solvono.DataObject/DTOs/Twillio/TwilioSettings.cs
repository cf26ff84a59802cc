/*
 * Groups the Twilio account SID, auth token and phone number as one settings object.
 */
namespace Solvono.DataObject.DTOs.Twillio
{
    public class TwilioSettings
    {
        public string AccountSid { get; set; }
        public string AuthToken { get; set; }
        public string PhoneNumber { get; set; }
    }
}
