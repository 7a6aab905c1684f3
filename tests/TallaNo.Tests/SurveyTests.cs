/*
 * Drives customer surveys through the API and the background jobs. Survey definitions are managed
 * next to the defaults, a customer answers with the token from the completion e-mail, and reminder
 * mails follow the tracker's due time until the survey is answered. CompleteAsync moves a referral
 * to completion and pulls the survey token out of the resulting mail. TriggerReminders fires the
 * Hangfire recurring job and waits until that run has succeeded, so the checks after it see its
 * effects. Mail is read from the shared mail folder and filtered by the customer's unique address.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Hangfire;
using Hangfire.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace TallaNo.Tests;

[Collection("app")]
public class SurveyTests(TallaNoFactory factory)
{
    /// <summary>
    /// One five-star answer set: the reviews value of 5 is what the KPI check later counts as a
    /// five-star review.
    /// </summary>
    private static readonly object Answers = new[]
    {
        new { reviews = 5, surveyType = 1, feedback = "Great", questions = new[] { new { title = "Your visit", quesAns = new[] { new { question = "Was the provider helpful?", answer = "Very helpful" } } } } },
    };

    /// <summary>Completes the referral as its entity does and returns the survey token of the e-mail that follows.</summary>
    private async Task<string> CompleteAsync(Scenarios.Network n)
    {
        // The referral is moved through status 1 and then status 10 in that order, each as a
        // separate PATCH from the entity's client, and each must return 200.
        foreach (var status in new[] { 1, 10 })
        {
            Assert.Equal(HttpStatusCode.OK, (await n.Entity.PatchAsJsonAsync($"/api/refers/changeStatus/{n.ReferralId}", new { id = n.ReferralId, status, boundType = 1 })).StatusCode);
        }
        // The completion mail is looked for only after RunScheduled is called for
        // SendReferCompleteEmail with the referral id.
        factory.RunScheduled("SendReferCompleteEmail", n.ReferralId.ToString());
        var mail = await TallaNoFactory.WaitForMailAsync($"To: {n.CustomerEmail}", "Subject: How was your service?");
        return TallaNoFactory.LinkToken(mail, "/customer-survey");
    }

    private async Task TriggerReminders()
    {
        var storage = factory.Services.GetRequiredService<JobStorage>();
        // Trigger only enqueues a run; the job itself executes on the Hangfire server in the
        // background.
        factory.Services.GetRequiredService<IRecurringJobManager>().Trigger("survey-reminders");
        using var connection = storage.GetConnection();
        // The recurring job's LastJobId is the run just enqueued. Polling its state until
        // Succeeded makes the caller wait for that run to finish. GetStateData can return null
        // before any state is stored, hence the null-conditional.
        var jobId = connection.GetRecurringJobs().Single(j => j.Id == "survey-reminders").LastJobId;
        await Scenarios.Eventually(() => Task.FromResult(connection.GetStateData(jobId)?.Name == "Succeeded"));
    }

    /// <summary>
    /// Counts stored messages to one address whose text contains the subject, so a test can check
    /// that no extra mail went out.
    /// </summary>
    private static int Mails(string to, string subject) =>
        Directory.GetFiles(TallaNoFactory.MailFolder, "*.eml").Select(File.ReadAllText).Count(m => m.Contains($"To: {to}") && m.Contains(subject));

    [Fact]
    public async Task Survey_definitions_are_added_updated_listed_and_deleted_beside_the_defaults()
    {
        var (_, token) = await factory.RegisterAsync();
        var admin = factory.CreateClient(token);
        // Polls until the admin's list of type-1 surveys is non-empty before counting, since the
        // list can be empty just after registration.
        await Scenarios.Eventually(async () => (await admin.GetAsync("/api/survey/all?surveyType=1").Json()).GetProperty("data").GetArrayLength() > 0);
        var defaults = (await admin.GetAsync("/api/survey/all?surveyType=1").Json()).GetProperty("data").GetArrayLength();

        var survey = new { title = "Follow-up", surveyType = 1, questions = new[] { new { questionType = 2, question = "How did we do?", answerOptions = new[] { "Good", "Bad" } } } };
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/survey", survey)).StatusCode);
        var added = (await admin.GetAsync("/api/survey/all?surveyType=1").Json()).GetProperty("data").EnumerateArray().Single(s => s.GetProperty("title").GetString() == "Follow-up");
        var id = added.GetProperty("id").GetInt64();
        Assert.Equal(defaults + 1, (await admin.GetAsync("/api/survey/all?surveyType=1").Json()).GetProperty("data").GetArrayLength());

        // The with expression copies the anonymous survey with only the title changed, so the
        // update sends the same questions.
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync($"/api/survey/{id}", survey with { title = "Check-in" })).StatusCode);
        Assert.Equal("Check-in", (await admin.GetAsync($"/api/survey/{id}").Json()).GetProperty("data").GetProperty("title").GetString());
        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/survey/{id}")).StatusCode);
        Assert.Equal(defaults, (await admin.GetAsync("/api/survey/all?surveyType=1").Json()).GetProperty("data").GetArrayLength());
    }

    [Fact]
    public async Task Customer_answers_with_the_emailed_token_and_the_admin_reads_them_back()
    {
        var n = await factory.ReferAsync();
        var token = await CompleteAsync(n);
        var anonymous = factory.CreateClient();
        // The anonymous client passes the mailed token as a query parameter, escaped so it
        // survives as a query value.
        Assert.NotEqual(0, (await anonymous.GetAsync($"/api/survey/all?surveyType=1&token={Uri.EscapeDataString(token)}").Json()).GetProperty("data").GetArrayLength());
        // A made-up token is rejected with 400 before the real one is accepted.
        Assert.Equal(HttpStatusCode.BadRequest, (await anonymous.PostAsJsonAsync("/api/survey/add/customer-survey", new { token = "forged", surveys = Answers })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await anonymous.PostAsJsonAsync("/api/survey/add/customer-survey", new { token, surveys = Answers })).StatusCode);

        var list = (await n.Admin.GetAsync("/api/survey/customer-surveys").Json()).GetProperty("data");
        var id = Assert.Single(list.GetProperty("data").EnumerateArray()).GetProperty("id").GetInt64();
        var survey = await n.Admin.GetStringAsync($"/api/survey/customer-survey/{id}");
        Assert.Contains("Was the provider helpful?", survey);
        Assert.Contains("Very helpful", survey);
        Assert.Contains("Great", survey);
        var stranger = factory.CreateClient((await factory.RegisterAsync()).Token);
        // GetStringAsync throws on a failing status, so the stranger's request succeeds, but its
        // body must not contain the answer.
        Assert.DoesNotContain("Very helpful", await stranger.GetStringAsync($"/api/survey/customer-survey/{id}"));
        var kpis = (await n.Admin.GetAsync("/api/survey/customer-survey/kpis").Json()).GetProperty("data");
        // One answered survey with reviews = 5 gives one review in total and one five-star review.
        Assert.Equal(1, kpis.GetProperty("totalReviews").GetInt32());
        Assert.Equal(1, kpis.GetProperty("fiveStarReviews").GetInt32());
    }

    [Fact]
    public async Task Reminders_go_to_due_trackers_only_and_stop_once_the_survey_is_answered()
    {
        var n = await factory.ReferAsync();
        var settings = new { reminderChannel = 1, repeatFrequency = 1, initialSendTimeHours = 2, reminderSendTimeHours = 0 };
        Assert.Equal(HttpStatusCode.OK, (await n.Admin.PutAsJsonAsync("/api/survey/settings", settings)).StatusCode);
        var saved = (await n.Admin.GetAsync("/api/survey/settings").Json()).GetProperty("data");
        Assert.Equal(2, saved.GetProperty("initialSendTimeHours").GetInt32());
        Assert.Equal(1, saved.GetProperty("repeatFrequency").GetInt32());

        var token = await CompleteAsync(n);
        factory.RunScheduled("CreateSurveyReminderTracker", n.ReferralId.ToString());
        // Polls the database until a tracker row for this referral exists.
        await Scenarios.Eventually(() => factory.Db(db => db.CustomerSurveyTracker.AnyAsync(t => t.InOutBoundId == n.ReferralId)));

        await TriggerReminders();
        await TallaNoFactory.WaitForMailAsync($"To: {n.CustomerEmail}", "Subject: Reminder: tell us how your service went");
        var next = await factory.Db(db => db.CustomerSurveyTracker.Where(t => t.InOutBoundId == n.ReferralId).Select(t => t.NextReminderDueAt).SingleAsync());
        // After a reminder is sent, the tracker's next due time moves more than 23 hours ahead.
        Assert.True(next > DateTimeOffset.UtcNow.AddHours(23));

        await TriggerReminders();
        // The job has succeeded, but a mail that is not sent cannot be awaited. The pause gives
        // any stray message time to land before the count.
        await Task.Delay(1000);
        Assert.Equal(1, Mails(n.CustomerEmail, "Subject: Reminder"));
        // The second run found nothing due: there is still one reminder and the due time is
        // unchanged.
        Assert.Equal(next, await factory.Db(db => db.CustomerSurveyTracker.Where(t => t.InOutBoundId == n.ReferralId).Select(t => t.NextReminderDueAt).SingleAsync()));

        Assert.Equal(HttpStatusCode.OK, (await factory.CreateClient().PostAsJsonAsync("/api/survey/add/customer-survey", new { token, surveys = Answers })).StatusCode);
        // The due time is forced an hour into the past, so only the answered survey can stop this
        // run from sending.
        await factory.Db(db => db.CustomerSurveyTracker.Where(t => t.InOutBoundId == n.ReferralId).ExecuteUpdateAsync(t => t.SetProperty(x => x.NextReminderDueAt, DateTimeOffset.UtcNow.AddHours(-1))));
        await TriggerReminders();
        Assert.False(await factory.Db(db => db.CustomerSurveyTracker.Where(t => t.InOutBoundId == n.ReferralId).Select(t => t.IsActive).SingleAsync()));
        Assert.Equal(1, Mails(n.CustomerEmail, "Subject: Reminder"));
    }
}
