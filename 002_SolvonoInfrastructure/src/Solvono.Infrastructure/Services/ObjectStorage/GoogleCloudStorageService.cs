/*
 * Wraps one Google Cloud Storage bucket so callers can list, get signed read links for, upload and
 * delete objects. The constructor fills in default settings and loads a credential from a key
 * file. That credential is shared by every storage client and by the URL signer. Each operation
 * builds its own client through CreateStorageClient, which points at BaseUrl when one is set, and
 * disposes it when done. Listing and signing log errors and rethrow them. Uploading and deleting
 * instead return an ExpandoObject holding a status code and a message.
 */
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Storage.V1;
using Solvono.DataObject.DTOs.GoogleStorage;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Hosting;
using Google.Apis.Storage.v1.Data;
using System.Dynamic;
using Solvono.Infrastructure.Services.ObjectStorage;

namespace Solvono.Infrastructure.Services.ObjectStorage
{
    public class GoogleCloudStorageService : IObjectStorageService
    {
        private readonly GoogleCloudStorageConfigOptions _options;
        private readonly ILogger<GoogleCloudStorageService> _logger;
        /// <summary>
        /// Read once in the constructor, then used both to authenticate clients and, in GetObject,
        /// as the service account that signs URLs.
        /// </summary>
        private readonly GoogleCredential _googleCredential;

        public GoogleCloudStorageService(IOptions<GoogleCloudStorageConfigOptions> options, ILogger<GoogleCloudStorageService> logger)
        {
            _options = options.Value;
            _logger = logger;
            // ??= only replaces null, so an empty string setting is kept as it is.
            _options.GoogleCloudStorageBucketName ??= "example-storage-bucket";
            _options.GCPStorageAuthFile ??= "gcp-service-account-key.json";

            // In every environment the credential comes from the key file at GCPStorageAuthFile,
            // so a missing or unreadable file throws here.
            try
            {
                if (Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") == Environments.Production)
                {
                    _googleCredential = GoogleCredential.FromFile(_options.GCPStorageAuthFile);
                }
                else
                {
                    _googleCredential = GoogleCredential.FromFile(_options.GCPStorageAuthFile); //Local || Development
                }
            }
            catch (Exception ex)
            {
                // The rethrow means a bad key file stops the service from being constructed at
                // all, rather than failing later on first use.
                _logger.LogError(ex.Message ?? "");
                throw;
            }
        }

        // The storage host is a setting (BaseUrl) where it is not Google's own
        private StorageClient CreateStorageClient() => string.IsNullOrEmpty(_options.BaseUrl)
            ? StorageClient.Create(_googleCredential)
            : new StorageClientBuilder { Credential = _googleCredential, BaseUri = _options.BaseUrl.TrimEnd('/') + "/storage/v1/" }.Build();

        /// <summary>
        /// Lists every object whose name starts with directoryName as a prefix, including deeper
        /// levels. For example, "reports/" matches both "reports/a.pdf" and "reports/x/b.pdf".
        /// </summary>
        public async Task<List<string>> GetAllFilesInDirectory(string directoryName)
        {
            var fileNames = new List<string>();
            try
            {
                using (StorageClient storageClient = CreateStorageClient())
                {
                    var projectFiles = storageClient.ListObjects(_options.GoogleCloudStorageBucketName, directoryName);
                    // Enumerating the result fetches further pages from the API as needed, so the
                    // loop collects every match.
                    foreach(var file in projectFiles)
                    {
                        fileNames.Add(file.Name);
                        _logger.LogInformation($"File found: {file.Name}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error while listing files in directory {directoryName}: {ex.Message}");
                throw;
            }

            return fileNames;
        }

        /// <summary>
        /// Returns a time-limited URL that lets its holder read the object without credentials. It
        /// expires timeOutInMinutes after signing, which is 30 by default.
        /// </summary>
        public string GetObject(string fileNameToRead, int timeOutInMinutes = 30)
        {
            dynamic response = new System.Dynamic.ExpandoObject();
            try
            {
                var urlSigner = UrlSigner.FromServiceAccountCredential(_googleCredential.UnderlyingCredential as ServiceAccountCredential);
                var signOptions = UrlSigner.Options.FromDuration(TimeSpan.FromMinutes(timeOutInMinutes));
                if (!string.IsNullOrEmpty(_options.BaseUrl))
                {
                    var baseUri = new Uri(_options.BaseUrl);
                    signOptions = signOptions.WithScheme(baseUri.Scheme).WithHost(baseUri.Host).WithPort(baseUri.Port);
                }
                string signedUrl = urlSigner.Sign(UrlSigner.RequestTemplate.FromBucket(_options.GoogleCloudStorageBucketName).WithObjectName(fileNameToRead), signOptions);

                _logger.LogInformation($"Signed url obtained for file {fileNameToRead}");

                return signedUrl.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error occured while obtaining signed url for file {fileNameToRead}: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Failures are not thrown here. The caller must check statusCode, which is 200 or 400,
        /// along with Message and, on success, Url.
        /// </summary>
        public async Task<dynamic> CreateObject(string fileNameToSave, IFormFile fileToUpload)
        {
            dynamic response = new System.Dynamic.ExpandoObject();
            try
            {
                _logger.LogInformation($"Uploading: file {fileNameToSave} to storage {_options.GoogleCloudStorageBucketName}");

                using (var _memoryStream = new MemoryStream())
                {
                    await fileToUpload.CopyToAsync(_memoryStream);
                    // CopyToAsync leaves the position at the end, so without rewinding the upload
                    // would read no bytes.
                    _memoryStream.Position = 0;
                    using (var storageClient = CreateStorageClient())
                    {
                        var uploadedFile = await storageClient.UploadObjectAsync(_options.GoogleCloudStorageBucketName,
                                                                                fileNameToSave,
                                                                                fileToUpload.ContentType,
                                                                                _memoryStream);

                        _logger.LogInformation($"Uploaded: file {fileNameToSave} to storage {_options.GoogleCloudStorageBucketName}");
                        response.statusCode = 200;
                        response.Message = "File uploaded successfully.";
                        // MediaLink is the API download link, which needs authorization, unlike
                        // the signed URL from GetObject.
                        response.Url = uploadedFile.MediaLink;

                        return response;
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.LogError($"Error while uploading file {fileNameToSave}: {ex.Message}");

                response.statusCode = 400;
                response.Message = "Error while uploading file " + fileNameToSave + ": " + ex.Message;

                return response;
            }
        }

        /// <summary>
        /// Like CreateObject, this reports failure through the returned object, but its key is
        /// spelled StatusCode rather than statusCode.
        /// </summary>
        public async Task<ExpandoObject> RemoveObject(string fileNameToDelete)
        {
            dynamic response = new System.Dynamic.ExpandoObject();
            try
            {

                using (var storageClient = CreateStorageClient())
                {
                    await storageClient.DeleteObjectAsync(_options.GoogleCloudStorageBucketName, fileNameToDelete);
                }

                _logger.LogInformation($"File {fileNameToDelete} deleted");

                response.StatusCode = 200;
                response.Message = "File " + fileNameToDelete + " deleted.";

                return response;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error occured while deleting file {fileNameToDelete}: {ex.Message}");

                response.StatusCode = 400;
                response.Message = "Error occured while deleting file " + fileNameToDelete + ": " + ex.Message;

                return response;
            }
        }
    }
}
