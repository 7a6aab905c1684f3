/*
 * Exposes authenticated HTTP endpoints for custom fields. Clients can define fields per target
 * type, choose which fields appear as table columns, and read or write field values for a customer
 * (by GUID) or an entity (by string id). Every action delegates to the injected
 * ICustomFieldService and wraps the outcome in a ResponseModel whose StatusCode matches the HTTP
 * result, except Delete, as noted there. Calls that define or list fields pass UserIdOrParentId
 * from the base controller as the owner, while the value endpoints pass only the route id.
 */
using AutoMapper;
using Data.Services;
using Data.Services.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.Dto.CustomFields;
using Models.VM;
using System.Linq;
using System.Net.Sockets;

namespace TallaNo.Controllers
{
    [Route("api/customField")]
    [Authorize]
    public class CustomFieldController : BaseController
    {
        private readonly ICustomFieldService customFieldService;
        public CustomFieldController(ICustomFieldService customFieldService)
        {
            this.customFieldService = customFieldService;
        }

        /// <summary>
        /// Returns the fields chosen for table display for one target type. The int route
        /// constraint means a non-numeric segment does not match this route.
        /// </summary>
        [HttpGet]
        [Route("display-fields/{targetType:int}")]
        public async Task<IActionResult> GetCustomerActiveFieldsForTable([FromRoute] int targetType)
        {
            var activeFields = await customFieldService.GetCustomFieldForTableDisplayField(UserIdOrParentId, targetType);
            return Ok(new ResponseModel { StatusCode = 200, Data = activeFields });
        }

        /// <summary>
        /// Saves the posted array of display-field settings for the target type. The service's
        /// boolean alone decides between the 400 and 200 replies, and no exception handling happens
        /// here.
        /// </summary>
        [HttpPost]
        [Route("display-fields/{targetType:int}")]
        public async Task<IActionResult> AddCustomerActiveFieldsForTable([FromRoute] int targetType, [FromBody] CustomFieldTableDisplayFieldsDto[] dto)
        {
            var isAdded = await customFieldService.AddDisplayFieldsCustomFields(UserIdOrParentId, targetType, dto);
            if (!isAdded)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = "Sorry,error occur during updating display fields, Please try again later" });
            }
            else
            {
                return Ok(new ResponseModel { StatusCode = 200, Title = "Update display fields successfully" });
            }
        }


        [HttpGet]
        [Route("customer/{id:guid}")]
        public async Task<IActionResult> GetCustomerCustomFields([FromRoute] Guid id)
        {
            var customFieldValues = await customFieldService.GetAllCustomerFieldWithValues(id);
            return Ok(new ResponseModel { StatusCode = 200, Data = customFieldValues });
        }
        /// <summary>
        /// The success check treats a missing list and an empty list differently. A null
        /// CustomFieldsInputs makes ?.Any() yield null, and null != false holds, so with isAdded
        /// still false the request gets a 400. An empty list gives Any() == false, the service is
        /// never called, and the reply is 200. A non-empty list calls the service, and a false
        /// result gives 400.
        /// </summary>
        [HttpPost]
        [Route("customer/{id:guid}")]
        public async Task<IActionResult> AddCustomerCustomFields(CustomerCustomFieldVM vm, [FromRoute] Guid id)
        {
            var isAdded = false;
            if (vm.CustomFieldsInputs?.Any() == true)
            {
                isAdded = await customFieldService.AddCustomFieldInputsForCustomer(vm.CustomFieldsInputs, id);
            }
            if (!isAdded && vm.CustomFieldsInputs?.Any() != false)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = "Sorry, the adding of the custom field values failed. Please try again." });
            }

            return Ok(new ResponseModel { StatusCode = 200, Title = "Custom field Values has been successfully added." });
        }
        /// <summary>
        /// Uses the same null, empty and non-empty branching as the add action above, but with the
        /// update call. An empty list returns 200 without touching the service.
        /// </summary>
        [HttpPut]
        [Route("customer/{id:guid}")]
        public async Task<IActionResult> UpdateCustomerCustomFields(CustomerCustomFieldVM vm, [FromRoute] Guid id)
        {
            var isUpdated = false;
            if (vm.CustomFieldsInputs?.Any() == true)
            {
                isUpdated = await customFieldService.UpdateCustomFieldInputsForCustomer(vm.CustomFieldsInputs, id);
            }
            if (!isUpdated && vm.CustomFieldsInputs?.Any() != false)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = "Sorry, the updating of the custom field values failed. Please try again." });
            }

            return Ok(new ResponseModel { StatusCode = 200, Title = "Custom field Values has been successfully updated." });
        }


        /// <summary>
        /// The entity id is an unconstrained string, so any single path segment matches, unlike the
        /// guid-constrained customer routes.
        /// </summary>
        [HttpGet]
        [Route("entity/{id}")]
        public async Task<IActionResult> GetEntityCustomFields([FromRoute] string id)
        {
            var customFieldValues = await customFieldService.GetAllEntityFieldWithValues(id);
            return Ok(new ResponseModel { StatusCode = 200, Data = customFieldValues });
        }
        /// <summary>
        /// Mirrors the customer add action for entities: null inputs give 400, and an empty list
        /// gives 200 without a service call.
        /// </summary>
        [HttpPost]
        [Route("entity/{id}")]
        public async Task<IActionResult> AddEntityCustomFields(CustomerCustomFieldVM vm, [FromRoute] string id)
        {
            var isAdded = false;
            if (vm.CustomFieldsInputs?.Any() == true)
            {
                isAdded = await customFieldService.AddCustomFieldInputsForEntity(vm.CustomFieldsInputs, id);
            }
            if (!isAdded && vm.CustomFieldsInputs?.Any() != false)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = "Sorry, the adding of the custom field values failed. Please try again." });
            }

            return Ok(new ResponseModel { StatusCode = 200, Title = "Custom field Values has been successfully added." });
        }
        /// <summary>
        /// Entity counterpart of the customer update, with the same three outcomes.
        /// </summary>
        [HttpPut]
        [Route("entity/{id}")]
        public async Task<IActionResult> UpdateEntityCustomFields(CustomerCustomFieldVM vm, [FromRoute] string id)
        {
            var isUpdated = false;
            if (vm.CustomFieldsInputs?.Any() == true)
            {
                isUpdated = await customFieldService.UpdateCustomFieldInputsForEntity(vm.CustomFieldsInputs, id);
            }
            if (!isUpdated && vm.CustomFieldsInputs?.Any() != false)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = "Sorry, the updating of the custom field values failed. Please try again." });
            }

            return Ok(new ResponseModel { StatusCode = 200, Title = "Custom field Values has been successfully updated." });
        }







        /// <summary>
        /// Returns the result of the service's GetAll for this owner and target type, which is a
        /// different service call from the one behind all/{targetType}.
        /// </summary>
        [HttpGet]
        [Route("active/list/{targetType:int}")]
        public async Task<IActionResult> GetAllActiveForAdding([FromRoute] int targetType)
        {
            var fields = await customFieldService.GetAll(UserIdOrParentId, targetType);
            return Ok(new ResponseModel { StatusCode = 200, Data = fields });
        }



        [HttpPost]
        [Route("new")]
        public async Task<IActionResult> Add(CustomFieldVM vm)
        {
            // CheckDuplicate runs before Add with the name, target type and owner, and its return
            // value is not read, so only an exception from it can stop the request. Any exception
            // from either call is caught below and sent back as a 400 whose Errors field is the
            // exception message.
            try
            {
                customFieldService.CheckDuplicate(vm.Name, vm.TargetType, UserIdOrParentId);
                
                var isAdded = await customFieldService.Add(vm, UserIdOrParentId);
                if (!isAdded)
                {
                    return BadRequest(new ResponseModel { StatusCode = 400, Errors = "Sorry, the addition of the custom field failed. Please try again." });
                }

                return Ok(new ResponseModel { StatusCode = 200, Title = "Custom field has been successfully added." });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = ex.Message });
            }
            
        }


        [HttpPut]
        [Route("update/{id:long}")]
        public async Task<IActionResult> Update([FromRoute] long id,CustomFieldUpdateVM vm)
        {
            // The route id is passed to CheckDuplicate as an extra argument. TargetType from the
            // body is used only for that check, because Update receives just the name, the
            // required flag, the id and the owner.
            try
            {
                customFieldService.CheckDuplicate(vm.Name, vm.TargetType, UserIdOrParentId, id);
                var isUpdated = await customFieldService.Update(vm.Name, vm.IsRequired, id, UserIdOrParentId);



                if (!isUpdated)
                {
                    return BadRequest(new ResponseModel { StatusCode = 400, Errors = "Sorry, the updating of the custom field failed. Please try again." });
                }

                return Ok(new ResponseModel { StatusCode = 200, Title = "Custom field has been successfully updated." });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = ex.Message });
            }
            
                
        }




        /// <summary>
        /// forcefully defaults to false when the query string omits it and is passed straight to
        /// the service. An exception does not become an HTTP error: it returns HTTP 200 with
        /// StatusCode 409 and the exception message in the body, so clients must read the body's
        /// StatusCode. A false result without an exception gives a 400.
        /// </summary>
        [HttpDelete]
        [Route("{id:long}")]
        public async Task<IActionResult> Delete([FromRoute] long id,[FromQuery] bool forcefully=false)
        {
            var isDeleted = false;
            try
            {
                 isDeleted = await customFieldService.Delete(id, UserIdOrParentId, forcefully);

            }
            catch (Exception ex) {
                return Ok(new ResponseModel { StatusCode = 409, Errors = ex.Message });
            }
            if (!isDeleted)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = "Sorry, the delete of the custom field failed. Please try again." });
            }

            return Ok(new ResponseModel { StatusCode = 200, Title = "Custom field has been successfully deleted." });
        }


        /// <summary>
        /// Returns GetAllForListing for the owner and target type.
        /// </summary>
        [HttpGet]
        [Route("all/{targetType:int}")]
        public async Task<IActionResult> GetAll([FromRoute] int targetType)
        {
            var fields = await customFieldService.GetAllForListing(UserIdOrParentId, targetType);
            return Ok(new ResponseModel { StatusCode = 200, Data = fields });
        }




        /// <summary>
        /// Sends the whole CustomFieldActiveVM with the owner to MakeActive. A false result gives a
        /// 400 with the generic update-failed message.
        /// </summary>
        [HttpPatch]
        [Route("make_active")]
        public async Task<IActionResult> MakeActive(CustomFieldActiveVM vm)
        {
            var isUpdated = await customFieldService.MakeActive(vm, UserIdOrParentId);
            if (!isUpdated)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = "Sorry, the updating of the custom field failed. Please try again." });
            }

            return Ok(new ResponseModel { StatusCode = 200, Title = "Custom field has been successfully updated." });
        }



    }
}
