/*
 * Carries the recipient, subject, body and HTML flag, which EmailHelper reads to build and address
 * the message it sends.
 */
namespace Solvono.Shared.Models.Mail
{
    public class EmailModel
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsBodyHtml { get; set; }

        public EmailModel(string to, string subject, string body, bool isBodyHtml)
        {
            To = to;
            Subject = subject;
            Body = body;
            IsBodyHtml = isBodyHtml;
        }
    }
}
