/*
 * Provides the authenticated dashboard API. Its main action gathers all KPI groups from
 * IDashboardService in one call and reshapes them into a single response.
 */
using Data.Services.Contract;
using Data.Utility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.DB;
using Models.Dto.Clients;
using Models.Dto.Dashboard;
using Models.VM;
using Newtonsoft.Json;

namespace TallaNo.Controllers
{

    [Route("api/dashboard")]
    [Authorize]
    public class DashboardController : BaseController
    {
        private IDashboardService dashboardService;

        public DashboardController(IDashboardService dashboardService)
        {
            this.dashboardService = dashboardService;
        }

        /// <summary>
        /// type defaults to an empty string, and from and to default to null when omitted. All four
        /// identity values from the base controller go to the service along with them.
        /// </summary>
        [HttpGet("kpis")]
        public async Task<ActionResult> GetDashboardKPIs(string type = "", DateTime? from= default(DateTime?), DateTime? to = default(DateTime?))
        {
            try
            {
                var response = await dashboardService.DashboardKPIs(UserIdOrParentId, AdminId, TenantId, UserId, type, from, to);
                // Each DTO on the service result is renamed into a section of an anonymous object,
                // for example SPKPIsDto becomes ServiceProvidersKPIs and EntityMapKPIsVM becomes
                // WorldMapKPIs.
                return Ok(new ResponseModel
                {
                    StatusCode = StatusCodes.Status200OK,
                    Title = "Success",
                    Data = new
                    {
                        CustomerKPIs = response.CustomerKPIsDto,
                        ReferralInboundKPIs = response.ReferralInboundKPIsDto,
                        ReferralOutboundKPIs = response.ReferralOutboundKPIsDto,
                        CategoriesKPIs = response.CategoryKPIsDto,
                        EntityLocationKPIs = response.EntityLocationsKPIsDto,
                        WorldMapKPIs = response.EntityMapKPIsVM,
                        EntityKPIs = response.EntityKPIsDto,
                        ServiceProvidersKPIs = response.SPKPIsDto
                    }
                        
                });
            }
            catch (Exception)
            {

                // Any exception is replaced by a 500 with a fixed message, so the exception
                // details never reach the client.
                return StatusCode(StatusCodes.Status500InternalServerError, new ResponseModel(StatusCodes.Status500InternalServerError, $"An error occurred while processing your request, Please try again later"));
            }
            
        }

        /// <summary>
        /// Returns an empty 200 and calls no service.
        /// </summary>
        [HttpGet]
        [Route("")]
        public IActionResult Get()
        {
            return Ok();
        }
    }
}
