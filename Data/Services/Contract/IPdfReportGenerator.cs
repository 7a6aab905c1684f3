/*
 * Builds a PDF from dashboard reports for a user, uploads it under a storage path and returns a
 * string.
 */
using Models.Dto.Dashboard;

namespace Data.Services.Contract
{
    public interface IPdfReportGenerator
    {
        Task<string> GenerateAndUploadPdfReport(List<DashboardReport> reports,string cloudStoragePath, List<ReportTypes> reportTypes,string fileName, string userId);
        
    }
}
