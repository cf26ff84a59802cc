/*
 * Holds three string settings for Google Cloud Storage: bucket name, auth file and base URL.
 */
namespace Solvono.DataObject.DTOs.GoogleStorage
{
    public class GoogleCloudStorageConfigOptions
    {
        public string GoogleCloudStorageBucketName { get; set; }
        public string GCPStorageAuthFile { get; set; }
        public string BaseUrl { get; set; }
    }
}
