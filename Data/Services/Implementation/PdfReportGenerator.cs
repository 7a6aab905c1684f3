/*
 * Builds a PDF of dashboard figures, uploads it to object storage and returns the stored file's
 * URL. A static Sections table pairs each ReportTypes value with a heading and with row lambdas
 * that read one figure from a DashboardKPIsDto and format it through the Count, Percent and OrNA
 * helpers. GenerateAndUploadPdfReport writes each report's title and time, then every table
 * section whose type was asked for. It writes through a local Line function that tracks the
 * vertical position and opens a new page when the next line would cross the bottom margin. The
 * document is then saved to memory, wrapped as a FormFile and handed to
 * IGoogleCloudStorageService.CreateObject.
 */
using Data.Services.Contract;
using Microsoft.AspNetCore.Http;
using Models.Dto.Dashboard;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Data.Services.Implementation
{
    /// <summary>
    /// The dashboard report as a PDF: the sections CsvReportGenerator writes, one block of figures per report,
    /// uploaded the way the CSV is; returns the file's URL.
    /// </summary>
    public class PdfReportGenerator : IPdfReportGenerator
    {
        /// <summary>
        /// Measured in points on every side: it is the left edge of the text, the top of each page
        /// and the distance kept from the bottom.
        /// </summary>
        private const double Margin = 40;
        private readonly IGoogleCloudStorageService _objectStorageService;

        public PdfReportGenerator(IGoogleCloudStorageService objectStorageService)
        {
            _objectStorageService = objectStorageService;
        }

        /// <summary>
        /// "N0" adds group separators and no decimals under the current culture, e.g. 12345 becomes
        /// "12,345"; null gives an empty string.
        /// </summary>
        private static string Count(int? value) => value?.ToString("N0") ?? string.Empty;
        /// <summary>
        /// Rounds to a whole number and appends the sign, e.g. 87.6 becomes "88%"; null leaves just
        /// "%".
        /// </summary>
        private static string Percent(double? value) => (value?.ToString("N0") ?? string.Empty) + "%";
        private static string OrNA(string? value) => string.IsNullOrEmpty(value) ? "N/A" : value;

        /// <summary>
        /// The order of this array is the order sections print, whatever order reportTypes lists
        /// them in. Every lambda tolerates a null DTO or null sub-object through ?. chains, so a
        /// missing figure prints as empty text or "N/A" instead of throwing. The casts to double?
        /// let Percent take properties of other numeric types. Rows that only interpolate, as in
        /// the Network Management, Entities and Service Provider sections, print numbers with no
        /// separators and print nulls as nothing.
        /// </summary>
        private static readonly (ReportTypes Type, string Title, (string Label, Func<DashboardKPIsDto?, string> Value)[] Rows)[] Sections =
        {
            (ReportTypes.CustomerProfiles, "Customer Profiles", new (string, Func<DashboardKPIsDto?, string>)[]
            {
                ("Total Active Customer Profiles", k => Count(k?.CustomerKPIsDto?.ActiveCustomers)),
                ("Satisfied Customers", k => Count(k?.CustomerKPIsDto?.SatisfiedCustomers)),
                ("Avg. Customer Satisfaction with Referral Process", k => k?.CustomerKPIsDto?.AvgCustomerSatisfication.ToString("N0") ?? string.Empty),
                ("Likelihood to Recommend Referral Service", k => Percent((double?)k?.CustomerKPIsDto?.LikelihoodRecommendReferral)),
                ("Provider Service Satisfaction", k => Percent(k?.CustomerKPIsDto?.ProviderServiceSatisfication)),
                ("Likelihood to Return to Provider", k => Percent((double?)k?.CustomerKPIsDto?.LikelihoodReturnProvider)),
                ("Lead Source Breakdown", k => OrNA(k?.CustomerKPIsDto?.LeadSourceBreakdown)),
                ("Preferred Contact Method Distribution", k => OrNA(k?.CustomerKPIsDto?.PreferredContactMethod)),
                ("Language Preference Distribution", k => OrNA(k?.CustomerKPIsDto?.LanguagePreference)),
            }),
            (ReportTypes.InboundReferrals, "Inbound Referrals", new (string, Func<DashboardKPIsDto?, string>)[]
            {
                ("Total Inbound Referrals", k => Count(k?.ReferralInboundKPIsDto?.TotalCount)),
                ("Pending Inbound Referrals", k => Count(k?.ReferralInboundKPIsDto?.PendingReferrals)),
                ("Provider Acceptance Rate", k => Percent(k?.ReferralInboundKPIsDto?.AcceptanceRate)),
                ("Escalated Referrals", k => Count(k?.ReferralInboundKPIsDto?.EscalatedReferrals)),
                ("Referral Completion Rate and Count", k => $"{Percent(k?.ReferralInboundKPIsDto?.ServiceCompletedPercentage)} & {Count(k?.ReferralInboundKPIsDto?.ServiceCompleted)}"),
            }),
            (ReportTypes.OutboundReferrals, "Outbound Referrals", new (string, Func<DashboardKPIsDto?, string>)[]
            {
                ("Total Outbound Referrals", k => Count(k?.ReferralOutboundKPIsDto?.TotalCount)),
                ("Pending Outbound Referrals", k => Count(k?.ReferralOutboundKPIsDto?.PendingReferrals)),
                ("Pending Connection", k => Count(k?.ReferralOutboundKPIsDto?.PendingConnection)),
                ("Referral Completion Rate and Count", k => $"{Percent(k?.ReferralOutboundKPIsDto?.ServiceCompletedPercentage)} & {Count(k?.ReferralOutboundKPIsDto?.ServiceCompletedCount)}"),
                ("Late Acceptance", k => Count(k?.ReferralOutboundKPIsDto?.LateAcceptance)),
                ("Provider Acceptance Rate", k => Percent(k?.ReferralOutboundKPIsDto?.AcceptanceRate)),
                ("Escalated Referrals", k => Count(k?.ReferralOutboundKPIsDto?.EscalatedReferrals)),
            }),
            (ReportTypes.MyNetworkServiceCategories, "My Network - Service Categories", new (string, Func<DashboardKPIsDto?, string>)[]
            {
                ("Top Category by Referral Volume", k => OrNA(k?.CategoryKPIsDto?.TopCategoryByReferral)),
                ("Top Category in Network", k => OrNA(k?.CategoryKPIsDto?.TopCategoryInNetwork)),
            }),
            (ReportTypes.MyNetworkServiceLocations, "My Network - Service Locations", new (string, Func<DashboardKPIsDto?, string>)[]
            {
                ("Top Location by Referral Volume", k => OrNA(k?.EntityLocationsKPIsDto?.TopLocation)),
                ("Total Cities/States in Network", k => $"{k?.EntityLocationsKPIsDto?.TotalCities}/{k?.EntityLocationsKPIsDto?.TotalStates}"),
            }),
            (ReportTypes.NetworkManagementNetwork, "Network Management - Network", new (string, Func<DashboardKPIsDto?, string>)[]
            {
                ("Total Active Entities", k => $"{k?.EntityMapKPIsVM?.ActiveEntities}"),
                ("Total Active Providers", k => $"{k?.EntityMapKPIsVM?.ActiveProviders}"),
                ("Total States", k => $"{k?.EntityMapKPIsVM?.TotalStates}"),
                ("Total Counties", k => $"{k?.EntityMapKPIsVM?.TotalCounties}"),
                ("Total Cities", k => $"{k?.EntityMapKPIsVM?.TotalCities}"),
            }),
            (ReportTypes.Entities, "Entities", new (string, Func<DashboardKPIsDto?, string>)[]
            {
                ("Total Active Entities", k => $"{k?.EntityKPIsDto?.ActiveCount}"),
                ("Total Inactive Entities", k => $"{k?.EntityKPIsDto?.InActiveCount}"),
                ("Total Pending Entities", k => $"{k?.EntityKPIsDto?.PendingCount}"),
            }),
            (ReportTypes.ServiceProvider, "Service Provider", new (string, Func<DashboardKPIsDto?, string>)[]
            {
                ("Total Active Service Providers", k => $"{k?.SPKPIsDto?.ActiveCount}"),
                ("Total Inactive Service Providers", k => $"{k?.SPKPIsDto?.InActiveCount}"),
                ("Total Pending Service Providers", k => $"{k?.SPKPIsDto?.PendingCount}"),
            }),
        };

        public async Task<string> GenerateAndUploadPdfReport(List<DashboardReport> reports, string cloudStoragePath, List<ReportTypes> reportTypes, string fileName, string userId)
        {
            var document = new PdfDocument();
            document.Info.Title = fileName;
            // Three sizes give the hierarchy: 16-point bold report titles, 12-point bold section
            // headings and 10-point body rows.
            var titleFont = new XFont("DejaVu Sans", 16, XFontStyle.Bold);
            var headingFont = new XFont("DejaVu Sans", 12, XFontStyle.Bold);
            var textFont = new XFont("DejaVu Sans", 10);

            // The first page exists before any report is written, so Line always has a page to
            // draw on; an empty reports list still yields a one-page blank PDF.
            PdfPage page = document.AddPage();
            XGraphics graphics = XGraphics.FromPdfPage(page);
            // The top of the next line; Line reads and advances it through the closure.
            double y = Margin;

            // A local function, so reassigning page, graphics and y inside it also changes them
            // for the rest of the method.
            void Line(string text, XFont font, double indent = 0)
            {
                // Breaks when the line's bottom would pass the bottom margin. With a 792-point
                // page the limit is 752, so at y = 745 a font 12 high reaches 757 and moves to a
                // new page.
                if (y + font.Height > page.Height - Margin)
                {
                    // The old page's drawing context is disposed before a context is opened on the
                    // new page.
                    graphics.Dispose();
                    page = document.AddPage();
                    graphics = XGraphics.FromPdfPage(page);
                    y = Margin;
                }
                // The point is the text baseline, so adding the font height keeps the glyphs below
                // y instead of above it.
                graphics.DrawString(text, font, XBrushes.Black, new XPoint(Margin + indent, y + font.Height));
                // Advances by 1.4 font heights to leave a gap between lines, e.g. 14 points for a
                // font 10 high.
                y += font.Height * 1.4;
            }

            foreach (var report in reports)
            {
                Line(report.Title, titleFont);
                Line($"Generated at {report.GeneratedAt}", textFont);
                // The same requested sections repeat under every report.
                foreach (var section in Sections.Where(s => reportTypes.Contains(s.Type)))
                {
                    // Leaves one body-line gap before a heading. No page check runs here, so any
                    // page break happens in the heading's Line call.
                    y += textFont.Height;
                    Line(section.Title, headingFont);
                    foreach (var (label, value) in section.Rows)
                    {
                        // Rows are indented 12 points under their heading.
                        Line($"{label}: {value(report.DashboardKPIsDto)}", textFont, 12);
                    }
                }
            }
            // The last page's graphics must be disposed before saving.
            graphics.Dispose();

            using var memoryStream = new MemoryStream();
            // false keeps the stream open after saving, so it can be rewound and read for the
            // upload.
            document.Save(memoryStream, false);
            memoryStream.Position = 0;
            // Headers is assigned first because setting ContentType writes into the header
            // dictionary, which a new FormFile does not have.
            var formFile = new FormFile(memoryStream, 0, memoryStream.Length, "file", fileName)
            {
                Headers = new HeaderDictionary(),
                ContentType = "application/pdf"
            };
            // The memory stream stays alive until the method ends, after the awaited upload has
            // read it.
            IDictionary<string, object> result = await _objectStorageService.CreateObject(cloudStoragePath, formFile, fileName, true);
            // A missing "Url" entry or a value that is not a string both give an empty string.
            return result.TryGetValue("Url", out var url) ? url as string ?? string.Empty : string.Empty;
        }
    }
}
