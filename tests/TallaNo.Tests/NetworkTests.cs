/*
 * Integration tests for the network of entities cover adding, updating, deactivating, reinviting
 * and deleting entities, and linking service providers to entity addresses. They also cover the
 * table, map, KPI and drop-down views, and per-entity notes and materials. NetworkAsync gives each
 * test a newly registered admin, a Cardio category with one specialty, and one entity added by the
 * factory. Entities are sent as multipart forms built by EntityForm, whose address list is a JSON
 * string. Some results are checked directly in the database through factory.Db.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

using static TallaNo.Tests.ResponseExtensions;

namespace TallaNo.Tests;

[Collection("app")]
public class NetworkTests(TallaNoFactory factory)
{
    private async Task<(HttpClient Admin, int Category, int Specialty, string EntityId, string EntityToken)> NetworkAsync()
    {
        var (_, token) = await factory.RegisterAsync();
        var admin = factory.CreateClient(token);
        var (category, specialty) = await TallaNoFactory.AddCategoryAsync(admin, "Cardio");
        // The entity id is a string, and the returned token lets a test act as the entity itself.
        var (entityId, _, entityToken) = await factory.AddEntityAsync(admin, category, specialty);
        return (admin, category, specialty, entityId, entityToken);
    }

    [Fact]
    public async Task Entity_is_added_with_addresses_and_refused_when_incomplete()
    {
        var (admin, category, specialty, entityId, _) = await NetworkAsync();
        // The helper's entity has 1 Broadway as its first address, exactly one specialty, the
        // category's, and a totalInBound of 0.
        var details = (await admin.GetAsync($"/api/entities/{entityId}").Json()).GetProperty("data");
        Assert.Equal("1 Broadway", details.GetProperty("entityAddresses")[0].GetProperty("addressLine1").GetString());
        Assert.Equal(specialty, Assert.Single(details.GetProperty("entitySpecialties").EnumerateArray()).GetProperty("specialtyId").GetInt32());
        Assert.Equal(0, details.GetProperty("totalInBound").GetInt32());

        var email = $"west{Guid.NewGuid():N}@example.test";
        // Each refused add differs from a valid form in one way: an empty address list, an unknown
        // category, a photo with an .exe name, or the e-mail of the existing entity, the last
        // reported in title.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("/api/entities", TallaNoFactory.EntityForm(email, category, ""))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("/api/entities", TallaNoFactory.EntityForm(email, 999999, "[{\"addressLine1\":\"x\"}]"))).StatusCode);
        var photo = TallaNoFactory.EntityForm(email, category, "[{\"addressLine1\":\"x\"}]");
        photo.Add(new ByteArrayContent([1]), "Photo", "photo.exe");
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("/api/entities", photo)).StatusCode);
        var existing = (await admin.GetAsync($"/api/entities/{entityId}").Json()).GetProperty("data").GetProperty("entity").GetProperty("email").GetString()!;
        Assert.Contains("already exist", (await admin.PostAsync("/api/entities", TallaNoFactory.EntityForm(existing, category, "[{\"addressLine1\":\"x\"}]")).Json()).GetProperty("title").GetString());
    }

    [Fact]
    public async Task Entity_added_for_an_approved_request_gets_the_request_notes()
    {
        var (admin, category, specialty, _, entityToken) = await NetworkAsync();
        var entity = factory.CreateClient(entityToken);
        var email = $"south{Guid.NewGuid():N}@example.test";
        // Doubled braces in the interpolated string produce literal JSON braces; the address is in
        // city 2 with the category's specialty.
        var address = $"[{{\"city\":2,\"state\":1,\"county\":2,\"addressLine1\":\"7 South St\",\"specialtyIds\":[{specialty}]}}]";
        // addressLine2 carries HTML markup, which the admin's mail must show escaped as &lt;b&gt;.
        var request = new { firstName = "Southside", lastName = "Care", email, phone = "555", countryCode = "+1", entityType = 2, categoryId = category, specialtyIds = new[] { specialty }, addressLine1 = "7 South St", addressLine2 = "<b>Suite 4</b>", userAddress = new[] { new { city = 2, state = 1, county = 2, addressLine1 = "7 South St", specialtyIds = new[] { specialty } } } };
        Assert.Equal(HttpStatusCode.OK, (await entity.PostAsJsonAsync("/api/requests/entity/4", request)).StatusCode);
        var requestId = Rows(await admin.GetAsync("/api/requests/all?requestType=4").Json())[0].GetProperty("id").GetInt32();
        Assert.Contains("&lt;b&gt;Suite 4", await TallaNoFactory.WaitForMailAsync("Subject: New Entity Request", email));
        // The approval notes are the text later copied to the entity created for this request.
        await admin.PutAsJsonAsync($"/api/requests/changeStatus/{requestId}/2", new { notes = "Referred by Northside" });
        // An unknown requestId does not stop an entity from being added.
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/api/entities?requestId=999999", TallaNoFactory.EntityForm($"x{email}", category, address, "Westside"))).StatusCode);

        // Adding with the real request id copies exactly its one approval note to the new entity,
        // found in the database by the new user id, and an invitation is mailed to that entity.
        var added = await admin.PostAsync($"/api/entities?requestId={requestId}", TallaNoFactory.EntityForm(email, category, address, "Southside"));
        var newId = (await added.Json()).GetProperty("data").GetProperty("userId").GetString();
        var copied = await factory.Db(db => Task.FromResult(db.Notes.Where(n => n.UserEntity!.EntityId == newId).Select(n => n.Note).ToList()));
        Assert.Equal(["Referred by Northside"], copied);
        await TallaNoFactory.WaitForMailAsync($"To: {email}", "Subject: New Entity invitation");
    }

    [Fact]
    public async Task Entity_is_updated_deactivated_reactivated_reinvited_and_deleted()
    {
        var (admin, category, specialty, entityId, _) = await NetworkAsync();
        var email = (await admin.GetAsync($"/api/entities/{entityId}").Json()).GetProperty("data").GetProperty("entity").GetProperty("email").GetString()!;
        // Two addresses replace the helper's: 9 State St in city 3 with the specialty, then 1
        // Broadway with none; the details list them in that order.
        var addresses = $"[{{\"city\":3,\"state\":1,\"county\":3,\"addressLine1\":\"9 State St\",\"specialtyIds\":[{specialty}]}},{{\"city\":1,\"state\":1,\"county\":1,\"addressLine1\":\"1 Broadway\",\"specialtyIds\":[]}}]";
        var (otherCategory, _) = await TallaNoFactory.AddCategoryAsync(admin, "Neuro");
        // The update also moves the entity to a second category, checked in the database, and
        // uploads a photo file.
        var update = TallaNoFactory.EntityForm(email, otherCategory, addresses, "Renamed");
        update.Add(new ByteArrayContent([137, 80, 78, 71]), "Photo", "logo.png");
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsync($"/api/entities/{entityId}", update)).StatusCode);
        var details = (await admin.GetAsync($"/api/entities/{entityId}").Json()).GetProperty("data");
        Assert.Equal("Renamed", details.GetProperty("entity").GetProperty("firstName").GetString());
        Assert.Equal(otherCategory, await factory.Db(db => Task.FromResult(db.UserEntities.Where(e => e.EntityId == entityId).Select(e => e.CategoryId).Single())));
        Assert.Equal("9 State St", details.GetProperty("entityAddresses")[0].GetProperty("addressLine1").GetString());

        // A service provider linked to both addresses, then to one: the removed link goes.
        var addressIds = details.GetProperty("entityAddresses").EnumerateArray().Select(a => a.GetProperty("id").GetInt64()).ToArray();
        // Builds a service-provider form linked to this entity, adding one address-and-specialty
        // JSON part for each address id given.
        MultipartFormDataContent Provider(string spEmail, params long[] links)
        {
            var form = new MultipartFormDataContent
            {
                { new StringContent("Sam"), "FirstName" }, { new StringContent(spEmail), "Email" }, { new StringContent("1"), "EntityType" }, { new StringContent(category.ToString()), "CategoryId" },
                { new StringContent("5550102"), "Phone" }, { new StringContent("+1"), "CountryCode" }, { new StringContent(entityId), "LinkEntityId" },
            };
            foreach (var link in links)
            {
                form.Add(new StringContent($"{{\"linkEntityAddressId\":{link},\"specialtyId\":[{specialty}]}}"), "LinkEntityAddressSpecialty");
            }
            return form;
        }
        var spEmail = $"sp{Guid.NewGuid():N}@example.test";
        // The provider is created linked to both addresses and then updated with only the first,
        // after which the database holds just that link.
        var providerId = (await admin.PostAsync("/api/entities", Provider(spEmail, addressIds)).Json()).GetProperty("data").GetProperty("userId").GetString();
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsync($"/api/entities/{providerId}", Provider(spEmail, addressIds[0]))).StatusCode);
        Assert.Equal([addressIds[0]], await factory.Db(db => Task.FromResult(db.SPLinkedEntityAddress.Where(l => l.ServiceProvider.EntityId == providerId).Select(l => l.EntityAddressId).ToList())));

        // The entity is updated again, without a new photo, while the provider is linked to it.
        var photo = details.GetProperty("entity").GetProperty("profileImage").GetString()!;
        var again = TallaNoFactory.EntityForm(email, category, addresses, "Renamed");
        again.Add(new StringContent(photo), "ProfileImage");
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsync($"/api/entities/{entityId}", again)).StatusCode);
        Assert.Equal(photo, (await admin.GetAsync($"/api/entities/{entityId}").Json()).GetProperty("data").GetProperty("entity").GetProperty("profileImage").GetString());

        // Patching with 2 raises inActiveCount to 1 and patching with 1 brings activeCount back to
        // 1; an unknown id is refused.
        Assert.Equal(HttpStatusCode.OK, (await admin.PatchAsync($"/api/entities/{entityId}/2", null)).StatusCode);
        Assert.Equal(1, (await admin.GetAsync("/api/entities/kpis/2").Json()).GetProperty("data").GetProperty("inActiveCount").GetInt32());
        Assert.Equal(HttpStatusCode.OK, (await admin.PatchAsync($"/api/entities/{entityId}/1", null)).StatusCode);
        Assert.Equal(1, (await admin.GetAsync("/api/entities/kpis/2").Json()).GetProperty("data").GetProperty("activeCount").GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PatchAsync($"/api/entities/{Guid.NewGuid()}/1", null)).StatusCode);

        // An active user's invite is not resent, as the title says. After the stored status is set
        // to 4 in the database, the invite is resent.
        Assert.Contains("Active", (await admin.PostAsync($"/api/entities/resend-invite?Email={email}", null).Json()).GetProperty("title").GetString());
        var invited = await factory.Db(db => Task.FromResult(db.Users.Single(u => u.Email == email)));
        // Attach makes the loaded user tracked, so setting Status marks it modified and
        // SaveChangesAsync writes it.
        await factory.Db(db => { db.Users.Attach(invited).Entity.Status = 4; return db.SaveChangesAsync(); });
        Assert.Contains("resent", (await admin.PostAsync($"/api/entities/resend-invite?Email={email}", null).Json()).GetProperty("title").GetString());

        // After the delete, this admin's table for entity type 2 is empty.
        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/entities/{entityId}")).StatusCode);
        Assert.Equal(0, Rows(await admin.GetAsync("/api/entities/all/table?entityType=2").Json()).GetArrayLength());
    }

    [Fact]
    public async Task Network_table_map_kpis_and_drop_downs_list_the_admins_entities_only()
    {
        var (admin, category, specialty, entityId, _) = await NetworkAsync();
        // A second entity in city 2 gives this admin two entities, while another admin reading the
        // first gets null data.
        await factory.AddEntityAsync(admin, category, specialty, city: 2);
        var (_, otherToken) = await factory.RegisterAsync();
        Assert.Equal(JsonValueKind.Null, (await factory.CreateClient(otherToken).GetAsync($"/api/entities/{entityId}").Json()).GetProperty("data").ValueKind);

        // pageSize=1 limits the rows to one while totalCount still counts both.
        var table = await admin.GetAsync("/api/entities/all/table?entityType=2&pageSize=1").Json();
        Assert.Equal(2, table.GetProperty("data").GetProperty("totalCount").GetInt32());
        Assert.Equal(1, Rows(table).GetArrayLength());
        Assert.Equal(2, (await admin.GetAsync("/api/entities/kpis/2").Json()).GetProperty("data").GetProperty("activeCount").GetInt32());

        // An empty filter puts both entities on the map, whose first addresses are in Manhattan
        // and Brooklyn; cityId 2 keeps only Brooklyn.
        var map = (await admin.PostAsJsonAsync("/api/entities/all/map", new { }).Json()).GetProperty("data");
        Assert.Equal(2, map.GetProperty("totalCount").GetInt32());
        var cities = map.GetProperty("data").EnumerateArray().Select(e => e.GetProperty("entityAddresses")[0].GetProperty("cityName").GetString()).Order();
        Assert.Equal(["Brooklyn", "Manhattan"], cities);
        var brooklyn = (await admin.PostAsJsonAsync("/api/entities/all/map", new { cityId = 2 }).Json()).GetProperty("data").GetProperty("data");
        Assert.Equal("Brooklyn", Assert.Single(brooklyn.EnumerateArray()).GetProperty("entityAddresses")[0].GetProperty("cityName").GetString());

        // The map KPIs and the drop-down both count the same two entities; the assigned
        // service-provider list is only checked to be an array.
        Assert.Equal(2, (await admin.GetAsync("/api/entities/map/kpis").Json()).GetProperty("data").GetProperty("entityKPis").GetProperty("activeEntities").GetInt32());
        Assert.Equal(2, (await admin.GetAsync("/api/entities/ddl/true").Json()).GetProperty("data").GetArrayLength());
        Assert.Equal(JsonValueKind.Array, (await admin.GetAsync("/api/entities/ddl/assigned/sp").Json()).GetProperty("data").ValueKind);
    }

    [Fact]
    public async Task Entity_notes_are_public_or_private_newest_first()
    {
        var (admin, _, _, entityId, _) = await NetworkAsync();
        // Two notes of type 1 and one of type 2 are added in this order.
        foreach (var (note, type) in new[] { ("first", 1), ("second", 1), ("secret", 2) })
        {
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/notes/entity", new { note, entityId, noteType = type })).StatusCode);
        }
        // A note for an unknown entity id is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("/api/notes/entity", new { note = "x", entityId = Guid.NewGuid().ToString() })).StatusCode);

        var publicNotes = (await admin.GetAsync($"/api/notes/entity/{entityId}/1").Json()).GetProperty("data").GetProperty("data");
        // The type-1 list is newest first, so second comes before first, and the type-2 list holds
        // only secret.
        Assert.Equal(["second", "first"], publicNotes.EnumerateArray().Select(n => n.GetProperty("note").GetString()));
        var privateNotes = (await admin.GetAsync($"/api/notes/entity/{entityId}/2").Json()).GetProperty("data").GetProperty("data");
        Assert.Equal("secret", Assert.Single(privateNotes.EnumerateArray()).GetProperty("note").GetString());

        var (_, otherToken) = await factory.RegisterAsync();
        // Another admin is refused when reading this entity's notes.
        Assert.Equal(HttpStatusCode.BadRequest, (await factory.CreateClient(otherToken).GetAsync($"/api/notes/entity/{entityId}/1")).StatusCode);
    }

    [Fact]
    public async Task Entity_materials_are_uploaded_read_through_signed_url_and_deleted()
    {
        var (admin, _, _, entityId, _) = await NetworkAsync();
        // Builds an upload with the file in the Material part and a fixed Description.
        MultipartFormDataContent Material(string name, byte[] content) => new() { { new ByteArrayContent(content), "Material", name }, { new StringContent("Brochure"), "Description" } };
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync($"/api/materials/entity/{entityId}", Material("brochure.pdf", [37, 80, 68, 70]))).StatusCode);
        // Refused uploads: an .exe name, a name with no extension, a file of 16 * 1024 * 1024 =
        // 16,777,216 zero bytes, an unknown entity, and an upload by another admin.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync($"/api/materials/entity/{entityId}", Material("run.exe", [1]))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync($"/api/materials/entity/{entityId}", Material("run", [1]))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync($"/api/materials/entity/{entityId}", Material("big.pdf", new byte[16 * 1024 * 1024]))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync($"/api/materials/entity/{Guid.NewGuid()}", Material("a.pdf", [1]))).StatusCode);
        var (_, otherToken) = await factory.RegisterAsync();
        Assert.Equal(HttpStatusCode.BadRequest, (await factory.CreateClient(otherToken).PostAsync($"/api/materials/entity/{entityId}", Material("a.pdf", [1]))).StatusCode);

        var material = (await admin.GetAsync($"/api/materials/entity/{entityId}").Json()).GetProperty("data").GetProperty("data")[0];
        var id = material.GetProperty("id").GetInt64();
        // The URL is fetched with a separate HttpClient and must return the four bytes uploaded.
        var url = (await admin.GetAsync($"/api/materials/google/entity/{entityId}/{id}").Json()).GetProperty("data").GetString()!;
        using var http = new HttpClient();
        Assert.Equal(new byte[] { 37, 80, 68, 70 }, await http.GetByteArrayAsync(url));

        // After the delete the URL answers 404, and asking for a new URL for the same id is
        // refused.
        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/materials/entity/{entityId}/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(url)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.GetAsync($"/api/materials/google/entity/{entityId}/{id}")).StatusCode);
    }
}
