/*
 * Uploads a form file under a server path and returns a string; also deletes a file by its path.
 */
using Microsoft.AspNetCore.Http;

namespace Data.Services.Contract
{
    public interface IFileService
    {
        Task<string> Upload(IFormFile file, string serverPath);
        void Delete(string filePath);
    }
}
