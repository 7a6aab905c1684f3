/*
 * Builds a dashboard report as a multi-section CSV in memory, uploads it to object storage and
 * returns the stored object's URL. It can also write a typed list to a timestamped CSV file on
 * local disk. GenerateAndUploadCsvReport runs one CsvWriter over a MemoryStream and writes a block
 * for each requested report type. Each block has a title row, a header row, one row per report and
 * three blank rows. After the writers are disposed, the stream is rewound, wrapped as a FormFile
 * and handed to the storage service. GenerateSectionCsv is independent of that flow and relies on
 * CsvHelper's automatic mapping of T's public members.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Data.Services.Contract;
using Microsoft.AspNetCore.Http;
using Models.Dto.Dashboard;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Holds no state of its own besides the storage service, so one instance can serve concurrent
    /// calls as far as this code is concerned.
    /// </summary>
    public class CsvReportGenerator : ICsvReportGenerator
    {
        /// <summary>
        /// Receives the finished CSV as a FormFile in GenerateAndUploadCsvReport; it is not used by
        /// GenerateSectionCsv.
        /// </summary>
        private IGoogleCloudStorageService _objectStorageService;

        public CsvReportGenerator(IGoogleCloudStorageService objectStorageService)
        {
            _objectStorageService = objectStorageService;
        }
        /// <summary>
        /// Sections come out in the fixed order of the if-blocks below, whatever the order of
        /// reportTypes, and a type listed twice still yields one section because only Contains is
        /// checked. With an empty reportTypes the uploaded file holds nothing but the encoding
        /// preamble.
        /// </summary>
        public async Task<string> GenerateAndUploadCsvReport(List<DashboardReport> reports, string cloudStoragePath, List<ReportTypes> reportTypes, string fileName, bool fromUser = false)
        {

            // A using declaration, so the stream stays alive until the method returns. That is
            // after the awaited upload, which reads from this same stream through the FormFile.
            using var memoryStream = new MemoryStream();

            // Invariant culture governs the writer's own conversions. The ToString("N0") calls
            // below use the thread's current culture. Under a culture that groups with commas,
            // 12345 becomes "12,345", and because that contains the delimiter CsvHelper quotes the
            // field.
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = true,
                Delimiter = ",",
                Encoding = Encoding.UTF8,
                IgnoreReferences = true,
                MissingFieldFound = null
            };

            // Use StreamWriter with proper encoding
            using (var streamWriter = new StreamWriter(memoryStream, Encoding.UTF8, leaveOpen: true))
            using (var csvWriter = new CsvWriter(streamWriter, config))
            {

                // Every section follows the same shape: a one-field title record, a record of
                // column names, then one record per report in list order. With an empty reports
                // list a section is only its title and header rows.
                if (reportTypes.Contains(ReportTypes.CustomerProfiles))
                {
                    // Customer KPIs section
                    csvWriter.WriteField("Customer Profiles");
                    // Ends the title row after a single field, so the column names start on their
                    // own line.
                    csvWriter.NextRecord(); // Move to the next row
                    csvWriter.WriteField("Title");
                    csvWriter.WriteField("GeneratedAt");
                    csvWriter.WriteField("Total Active Customer Profiles");
                    csvWriter.WriteField("Satisfied Customers");
                    csvWriter.WriteField("Avg. Customer Satisfaction with Referral Process");
                    csvWriter.WriteField("Likelihood to Recommend Referral Service");
                    csvWriter.WriteField("Provider Service Satisfaction");
                    csvWriter.WriteField("Likelihood to Return to Provider");
                    csvWriter.WriteField("Lead Source Breakdown");
                    csvWriter.WriteField("Preferred Contact Method Distribution");
                    csvWriter.WriteField("Language Preference Distribution");
                    csvWriter.NextRecord();
                    foreach (var report in reports)
                    {

                        csvWriter.WriteField(report.Title);
                        csvWriter.WriteField(report.GeneratedAt);
                        // If DashboardKPIsDto or CustomerKPIsDto is null, the whole expression is
                        // null and the field is written empty. N0 rounds to a whole number with
                        // group separators, so 4.6 is written as "5".
                        csvWriter.WriteField(report.DashboardKPIsDto?.CustomerKPIsDto?.ActiveCustomers.ToString("N0"));
                        csvWriter.WriteField(report.DashboardKPIsDto?.CustomerKPIsDto?.SatisfiedCustomers.ToString("N0"));
                        csvWriter.WriteField(report.DashboardKPIsDto?.CustomerKPIsDto?.AvgCustomerSatisfication.ToString("N0"));
                        // The "%" suffix is appended even when the chain is null, so a missing KPI
                        // block produces a bare "%" cell rather than an empty one.
                        csvWriter.WriteField((report.DashboardKPIsDto?.CustomerKPIsDto?.LikelihoodRecommendReferral.ToString("N0")) + "%");
                        csvWriter.WriteField((report.DashboardKPIsDto?.CustomerKPIsDto?.ProviderServiceSatisfication.ToString("N0")) + "%");
                        csvWriter.WriteField((report.DashboardKPIsDto?.CustomerKPIsDto?.LikelihoodReturnProvider.ToString("N0")) + "%");
                        // Writes "N/A" when the chain is null or the value's text is empty;
                        // otherwise it writes whatever the value's ToString returns. The same rule
                        // applies to the next two columns.
                        csvWriter.WriteField(string.IsNullOrEmpty(report.DashboardKPIsDto?.CustomerKPIsDto?.LeadSourceBreakdown.ToString()) ? "N/A" : report.DashboardKPIsDto?.CustomerKPIsDto?.LeadSourceBreakdown.ToString());
                        csvWriter.WriteField(string.IsNullOrEmpty(report.DashboardKPIsDto?.CustomerKPIsDto?.PreferredContactMethod.ToString()) ? "N/A" : report.DashboardKPIsDto?.CustomerKPIsDto?.PreferredContactMethod.ToString());
                        csvWriter.WriteField(string.IsNullOrEmpty(report.DashboardKPIsDto?.CustomerKPIsDto?.LanguagePreference.ToString()) ? "N/A" : report.DashboardKPIsDto?.CustomerKPIsDto?.LanguagePreference.ToString());
                        csvWriter.NextRecord();
                    }

                    // Together with the next two calls, this ends the section with three empty
                    // lines, separating it visually from the next block in the same file.
                    csvWriter.NextRecord();

                    csvWriter.NextRecord();
                    csvWriter.NextRecord();
                }
                // Unlike the customer section, these rows carry no Title or GeneratedAt column. A
                // row can be matched to its report only by its position, which follows the order
                // of the reports list.
                if (reportTypes.Contains(ReportTypes.InboundReferrals))
                {
                    // Inbound Referral section
                    csvWriter.WriteField("Inbound Referrals");
                    csvWriter.NextRecord();
                    csvWriter.WriteField("Total Inbound Referrals");
                    csvWriter.WriteField("Pending Inbound Referrals");
                    csvWriter.WriteField("Provider Acceptance Rate");
                    csvWriter.WriteField("Escalated Referrals");
                    csvWriter.WriteField("Referral Completion Rate and Count");
                    csvWriter.NextRecord();
                    foreach (var report in reports)
                    {

                        csvWriter.WriteField(report.DashboardKPIsDto?.ReferralInboundKPIsDto?.TotalCount.ToString("N0"));
                        csvWriter.WriteField(report.DashboardKPIsDto?.ReferralInboundKPIsDto?.PendingReferrals.ToString("N0"));
                        csvWriter.WriteField((report.DashboardKPIsDto?.ReferralInboundKPIsDto?.AcceptanceRate.ToString("N0")) + "%");
                        csvWriter.WriteField(report.DashboardKPIsDto?.ReferralInboundKPIsDto?.EscalatedReferrals.ToString("N0"));
                        // Packs rate and count into one cell. A 75 percent rate with 30
                        // completions becomes "75% & 30", and a missing referral block becomes "%
                        // & ".
                        csvWriter.WriteField((report.DashboardKPIsDto?.ReferralInboundKPIsDto?.ServiceCompletedPercentage.ToString("N0")) + "% & " + report.DashboardKPIsDto?.ReferralInboundKPIsDto?.ServiceCompleted.ToString("N0"));



                        csvWriter.NextRecord();
                    }

                    csvWriter.NextRecord();

                    csvWriter.NextRecord();
                    csvWriter.NextRecord();
                }
                // The column order here differs from the inbound section: completion comes before
                // acceptance rate. The field writes in the loop must stay in the same order as
                // these headers.
                if (reportTypes.Contains(ReportTypes.OutboundReferrals))
                {
                    // Outbound Referral section
                    csvWriter.WriteField("Outbound Referrals");
                    csvWriter.NextRecord();
                    csvWriter.WriteField("Total Outbound Referrals");
                    csvWriter.WriteField("Pending Outbound Referrals");
                    csvWriter.WriteField("Pending Connection");
                    csvWriter.WriteField("Referral Completion Rate and Count");
                    csvWriter.WriteField("Late Acceptance");
                    csvWriter.WriteField("Provider Acceptance Rate");
                    csvWriter.WriteField("Escalated Referrals");
                    csvWriter.NextRecord();
                    foreach (var report in reports)
                    {

                        csvWriter.WriteField(report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.TotalCount.ToString("N0"));
                        csvWriter.WriteField(report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.PendingReferrals.ToString("N0"));
                        csvWriter.WriteField(report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.PendingConnection.ToString("N0"));
                        // Uses the same "rate% & count" packing as the inbound section, but reads
                        // the count from ServiceCompletedCount.
                        csvWriter.WriteField((report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.ServiceCompletedPercentage.ToString("N0")) + "% & " + report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.ServiceCompletedCount.ToString("N0"));
                        csvWriter.WriteField(report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.LateAcceptance.ToString("N0"));
                        csvWriter.WriteField((report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.AcceptanceRate.ToString("N0")) + "%");
                        csvWriter.WriteField(report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.EscalatedReferrals.ToString("N0"));

                        csvWriter.NextRecord();
                    }

                    csvWriter.NextRecord();

                    csvWriter.NextRecord();
                    csvWriter.NextRecord();
                }
                if (reportTypes.Contains(ReportTypes.MyNetworkServiceCategories))
                {
                    // Service Categories section
                    csvWriter.WriteField("My Network - Service Categories");
                    csvWriter.NextRecord();
                    csvWriter.WriteField("Top Category by Referral Volume");
                    csvWriter.WriteField("Top Category in Network");
                    csvWriter.NextRecord();
                    foreach (var report in reports)
                    {

                        // Here the value itself is also null-conditional, so a null category gives
                        // "N/A" just like a missing KPI block.
                        csvWriter.WriteField(string.IsNullOrEmpty(report.DashboardKPIsDto?.CategoryKPIsDto?.TopCategoryByReferral?.ToString()) ? "N/A" : report.DashboardKPIsDto?.CategoryKPIsDto?.TopCategoryByReferral?.ToString());
                        csvWriter.WriteField(string.IsNullOrEmpty(report.DashboardKPIsDto?.CategoryKPIsDto?.TopCategoryInNetwork?.ToString()) ? "N/A" : report.DashboardKPIsDto?.CategoryKPIsDto?.TopCategoryInNetwork?.ToString());
                        csvWriter.NextRecord();
                    }

                    csvWriter.NextRecord();

                    csvWriter.NextRecord();
                    csvWriter.NextRecord();
                }
                if (reportTypes.Contains(ReportTypes.MyNetworkServiceLocations))
                {
                    // Service Locations section
                    csvWriter.WriteField("My Network - Service Locations");
                    csvWriter.NextRecord();
                    csvWriter.WriteField("Top Location by Referral Volume");
                    csvWriter.WriteField("Total Cities/States in Network");

                    csvWriter.NextRecord();
                    foreach (var report in reports)
                    {

                        csvWriter.WriteField(string.IsNullOrEmpty(report.DashboardKPIsDto?.EntityLocationsKPIsDto?.TopLocation?.ToString()) ? "N/A" : report.DashboardKPIsDto?.EntityLocationsKPIsDto?.TopLocation?.ToString());
                        // Interpolation turns null parts into empty text. 12 cities and 3 states
                        // give "12/3", and a missing locations block gives "/". No N0 formatting
                        // is applied here.
                        csvWriter.WriteField($"{report.DashboardKPIsDto?.EntityLocationsKPIsDto?.TotalCities}/{report.DashboardKPIsDto?.EntityLocationsKPIsDto?.TotalStates}");
                        csvWriter.NextRecord();
                    }

                    csvWriter.NextRecord();

                    csvWriter.NextRecord();
                    csvWriter.NextRecord();
                }
                if (reportTypes.Contains(ReportTypes.NetworkManagementNetwork))
                {
                    // Network Stats section
                    csvWriter.WriteField("Network Management - Network");
                    csvWriter.NextRecord();
                    csvWriter.WriteField("Total Active Entities");
                    csvWriter.WriteField("Total Active Providers");
                    csvWriter.WriteField("Total States");
                    csvWriter.WriteField("Total Counties");
                    csvWriter.WriteField("Total Cities");

                    csvWriter.NextRecord();
                    foreach (var report in reports)
                    {

                        // Values are passed raw, without N0 or a "%" suffix, so CsvHelper converts
                        // them with the invariant culture from the configuration. A missing block
                        // yields an empty field.
                        csvWriter.WriteField(report.DashboardKPIsDto?.EntityMapKPIsVM?.ActiveEntities);
                        csvWriter.WriteField(report.DashboardKPIsDto?.EntityMapKPIsVM?.ActiveProviders);
                        csvWriter.WriteField(report.DashboardKPIsDto?.EntityMapKPIsVM?.TotalStates);
                        csvWriter.WriteField(report.DashboardKPIsDto?.EntityMapKPIsVM?.TotalCounties);
                        csvWriter.WriteField(report.DashboardKPIsDto?.EntityMapKPIsVM?.TotalCities);

                        csvWriter.NextRecord();
                    }

                    csvWriter.NextRecord();

                    csvWriter.NextRecord();
                    csvWriter.NextRecord();
                }
                if (reportTypes.Contains(ReportTypes.Entities))
                {
                    // Entities section
                    csvWriter.WriteField("Entities");
                    csvWriter.NextRecord();
                    csvWriter.WriteField("Total Active Entities");
                    csvWriter.WriteField("Total Inactive Entities");
                    csvWriter.WriteField("Total Pending Entities");

                    csvWriter.NextRecord();
                    foreach (var report in reports)
                    {

                        // Raw counts, formatted as in the network section. A null EntityKPIsDto
                        // leaves all three cells empty.
                        csvWriter.WriteField(report.DashboardKPIsDto?.EntityKPIsDto?.ActiveCount);
                        csvWriter.WriteField(report.DashboardKPIsDto?.EntityKPIsDto?.InActiveCount);
                        csvWriter.WriteField(report.DashboardKPIsDto?.EntityKPIsDto?.PendingCount);

                        csvWriter.NextRecord();
                    }

                    csvWriter.NextRecord();

                    csvWriter.NextRecord();
                    csvWriter.NextRecord();
                }
                if (reportTypes.Contains(ReportTypes.ServiceProvider))
                {
                    // Service Provider section
                    csvWriter.WriteField("Service Provider");
                    csvWriter.NextRecord();
                    csvWriter.WriteField("Total Active Service Providers");
                    csvWriter.WriteField("Total Inactive Service Providers");
                    csvWriter.WriteField("Total Pending Service Providers");

                    csvWriter.NextRecord();
                    foreach (var report in reports)
                    {

                        // Same layout as the entities section, but the data comes from SPKPIsDto.
                        csvWriter.WriteField(report.DashboardKPIsDto?.SPKPIsDto?.ActiveCount);
                        csvWriter.WriteField(report.DashboardKPIsDto?.SPKPIsDto?.InActiveCount);
                        csvWriter.WriteField(report.DashboardKPIsDto?.SPKPIsDto?.PendingCount);

                        csvWriter.NextRecord();
                    }

                    csvWriter.NextRecord();

                    csvWriter.NextRecord();
                    csvWriter.NextRecord();
                }

                streamWriter.Flush();
            }
            // Leaving the using block disposed both writers, which pushed any remaining buffered
            // text into memoryStream. Thanks to leaveOpen the stream is still usable. Writing left
            // the position at the end, and the upload has to read from the start.
            memoryStream.Position = 0;

            // Convert MemoryStream to IFormFile
            var formFile = new FormFile(memoryStream, 0, memoryStream.Length, "file", fileName)
            {
                Headers = new HeaderDictionary(),
                ContentType = "text/csv"
            };
            // The FormFile only wraps memoryStream, so that stream must stay open until this
            // awaited call finishes. The using declaration guarantees this by disposing it only on
            // return.
            var product = await _objectStorageService.CreateObject(cloudStoragePath, formFile, fileName, true);
            string url = "";
            // The storage result is read as a string-keyed dictionary. The URL comes only from its
            // "Url" entry.
            IDictionary<string, object> dict = product;
            // If there is no "Url" key, or its value is not a string, the method returns an empty
            // string instead of failing.
            if (dict.ContainsKey("Url"))
            {
                url = dict["Url"] as string ?? "";
            }
            return url;
        }
        /// <summary>
        /// Writes the records of data to a new file under baseDirectory/DashboardReports/Sections
        /// and uploads nothing.
        /// </summary>
        public void GenerateSectionCsv<T>(List<T> data, string baseDirectory, string sectionName)
        {
            var sectionPath = Path.Combine(baseDirectory, "DashboardReports", "Sections");
            // Creates the whole folder path if needed and does nothing if it already exists, so
            // repeated calls are harmless.
            Directory.CreateDirectory(sectionPath);

            // The file name is sectionName, an underscore and the local time as yyyyMMdd_HHmmss.
            // Two calls with the same section name in the same second target one path, and the
            // second overwrites the first.
            using (var writer = new StreamWriter(Path.Combine(sectionPath, $"{sectionName}_{DateTime.Now:yyyyMMdd_HHmmss}.csv")))
            using (var csvWriter = new CsvWriter(writer, CultureInfo.InvariantCulture, false))
            {
                // CsvHelper maps columns from T's public members and writes them before one record
                // per item in list order.
                csvWriter.WriteRecords(data);
            }


        }
    }
}
