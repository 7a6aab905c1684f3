/*
 * Declares per-user report management: generating a report, paging stored reports, renaming,
 * deleting, recording a generated file, and sending a generation email.
 */
using Models;
using Models.Dto.Dashboard;

namespace Data.Services.Contract
{
    public interface IReportService
    {
        Task<ResponseModel> GenerateReport(GenerateReportDto req, Guid userId, string UserId, string UserIdOrParentId, string AdminId, Guid TenantId);
        /// <summary>
        /// Paging defaults to page 1 with 10 items, filterBy 0 and an empty search term.
        /// </summary>
        Task<ResponseModel> GetAllReports(Guid userId, int pageNo = 1, int pageSize = 10, int filterBy = 0, string searchTerm="");
        Task<ResponseModel> UpdateReportName(UpdateReportDto updateReportDto, Guid userId);
        Task<ResponseModel> DeleteReport(Guid id, Guid userId);
        Task<bool> AddDashboardReportRecord(string filePath, List<ReportTypes> reportTypes, string title, Guid userIds);
        Task<bool> SendReportGenerationEmail(Guid userId,string baseFileName, List<string> reportTypes, string generatedAt);
    }
}
