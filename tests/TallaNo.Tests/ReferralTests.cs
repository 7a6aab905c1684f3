/*
 * End-to-end tests drive the referral flow over HTTP. Each test builds a fresh referral with
 * Scenarios.ReferAsync, then checks four things: API responses, rows read back through factory.Db,
 * captured e-mails and, in one test, a SignalR message. Scheduled Hangfire jobs are forced to run
 * with RunScheduled rather than waited for, and effects that land later, such as trail rows, are
 * polled with Scenarios.Eventually. Every test registers its own admin, entities and customer with
 * unique e-mails, so the single rows and counts of 1 asserted below rely on those new accounts
 * seeing only their own data.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Hangfire;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

using static TallaNo.Tests.ResponseExtensions;

namespace TallaNo.Tests;

/// <summary>
/// Tests in the "app" collection share one TallaNoFactory instance, and xUnit runs them one after
/// another rather than in parallel.
/// </summary>
[Collection("app")]
public class ReferralTests(TallaNoFactory factory)
{
    [Fact]
    public async Task Referral_reaches_customer_and_entity_by_email_and_is_listed_both_ways()
    {
        // The value 2 is cast to the customer's PreferredLanguage before the referral is posted,
        // and the customer mail is matched by the subject sent for that setting.
        var n = await factory.ReferAsync(language: 2);
        // "Needs ramp" is the customerNotes value ReferAsync posts, so it must reach the
        // customer's mail body.
        var toCustomer = await TallaNoFactory.WaitForMailAsync($"To: {n.CustomerEmail}", "Subject: Ha sido referido");
        Assert.Contains("Needs ramp", toCustomer);
        await TallaNoFactory.WaitForMailAsync("Subject: Nueva solicitud de referencia", "Rita Client");
        // Referring the same customer to the same entity a second time is refused with a problem
        // title containing "already referred".
        Assert.Contains("already referred", (await n.Admin.PostAsJsonAsync("/api/refers/entity-to-customer", new { customerId = n.Customer, entitiesIdAddress = new[] { new { id = n.EntityId } } }).Json()).GetProperty("title").GetString());
        // A customer id that does not exist gives 400 rather than creating a row.
        Assert.Equal(HttpStatusCode.BadRequest, (await n.Admin.PostAsJsonAsync("/api/refers/entity-to-customer", new { customerId = Guid.NewGuid(), entitiesIdAddress = new[] { new { id = n.EntityId } } })).StatusCode);

        // The outbound row carries the "notes" value ("Urgent") posted by ReferAsync, while
        // customerNotes went only to the customer mail.
        var outbound = await n.Admin.GetAsync("/api/refers/outbound?searchTerm=rita&filterBy=1").Json();
        Assert.Equal("Urgent", Assert.Single(Rows(outbound).EnumerateArray()).GetProperty("note").GetString());
        Assert.Equal("Pending", Rows(outbound)[0].GetProperty("status").GetString());
        // A search that matches nobody returns an empty rows array, not an error.
        Assert.Equal(0, Rows(await n.Admin.GetAsync("/api/refers/outbound?searchTerm=nobody&filterBy=1").Json()).GetArrayLength());
        // The entity's inbound list holds the same row, with the id ReferAsync read from the
        // database.
        var inbound = Rows(await n.Entity.GetAsync("/api/refers/inbound").Json());
        Assert.Equal(n.ReferralId, Assert.Single(inbound.EnumerateArray()).GetProperty("id").GetInt64());
        Assert.Equal(1, (await n.Entity.GetAsync("/api/refers/inbound/kpis").Json()).GetProperty("data").GetProperty("pendingReferrals").GetInt32());
        Assert.Equal(1, (await n.Admin.GetAsync("/api/refers/outbound/kpis").Json()).GetProperty("data").GetProperty("totalCount").GetInt32());
        Assert.Contains((await n.Admin.GetAsync("/api/refers/all/status").Json()).GetProperty("data").EnumerateArray(), s => s.GetProperty("name").GetString() == "ServiceCompleted");
        Assert.Contains((await n.Entity.GetAsync("/api/notifications").Json()).GetProperty("data").GetProperty("data").EnumerateArray(), x => x.GetProperty("message").GetString()!.Contains("referred you customer"));

        // The entity refers a customer to its organisation: the e-mails name the organisation.
        var adminId = await factory.Db(db => db.Users.Where(u => u.Email == n.AdminEmail).Select(u => u.Id).SingleAsync());
        var ownEmail = $"own{Guid.NewGuid():N}@example.test";
        var own = await TallaNoFactory.AddCustomerAsync(n.Admin, ownEmail, firstName: "Olga");
        // An empty entitiesIdAddress plus an adminId list sends the referral to the admin user
        // instead of to entities.
        Assert.Equal(HttpStatusCode.OK, (await n.Entity.PostAsJsonAsync("/api/refers/entity-to-customer", new { customerId = own, adminId = new[] { adminId }, entitiesIdAddress = Array.Empty<object>() })).StatusCode);
        Assert.Contains("<strong>Acme Care", await TallaNoFactory.WaitForMailAsync($"To: {ownEmail}", "Olga Client"));
        await TallaNoFactory.WaitForMailAsync($"To: {n.AdminEmail}", "Hello Acme Care");
    }

    [Fact]
    public async Task Status_changes_write_trails_notify_the_referrer_live_and_completion_sends_the_survey()
    {
        var n = await factory.ReferAsync();
        // The hub is connected with the admin's token before any status change, so the live
        // message to the referrer cannot be missed. "await using" disposes the connection at the
        // end of the test.
        await using var hub = await factory.ConnectHubAsync(n.AdminToken);
        var changed = new TaskCompletionSource<bool>();
        // TrySetResult keeps later OnChangeRequestStatus messages from throwing once the first one
        // has completed the task.
        hub.On<bool>("OnChangeRequestStatus", c => changed.TrySetResult(c));

        // The referral id goes in both the URL and the body, and boundType is always 1. id
        // defaults to the test's referral, so Change(6, 999999) targets a row that does not exist.
        async Task<HttpResponseMessage> Change(int status, long? id = null) =>
            await n.Entity.PatchAsJsonAsync($"/api/refers/changeStatus/{id ?? n.ReferralId}", new { id = id ?? n.ReferralId, status, boundType = 1 });
        await n.Admin.PostAsJsonAsync("/api/notes/customer", new { note = "Prefers mornings", customerId = n.Customer, noteType = 1 });
        Assert.Equal(HttpStatusCode.OK, (await Change(1)).StatusCode);
        // After status 1, the note the admin wrote shows up under a customer record whose UserId
        // is the entity, so accepting carries the customer's notes over to the entity.
        Assert.Equal(["Prefers mornings"], await factory.Db(db => db.Notes.Where(x => x.Customer!.UserId == n.EntityId).Select(x => x.Note).ToListAsync()));
        // WaitAsync throws a TimeoutException if no hub message arrives within 10 seconds.
        Assert.True(await changed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // Sending status 1 again is refused, and the error text names the status the referral
        // already holds.
        Assert.Contains("already Accepted", (await (await Change(1)).Json()).GetProperty("errors").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await Change(0)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Change(6, 999999)).StatusCode);
        // Statuses 6, 8 and 10 are each accepted in this order, one after another.
        foreach (var status in new[] { 6, 8, 10 })
        {
            Assert.Equal(HttpStatusCode.OK, (await Change(status)).StatusCode);
        }
        var kpis = (await n.Entity.GetAsync("/api/refers/inbound/kpis").Json()).GetProperty("data");
        Assert.Equal(1, kpis.GetProperty("serviceCompleted").GetInt32());
        // One completed referral out of one gives 100.
        Assert.Equal(100, kpis.GetProperty("serviceCompletedPercentage").GetDouble());
        // The row is backdated 73 hours. The listing below must still report status 10, so reading
        // inbound does not alter a completed referral older than 72 hours.
        await factory.Db(db => db.InOutBounds.Where(r => r.Id == n.ReferralId).ExecuteUpdateAsync(r => r.SetProperty(x => x.Created_at, DateTime.UtcNow.AddHours(-73))));
        Assert.Equal(10, Rows(await n.Entity.GetAsync("/api/refers/inbound").Json())[0].GetProperty("status").GetInt32());

        // Trail rows are written asynchronously, so the list is polled until at least 9 entries
        // exist (up to about 10 seconds).
        await Scenarios.Eventually(async () => (await n.Admin.GetAsync($"/api/trail/{n.Customer}?pageSize=50").Json()).GetProperty("data").GetProperty("data").GetArrayLength() >= 9);
        var trail = (await n.Admin.GetAsync($"/api/trail/{n.Customer}?pageSize=50").Json()).GetProperty("data").GetProperty("data").EnumerateArray().Select(t => t.GetProperty("title").GetString()).ToList();
        Assert.Contains("Customer Referred", trail);
        Assert.Contains("Service Completed", trail);
        // The trail lists newest first, so the last "Service…" title is the oldest one, written by
        // the acceptance.
        Assert.Equal("Service Accepted", trail.Last(t => t!.StartsWith("Service")));
        Assert.Contains((await n.Admin.GetAsync("/api/notifications").Json()).GetProperty("data").GetProperty("data").EnumerateArray(), x => x.GetProperty("message").GetString() == "Refer has been ServiceCompleted successfully");

        // This runs the completion job scheduled with this referral's id now, instead of waiting
        // until it is due.
        factory.RunScheduled("SendReferCompleteEmail", n.ReferralId.ToString());
        var survey = await TallaNoFactory.WaitForMailAsync($"To: {n.CustomerEmail}", "Subject: How was your service?");
        Assert.Contains("/customer-survey?token=", survey);
    }

    [Fact]
    public async Task Visits_and_appointments_join_the_timeline_in_the_callers_timezone()
    {
        var n = await factory.ReferAsync();
        // The date-times are sent without an offset.
        var visit = await n.Entity.PostAsJsonAsync("/api/visit", new { customerId = n.Customer, visitDateTime = "2026-12-11T10:00:00", notes = "First visit", referId = n.ReferralId });
        Assert.Equal(HttpStatusCode.OK, visit.StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await n.Entity.PostAsJsonAsync("/api/appointment", new { customerId = n.Customer, appointmentDateTime = "2026-12-12T10:00:00", referId = n.ReferralId })).StatusCode);
        // An unknown referId is refused for both visits and appointments, and the counts below
        // show neither refused post was stored.
        Assert.Equal(HttpStatusCode.BadRequest, (await n.Entity.PostAsJsonAsync("/api/visit", new { customerId = n.Customer, visitDateTime = "2026-12-11T10:00:00", referId = 999999 })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await n.Entity.PostAsJsonAsync("/api/appointment", new { customerId = n.Customer, appointmentDateTime = "2026-12-12T10:00:00", referId = 999999 })).StatusCode);
        Assert.Equal(1, await factory.Db(db => db.Appointments.CountAsync(a => a.CustomerId == n.Customer)));
        Assert.Equal(1, await factory.Db(db => db.Visits.CountAsync(v => v.CustomerId == n.Customer)));

        // Saving settings returns a new token in "data". A client built from that token reads
        // times in the chosen zone and formats.
        var settings = await n.Admin.PostAsJsonAsync("/api/settings", new { timezone = "(UTC+13:00) Samoa", dateFormat = "yyyy-MM-dd", timeFormat = "HH:mm" });
        var admin = factory.CreateClient((await settings.Json()).GetProperty("data").GetString()!);
        // The referral, visit and appointment leave at least three trail rows, so a page size of 2
        // reports hasNext.
        var page = (await admin.GetAsync($"/api/trail/{n.Customer}?pageSize=2").Json()).GetProperty("data");
        Assert.True(page.GetProperty("hasNext").GetBoolean());
        var latest = page.GetProperty("data").EnumerateArray().ToList();
        Assert.Equal(["Scheduled Appointment", "Customer Visited"], latest.Select(t => t.GetProperty("title").GetString()));
        var created = await factory.Db(db => db.Trails.Where(t => t.CustomerId == n.Customer && t.Title == "Customer Visited").Select(t => t.Created_at).SingleAsync());
        // The stored UTC time is shown at UTC+13 ("Pacific/Apia") in the chosen formats. For
        // example, 20:00 UTC is shown as 09:00 the next day.
        Assert.Equal(TimeZoneInfo.ConvertTimeFromUtc(created, TimeZoneInfo.FindSystemTimeZoneById("Pacific/Apia")).ToString("yyyy-MM-dd HH:mm"), latest[1].GetProperty("created_at").GetString());
        // The empty Guid as customer id is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.GetAsync($"/api/trail/{Guid.Empty}")).StatusCode);
    }

    [Fact]
    public async Task Defined_path_referral_is_assigned_escalated_reinitiated_and_shown_publicly()
    {
        // With two entities and pathType 1, the rows ordered by PathOrder hold statuses 3 and 13:
        // only the first stop on the path differs.
        var n = await factory.ReferAsync(entities: 2, pathType: 1);
        var statuses = await factory.Db(db => db.InOutBounds.Where(r => r.GroupId == n.GroupId).OrderBy(r => r.PathOrder).Select(r => r.Status).ToListAsync());
        Assert.Equal([3, 13], statuses);

        // A two-byte file is uploaded as material for the referred entity, to be found on the
        // public page.
        await n.Admin.PostAsync($"/api/materials/entity/{n.EntityId}", new MultipartFormDataContent { { new ByteArrayContent([4, 2]), "Material", "leaflet.pdf" } });
        // This client carries no token, so the public endpoints are checked without sign-in.
        var anonymous = factory.CreateClient();
        var page = (await anonymous.GetAsync($"/api/public/referral/{n.GroupId}").Json()).GetProperty("data");
        // Single() over the materials of every entity on the page proves the upload is the only
        // material listed.
        var link = page.EnumerateArray().SelectMany(e => e.GetProperty("materials").EnumerateArray()).Single().GetProperty("link").GetString()!;
        // A separate HttpClient fetches the link, so the link must work as an absolute URL on its
        // own.
        using var http = new HttpClient();
        Assert.Equal(new byte[] { 4, 2 }, await http.GetByteArrayAsync(link));
        Assert.Equal(HttpStatusCode.OK, (await anonymous.GetAsync($"/api/public/referral/proceed/{n.GroupId}/{n.EntityId}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await anonymous.GetAsync($"/api/public/referral/{Guid.Empty}")).StatusCode);

        // This picks another UserEntities row belonging to the admin's user, one that is not the
        // referred entity, as the new assignee.
        var other = await factory.Db(db => db.UserEntities.Where(e => e.UserId != n.EntityId && e.EntityId != n.EntityId && e.User!.Email == n.AdminEmail).Select(e => e.Id).FirstAsync());
        Assert.Equal(HttpStatusCode.OK, (await n.Entity.PatchAsJsonAsync("/api/refers/assign/sp", new { id = n.ReferralId, linkEntityId = other })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await n.Entity.PatchAsJsonAsync("/api/refers/assign/sp", new { id = n.ReferralId, linkEntityId = 999999 })).StatusCode);
        // A freshly registered user with no link to the referral may not change its status.
        var (_, strangerToken) = await factory.RegisterAsync();
        Assert.Equal(HttpStatusCode.BadRequest, (await factory.CreateClient(strangerToken).PatchAsJsonAsync($"/api/refers/changeStatus/{n.ReferralId}", new { id = n.ReferralId, status = 6, boundType = 1 })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await n.Entity.PatchAsJsonAsync($"/api/refers/changeStatus/{n.ReferralId}", new { id = n.ReferralId, status = 4, boundType = 1 })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await n.Admin.PatchAsJsonAsync($"/api/refers/changeStatus/{n.ReferralId}", new { id = n.ReferralId, status = 6, boundType = 2 })).StatusCode);

        // Every row in the group is reset to status 3 and backdated past 72 hours, so the expiry
        // job treats the request as overdue.
        await factory.Db(db => db.InOutBounds.Where(r => r.GroupId == n.GroupId).ExecuteUpdateAsync(r => r.SetProperty(x => x.Status, 3).SetProperty(x => x.Created_at, DateTime.UtcNow.AddHours(-73))));
        factory.RunScheduled("ExpiredReferralRequestExceed72Hours", n.ReferralId.ToString());
        // The job runs on the Hangfire server, so the row is polled until it reaches status 16;
        // the customer's IsReferred flag is then false.
        await Scenarios.Eventually(() => factory.Db(db => db.InOutBounds.AnyAsync(r => r.Id == n.ReferralId && r.Status == 16)));
        Assert.False(await factory.Db(db => db.Customers.Where(c => c.Id == n.Customer).Select(c => c.IsReferred).SingleAsync()));

        Assert.Equal(HttpStatusCode.OK, (await n.Admin.GetAsync($"/api/refers/reinitiate?referralGroupId={n.GroupId}")).StatusCode);
        // Reinitiating creates a new group for the same customer, so this customer's rows span two
        // distinct GroupIds.
        Assert.Equal(2, await factory.Db(db => db.InOutBounds.Select(r => r.GroupId).Distinct().CountAsync(g => db.InOutBounds.Any(r => r.GroupId == g && r.CustomerId == n.Customer))));
    }

    [Fact]
    public async Task Multiple_path_referral_opens_its_first_request_after_a_day()
    {
        var n = await factory.ReferAsync(entities: 2, pathType: 2);
        // With pathType 2, both rows start at status 13, and the outbound KPIs count them as two
        // pending connections.
        Assert.Equal([13, 13], await factory.Db(db => db.InOutBounds.Where(r => r.GroupId == n.GroupId).Select(r => r.Status).ToListAsync()));
        Assert.Equal(2, (await n.Admin.GetAsync("/api/refers/outbound/kpis").Json()).GetProperty("data").GetProperty("pendingConnection").GetInt32());
        // Each target entity's user must get its own request mail, found through ReferToId.
        foreach (var email in await factory.Db(db => db.InOutBounds.Where(r => r.GroupId == n.GroupId).Select(r => db.Users.Single(u => u.Id == r.ReferToId).Email).ToListAsync()))
        {
            await TallaNoFactory.WaitForMailAsync($"To: {email}", "Subject: New referral request");
        }
        // This job is keyed by the group id rather than a referral id; afterwards at least one row
        // of the group moves to status 3.
        factory.RunScheduled("SendFirstReferralRequestExceed24Hours", n.GroupId.ToString());
        await Scenarios.Eventually(() => factory.Db(db => db.InOutBounds.AnyAsync(r => r.GroupId == n.GroupId && r.Status == 3)));
    }
}
