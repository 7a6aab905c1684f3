/*
 * Stores, copies, renames and deletes files in Google Cloud Storage and hands back URLs to read
 * them. Each public upload, copy, rename or delete runs inside Run, which turns any exception into
 * the same result shape that success uses, so callers test StatusCode instead of catching. Upload
 * is the shared path: it picks the bucket and ACL from its private flag. It returns a signed URL
 * for private objects, or a PublicUrl address for public ones.
 */
using System.Dynamic;
using Data.Services.Contract;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Storage.V1;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Files in Google Cloud Storage: private ones in one bucket, read through signed URLs, public ones in another,
    /// read at their public URL. Settings, section "GoogleCloudStorage": PrivateBucket, PublicBucket,
    /// CredentialsFile (a service account key, from the content root; it also signs the URLs), BaseUri (the JSON API, empty for Google's)
    /// and PublicUrl (where objects are read, https://storage.googleapis.com at Google).
    /// Results carry Status and StatusCode (200 when it worked), Url and Message.
    /// </summary>
    public class GoogleCloudStorageService : IGoogleCloudStorageService
    {
        private readonly StorageClient _client;
        private readonly UrlSigner _signer;
        private readonly string _privateBucket;
        private readonly string _publicBucket;
        /// <summary>
        /// Base for public object URLs and source of the scheme, host and port of signed URLs, so
        /// both point at the same configured endpoint.
        /// </summary>
        private readonly Uri _publicUrl;

        public GoogleCloudStorageService(IConfiguration configuration, IHostEnvironment environment)
        {
            var settings = configuration.GetSection("GoogleCloudStorage");
            _privateBucket = settings["PrivateBucket"] ?? string.Empty;
            _publicBucket = settings["PublicBucket"] ?? string.Empty;
            _publicUrl = new Uri(settings["PublicUrl"] ?? "https://storage.googleapis.com");
            var credential = CredentialFactory.FromFile<ServiceAccountCredential>(Path.Combine(environment.ContentRootPath, settings["CredentialsFile"] ?? string.Empty));
            _signer = UrlSigner.FromCredential(credential);
            _client = new StorageClientBuilder
            {
                Credential = credential.ToGoogleCredential(),
                BaseUri = string.IsNullOrEmpty(settings["BaseUri"]) ? null : settings["BaseUri"]
            }.Build();
        }

        private string Bucket(bool isPrivate) => isPrivate ? _privateBucket : _publicBucket;

        /// <summary>
        /// Joins a folder and a name with one slash: folder docs/ or docs with name a.pdf both give
        /// docs/a.pdf, and an empty folder gives a.pdf.
        /// </summary>
        private static string ObjectName(string filePath, string fileName) =>
            string.IsNullOrEmpty(filePath) ? fileName : $"{filePath.TrimEnd('/')}/{fileName}";

        /// <summary>
        /// Escapes each path segment while keeping the slashes, so object my docs/a b.pdf in bucket
        /// pub ends in /pub/my%20docs/a%20b.pdf. The bucket part is resolved against PublicUrl as a
        /// relative reference, so a path inside PublicUrl survives only when it ends with a slash.
        /// </summary>
        private string PublicUrl(string objectName) =>
            new Uri(_publicUrl, $"{_publicBucket}/{string.Join("/", objectName.Split('/').Select(Uri.EscapeDataString))}").AbsoluteUri;

        /// <summary>
        /// Status and StatusCode always hold the same number, and Url is empty rather than null
        /// when none is given.
        /// </summary>
        private static ExpandoObject Result(int status, string message, string? url = null)
        {
            dynamic result = new ExpandoObject();
            result.Status = status;
            result.StatusCode = status;
            result.Message = message;
            result.Url = url ?? string.Empty;
            return result;
        }

        /// <summary>
        /// A GoogleApiException keeps the HTTP status the service returned. Any other exception,
        /// such as a malformed base64 string, becomes 500 with its message.
        /// </summary>
        private static async Task<ExpandoObject> Run(Func<Task<ExpandoObject>> action)
        {
            try
            {
                return await action();
            }
            catch (GoogleApiException ex)
            {
                return Result((int)ex.HttpStatusCode, ex.Message);
            }
            catch (Exception ex)
            {
                return Result(StatusCodes.Status500InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Private uploads get no options, so the bucket's defaults apply; a missing content type
        /// falls back to application/octet-stream.
        /// </summary>
        private async Task<ExpandoObject> Upload(Stream content, string objectName, string? contentType, bool isPrivate)
        {
            var options = isPrivate ? null : new UploadObjectOptions { PredefinedAcl = PredefinedObjectAcl.PublicRead };
            await _client.UploadObjectAsync(Bucket(isPrivate), objectName, contentType ?? "application/octet-stream", content, options);
            var url = isPrivate ? await GetSignedUrlAsync(objectName) : PublicUrl(objectName);
            return Result(StatusCodes.Status200OK, "File uploaded successfully", url);
        }

        /// <summary>
        /// A contentType argument overrides the type sent with the uploaded file.
        /// </summary>
        public Task<ExpandoObject> UploadFileAsync(IFormFile fileToUpload, string fileNameToSave, string contentType = null) =>
            Run(async () =>
            {
                await using var stream = fileToUpload.OpenReadStream();
                return await Upload(stream, fileNameToSave, contentType ?? fileToUpload.ContentType, true);
            });

        public Task<ExpandoObject> UploadPublicFileAsync(IFormFile fileToUpload, string fileNameToSave, string contentType = null) =>
            Run(async () =>
            {
                await using var stream = fileToUpload.OpenReadStream();
                return await Upload(stream, fileNameToSave, contentType ?? fileToUpload.ContentType, false);
            });

        public Task<ExpandoObject> UploadBase64FileAsync(string base64String, string fileNameToSave) =>
            Run(async () =>
            {
                using var stream = new MemoryStream(Convert.FromBase64String(base64String));
                return await Upload(stream, fileNameToSave, null, true);
            });

        /// <summary>
        /// isPublic is inverted into Upload's private flag, so the default false stores the object
        /// privately.
        /// </summary>
        public Task<ExpandoObject> CreateObject(string filePath, IFormFile fileToUpload, string fileNameToSave, bool isPublic = false) =>
            Run(async () =>
            {
                await using var stream = fileToUpload.OpenReadStream();
                return await Upload(stream, ObjectName(filePath, fileNameToSave), fileToUpload.ContentType, !isPublic);
            });

        /// <summary>
        /// Copies within the private bucket only and returns a signed URL for the copy.
        /// </summary>
        public Task<ExpandoObject> DuplicateFileAsync(string sourceFileName, string destinationFileName) =>
            Run(async () =>
            {
                await _client.CopyObjectAsync(_privateBucket, sourceFileName, _privateBucket, destinationFileName);
                return Result(StatusCodes.Status200OK, "File copied successfully", await GetSignedUrlAsync(destinationFileName));
            });

        /// <summary>
        /// The object is copied to the new name and then the old one is deleted. A failure between
        /// the two steps leaves both objects and returns the error result.
        /// </summary>
        public Task<ExpandoObject> RenameObject(string filePath, string currentFileName, string newFileName, bool isPublic = false) =>
            Run(async () =>
            {
                var bucket = Bucket(!isPublic);
                var newName = ObjectName(filePath, newFileName);
                var options = isPublic ? new CopyObjectOptions { DestinationPredefinedAcl = PredefinedObjectAcl.PublicRead } : null;
                await _client.CopyObjectAsync(bucket, ObjectName(filePath, currentFileName), bucket, newName, options);
                await _client.DeleteObjectAsync(bucket, ObjectName(filePath, currentFileName));
                var url = isPublic ? PublicUrl(newName) : await GetSignedUrlAsync(newName);
                return Result(StatusCodes.Status200OK, "File renamed successfully", url);
            });

        /// <summary>
        /// Defaults to the private bucket; the flag here means private, unlike isPublic elsewhere.
        /// </summary>
        public Task<ExpandoObject> DeleteFileAsync(string fileNameToDelete, bool isPrivate = true) =>
            Run(async () =>
            {
                await _client.DeleteObjectAsync(Bucket(isPrivate), fileNameToDelete);
                return Result(StatusCodes.Status200OK, "File deleted successfully");
            });

        /// <summary>
        /// Not wrapped in Run, so signing errors reach the caller. Public names are returned as
        /// given when they are already absolute URLs, and otherwise built by PublicUrl. A private
        /// URL stays valid for timeOutInMinutes, 30 by default. A default port is passed as null
        /// rather than as a number.
        /// </summary>
        public async Task<string> GetSignedUrlAsync(string fileNameToRead, bool isPrivate = true, int timeOutInMinutes = 30)
        {
            if (!isPrivate)
            {
                // Public files are kept by their URL (User.ProfileImage), or by their object name.
                return Uri.IsWellFormedUriString(fileNameToRead, UriKind.Absolute) ? fileNameToRead : PublicUrl(fileNameToRead);
            }
            var options = UrlSigner.Options.FromDuration(TimeSpan.FromMinutes(timeOutInMinutes))
                .WithScheme(_publicUrl.Scheme).WithHost(_publicUrl.Host).WithPort(_publicUrl.IsDefaultPort ? null : _publicUrl.Port);
            return await _signer.SignAsync(UrlSigner.RequestTemplate.FromBucket(_privateBucket).WithObjectName(fileNameToRead), options);
        }
    }
}
