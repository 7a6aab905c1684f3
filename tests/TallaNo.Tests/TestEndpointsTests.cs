/*
 * Integration tests call the app's test endpoints through the shared "app" collection factory's
 * HTTP client. They check status codes and, for email, wait for the delivered SMTP message text.
 */
using System.Net;
using System.Net.Http.Json;

namespace TallaNo.Tests;

[Collection("app")]
public class TestEndpointsTests(TallaNoFactory factory)
{
    [Fact]
    public async Task Test_email_is_delivered_to_the_smtp_server()
    {
        // The "N" format gives 32 hex digits without hyphens, so this run's mail body is unique
        // and the wait matches only it.
        var marker = Guid.NewGuid().ToString("N");
        var response = await factory.CreateClient().GetAsync($"/api/test/email?msg=<p>{marker}</p>");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var mail = await TallaNoFactory.WaitForMailAsync(marker);
        Assert.Contains("To: tester@mail.example", mail);
        Assert.Contains("Subject: Test Email", mail);
    }

    [Fact]
    public async Task Translation_email_is_localised_to_spanish()
    {
        var response = await factory.CreateClient().GetAsync("/api/test/translation_email");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Both the Spanish subject and greeting are passed as text the awaited mail must carry.
        var mail = await TallaNoFactory.WaitForMailAsync("Subject: Prueba", "Hola Hanzo Hasashi,");
        Assert.Contains("https://mail.google.com/mail/u/0/#inbox", mail);
        // No unreplaced text starting with {HELLO may remain in the mail.
        Assert.DoesNotContain("{HELLO", mail);
    }

    [Theory]
    [InlineData("40.7128", "-74.0060", HttpStatusCode.OK)]
    [InlineData("north", "-74.0060", HttpStatusCode.BadRequest)]
    public async Task Location_accepts_only_numeric_coordinates(string latitude, string longitude, HttpStatusCode expected)
    {
        // The anonymous object sends both coordinates as JSON strings, so the "north" case expects
        // 400.
        var response = await factory.CreateClient().PostAsJsonAsync("/api/test/location", new { latitude, longitude });
        Assert.Equal(expected, response.StatusCode);
    }
}
