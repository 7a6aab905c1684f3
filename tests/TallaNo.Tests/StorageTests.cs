/*
 * Runs the storage service from the container against its real backend. A private upload is read
 * through a signed URL and then deleted, and a public upload is read at its plain URL and renamed.
 * Object names carry a GUID so repeated runs do not collide. Downloads go through a separate
 * HttpClient because the URLs point at the storage service, not at the test server.
 */
using System.Net;
using System.Text;
using Data.Services.Contract;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace TallaNo.Tests;

[Collection("app")]
public class StorageTests(TallaNoFactory factory)
{
    /// <summary>
    /// The ContentType setter on FormFile writes into Headers, which starts as null, so Headers has
    /// to be set first in the initializer.
    /// </summary>
    private static FormFile File(byte[] content) =>
        new(new MemoryStream(content), 0, content.Length, "file", "note.txt") { Headers = new HeaderDictionary(), ContentType = "text/plain" };

    [Fact]
    public async Task Private_upload_is_read_back_through_its_signed_url_then_deleted()
    {
        var storage = factory.Services.GetRequiredService<IGoogleCloudStorageService>();
        var content = Encoding.UTF8.GetBytes($"private {Guid.NewGuid()}");
        var name = $"tests/{Guid.NewGuid():N}.txt";
        using var http = new HttpClient();

        dynamic upload = await storage.UploadFileAsync(File(content), name);
        Assert.Equal(200, (int)upload.Status);
        string url = upload.Url;
        Assert.Contains("X-Goog-Signature=", url);
        Assert.Equal(content, await http.GetByteArrayAsync(url));

        dynamic deleted = await storage.DeleteFileAsync(name);
        Assert.Equal(200, (int)deleted.StatusCode);
        // A newly signed URL for the deleted name returns 404, and deleting the name again reports
        // 404 in Status.
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(await storage.GetSignedUrlAsync(name))).StatusCode);
        dynamic again = await storage.DeleteFileAsync(name);
        Assert.Equal(404, (int)again.Status);
    }

    [Fact]
    public async Task Public_upload_is_read_at_its_public_url_and_renamed()
    {
        var storage = factory.Services.GetRequiredService<IGoogleCloudStorageService>();
        var content = Encoding.UTF8.GetBytes($"public {Guid.NewGuid()}");
        var folder = $"tests/{Guid.NewGuid():N}";
        using var http = new HttpClient();

        dynamic upload = await storage.CreateObject(folder, File(content), "a.txt", isPublic: true);
        Assert.Equal(200, (int)upload.Status);
        Assert.DoesNotContain("X-Goog-Signature", (string)upload.Url);
        Assert.Equal(content, await http.GetByteArrayAsync((string)upload.Url));

        dynamic renamed = await storage.RenameObject(folder, "a.txt", "b.txt", isPublic: true);
        Assert.Equal(200, (int)renamed.StatusCode);
        Assert.Equal(content, await http.GetByteArrayAsync((string)renamed.Url));
        // The rename moves the object, so the old public URL no longer serves it.
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync((string)upload.Url)).StatusCode);
    }
}
