/*
 * Serves the authenticated customer API: listing, KPI totals, detail, create, update and delete,
 * plus a customer's surveys. Reads go through ICustomerService (held as clientService) scoped by
 * UserIdOrParentId, with the base controller's Timezone passed to paged lists. Writes validate
 * input in the controller and then call the service. After that they record a notification and, on
 * update, a trail entry, so these side records are written only after the service call returns.
 */
using AutoMapper;
using Data.Services.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Localization;
using Models;
using Models.VM;
using Data.Utility;
using Microsoft.AspNetCore.Components.Forms;
using Models.DB;
using System.Linq.Expressions;
using Models.Dto;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Extensions.Configuration;
using static Data.Utility.Constants;
using Models.DB.Customers;
using Models.Dto.CustomFields;
using Newtonsoft.Json;
using Microsoft.Extensions.Hosting;
using static Google.Apis.Requests.BatchRequest;
using Newtonsoft.Json.Linq;

namespace TallaNo.Controllers
{
    [Route("api/customers")]
    [Authorize]
    public class CustomerController : BaseController
    {
        private readonly ICustomerService clientService;
        private readonly ICustomFieldService customFieldService;
        private readonly IGoogleCloudStorageService googleCloudStorageService;
        private readonly INotificationService notificationService;
        private readonly IAttachmentService attachmentService;
        private readonly IConfiguration configuration;
        private readonly IHostEnvironment hostEnvironment;
        private readonly ISurveyService surveyService;
        private readonly ITrailService trailService;

        public CustomerController(ICustomerService clientService, ICustomFieldService customFieldService,IGoogleCloudStorageService googleCloudStorageService,INotificationService notificationService, IAttachmentService attachmentService, IConfiguration configuration, IHostEnvironment hostEnvironment,ISurveyService surveyService, ITrailService trailService)
        {
            this.clientService = clientService;
            this.customFieldService = customFieldService;
            this.googleCloudStorageService = googleCloudStorageService;
            this.notificationService = notificationService;
            this.attachmentService = attachmentService;
            this.hostEnvironment = hostEnvironment;
            this.configuration = configuration;
            this.surveyService = surveyService;
            this.trailService = trailService;
        }


        /// <summary>
        /// If the customer does not exist for this owner, the reply carries the freshly built page
        /// with only CurrentPage and PageSize set instead of survey results. IsExist is checked
        /// synchronously before the async survey query runs.
        /// </summary>
        [HttpGet]
        [Route("surveys")]
        public async Task<object> GetSurveys(Guid customerId, int surveyType, int pageNo = 1, int pageSize = 10)
        {
            var page = new SearchPage<int>() { CurrentPage = pageNo, PageSize = pageSize };
            var surveys = clientService.IsExist(customerId, UserIdOrParentId) ? await surveyService.GetSurveysByCustomer(customerId, surveyType, page, Timezone) : page;
            
            return Ok( new  ResponseModel
            {
                StatusCode = 200,
                Data = surveys
            });
        }





        /// <summary>
        /// KPI figures come from the service using only the owner id.
        /// </summary>
        [HttpGet("kpis")]
        public async Task<ActionResult> GetCustomerKPIs()
        {
            var kpis = await clientService.GetCustomerKPIs(UserIdOrParentId);
            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = kpis
            });
        }


        /// <summary>
        /// An id that fails the ownership check still gets a 200 reply with Data set to null, so
        /// callers detect a missing customer by the null payload.
        /// </summary>
        [HttpGet]
        [Route("{id}")]

        public async Task<IActionResult> Detail(Guid id)
        {
           
            var customer = clientService.IsExist(id, UserIdOrParentId) ? await clientService.Details(id) : null;

            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = customer
            });
           
        }




        /// <summary>
        /// Builds a SearchPage&lt;int&gt; from the query. The defaults are filterBy 1, page 1 and
        /// size 10, and searchTerm may be null when omitted.
        /// </summary>
        [HttpGet]
        [Route("all")]

        public async Task<object> GetAll(string searchTerm, int filterBy = 1, int pageNo = 1, int pageSize = 10)
        {
            var page = new SearchPage<int>() { FilterBy = filterBy, CurrentPage = pageNo, SearchTerm = searchTerm, PageSize = pageSize };
            var employees = await clientService.GetAll(UserIdOrParentId, page, Timezone);
            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = employees
            });
        }

        /// <summary>
        /// The whole SearchPage&lt;CustomerProfileSearchFilter&gt; is bound from the query string
        /// and handed over unchanged with the owner and time zone.
        /// </summary>
        [HttpGet]
        [Route("table/all")]
        public async Task<object> GetAllWithCustomField([FromQuery] SearchPage<CustomerProfileSearchFilter> searchPage)
        {
            var employees = await clientService.GetAllWithCustomField(UserIdOrParentId, searchPage, Timezone);
            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = employees
            });
        }


        [HttpPost]
        [Route("")]
        public async Task<IActionResult> Add([FromForm] CustomerVM vm)
        {
            // ModelState errors are returned as the Data of a 400 before any defaulting happens.
            if (!ModelState.IsValid)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = 400,
                    Data = ModelState,
                });
            }
            // A missing or zero Gender is replaced with 3 before validation, so 0 never reaches
            // the enum check. Any other value must be defined in Constants.Gender, or the request
            // is rejected.
            if (vm.Gender == null || vm.Gender == 0)
            {

                vm.Gender = 3;
            }
            if (vm.Gender.HasValue && !Enum.IsDefined(typeof(Constants.Gender), vm.Gender))
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Title = Constants.ExceptionErrors.GenderInvalid,

                });
            }
            // The service receives both the owner id and the acting user id. The notification is
            // written only after Add returns, and the new id is returned in Data.
            var customerId = await clientService.Add(vm, UserIdOrParentId, UserId);
            await notificationService.Add(new Notification { Message = $"New customer {vm.FirstName} {vm.LastName} is successfully added", NotifyById = UserId });
            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = new
                {
                    Id = customerId
                },
                Title= $"New customer {vm.FirstName} {vm.LastName} is successfully added"
            });
        }

        /// <summary>
        /// Update checks run in order: model state, empty route GUID, existence of the customer for
        /// this owner, then Gender. Unlike Add, a null Gender passes through unchanged, and 0 fails
        /// the enum check unless 0 is defined there.
        /// </summary>
        [HttpPut]
        [Route("{id:guid}")]
        public async Task<IActionResult> Update([FromRoute] Guid id, [FromForm] CustomerVM vm)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = 400,
                    Data = ModelState,
                });
            }

            if (id == Guid.Empty)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Constants.ExceptionErrors.InvalidInputData });
            }

            var client = await clientService.Get(id, UserIdOrParentId);
            if (client == null)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Constants.ExceptionErrors.UserNotFound });
            }
            if (vm.Gender.HasValue && !Enum.IsDefined(typeof(Constants.Gender), vm.Gender))
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Title = Constants.ExceptionErrors.GenderInvalid,

                });
            }
            var customerId = await clientService.Update(id, vm, UserIdOrParentId);
            await notificationService.Add(new Notification { Message = $"Customer {vm.FirstName} {vm.LastName} is successfully updated", NotifyById = UserId });
            // After the update, a notification and then a trail entry linked to the customer id
            // are added, in that order. Data is always true once execution reaches this point.
            await trailService.Add(new Trail { Title = "Customer profile has updated",CustomerId=id, Notes="", Comments = UserName + " has update profile", ChangedById = UserId ,Type=4,Status=15});

            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = true,
                Title= $"Customer {vm.FirstName} {vm.LastName} is successfully updated"
            });

        }


        /// <summary>
        /// An empty GUID is rejected before the service is called.
        /// </summary>
        [HttpDelete]
        [Route("{id}")]
        public async Task<IActionResult> Delete([FromRoute] Guid id)
        {

            if (Guid.Empty.Equals(id))
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Constants.ExceptionErrors.InvalidInputData });
            }
            // DeleteNew reports success by returning the customer's name. A null or empty name is
            // treated as failure and yields the 400 below, while a name produces both a
            // notification and a 200 reply naming the customer.
            var customerName = await clientService.DeleteNew(id, UserIdOrParentId);



            if (!string.IsNullOrEmpty(customerName))
            {
                await notificationService.Add(new Notification { Message = "Customer " + customerName + " is successfully deleted", NotifyById = UserId });
                return Ok(new ResponseModel { StatusCode = 200, Title = "Customer " + customerName + " is successfully deleted" });
            }
            return BadRequest(new ResponseModel { StatusCode = 400, Title = Constants.ExceptionErrors.DeletingDataHasBeenFailed, Errors = Constants.ExceptionErrors.DeletingDataHasBeenFailed });
        }






    }
}
