/*
 * Integration tests drive the running app over HTTP and, in one case, its SignalR hub. They cover
 * categories with their specialties, locations, entity service locations, and the request flow in
 * which an entity asks the admin for a new location, category, specialty or entity. Each test
 * registers a user through the factory and builds a client from the returned token. It adds
 * categories and entities with the factory helpers, then checks status codes and JSON bodies read
 * with Json and Rows. Mail is checked through WaitForMailAsync and the .eml files in MailFolder,
 * and live pushes by completing TaskCompletionSource objects from hub handlers.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;

using static TallaNo.Tests.ResponseExtensions;

namespace TallaNo.Tests;

/// <summary>
/// The "app" collection keeps this class from running in parallel with other classes in the same
/// collection, which all receive the factory through their constructors.
/// </summary>
[Collection("app")]
public class CatalogTests(TallaNoFactory factory)
{
    [Fact]
    public async Task Categories_and_specialties_are_added_updated_searched_and_deleted()
    {
        // The e-mail half of the registration result is discarded; only the token is needed to
        // build the client.
        var (_, token) = await factory.RegisterAsync();
        var client = factory.CreateClient(token);
        // AddCategoryAsync returns the new category id and the id of a specialty created with it,
        // kept here as ortho and renamed further down.
        var (id, ortho) = await TallaNoFactory.AddCategoryAsync(client, "Dental");
        // A category whose name differs from Dental only in letter case is refused, so the name
        // check ignores case.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/categories", new { name = "dental" })).StatusCode);
        // This post's response is not checked; the Endo specialty it adds serves to show that the
        // update below replaces the whole specialty list.
        await client.PostAsJsonAsync("/api/categories/speciality", new { categoryId = id, specialties = new object[] { new { id = ortho, name = "Dental care" }, new { name = "Endo" } } });

        // The update keeps the existing specialty by sending its id with a new name, and adds
        // Perio without an id.
        var update = new { name = "Dentistry", specialties = new object[] { new { id = ortho, name = "Orthodontics" }, new { name = "Perio" } } };
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/categories/{id}", update)).StatusCode);
        var category = (await client.GetAsync($"/api/categories/{id}").Json()).GetProperty("data");
        Assert.Equal("Dentistry", category.GetProperty("name").GetString());
        // Ordering makes the check independent of the server's order. The result must be exactly
        // Orthodontics and Perio, so Endo, left out of the update, is gone and the id ortho now
        // carries the name Orthodontics.
        Assert.Equal(["Orthodontics", "Perio"], category.GetProperty("specialties").EnumerateArray().Select(s => s.GetProperty("name").GetString()).Order());
        // An update with an empty specialty list is refused, and so is an update of an id that
        // does not exist.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync($"/api/categories/{id}", new { name = "Dentistry", specialties = Array.Empty<object>() })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync("/api/categories/999999", new { name = "Nowhere", specialties = new object[] { new { name = "Perio" } } })).StatusCode);

        // The term dentis is only a fragment, so a partial match is expected, and exactly one row,
        // Dentistry, comes back.
        var found = Rows(await client.GetAsync("/api/categories?searchTerm=dentis&filterBy=1").Json());
        Assert.Equal("Dentistry", Assert.Single(found.EnumerateArray()).GetProperty("name").GetString());
        Assert.Equal(JsonValueKind.Object, (await client.GetAsync("/api/categories/kpis").Json()).GetProperty("data").ValueKind);

        // Removing ortho leaves exactly one specialty, Perio.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/categories/{id}/specialties/{ortho}")).StatusCode);
        Assert.Single((await client.GetAsync($"/api/categories/{id}").Json()).GetProperty("data").GetProperty("specialties").EnumerateArray());
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/categories/{id}")).StatusCode);
        // With its only category deleted, this newly registered user gets an empty drop-down.
        Assert.Equal(0, (await client.GetAsync("/api/categories/ddl").Json()).GetProperty("data").GetArrayLength());

        // A category used by an entity cannot be deleted; the refusal is read from the errors
        // property of the body.
        var (used, specialty) = await TallaNoFactory.AddCategoryAsync(client, "Vision");
        await factory.AddEntityAsync(client, used, specialty);
        Assert.Contains("associated", (await client.DeleteAsync($"/api/categories/{used}").Json()).GetProperty("errors").GetString());
    }

    [Fact]
    public async Task Locations_are_added_updated_and_deleted_until_entities_use_them()
    {
        // Locations are read back from index 0 of the drop-down, and the list is expected to be
        // empty after a delete. Both checks run against this separate factory instance, which is
        // disposed when the test ends.
        await using var fresh = new TallaNoFactory();
        var (_, token) = await fresh.RegisterAsync();
        var client = fresh.CreateClient(token);
        // Latitude and longitude go as strings; later posts send only title and mapLocation.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/locations", new { title = "Downtown", mapLocation = "Downtown, NY", latitude = "40.7", longitude = "-74" })).StatusCode);
        // A second location differing from Downtown only in case is refused, and so is one with no
        // mapLocation.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/locations", new { title = "downtown", mapLocation = "x" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/locations", new { title = "No map" })).StatusCode);
        // Index 0 is Downtown, the only location added so far on this factory.
        var id = (await client.GetAsync("/api/locations/ddl").Json()).GetProperty("data")[0].GetProperty("id").GetInt32();

        // The update replaces title and mapLocation; after the delete the drop-down is empty
        // again.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/locations/{id}", new { title = "Midtown", mapLocation = "Midtown, NY" })).StatusCode);
        Assert.Equal("Midtown", (await client.GetAsync($"/api/locations/{id}").Json()).GetProperty("data").GetProperty("title").GetString());
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/locations/{id}")).StatusCode);
        Assert.Equal(0, (await client.GetAsync("/api/locations/ddl").Json()).GetProperty("data").GetArrayLength());

        await client.PostAsJsonAsync("/api/locations", new { title = "Uptown", mapLocation = "Uptown, NY" });
        var uptown = (await client.GetAsync("/api/locations/ddl").Json()).GetProperty("data")[0].GetProperty("id").GetInt32();
        var (category, specialty) = await TallaNoFactory.AddCategoryAsync(client, "Physio");
        await fresh.AddEntityAsync(client, category, specialty);
        // Once an entity exists for this user, deleting Uptown is refused. Unlike the category
        // refusal, the message is read from title.
        Assert.Contains("associated", (await client.DeleteAsync($"/api/locations/{uptown}").Json()).GetProperty("title").GetString());
        // A second user on the same factory adds Harbor and can delete it, since no entity of that
        // user is linked to it.
        var other = fresh.CreateClient((await fresh.RegisterAsync()).Token);
        await other.PostAsJsonAsync("/api/locations", new { title = "Harbor", mapLocation = "Harbor, NY" });
        var harbor = (await other.GetAsync("/api/locations/ddl").Json()).GetProperty("data")[0].GetProperty("id").GetInt32();
        Assert.Equal(HttpStatusCode.OK, (await other.DeleteAsync($"/api/locations/{harbor}")).StatusCode);
    }

    [Fact]
    public async Task Service_locations_list_and_kpis_search_by_state_and_city_names()
    {
        var (_, token) = await factory.RegisterAsync();
        var client = factory.CreateClient(token);
        var (category, specialty) = await TallaNoFactory.AddCategoryAsync(client, "Hearing");
        // Two entities are added, one in city 1 and one in city 2, and the checks below show both
        // cities lie in one state.
        await factory.AddEntityAsync(client, category, specialty, city: 1);
        await factory.AddEntityAsync(client, category, specialty, city: 2);

        var kpis = (await client.GetAsync("/api/entity-locations/kpis").Json()).GetProperty("data");
        Assert.Equal(2, kpis.GetProperty("totalCities").GetInt32());
        // Two distinct cities in one state give totalCities 2 and totalStates 1.
        Assert.Equal(1, kpis.GetProperty("totalStates").GetInt32());
        // Searching by the state name returns both rows; the fragment brook returns only the
        // city-2 entity, whose location reads 2 Broadway; texas returns nothing.
        Assert.Equal(2, Rows(await client.GetAsync("/api/entity-locations?searchTerm=new york&filterBy=1").Json()).GetArrayLength());
        var brooklyn = Rows(await client.GetAsync("/api/entity-locations?searchTerm=brook&filterBy=1").Json());
        Assert.Equal("2 Broadway", Assert.Single(brooklyn.EnumerateArray()).GetProperty("location").GetString());
        Assert.Equal(0, Rows(await client.GetAsync("/api/entity-locations?searchTerm=texas&filterBy=1").Json()).GetArrayLength());
    }

    [Fact]
    public async Task Entity_requests_reach_the_admin_live_and_are_approved_or_rejected_with_emails()
    {
        var (adminEmail, token) = await factory.RegisterAsync();
        var admin = factory.CreateClient(token);
        var (category, specialty) = await TallaNoFactory.AddCategoryAsync(admin, "Speech");
        // AddEntityAsync returns the entity id, its login e-mail and a token, so the entity can
        // act through its own client.
        var (_, entityEmail, entityToken) = await factory.AddEntityAsync(admin, category, specialty);
        var entity = factory.CreateClient(entityToken);

        // The hub is connected with the admin's token so the admin receives the pushes, and the
        // connection is disposed when the test ends.
        await using var hub = await factory.ConnectHubAsync(token);
        // Each TaskCompletionSource is completed by the first matching push, and TrySetResult
        // ignores later ones instead of throwing. The handlers are attached before the request is
        // sent, so an early push is not missed.
        var message = new TaskCompletionSource<string>();
        var pending = new TaskCompletionSource<int>();
        hub.On<string>("SendMsg", m => message.TrySetResult(m));
        hub.On<int>("TotalLocationPendingRequests", n => pending.TrySetResult(n));

        Assert.Equal(HttpStatusCode.OK, (await entity.PostAsJsonAsync("/api/requests/location/1", new { title = "Harlem", mapLocation = "Harlem, NY" })).StatusCode);
        // Each push must arrive within ten seconds or WaitAsync throws a TimeoutException and the
        // test fails.
        Assert.Contains("sent you new location request", await message.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(1, await pending.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // A second location request with the same title, Harlem, is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await entity.PostAsJsonAsync("/api/requests/location/2", new { title = "Harlem", mapLocation = "x" })).StatusCode);
        // The admin cannot send requests to itself, and a category request for speech is refused
        // because Speech already exists, ignoring case.
        Assert.Contains("cannot request to admin", (await admin.PostAsJsonAsync("/api/requests/location/1", new { title = "Soho", mapLocation = "x" }).Json()).GetProperty("errors").GetString());
        Assert.Contains("already exist", (await entity.PostAsJsonAsync("/api/requests/category/2", new { name = "speech" }).Json()).GetProperty("errors").GetString());
        // The specialty request succeeds. Pending requests now number two, the location and the
        // specialty, because the category request was refused.
        Assert.Equal(HttpStatusCode.OK, (await entity.PostAsJsonAsync("/api/requests/speciality/5", new { categoryId = category, specialties = new[] { new { name = "Stutter" } } })).StatusCode);

        // The per-type KPIs show one pending location request, the overall pending count is the 2
        // traced above, and the all-KPIs endpoint counts one pending specialty request.
        Assert.Equal(1, (await admin.GetAsync("/api/requests/kpis/1").Json()).GetProperty("data").GetProperty("pendingCount").GetInt32());
        Assert.Equal(2, (await admin.GetAsync("/api/requests/count/pending").Json()).GetProperty("data").GetInt32());
        Assert.Equal(1, (await admin.GetAsync("/api/requests/all-KPIs").Json()).GetProperty("data").GetProperty("totalSpecialtyPendingRequest").GetInt32());
        // The request list exposes the requested location under obj, and its id is used to read
        // that single request back.
        var location = Rows(await admin.GetAsync("/api/requests/all?requestType=1").Json())[0];
        Assert.Equal("Harlem", location.GetProperty("obj").GetProperty("title").GetString());
        var locationId = location.GetProperty("id").GetInt32();
        Assert.Equal(locationId, (await admin.GetAsync($"/api/requests/{locationId}").Json()).GetProperty("data").GetProperty("id").GetInt32());

        // Status 3 with rejectionNotes acts as a rejection, as the note and the rejectedCount of 1
        // read back below show. An unknown request id is refused.
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync($"/api/requests/changeStatus/{locationId}/3", new { rejectionNotes = "Out of area" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsJsonAsync("/api/requests/changeStatus/999999/2", new { })).StatusCode);
        Assert.Equal("Out of area", (await admin.GetAsync($"/api/requests/{locationId}").Json()).GetProperty("data").GetProperty("rejectionNotes").GetProperty("note").GetString());
        Assert.Equal(1, (await admin.GetAsync("/api/requests/kpis/1").Json()).GetProperty("data").GetProperty("rejectedCount").GetInt32());
        // Notifications come paged, hence the doubled data property; the entity's list must
        // contain a message mentioning Rejected.
        var entityNotes = (await entity.GetAsync("/api/notifications").Json()).GetProperty("data").GetProperty("data");
        Assert.Contains(entityNotes.EnumerateArray(), n => n.GetProperty("message").GetString()!.Contains("Rejected"));

        // A complete entity request with one address in city 2. The random e-mail keeps it from
        // clashing with entities added by other tests.
        var newEntity = new { firstName = "Eastside", lastName = "Care", email = $"east{Guid.NewGuid():N}@example.test", phone = "555", countryCode = "+1", entityType = 2, categoryId = category, specialtyIds = new[] { specialty }, addressLine1 = "5 East St", userAddress = new[] { new { city = 2, state = 1, county = 2, addressLine1 = "5 East St", specialtyIds = new[] { specialty } } } };
        Assert.Equal(HttpStatusCode.OK, (await entity.PostAsJsonAsync("/api/requests/entity/4", newEntity)).StatusCode);
        // The admin is mailed about the new request, and approving it with status 2 mails the
        // requesting entity an approval naming Eastside.
        await TallaNoFactory.WaitForMailAsync($"To: {adminEmail}", "Subject: New Entity Request", "Eastside");
        var entityRequest = Rows(await admin.GetAsync("/api/requests/all?requestType=4").Json())[0].GetProperty("id").GetInt32();
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync($"/api/requests/changeStatus/{entityRequest}/2", new { notes = "Welcome" })).StatusCode);
        await TallaNoFactory.WaitForMailAsync($"To: {entityEmail}", "Subject: Entity Approved", "Eastside");
        // The rejected location request sent no entity e-mail.
        Assert.DoesNotContain(Directory.GetFiles(TallaNoFactory.MailFolder, "*.eml"), f => File.ReadAllText(f).Contains($"To: {entityEmail}") && File.ReadAllText(f).Contains("Subject: Entity Rejected"));
    }
}
