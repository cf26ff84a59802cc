/*
 * A file's display name paired with the URL to fetch it.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class FileDownloadViewModel
    {
        public string FileName { get; set; }
        public string Url { get; set; }
    }
}
