/*
 * Hosts the program in memory for the tests and gives them helpers that act as its users. The
 * helpers register and log in over HTTP, add categories, entities and customers as an admin, make
 * users directly through UserManager, open a SignalR connection and query the database. E-mail
 * steps poll the mail folder for a message, cut the token out of its link and post it back, so
 * registration and invitations run the same path a person would. Each helper makes its own
 * GUID-based e-mail address, so data from different tests does not clash.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Data.Services.Contract;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Models.DB.Users;

namespace TallaNo.Tests;

/// <summary>The real program on a fresh SQLite file, shared by every test of the "app" collection.</summary>
public class TallaNoFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// A new GUID per factory gives each test run its own SQLite file in the temp folder;
    /// ConfigureWebHost points the connection string at it.
    /// </summary>
    public string DbPath { get; } = Path.Combine(Path.GetTempPath(), $"tallano-test-{Guid.NewGuid():N}.db");

    /// <summary>Where the SMTP stand-in (started by scripts/test.sh) stores each message it receives.</summary>
    public static string MailFolder { get; } = Path.Combine(RepoRoot(), ".stubs", "mail");

    /// <summary>
    /// Walks up from the test binaries until a folder holds TallaNo.sln. If no ancestor does, dir
    /// becomes null and the next FullName throws.
    /// </summary>
    private static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir!.FullName, "TallaNo.sln")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }

    /// <summary>Waits for a message the SMTP stand-in stored that contains all of <paramref name="texts"/>.</summary>
    public static async Task<string> WaitForMailAsync(params string[] texts)
    {
        // Makes up to 50 passes 200 ms apart, about ten seconds in all, rescanning every .eml file
        // on each pass. The first file that holds all the texts is returned; otherwise the test
        // fails with the texts and the folder in the message.
        for (var i = 0; i < 50; i++)
        {
            // A missing folder is treated as no mail yet rather than as an error.
            foreach (var file in Directory.Exists(MailFolder) ? Directory.GetFiles(MailFolder, "*.eml") : [])
            {
                // The headers as sent, then the decoded HTML body.
                var mail = await File.ReadAllTextAsync(file) + "\n" + MimeKit.MimeMessage.Load(file).HtmlBody;
                // Every text must appear somewhere in the headers or body. The decoded body is
                // added because a transfer encoding such as quoted-printable can split or escape a
                // link in the raw file.
                if (texts.All(mail.Contains))
                {
                    return mail;
                }
            }
            await Task.Delay(200);
        }
        throw new Xunit.Sdk.XunitException($"No mail with {string.Join(", ", texts)} in {MailFolder}");
    }

    /// <summary>The token query parameter of the first link in <paramref name="mail"/> to <paramref name="path"/>.</summary>
    public static string LinkToken(string mail, string path) =>
        Uri.UnescapeDataString(Regex.Match(mail, Regex.Escape(path) + @"\?[^""\s<]*?token=([^""&\s<]+)").Groups[1].Value);

    /// <summary>Registers an organisation over HTTP, confirms it through the e-mailed link and logs in.</summary>
    public async Task<(string Email, string Token)> RegisterAsync(string password = "Passw0rd!")
    {
        // Uses an unauthenticated client and a unique address, so the confirmation mail can be
        // matched to this registration alone.
        var client = CreateClient();
        var email = $"admin{Guid.NewGuid():N}@example.test";
        // The registration fields go as multipart form data rather than JSON.
        var form = new MultipartFormDataContent
        {
            { new StringContent(email), "Email" }, { new StringContent(password), "Password" },
            { new StringContent("Ada"), "FirstName" }, { new StringContent("Lovelace"), "LastName" },
            { new StringContent("2"), "AccountType" }, { new StringContent("Acme Care"), "OrganizationName" },
            { new StringContent("1 Main St"), "OrganizationAddress" }, { new StringContent("40.71"), "Latitude" },
        };
        var register = await client.PostAsync("/api/auth/register", form);
        Assert.Equal(System.Net.HttpStatusCode.OK, register.StatusCode);
        var mail = await WaitForMailAsync($"To: {email}", "Subject: Email Confirmation");
        // The token from the confirmation link is sent back to verify the account, and the login
        // below only happens after that succeeds.
        var verify = await client.PutAsJsonAsync("/api/auth/verify-account", new { token = LinkToken(mail, "/auth/verify-account") });
        Assert.Equal(System.Net.HttpStatusCode.OK, verify.StatusCode);
        return (email, await LoginAsync(email, password));
    }

    /// <summary>An admin's category with one specialty: its id and the specialty's.</summary>
    public static async Task<(int CategoryId, int SpecialtyId)> AddCategoryAsync(HttpClient admin, string name)
    {
        Assert.Equal(System.Net.HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/categories", new { name, color = "#336699" })).StatusCode);
        // Looks the new category up by name in the dropdown list, so the name must be unique among
        // that admin's categories or Single throws.
        var id = (await admin.GetAsync("/api/categories/ddl").Json()).GetProperty("data").EnumerateArray().Single(c => c.GetProperty("name").GetString() == name).GetProperty("id").GetInt32();
        // The result of the specialty post is not checked here; reading specialties[0] afterwards
        // fails the test if no specialty was added.
        await admin.PostAsJsonAsync("/api/categories/speciality", new { categoryId = id, specialties = new[] { new { name = name + " care" } } });
        var specialty = (await admin.GetAsync($"/api/categories/{id}").Json()).GetProperty("data").GetProperty("specialties")[0].GetProperty("id").GetInt32();
        return (id, specialty);
    }

    /// <summary>The form the admin adds (POST) or updates (PUT) an entity with.</summary>
    public static MultipartFormDataContent EntityForm(string email, int category, string addresses, string firstName = "Northside") => new()
    {
        { new StringContent(firstName), "FirstName" }, { new StringContent("Clinic"), "LastName" }, { new StringContent(email), "Email" },
        { new StringContent("2"), "EntityType" }, { new StringContent(category.ToString()), "CategoryId" }, { new StringContent("5550101"), "Phone" },
        { new StringContent("+1"), "CountryCode" }, { new StringContent(addresses), "entityAddresses" },
    };

    /// <summary>
    /// Adds an entity over HTTP as the admin does, accepts the e-mailed invitation, has it approved as the
    /// super admin (another program) does, and logs it in.
    /// </summary>
    public async Task<(string UserId, string Email, string Token)> AddEntityAsync(HttpClient admin, int categoryId, int specialtyId, int city = 1)
    {
        var email = $"entity{Guid.NewGuid():N}@example.test";
        // entityAddresses is a JSON array inside a form field. The city value fills the city, the
        // county and the address line, so city 3 gives county 3 and "3 Broadway", and the
        // specialty is attached to that address.
        var address = $"[{{\"city\":{city},\"state\":1,\"county\":{city},\"addressLine1\":\"{city} Broadway\",\"latitude\":\"40.7\",\"longitude\":\"-74\",\"specialtyIds\":[{specialtyId}]}}]";
        var added = await admin.PostAsync("/api/entities", EntityForm(email, categoryId, address));
        var body = await added.Json();
        // The body is passed as the failure message, so a rejected add shows the API's reason.
        Assert.True(added.IsSuccessStatusCode, body.ToString());
        var mail = await WaitForMailAsync($"To: {email}", "invitation");
        // The invitation is accepted anonymously with the link token, which sets the password used
        // for the login below.
        var accept = await CreateClient().PostAsJsonAsync("/api/auth/invitation-accept", new { password = "Entity0rd!", confirmPassword = "Entity0rd!", token = LinkToken(mail, "/auth/invitation-accepted") });
        Assert.Equal(System.Net.HttpStatusCode.OK, accept.StatusCode);
        // Approval is written straight to the Users table as SuperAdminApprovalStatus 1 before the
        // entity logs in.
        await this.Db(db => db.Users.Where(u => u.Email == email).ExecuteUpdateAsync(u => u.SetProperty(x => x.SuperAdminApprovalStatus, 1)));
        return (body.GetProperty("data").GetProperty("userId").GetString()!, email, await LoginAsync(email, "Entity0rd!"));
    }

    /// <summary>Adds a customer over HTTP as the admin does; returns its id.</summary>
    public static async Task<Guid> AddCustomerAsync(HttpClient admin, string email, int? specialty = null, string firstName = "Cora")
    {
        var form = new MultipartFormDataContent
        {
            { new StringContent(firstName), "FirstName" }, { new StringContent("Client"), "LastName" }, { new StringContent("1990-04-01"), "DOB" },
            { new StringContent("5550142"), "Phone" }, { new StringContent("1"), "CountryCode" }, { new StringContent(email), "Email" },
            { new StringContent("3 Elm St"), "AddressLine1" }, { new StringContent("1"), "PreferredLanguage" }, { new StringContent("1"), "PreferredContact" },
        };
        // ServiceSpecialty is only sent when a specialty is given, so null leaves the field out of
        // the form.
        if (specialty != null)
        {
            form.Add(new StringContent(specialty.ToString()!), "ServiceSpecialty");
        }
        var added = await admin.PostAsync("/api/customers", form);
        var body = await added.Json();
        Assert.True(added.IsSuccessStatusCode, body.ToString());
        return body.GetProperty("data").GetProperty("id").GetGuid();
    }

    /// <summary>A client of the SignalR hub, signed in with <paramref name="token"/>.</summary>
    public async Task<HubConnection> ConnectHubAsync(string token)
    {
        // The hub is reached at hubs/message on the in-memory server. The handler from
        // Server.CreateHandler routes the client's HTTP calls there, and long polling is used
        // because that transport sends its requests through that handler.
        var hub = new HubConnectionBuilder().WithUrl(new Uri(Server.BaseAddress, "hubs/message"), options =>
        {
            // The token is handed over through AccessTokenProvider, which the SignalR client sends
            // with its requests.
            options.AccessTokenProvider = () => Task.FromResult<string?>(token);
            options.HttpMessageHandlerFactory = _ => Server.CreateHandler();
            options.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.LongPolling;
        }).Build();
        await hub.StartAsync();
        return hub;
    }

    public async Task<string> LoginAsync(string email, string password)
    {
        // Logs in with a fresh anonymous client and returns data.token; a failing login fails the
        // test with the response body.
        var login = await CreateClient().PostAsJsonAsync("/api/auth/login", new { email, password });
        var body = await login.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
        Assert.True(login.IsSuccessStatusCode, body.ToString());
        return body.GetProperty("data").GetProperty("token").GetString()!;
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Uses the Development environment with the SQLite provider and this factory's own
        // database file, so startup builds the database at DbPath.
        builder.UseEnvironment("Development");
        builder.UseSetting("DatabaseProvider", "Sqlite");
        builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={DbPath}");
    }

    /// <summary>Makes a user with UserManager and signs its token with the program's own JwtService.</summary>
    public async Task<(User User, string Token)> CreateUserAsync(string? role = "Admin", string? parentId = null, Guid? tenantId = null)
    {
        using var scope = Services.CreateScope();
        var userManager = scope.ServiceProvider.GetRequiredService<UserManager<User>>();
        var email = $"user{Guid.NewGuid():N}@example.test";
        // A tenant row is only added for a top-level user; a member with a parentId shares the
        // tenant its parent already has.
        if (tenantId != null && parentId == null)
        {
            await scope.ServiceProvider.GetRequiredService<ITenantService>().Add(new Models.DB.Users.Tenant { Id = tenantId.Value, Name = "Test Org", Phone = "555", Address = "1 Test St" });
        }
        // Status = 1 and the fixed password are set directly, which skips registration and e-mail
        // confirmation.
        var user = new User { UserName = email, Email = email, FirstName = "Test", LastName = "User", ParentId = parentId, TenantId = tenantId, Status = 1 };
        var created = await userManager.CreateAsync(user, "Passw0rd!");
        Assert.True(created.Succeeded, string.Join(", ", created.Errors.Select(e => e.Description)));
        // A null role leaves the user without any role, which the team tests use for members.
        if (role != null)
        {
            await userManager.AddToRoleAsync(user, role);
        }
        // The token comes from the program's IJwtService for the user's id, so its claims are
        // whatever that service derives, such as a parent's settings.
        var token = await scope.ServiceProvider.GetRequiredService<IJwtService>().GetJwt(user.Id);
        return (user, token);
    }

    public HttpClient CreateClient(string token)
    {
        // Each call makes a new client, so setting the bearer header here does not touch other
        // clients.
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }
}

/// <summary>
/// xUnit builds one TallaNoFactory for every class marked [Collection("app")] and runs those
/// classes one after another, so they share the server, the database file and the mail folder.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<TallaNoFactory> { }

public static class ResponseExtensions
{
    /// <summary>The rows of a listing the API pages as ResponseModel.Data (SearchPage) .Data (table) .Data (rows).</summary>
    public static System.Text.Json.JsonElement Rows(System.Text.Json.JsonElement page) => page.GetProperty("data").GetProperty("data").GetProperty("data");

    /// <summary>
    /// Reads the body as a JsonElement whatever the status, so callers can inspect error bodies
    /// too.
    /// </summary>
    public static async Task<System.Text.Json.JsonElement> Json(this HttpResponseMessage response) =>
        await response.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();

    /// <summary>
    /// Lets a request and its parsing be chained with a single await, as in await
    /// client.GetAsync(url).Json().
    /// </summary>
    public static async Task<System.Text.Json.JsonElement> Json(this Task<HttpResponseMessage> response) => await (await response).Json();

    /// <summary>The scope's database, for what a test sets up or checks behind the API.</summary>
    public static async Task<T> Db<T>(this TallaNoFactory factory, Func<Database.ApplicationDbContext, Task<T>> query)
    {
        // Each call opens its own scope and context. The query is awaited inside the scope, so the
        // context is disposed only after the result is in hand.
        using var scope = factory.Services.CreateScope();
        return await query(scope.ServiceProvider.GetRequiredService<Database.ApplicationDbContext>());
    }
}
