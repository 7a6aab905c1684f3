/*
 * Tests the admin dashboard KPIs and report generation through the HTTP API, using one referral
 * built by ReferAsync. PdfText turns a generated PDF into text by running the external pdftotext
 * tool, which must be on the PATH. Report files are fetched by the URLs the API returns, then
 * renamed and deleted.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace TallaNo.Tests;

[Collection("app")]
public class ReportTests(TallaNoFactory factory)
{
    /// <summary>
    /// The bytes are written to a temporary file, because pdftotext needs a path. The "-" argument
    /// makes it write text to standard output. Output is read to the end before waiting for exit,
    /// so a full pipe cannot stall the process.
    /// </summary>
    private static async Task<string> PdfText(byte[] pdf)
    {
        var file = Path.GetTempFileName();
        await File.WriteAllBytesAsync(file, pdf);
        using var process = Process.Start(new ProcessStartInfo("pdftotext", [file, "-"]) { RedirectStandardOutput = true })!;
        var text = await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        return text;
    }

    [Fact]
    public async Task Dashboard_kpis_count_what_the_network_holds_for_each_range()
    {
        var n = await factory.ReferAsync();
        // The referral is accepted first, so the acceptance-rate and active counts have something
        // to count.
        Assert.Equal(HttpStatusCode.OK, (await n.Entity.PatchAsJsonAsync($"/api/refers/changeStatus/{n.ReferralId}", new { id = n.ReferralId, status = 1, boundType = 1 })).StatusCode);
        // The empty type and each named range must all include a referral made moments ago.
        foreach (var type in new[] { "", "today", "week", "month", "year" })
        {
            var kpis = (await n.Admin.GetAsync($"/api/dashboard/kpis?type={type}").Json()).GetProperty("data");
            Assert.Equal(1, kpis.GetProperty("customerKPIs").GetProperty("activeCustomers").GetInt32());
            Assert.Equal(1, kpis.GetProperty("referralOutboundKPIs").GetProperty("totalCount").GetInt32());
            Assert.Equal(1, kpis.GetProperty("referralOutboundKPIs").GetProperty("acceptanceRate").GetInt32());
            Assert.Equal("Therapy", kpis.GetProperty("categoriesKPIs").GetProperty("topCategoryByReferral").GetString());
            Assert.Equal("1 Broadway", kpis.GetProperty("entityLocationKPIs").GetProperty("topLocation").GetString());
            Assert.Equal(1, kpis.GetProperty("worldMapKPIs").GetProperty("activeEntities").GetInt32());
            Assert.Equal(1, kpis.GetProperty("entityKPIs").GetProperty("activeCount").GetInt32());
        }
        // A custom range entirely in the past excludes the referral, so the outbound total drops
        // to 0.
        var past = (await n.Admin.GetAsync("/api/dashboard/kpis?type=custom&from=2020-01-01&to=2020-12-31").Json()).GetProperty("data");
        Assert.Equal(0, past.GetProperty("referralOutboundKPIs").GetProperty("totalCount").GetInt32());
        // The same endpoint called with the entity's token reports inbound totals instead.
        Assert.Equal(1, (await n.Entity.GetAsync("/api/dashboard/kpis").Json()).GetProperty("data").GetProperty("referralInboundKPIs").GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task Reports_are_generated_as_csv_and_pdf_emailed_listed_renamed_and_deleted()
    {
        var n = await factory.ReferAsync();
        var year = DateTime.UtcNow.Year;
        // Two formats are requested as one comma-separated string, together with report types 0 to
        // 4, over the current year so the referral falls inside.
        var request = new { format = "csv,pdf", reportTypes = new[] { 0, 1, 2, 3, 4 }, from = $"{year}-01-01", to = $"{year}-12-31" };
        var generated = await n.Admin.PostAsJsonAsync("/api/report/GenerateReport", request).Json();
        Assert.True(generated.GetProperty("isEmailSent").GetBoolean());
        // The generated files are keyed by format ("csv", "pdf"), and each path is a URL fetched
        // directly below.
        var files = generated.GetProperty("generatedFiles").EnumerateArray().ToDictionary(f => f.GetProperty("type").GetString()!, f => f.GetProperty("path").GetString()!);
        using var http = new HttpClient();
        var csv = await http.GetStringAsync(files["csv"]);
        Assert.Contains("Total Outbound Referrals", csv);
        var pdf = await PdfText(await http.GetByteArrayAsync(files["pdf"]));
        Assert.Contains("Outbound Referrals", pdf);
        Assert.Contains("Total Outbound Referrals: 1", pdf);
        Assert.Contains("Top Category by Referral Volume: Therapy", pdf);
        var mail = await TallaNoFactory.WaitForMailAsync($"To: {n.AdminEmail}", "Subject: Your report is ready");
        Assert.Contains(generated.GetProperty("baseName").GetString()!, mail);

        // filterBy=2 with the search "Inbound" matches exactly one report. filterBy=1 with a
        // search that matches nothing gives totalItems 0.
        var list = (await n.Admin.GetAsync("/api/report/GetReports?filterBy=2&searchTerm=Inbound").Json()).GetProperty("data");
        var report = Assert.Single(list.GetProperty("data").EnumerateArray());
        Assert.Equal(0, (await n.Admin.GetAsync("/api/report/GetReports?filterBy=1&searchTerm=nothing").Json()).GetProperty("data").GetProperty("totalItems").GetInt32());
        var id = report.GetProperty("id").GetGuid();

        var title = $"Yearly {Guid.NewGuid():N}";
        var renamed = await n.Admin.PutAsJsonAsync("/api/report/UpdateReportName", new { id, title });
        Assert.Equal(HttpStatusCode.OK, renamed.StatusCode);
        // Renaming returns fresh comma-separated URLs. The old PDF URL then gives 404, so the
        // files are moved under the new name.
        var urls = (await renamed.Json()).GetProperty("data").GetProperty("url").GetString()!.Split(',');
        Assert.Contains("Total Outbound Referrals", await http.GetStringAsync(urls[0]));
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(files["pdf"])).StatusCode);
        // Renaming to the same title again gives 409 Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await n.Admin.PutAsJsonAsync("/api/report/UpdateReportName", new { id, title })).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await n.Admin.DeleteAsync($"/api/report/DeleteReport?id={id}")).StatusCode);
        // Deleting the same id a second time gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await n.Admin.DeleteAsync($"/api/report/DeleteReport?id={id}")).StatusCode);
    }
}
