/*
 * Builds the shared starting state for the referral and report tests and offers two helpers for
 * work that finishes later. ReferAsync registers an admin, adds a "Therapy" category, one or more
 * entities and a customer, posts a referral and returns the clients and ids as a Network.
 * RunScheduled pulls matching Hangfire jobs forward, and Eventually polls a condition for about
 * ten seconds.
 */
using System.Net;
using System.Net.Http.Json;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace TallaNo.Tests;

/// <summary>A referral made over HTTP, as the referral and survey tests start from, and the scheduled jobs it leaves.</summary>
public static class Scenarios
{
    /// <summary>
    /// The Entity client, EntityId and EntityToken belong to the first target added. ReferralId and
    /// GroupId come from the row with the lowest PathOrder.
    /// </summary>
    public record Network(HttpClient Admin, string AdminEmail, string AdminToken, HttpClient Entity, string EntityId, string EntityToken, Guid Customer, string CustomerEmail, long ReferralId, Guid GroupId);

    /// <summary>Runs now the jobs the program scheduled for later with <paramref name="argument"/>, as Hangfire would when they are due.</summary>
    public static void RunScheduled(this TallaNoFactory factory, string method, string argument)
    {
        var client = factory.Services.GetRequiredService<IBackgroundJobClient>();
        // Only the first 1000 scheduled jobs are scanned. A job matches when its method name is
        // equal and any argument's ToString equals the argument; if nothing matches, nothing runs.
        foreach (var job in factory.Services.GetRequiredService<JobStorage>().GetMonitoringApi().ScheduledJobs(0, 1000)
                     .Where(j => j.Value.Job.Method.Name == method && j.Value.Job.Args.Any(a => a?.ToString() == argument)))
        {
            // Requeue moves the scheduled job to the enqueued state, so a Hangfire server picks it
            // up without waiting for its due time.
            client.Requeue(job.Key);
        }
    }

    public static async Task Eventually(Func<Task<bool>> condition)
    {
        // The condition is tried up to 50 times, 200 ms apart (about 10 seconds), then checked
        // once more in the assertion.
        for (var i = 0; i < 50 && !await condition(); i++)
        {
            await Task.Delay(200);
        }
        Assert.True(await condition());
    }

    public static async Task<Network> ReferAsync(this TallaNoFactory factory, int language = 1, int entities = 1, int pathType = 0)
    {
        var (adminEmail, token) = await factory.RegisterAsync();
        var admin = factory.CreateClient(token);
        var (category, specialty) = await TallaNoFactory.AddCategoryAsync(admin, "Therapy");
        var added = new List<(string Id, string Token)>();
        for (var i = 1; i <= entities; i++)
        {
            // Each entity gets a different city index, 1 to the entities count.
            var (id, _, entityToken) = await factory.AddEntityAsync(admin, category, specialty, city: i);
            added.Add((id, entityToken));
        }
        var customerEmail = $"client{Guid.NewGuid():N}@example.test";
        var customer = await TallaNoFactory.AddCustomerAsync(admin, customerEmail, firstName: "Rita");
        // Language and service industry are set directly in the database before the referral is
        // posted, so the referral is made with these values.
        await factory.Db(db => db.Customers.Where(c => c.Id == customer).ExecuteUpdateAsync(c => c.SetProperty(x => x.PreferredLanguage, (Models.Utility.Constants.PreferredLanguage)language).SetProperty(x => x.ServiceIndustryId, category)));
        // pathOrder follows the order the entities were added, starting at 0.
        var targets = added.Select((e, i) => new { id = e.Id, pathOrder = i }).ToArray();
        var refer = await admin.PostAsJsonAsync("/api/refers/entity-to-customer", new { customerId = customer, entitiesIdAddress = targets, customerNotes = "Needs ramp", notes = "Urgent", pathType });
        Assert.Equal(HttpStatusCode.OK, refer.StatusCode);
        var row = await factory.Db(db => db.InOutBounds.Where(r => r.CustomerId == customer).OrderBy(r => r.PathOrder).FirstAsync());
        return new Network(admin, adminEmail, token, factory.CreateClient(added[0].Token), added[0].Id, added[0].Token, customer, customerEmail, row.Id, row.GroupId);
    }
}
