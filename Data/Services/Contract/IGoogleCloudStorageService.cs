/*
 * Declares cloud storage operations: uploading from a form file or a base64 string, duplicating,
 * renaming, creating and deleting objects, and making signed read URLs. Most calls return an
 * ExpandoObject, a dynamic property bag, so callers read the results by property name and not
 * through a fixed type.
 */
using Microsoft.AspNetCore.Http;
using System.Dynamic;

namespace Data.Services.Contract
{
    public interface IGoogleCloudStorageService
    {
        Task<ExpandoObject> DeleteFileAsync(string fileNameToDelete, bool isPrivate = true);
        /// <summary>
        /// isPrivate defaults to true and the URL lifetime to 30 minutes.
        /// </summary>
        Task<string> GetSignedUrlAsync(string fileNameToRead, bool isPrivate = true, int timeOutInMinutes = 30);
        Task<ExpandoObject> UploadBase64FileAsync(string base64String, string fileNameToSave);
        Task<ExpandoObject> DuplicateFileAsync(string sourceFileName, string destinationFileName);
        Task<ExpandoObject> UploadFileAsync(IFormFile fileToUpload, string fileNameToSave, string contentType = null);
        Task<ExpandoObject> UploadPublicFileAsync(IFormFile fileToUpload, string fileNameToSave, string contentType = null);
        Task<ExpandoObject> RenameObject(string filePath, string currentFileName, string newFileName, bool isPublic = false);
        Task<ExpandoObject> CreateObject(string filePath, IFormFile fileToUpload, string fileNameToSave, bool isPublic = false);
    }
}
