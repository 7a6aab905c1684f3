/*
 * Builds a CSV from dashboard reports and uploads it under a cloud storage path, returning a
 * string.
 */
using Models.Dto.Dashboard;

namespace Data.Services.Contract
{
    public interface ICsvReportGenerator
    {
        Task<string> GenerateAndUploadCsvReport(List<DashboardReport> reports, string cloudStoragePath, List<ReportTypes> reportTypes, string fileName, bool fromUser = false);
    }
}
