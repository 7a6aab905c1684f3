/*
 * Integration tests for customers cover adding, updating, listing, deleting and auditing them.
 * They also define custom fields, store their values for customers and entities, and keep notes
 * and uploaded materials per customer. Each test registers its own admin and adds customers
 * through the factory helper, then checks responses. Where the API does not show a result, the
 * test reads the database through factory.Db. Other registered users show that one admin's
 * customers, notes and materials are out of their reach.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace TallaNo.Tests;

[Collection("app")]
public class CustomerTests(TallaNoFactory factory)
{
    /// <summary>
    /// A GUID in N format, 32 hex digits without hyphens, makes each address unique across tests
    /// that share one app.
    /// </summary>
    private static string Email() => $"client{Guid.NewGuid():N}@example.test";

    [Fact]
    public async Task Customers_are_added_updated_listed_and_deleted_with_an_audit_trail()
    {
        var (_, token) = await factory.RegisterAsync();
        var admin = factory.CreateClient(token);
        var (_, specialty) = await TallaNoFactory.AddCategoryAsync(admin, "Podiatry");
        // The first customer is linked to one specialty and the second gets the first name Dan;
        // the detail check below expects Cora as the helper's default first name.
        var id = await TallaNoFactory.AddCustomerAsync(admin, Email(), specialty);
        await TallaNoFactory.AddCustomerAsync(admin, Email(), firstName: "Dan");

        var detail = (await admin.GetAsync($"/api/customers/{id}").Json()).GetProperty("data");
        Assert.Equal("Cora", detail.GetProperty("firstName").GetString());
        // Db runs a query on the app's database directly, here counting the customer's specialty
        // rows, which must number exactly one.
        Assert.Equal(1, await factory.Db(db => Task.FromResult(db.EntitySpecialties.Count(s => s.CustomerId == id))));

        // The update goes as multipart form data, one named field per property, changing the last
        // name to Renamed and setting an inquiry date in 2026.
        var update = new MultipartFormDataContent
        {
            { new StringContent("Cora"), "FirstName" }, { new StringContent("Renamed"), "LastName" }, { new StringContent("1990-04-01"), "DOB" },
            { new StringContent("5550142"), "Phone" }, { new StringContent("1"), "CountryCode" }, { new StringContent("5550143"), "Phone2" }, { new StringContent(Email()), "Email" }, { new StringContent("4 Oak St"), "AddressLine1" },
            { new StringContent("2026-01-15T12:00:00Z"), "InquiryDate" },
        };
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsync($"/api/customers/{id}", update)).StatusCode);
        Assert.Equal("Renamed", (await admin.GetAsync($"/api/customers/{id}").Json()).GetProperty("data").GetProperty("lastName").GetString());
        // The audit trail holds exactly one entry for this update, and the admin's notifications
        // include one naming Cora Renamed.
        var audit = (await admin.GetAsync($"/api/trail/audit/{id}").Json()).GetProperty("data");
        Assert.Equal("Customer profile has updated", Assert.Single(audit.GetProperty("data").EnumerateArray()).GetProperty("title").GetString());
        Assert.Contains((await admin.GetAsync("/api/notifications").Json()).GetProperty("data").GetProperty("data").EnumerateArray(), n => n.GetProperty("message").GetString()!.Contains("Cora Renamed"));
        // An otherwise valid update for a random GUID is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsync($"/api/customers/{Guid.NewGuid()}", new MultipartFormDataContent { { new StringContent("X"), "FirstName" }, { new StringContent("Y"), "LastName" }, { new StringContent("1990-01-01"), "DOB" }, { new StringContent("1"), "Phone" }, { new StringContent("1"), "CountryCode" }, { new StringContent(Email()), "Email" }, { new StringContent("a"), "AddressLine1" } })).StatusCode);

        // The search dan matches only the customer named Dan, not Cora.
        var list = (await admin.GetAsync("/api/customers/all?searchTerm=dan").Json()).GetProperty("data");
        Assert.Equal("Dan", Assert.Single(list.GetProperty("data").EnumerateArray()).GetProperty("firstName").GetString());
        var table = (await admin.GetAsync("/api/customers/table/all").Json()).GetProperty("data");
        // This admin has two customers, so totalCount is 2 although other tests add customers to
        // the same app.
        Assert.Equal(2, table.GetProperty("totalCount").GetInt32());
        // Columns map display labels to row keys, so the Inquiry Date value is found through its
        // key and must contain the year sent in the update.
        var inquiryDate = table.GetProperty("data").GetProperty("columns").EnumerateArray().Single(c => c.GetProperty("label").GetString() == "Inquiry Date").GetProperty("key").GetString()!;
        Assert.Contains("2026", table.GetProperty("data").GetProperty("data").EnumerateArray().Single(r => r.GetProperty("id").GetGuid() == id).GetProperty(inquiryDate).GetString());
        Assert.Equal(JsonValueKind.Object, (await admin.GetAsync("/api/customers/kpis").Json()).GetProperty("data").ValueKind);
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync($"/api/customers/surveys?customerId={id}&surveyType=1")).StatusCode);
        var stranger = factory.CreateClient((await factory.RegisterAsync()).Token);
        // Another user reading this customer gets a null data value rather than an error status.
        Assert.Equal(JsonValueKind.Null, (await stranger.GetAsync($"/api/customers/{id}").Json()).GetProperty("data").ValueKind);

        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/customers/{id}")).StatusCode);
        // A second delete of the same id is refused, and the table count drops from 2 to 1.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.DeleteAsync($"/api/customers/{id}")).StatusCode);
        Assert.Equal(1, (await admin.GetAsync("/api/customers/table/all").Json()).GetProperty("data").GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task Custom_fields_are_defined_valued_shown_in_the_table_and_deleted()
    {
        var (_, token) = await factory.RegisterAsync();
        var admin = factory.CreateClient(token);
        var customer = await TallaNoFactory.AddCustomerAsync(admin, Email());
        // Field names must be unique within a target type, so the repeated Insurer is refused.
        // Beds goes to target type 1, which the entity endpoints below use.
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/customField/new", new { name = "Insurer", type = "text", targetType = 2 })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("/api/customField/new", new { name = "Insurer", type = "text", targetType = 2 })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/customField/new", new { name = "Beds", type = "number", targetType = 1 })).StatusCode);
        // Insurer is the only field for target type 2, so it sits at index 0.
        var field = (await admin.GetAsync("/api/customField/all/2").Json()).GetProperty("data")[0];
        var fieldId = field.GetProperty("id").GetInt64();

        // The field is renamed Insurance and made required, then activated with order number 1
        // before values are stored.
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync($"/api/customField/update/{fieldId}", new { name = "Insurance", targetType = 2, isRequired = true })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PatchAsJsonAsync("/api/customField/make_active", new { targetType = 2, customFields = new[] { new { id = fieldId, orderNo = 1 } } })).StatusCode);
        // POST stores the customer's value and PUT replaces it, so the read-back must contain Blue
        // Shield.
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync($"/api/customField/customer/{customer}", new { customFieldsInputs = new[] { new { customFieldsId = fieldId, value = "Acme Mutual" } } })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync($"/api/customField/customer/{customer}", new { customFieldsInputs = new[] { new { customFieldsId = fieldId, value = "Blue Shield" } } })).StatusCode);
        Assert.Contains("Blue Shield", await admin.GetStringAsync($"/api/customField/customer/{customer}"));

        var (category, specialty) = await TallaNoFactory.AddCategoryAsync(admin, "Rehab");
        var (entityId, _, _) = await factory.AddEntityAsync(admin, category, specialty);
        var beds = (await admin.GetAsync("/api/customField/all/1").Json()).GetProperty("data")[0].GetProperty("id").GetInt64();
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync($"/api/customField/entity/{entityId}", new { customFieldsInputs = new[] { new { customFieldsId = beds, value = "12" } } })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync($"/api/customField/entity/{entityId}", new { customFieldsInputs = new[] { new { customFieldsId = beds, value = "14" } } })).StatusCode);
        // The number field's value comes back quoted, so it is held as a string.
        Assert.Contains("\"14\"", await admin.GetStringAsync($"/api/customField/entity/{entityId}"));

        // The display-field list for target type 2 offers Insurance, and saving it as active puts
        // its value into the customers table.
        var display = (await admin.GetAsync("/api/customField/display-fields/2").Json()).GetProperty("data");
        Assert.Contains(display.EnumerateArray(), d => d.GetProperty("name").GetString() == "Insurance");
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/customField/display-fields/2", new[] { new { id = fieldId, name = "Insurance", isActive = true, orderNo = 1 } })).StatusCode);
        Assert.Contains("Blue Shield", await admin.GetStringAsync("/api/customers/table/all"));

        // Deleting a field that still has values reports statusCode 409 in the body. With
        // forcefully=true the delete goes through and leaves no fields for target type 2.
        Assert.Equal(409, (await admin.DeleteAsync($"/api/customField/{fieldId}").Json()).GetProperty("statusCode").GetInt32());
        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/customField/{fieldId}?forcefully=true")).StatusCode);
        Assert.Equal(0, (await admin.GetAsync("/api/customField/all/2").Json()).GetProperty("data").GetArrayLength());
    }

    [Fact]
    public async Task Customer_notes_and_materials_are_kept_per_customer()
    {
        var (_, token) = await factory.RegisterAsync();
        var admin = factory.CreateClient(token);
        var customer = await TallaNoFactory.AddCustomerAsync(admin, Email());
        // Notes of type 1 and type 2 are listed apart, so the type-1 list holds only Prefers
        // mornings.
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/notes/customer", new { note = "Prefers mornings", customerId = customer, noteType = 1 })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/notes/customer", new { note = "Allergic", customerId = customer, noteType = 2 })).StatusCode);
        var notes = (await admin.GetAsync($"/api/notes/customer/{customer}/1").Json()).GetProperty("data").GetProperty("data");
        Assert.Equal("Prefers mornings", Assert.Single(notes.EnumerateArray()).GetProperty("note").GetString());
        var (_, otherToken) = await factory.RegisterAsync();
        // A different admin cannot add a note to this customer.
        Assert.Equal(HttpStatusCode.BadRequest, (await factory.CreateClient(otherToken).PostAsJsonAsync("/api/notes/customer", new { note = "x", customerId = customer })).StatusCode);

        // The file goes in the Material part with a file name. The second upload differs only by
        // its .exe name and is refused.
        var form = new MultipartFormDataContent { { new ByteArrayContent([7, 7, 7]), "Material", "intake.pdf" } };
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync($"/api/materials/customer/{customer}", form)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync($"/api/materials/customer/{customer}", new MultipartFormDataContent { { new ByteArrayContent([1]), "Material", "x.exe" } })).StatusCode);
        var material = (await admin.GetAsync($"/api/materials/customer/{customer}").Json()).GetProperty("data").GetProperty("data")[0].GetProperty("id").GetInt64();
        // The endpoint returns a URL to the stored file. It is fetched with a separate HttpClient
        // that sends no token and must return the three bytes uploaded.
        var url = (await admin.GetAsync($"/api/materials/google/customer/{customer}/{material}").Json()).GetProperty("data").GetString()!;
        using var http = new HttpClient();
        Assert.Equal(new byte[] { 7, 7, 7 }, await http.GetByteArrayAsync(url));
        // Once the material is deleted, the same URL answers 404.
        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/materials/customer/{customer}/{material}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(url)).StatusCode);
    }
}
