/*
 * Authenticated API endpoints for generating, listing, renaming and deleting reports. Each action
 * takes caller identity values supplied by the base controller, hands them with the request to
 * IReportService, and returns the service result. Listing, renaming and deleting pass on the
 * service's own status code, while generation maps its result to either a success payload or
 * BadRequest.
 */
using Data.Services.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.Dto.Dashboard;
using System.Security.Claims;

namespace TallaNo.Controllers
{
    [Route("api/report")]
    [Authorize]
    public class ReportController : BaseController
    {
        private readonly IReportService _reportService;

        public ReportController(IReportService _reportService)
        {
            this._reportService = _reportService;
        }
        [HttpPost("GenerateReport")]
        public async Task<IActionResult> GenerateReport(GenerateReportDto req)
        {
            var claimsIdentity = HttpContext.User.Identity as ClaimsIdentity;


            var currentUserId = GetUserIdFromClaimsIdentity(claimsIdentity);

            // Both the id read from the NameIdentifier claim and the base controller's identity
            // values are passed, so the service receives the caller's identity in two forms.
            var response = await _reportService.GenerateReport(req, currentUserId, UserId, UserIdOrParentId, AdminId, TenantId);

            // Success needs typed ReportGenerationData with at least one finished format; a null
            // response, other data or zero formats all fall through to the same BadRequest
            // message.
            if (response?.Data is ReportGenerationData result && result.formatsDone > 0)
            {
                // A null base file name is sent back as an empty string.
                var baseName = result.baseFileName ?? string.Empty;
                return Ok(new ReportGenerationResponse
                {
                    StatusCode = 200,
                    message = "Reports generated successfully!",
                    BaseName = baseName,
                    GeneratedFiles = result.GeneratedFiles,
                    IsEmailSent = result.IsEmailSent
                   
                });

            }
            return BadRequest("Invalid format specified");
        }

        [HttpGet("GetReports")]
        public async Task<object> GetAllReports(int pageNo = 1, int pageSize = 10,int filterBy = 0,string searchTerm = "")
        {

            // A UserId that does not parse as a GUID becomes Guid.Empty instead of failing; paging
            // defaults to page 1 of 10.
            var response = await _reportService.GetAllReports(Guid.TryParse(UserId, out Guid id) ? id : Guid.Empty,pageNo, pageSize, filterBy,searchTerm);
            return StatusCode(response.StatusCode, response);

        }

        [HttpPut("UpdateReportName")]
        public async Task<IActionResult> UpdateReportName(UpdateReportDto updateReportDto)
        {
            var response = await _reportService.UpdateReportName(updateReportDto, Guid.TryParse(UserId, out Guid id) ? id : Guid.Empty);
            return StatusCode(response.StatusCode, response);
        }

        [HttpDelete("DeleteReport")]
        public async Task<IActionResult> DeleteReport([FromQuery] Guid id)
        {
            var response = await _reportService.DeleteReport(id, Guid.TryParse(UserId, out Guid userId) ? userId : Guid.Empty);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// Returns Guid.Empty when the NameIdentifier claim is missing or is not a valid GUID.
        /// </summary>
        private Guid GetUserIdFromClaimsIdentity(ClaimsIdentity identity)
        {
            var userIdClaim = identity.FindFirst(ClaimTypes.NameIdentifier);
            if (userIdClaim != null && Guid.TryParse(userIdClaim.Value, out Guid userId))
            {
                return userId;
            }
            return Guid.Empty;
        }
    }

}
