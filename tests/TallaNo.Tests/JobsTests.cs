/*
 * Checks Hangfire jobs against the app's job storage. The survey-reminders recurring job must be
 * registered for CheckAndSendReminders, a triggered run must succeed, and a ReferService job
 * enqueued directly must also succeed.
 */
using Data.Services.Implementation;
using Hangfire;
using Hangfire.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace TallaNo.Tests;

[Collection("app")]
public class JobsTests(TallaNoFactory factory)
{
    private JobStorage Storage => factory.Services.GetRequiredService<JobStorage>();

    /// <summary>
    /// Polls the job's state every 200 ms up to 50 times, about ten seconds, and returns the first
    /// of Succeeded, Failed or Scheduled it sees, or timeout.
    /// </summary>
    private async Task<string> WaitForFinalState(string jobId)
    {
        using var connection = Storage.GetConnection();
        for (var i = 0; i < 50; i++)
        {
            var state = connection.GetStateData(jobId)?.Name;
            if (state is "Succeeded" or "Failed" or "Scheduled")
            {
                return state;
            }
            await Task.Delay(200);
        }
        return "timeout";
    }

    [Fact]
    public async Task Survey_reminder_job_is_registered_and_the_reminder_it_enqueues_can_run()
    {
        using (var connection = Storage.GetConnection())
        {
            var recurring = connection.GetRecurringJobs().Single(j => j.Id == "survey-reminders");
            Assert.Equal("CheckAndSendReminders", recurring.Job.Method.Name);
        }
        // Trigger starts a run at once, and its job id is then read as LastJobId on a new
        // connection.
        factory.Services.GetRequiredService<IRecurringJobManager>().Trigger("survey-reminders");
        using (var connection = Storage.GetConnection())
        {
            var run = connection.GetRecurringJobs().Single(j => j.Id == "survey-reminders").LastJobId;
            Assert.Equal("Succeeded", await WaitForFinalState(run));
        }

        // CheckAndSendReminders enqueues this on ReferService itself; a failed activation is retried (Scheduled).
        var jobId = factory.Services.GetRequiredService<IBackgroundJobClient>()
            .Enqueue<ReferService>(service => service.SendReferCompleteEmail(0, Guid.Empty, true));
        Assert.Equal("Succeeded", await WaitForFinalState(jobId));
    }
}
