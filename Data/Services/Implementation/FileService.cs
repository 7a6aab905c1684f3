using Data.Services.Contract;
using Microsoft.AspNetCore.Http;

namespace Data.Services.Implementation
{
    /// <summary>Files kept on this server's disk.</summary>
    public class FileService : IFileService
    {
        /// <summary>Saves the file under a new unique name in <paramref name="serverPath"/>; returns "folder/name", the path below the folder's parent.</summary>
        public async Task<string> Upload(IFormFile file, string serverPath)
        {
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(serverPath);
            // The client's file name contributes only its extension. The rest is 32 hex digits
            // from a new Guid.
            var fileName = $"{Guid.NewGuid():N}{Path.GetExtension(file.FileName)}";
            await using (var stream = File.Create(Path.Combine(serverPath, fileName)))
            {
                await file.CopyToAsync(stream);
            }
            // The trailing separator is trimmed so GetFileName returns the folder's name;
            // "/srv/uploads/" gives "uploads/<name>".
            return Path.Combine(Path.GetFileName(Path.TrimEndingDirectorySeparator(serverPath)), fileName);
        }

        public void Delete(string filePath)
        {
            // A missing file is ignored.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
    }
}
