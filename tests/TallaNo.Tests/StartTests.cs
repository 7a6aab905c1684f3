/*
 * Checks what startup leaves behind: the SQLite file at the factory's path, the three global
 * roles, the seeded cover images and category colours, and a cover image served as a PNG static
 * file.
 */
using Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace TallaNo.Tests;

[Collection("app")]
public class StartTests(TallaNoFactory factory)
{
    [Fact]
    public async Task Start_creates_schema_with_seeded_roles_cover_images_and_colours()
    {
        var client = factory.CreateClient();
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();

        Assert.True(File.Exists(factory.DbPath));
        // Only rows with a null UserId are read, which keeps roles tied to a user out of the
        // comparison.
        var roles = await db.Role.Where(r => r.UserId == null).Select(r => r.Name).OrderBy(n => n).ToListAsync();
        Assert.Equal(new[] { "Admin", "Entity", "SuperAdmin" }, roles);
        Assert.Equal(15, await db.CoverImages.CountAsync());
        Assert.Equal(5, await db.CoverImages.CountAsync(c => c.ImageType == "Gradient"));
        Assert.Equal(6, await db.CategoryColors.CountAsync());

        var cover = await client.GetAsync("/CoverImages/cover-1.png");
        Assert.Equal("image/png", cover.Content.Headers.ContentType?.MediaType);
    }
}
