/*
 * Serves survey endpoints under api/survey, with most calls scoped by the base controller's
 * TenantId and dates shaped by its Timezone. One group handles customer survey responses: a paged
 * list, a single item, KPIs and an anonymous submission. The other handles survey definitions
 * (list, get, add, update, delete) and per-tenant survey settings. Reads and Delete return the
 * service result directly, so exceptions propagate from them. The add, update and settings actions
 * catch any exception and return its message in a 400 ResponseModel.
 */
using System;
using Data.Services.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.Dto.Surveys;
using Models.VM;

namespace TallaNo.Controllers
{
    [Route("api/survey")]
    [Authorize]
    public class SurveyController : BaseController
    {
        /// <summary>
        /// Survey service that performs every operation. The controller only binds input, supplies
        /// tenant and timezone, and wraps the results.
        /// </summary>
        private readonly ISurveyService surveyService;
        public SurveyController(ISurveyService surveyService)
        {
            this.surveyService = surveyService;
        }

        #region Customer Survey
        [HttpGet("customer-surveys")]
        public async Task<ActionResult> GetCustomerSurveys(string searchTerm, int pageNo = 1, int pageSize = 10)
        {
            // Builds the search page inline from query values. With only ?searchTerm=x it requests
            // page 1 with 10 items per page.
            var result = await this.surveyService.GetCustomerSurveys(
                this.TenantId,
                new SearchPage<int>() { SearchTerm = searchTerm, CurrentPage = pageNo, PageSize = pageSize },
                this.Timezone
                );

            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = result
            });
        }

        /// <summary>
        /// The long route constraint keeps non-numeric ids from matching this action. The parameter
        /// Id binds to {id} because route value binding ignores case.
        /// </summary>
        [HttpGet("customer-survey/{id:long}")]
        public async Task<ActionResult> GetCustomerSurvey(long Id)
        {
            var result = await this.surveyService.GetCustomerSurvey(Id, this.Timezone, this.TenantId);

            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = result
            });
        }

        [HttpGet("customer-survey/kpis")]
        public async Task<ActionResult> GetCustomerSurveyKPIs()
        {
            var result = await this.surveyService.GetCustomerSurveyKPIs(this.TenantId);

            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = result
            });
        }


        /// <summary>
        /// Overrides the class-level Authorize, so unauthenticated callers can submit. No tenant id
        /// is passed here, only the submitted view model.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("add/customer-survey")]
        public async Task<ActionResult> AddCustomerSurvey(CustomerSurveyVM vm)
        {
            try
            {
                await this.surveyService.AddCustomerSurvey(vm);

                return Ok(new ResponseModel
                {
                    StatusCode = 200,
                    Title = $"Customer survey is successfully added",
                    Data = true
                });
            }
            catch (Exception ex)
            {
                // The exception text is sent back to the client in Errors.
                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Errors = ex.Message
                });
            }
        }
        #endregion

        [AllowAnonymous]
        [HttpGet("all")]
        public async Task<ActionResult> GetAll(
            [FromQuery] int surveyType,
            [FromQuery] string token
            )
        {
            // Tenant resolution: an authenticated identity uses TenantId, otherwise a non-empty
            // token query value is used, and with neither the service receives string.Empty. For
            // example, an anonymous call with token=abc passes "abc".
            object tenantId = string.Empty;
            if (HttpContext?.User?.Identity?.IsAuthenticated == true)
            {
                tenantId = TenantId;
            }
            else if (!string.IsNullOrEmpty(token))
            {
                tenantId = token;
            }

            var result = await this.surveyService.GetAll(surveyType, tenantId, Timezone);

            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = result
            });
        }

        [HttpGet]
        [Route("{Id:long}")]
        public async Task<ActionResult> Get(long Id)
        {
            // Lookup is scoped by both id and TenantId.
            var result = await this.surveyService.Get(Id, this.TenantId, Timezone);

            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = result
            });
        }

        [HttpDelete]
        [Route("{Id:long}")]
        public async Task<ActionResult> Delete(long Id)
        {
            // The service result is not inspected. The response is 200 unless the call throws.
            await this.surveyService.Delete(Id, this.TenantId);

            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Title = "Survey deleted successfully",
            });
        }

        [HttpPost]
        public async Task<ActionResult> Add(SurveyDto vm)
        {
            try
            {
                // The tenant comes from the caller's claims, not from the DTO. Any exception
                // becomes a 400 with its message.
                await this.surveyService.Add(vm, this.TenantId);

                return Ok(new ResponseModel
                {
                    StatusCode = 200,
                    Title = $"Survey {vm.Title} is successfully added",
                    Data = true
                });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Errors = ex.Message
                });
            }
        }

        [HttpPut]
        [Route("{Id:long}")]
        public async Task<ActionResult> Update(long Id, SurveyDto vm)
        {
            try
            {
                // The route Id and the body are passed separately, together with TenantId.
                await this.surveyService.Update(Id, vm, this.TenantId);

                return Ok(new ResponseModel
                {
                    StatusCode = 200,
                    Title = $"Survey {vm.Title} is successfully updated",
                    Data = true
                });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Errors = ex.Message
                });
            }
        }

        [HttpGet("settings")]
        public async Task<ActionResult> GetSurveySetting()
        {
            try
            {
                // Settings are read per tenant. Errors are caught like the write actions above.
                var result = await this.surveyService.GetSurveySettings(this.TenantId);

                return Ok(new ResponseModel
                {
                    StatusCode = 200,
                    Title = $"Survey settings successfully fetched",
                    Data = result
                });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Errors = ex.Message
                });
            }
        }

        [HttpPut("settings")]
        public async Task<ActionResult> UpdateSurveySetting(SurveySettingsVM vm)
        {
            try
            {
                // Returns whatever the service yields from the update as Data.
                var result = await this.surveyService.UpdateSurveySettings(this.TenantId, vm);

                return Ok(new ResponseModel
                {
                    StatusCode = 200,
                    Title = $"Survey settings successfully updated",
                    Data = result
                });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Errors = ex.Message
                });
            }
        }
    }
}
