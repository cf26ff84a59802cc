/*
 * One chat message for display: text and content, an attachment path, a media type, a timestamp
 * and a Mode held as a string, not an enum.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class ChattingViewModel
    {
        public string AttchmentPath { get; set; }
        public string Content { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid Id { get; set; }
        public string MediaType { get; set; }
        public string Message { get; set; }
        public string Mode { get; set; }
    }
}
