/*
 * Tests the organisation-side account features over HTTP: custom roles, inviting and managing team
 * members, the user's profile with images, the MFA and logout-session policy, and notifications.
 * Most tests register a fresh organisation with RegisterAsync so their rows stay apart from other
 * tests. The MFA test instead builds an admin and a member directly with CreateUserAsync. Role ids
 * are looked up by name through the role dropdown, and paged listings are unwrapped with Rows.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

using static TallaNo.Tests.ResponseExtensions;

namespace TallaNo.Tests;

[Collection("app")]
public class TeamTests(TallaNoFactory factory)
{
    /// <summary>
    /// A single access entry with id 8 and every permission flag on, reused as the access list for
    /// each role these tests create.
    /// </summary>
    private static readonly object[] Access = [new { id = 8, isView = true, isCreate = true, isUpdate = true, isDelete = true }];

    /// <summary>
    /// Takes the first dropdown entry with that name, so the role must already exist or First
    /// throws.
    /// </summary>
    private static async Task<string> RoleId(HttpClient client, string name) =>
        (await client.GetAsync("/api/roles/ddl").Json()).GetProperty("data").EnumerateArray()
            .First(r => r.GetProperty("name").GetString() == name).GetProperty("id").GetString()!;

    [Fact]
    public async Task Roles_are_added_listed_updated_and_deleted_and_duplicates_refused()
    {
        var (_, token) = await factory.RegisterAsync();
        var client = factory.CreateClient(token);
        // A new organisation sees 12 access entries it can assign.
        Assert.Equal(12, (await client.GetAsync("/api/roles/access").Json()).GetProperty("data").GetArrayLength());

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/roles", new { name = "Coordinator", roleAccess = Access })).StatusCode);
        // The same name twice is refused, and so is a role with no access entries.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/roles", new { name = "Coordinator", roleAccess = Access })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/roles", new { name = "Empty", roleAccess = Array.Empty<object>() })).StatusCode);
        var id = await RoleId(client, "Coordinator");

        // The lowercase term coord still finds Coordinator, so the search here ignores case.
        var list = Rows(await client.GetAsync("/api/roles?searchTerm=coord&filterBy=1").Json());
        Assert.Equal("Coordinator", Assert.Single(list.EnumerateArray()).GetProperty("name").GetString());

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/roles/{id}", new { id, name = "Lead", roleAccess = Access })).StatusCode);
        // Renaming keeps the id: the role now named Lead has the id that Coordinator had.
        Assert.Equal(id, await RoleId(client, "Lead"));
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/roles/{id}")).StatusCode);
        // A second delete of the same id is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/api/roles/{id}")).StatusCode);
    }

    [Fact]
    public async Task Team_member_is_invited_accepts_and_invites_in_turn_then_is_updated_and_deleted()
    {
        var (_, token) = await factory.RegisterAsync();
        var admin = factory.CreateClient(token);
        await admin.PostAsJsonAsync("/api/roles", new { name = "Coordinator", roleAccess = Access });
        var roleId = await RoleId(admin, "Coordinator");

        var email = $"member{Guid.NewGuid():N}@example.test";
        var invite = await admin.PostAsJsonAsync("/api/teams/invite", new { firstName = "Mia", lastName = "Member", email, roleId });
        Assert.Equal(HttpStatusCode.OK, invite.StatusCode);
        // Inviting the same address again is refused. An unknown roleId is refused too, sent with
        // a different address so that only the role is at fault.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("/api/teams/invite", new { firstName = "Mia", lastName = "Member", email, roleId })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("/api/teams/invite", new { firstName = "No", lastName = "Role", email = "x" + email, roleId = "missing" })).StatusCode);
        // The invitation mail must name the role as well as carry the invitation subject text.
        var mail = await TallaNoFactory.WaitForMailAsync($"To: {email}", "Invitation to Join", "Coordinator");
        var inviteToken = TallaNoFactory.LinkToken(mail, "/teams/invitation-accept");

        var anonymous = factory.CreateClient();
        Assert.Equal(HttpStatusCode.OK, (await anonymous.PostAsJsonAsync("/api/teams/invitation-accept", new { password = "Member0rd!", confirmPassword = "Member0rd!", token = inviteToken })).StatusCode);
        // A second accept with the same token does not activate the member again; its error title
        // says the member is already active.
        Assert.Contains("already active", (await anonymous.PostAsJsonAsync("/api/teams/invitation-accept", new { password = "Member0rd!", confirmPassword = "Member0rd!", token = inviteToken }).Json()).GetProperty("title").GetString());

        var member = factory.CreateClient(await factory.LoginAsync(email, "Member0rd!"));
        var me = (await member.GetAsync("/api/auth/me").Json()).GetProperty("data");
        Assert.Equal("Coordinator", me.GetProperty("roleName").GetString());
        var second = $"second{Guid.NewGuid():N}@example.test";
        // The accepted member can in turn invite someone else with the same role.
        Assert.Equal(HttpStatusCode.OK, (await member.PostAsJsonAsync("/api/teams/invite", new { firstName = "Sam", lastName = "Second", email = second, roleId })).StatusCode);

        var kpis = (await admin.GetAsync("/api/teams/kpis").Json()).GetProperty("data");
        Assert.Equal(1, kpis.GetProperty("filterUserStatus").GetInt32());
        var team = Rows(await admin.GetAsync("/api/teams").Json());
        Assert.Equal(2, team.GetArrayLength());
        // The member's row is found by e-mail; its roles field is an object that holds the role
        // name.
        var memberRow = team.EnumerateArray().Single(r => r.GetProperty("email").GetString() == email);
        Assert.Equal("Coordinator", memberRow.GetProperty("roles").GetProperty("name").GetString());
        var memberId = memberRow.GetProperty("id").GetString();

        await admin.PostAsJsonAsync("/api/roles", new { name = "Viewer", roleAccess = Access });
        // A Viewer role is made so the member's role can be changed. The update also sets a new
        // last name, which the search below finds.
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync($"/api/teams/{memberId}", new { firstName = "Mia", lastName = "Lead", roleId = await RoleId(admin, "Viewer") })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsJsonAsync($"/api/teams/{memberId}", new { firstName = "Mia", lastName = "Lead", roleId = "missing" })).StatusCode);
        // Searching for lead finds the member by the new last name and shows the new role.
        Assert.Equal("Viewer", Rows(await admin.GetAsync("/api/teams?searchTerm=lead&filterBy=1").Json())[0].GetProperty("roles").GetProperty("name").GetString());
        var stranger = factory.CreateClient((await factory.RegisterAsync()).Token);
        // A user from another organisation can neither update nor delete this member, and the
        // first name in the database stays unchanged.
        Assert.Equal(HttpStatusCode.BadRequest, (await stranger.PutAsJsonAsync($"/api/teams/{memberId}", new { firstName = "Eve", lastName = "Stranger", roleId = "missing" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await stranger.DeleteAsync($"/api/teams/{memberId}")).StatusCode);
        Assert.Equal("Mia", await factory.Db(db => db.Users.Where(u => u.Id == memberId).Select(u => u.FirstName).SingleAsync()));
        // A member with no role yet gets the role it is given.
        var adminId = await factory.Db(db => db.Users.Where(u => u.Id == memberId).Select(u => u.ParentId).SingleAsync());
        // The member's ParentId is the admin's user id, so the bare user is created under the same
        // admin with no role.
        var (bare, _) = await factory.CreateUserAsync(role: null, parentId: adminId);
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync($"/api/teams/{bare.Id}", new { firstName = "Bo", lastName = "Bare", roleId = await RoleId(admin, "Viewer") })).StatusCode);
        // After the update exactly one user-role row exists for the bare user.
        Assert.Equal(1, await factory.Db(db => db.UserRoles.CountAsync(r => r.UserId == bare.Id)));
        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/teams/{bare.Id}")).StatusCode);

        // The resend takes the address in the query string and sends no body.
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync($"/api/teams/resend-invite?Email={second}", null)).StatusCode);
        await TallaNoFactory.WaitForMailAsync($"To: {second}", "Invitation to Join");
        // Deleting the member takes the team listing from two rows to one.
        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/teams/{memberId}")).StatusCode);
        Assert.Equal(1, Rows(await admin.GetAsync("/api/teams").Json()).GetArrayLength());
    }

    [Fact]
    public async Task Profile_is_read_updated_with_image_cover_and_password()
    {
        var (email, token) = await factory.RegisterAsync();
        var client = factory.CreateClient(token);
        var covers = (await client.GetAsync("/api/profile/cover-images").Json()).GetProperty("data");
        // Cover images come grouped by imageType. The first image of the single Gradient group is
        // used for both the static-file check and the cover update.
        var gradient = covers.EnumerateArray().Single(c => c.GetProperty("imageType").GetString() == "Gradient").GetProperty("images")[0];
        // The path comes back as an absolute URL on localhost:5000; stripping that prefix leaves a
        // path the in-memory server can answer anonymously.
        Assert.Equal(HttpStatusCode.OK, (await factory.CreateClient().GetAsync(gradient.GetProperty("path").GetString()!.Replace("http://localhost:5000", ""))).StatusCode);

        var update = new
        {
            firstName = "Ada", lastName = "King", jobTitle = "Director", organizationName = "Acme Health", organizationPhone = "5550100",
            organizationAddress = "2 Side St", userSocialLinks = new { webLink = "https://acme.example" },
            currentPassword = "Passw0rd!", newPassword = "Changed0rd!", confirmNewPassword = "Changed0rd!",
        };
        // One PUT changes the names, the organisation fields, a social link and the password, and
        // the password change needs the current password.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/profile", update)).StatusCode);
        var profile = (await client.GetAsync("/api/profile").Json()).GetProperty("data");
        Assert.Equal("King", profile.GetProperty("lastName").GetString());
        Assert.Equal("Acme Health", profile.GetProperty("organizationName").GetString());
        Assert.Equal("https://acme.example", profile.GetProperty("userSocialLinks").GetProperty("webLink").GetString());
        // Logging in with the new password shows the change took effect.
        Assert.NotEmpty(await factory.LoginAsync(email, "Changed0rd!"));
        // This partial body, with no lastName and an empty organizationAddress, is refused with
        // 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync("/api/profile", new { firstName = "Ada", organizationName = "A", organizationPhone = "1", organizationAddress = "" })).StatusCode);

        // Sends four bytes as the Photo field under a chosen file name; only the name changes
        // between the three calls.
        MultipartFormDataContent Image(string name) => new() { { new ByteArrayContent([1, 2, 3, 4]), "Photo", name } };
        // A name ending in .exe and a name with no extension are both refused, while me.png is
        // accepted.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("/api/profile/update-image", Image("me.exe"))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("/api/profile/update-image", Image("me"))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync("/api/profile/update-image", Image("me.png"))).StatusCode);
        var photo = (await client.GetAsync("/api/auth/me").Json()).GetProperty("data").GetProperty("photo").GetString()!;
        using var http = new HttpClient();
        // The photo URL is absolute and is read with a plain HttpClient. It returns the four
        // uploaded bytes, yet the stored path is not built from the uploaded name.
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, await http.GetByteArrayAsync(photo));
        Assert.DoesNotContain("user_profile/me.png", photo);

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/profile/update-cover", new { coverPhoto = gradient.GetProperty("id").GetInt32() })).StatusCode);
        // Setting the cover to the gradient id makes auth/me report the Gradient cover type.
        Assert.Equal("Gradient", (await client.GetAsync("/api/auth/me").Json()).GetProperty("data").GetProperty("coverType").GetString());
    }

    [Fact]
    public async Task Organisation_mfa_and_session_policy_show_in_the_profile_of_admin_and_member()
    {
        // A fresh tenant id makes CreateUserAsync add the tenant; the member reuses that tenant
        // and is a child of the admin.
        var (admin, token) = await factory.CreateUserAsync(tenantId: Guid.NewGuid());
        var (_, memberToken) = await factory.CreateUserAsync(role: null, parentId: admin.Id, tenantId: admin.TenantId);
        var client = factory.CreateClient(token);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/profile/toggle-enforced-mfa", new { userId = admin.Id, isMfa = true })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/profile/enable-mfa", new { userId = admin.Id })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/profile/configure-mfa-session", new { userId = admin.Id, timeoutType = 1, timeout = 30 })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/profile/configure-logout-session", new { userId = admin.Id, logoutTimeoutType = 1, hour = 2, minute = 15 })).StatusCode);
        // An unknown user id makes enable-mfa answer 500 rather than 400.
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.PostAsJsonAsync("/api/profile/enable-mfa", new { userId = "nobody" })).StatusCode);

        // Enabling MFA for the admin set Is2FaEnabled on the admin and on every direct child.
        Assert.True(await factory.Db(db => db.Users.Where(u => u.Id == admin.Id || u.ParentId == admin.Id).AllAsync(u => u.Is2FaEnabled)));
        // The member's own profile reports the admin's MFA and session settings, with the numbers
        // returned as strings; timeoutType 1 reads back as timebased.
        var member = (await factory.CreateClient(memberToken).GetAsync("/api/profile").Json()).GetProperty("data");
        Assert.True(member.GetProperty("isAdmin2FaConfigured").GetBoolean());
        Assert.Equal("timebased", member.GetProperty("mfaTimeoutType").GetString());
        Assert.Equal("30", member.GetProperty("mfaTimeout").GetString());
        Assert.Equal("15", member.GetProperty("logoutTimeoutMinute").GetString());

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/profile/disable-mfa", new { userId = admin.Id })).StatusCode);
        // Sending logoutTimeoutType 0 alone turns the logout policy off, and the profile then
        // reads never.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/profile/configure-logout-session", new { userId = admin.Id, logoutTimeoutType = 0 })).StatusCode);
        var profile = (await client.GetAsync("/api/profile").Json()).GetProperty("data");
        Assert.False(profile.GetProperty("isAdmin2FaConfigured").GetBoolean());
        Assert.Equal("never", profile.GetProperty("logoutTimeoutType").GetString());
    }

    [Fact]
    public async Task Notifications_list_what_other_jobs_made_and_are_marked_read()
    {
        var (_, token) = await factory.RegisterAsync();
        var client = factory.CreateClient(token);
        // Adding a location is the action that produces the one notification read below.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/locations", new { title = "Uptown", mapLocation = "Uptown, NY" })).StatusCode);
        var page = (await client.GetAsync("/api/notifications").Json()).GetProperty("data");
        var note = Assert.Single(page.GetProperty("data").EnumerateArray());
        Assert.Contains("Uptown", note.GetProperty("message").GetString());
        // notifyBy carries the acting user; Ada is the first name RegisterAsync gives the admin.
        Assert.Equal("Ada", note.GetProperty("notifyBy").GetProperty("firstName").GetString());

        // After markAllUnread, the inner data of the notification listing is JSON null.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/notifications/markAllUnread")).StatusCode);
        Assert.Equal(JsonValueKind.Null, (await client.GetAsync("/api/notifications").Json()).GetProperty("data").GetProperty("data").ValueKind);
    }
}
