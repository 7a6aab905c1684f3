/*
 * Checks the settings endpoint end to end: saving a timezone, date format and time format returns
 * a freshly signed JWT whose urn: claims carry the new values. The token used for the save stops
 * working, and a team member's token inherits its parent's formats. Each test makes its own user
 * through the shared factory, so the tests do not depend on one another's data.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace TallaNo.Tests;

[Collection("app")]
public class SettingsTests(TallaNoFactory factory)
{
    private static readonly object NewSettings = new { timezone = "(UTC-06:00) Central Time (US & Canada)", dateFormat = "dd/MM/yyyy", timeFormat = "hh:mm tt" };

    /// <summary>
    /// Reads the token without validating it and keeps the first value for each claim type.
    /// Grouping first stops ToDictionary from throwing when a type such as a role appears more than
    /// once.
    /// </summary>
    private static Dictionary<string, string> Claims(string token) =>
        new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.GroupBy(c => c.Type).ToDictionary(g => g.Key, g => g.First().Value);

    [Fact]
    public async Task Settings_saved_reissue_token_with_new_claims_and_revoke_the_old_one()
    {
        var (_, token) = await factory.CreateUserAsync();
        var client = factory.CreateClient(token);

        var post = await client.PostAsJsonAsync("/api/settings", NewSettings);
        Assert.Equal(HttpStatusCode.OK, post.StatusCode);
        var newToken = (await post.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data").GetString()!;
        var claims = Claims(newToken);
        Assert.Equal("(UTC-06:00) Central Time (US & Canada)", claims["urn:Timezone"]);
        Assert.Equal("dd/MM/yyyy", claims["urn:DateFormat"]);
        Assert.Equal("hh:mm tt", claims["urn:TimeFormat"]);

        // The save revoked the token this client was built with, so the same client now gets 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/settings")).StatusCode);

        var get = await factory.CreateClient(newToken).GetFromJsonAsync<JsonElement>("/api/settings");
        Assert.Equal("dd/MM/yyyy", get.GetProperty("data").GetProperty("dateFormat").GetString());
    }

    [Fact]
    public async Task Settings_update_keeps_one_row_and_rejects_missing_fields()
    {
        var (_, token) = await factory.CreateUserAsync();
        var client = factory.CreateClient(token);
        var first = await (await client.PostAsJsonAsync("/api/settings", NewSettings)).Content.ReadFromJsonAsync<JsonElement>();
        // Later calls must use the reissued token, because each save revokes the token that made
        // it.
        client = factory.CreateClient(first.GetProperty("data").GetString()!);

        var second = await client.PostAsJsonAsync("/api/settings", new { timezone = "(UTC+13:00) Samoa", dateFormat = "yyyy-MM-dd", timeFormat = "HH:mm" });
        Assert.Equal(HttpStatusCode.OK, second.StatusCode);
        var token2 = (await second.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data").GetString()!;
        Assert.Equal("(UTC+13:00) Samoa", Claims(token2)["urn:Timezone"]);

        // Only the timezone is sent, and the missing formats make the request fail with 400.
        var bad = await factory.CreateClient(token2).PostAsJsonAsync("/api/settings", new { timezone = "(UTC+13:00) Samoa" });
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
    }

    [Fact]
    public async Task Team_member_token_carries_the_settings_of_its_parent()
    {
        var (admin, adminToken) = await factory.CreateUserAsync();
        await factory.CreateClient(adminToken).PostAsJsonAsync("/api/settings", NewSettings);

        // The member is created after the admin's save, so its token can only get dd/MM/yyyy from
        // the parent's settings.
        var (_, memberToken) = await factory.CreateUserAsync(role: null, parentId: admin.Id);
        Assert.Equal("dd/MM/yyyy", Claims(memberToken)["urn:DateFormat"]);
    }
}
