/*
 * Serves category and specialty management under api/categories for signed-in users and hands
 * storage and checks to the category, specialty and notification services. Tenant, admin and user
 * scope come from the base controller's properties, not from the request. Each reply is wrapped in
 * a ResponseModel whose StatusCode matches the HTTP result. Adding, updating and deleting a
 * category also posts a notification. An update brings the category's specialty list in line with
 * the request, deleting stored entries the request no longer lists and adding entries sent with no
 * Id.
 */
using Data.Services.Contract;
using static Data.Utility.Constants;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.DB;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.CategoriesSpeciality;
using Models.VM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TallaNo.Controllers
{
    /// <summary>
    /// The Authorize attribute applies to every action below.
    /// </summary>
    [Route("api/categories")]
    [Authorize]
    public class CategoryController : BaseController
    {
        /// <summary>
        /// These injected services are the controller's only fields, so each request runs only
        /// through them and the base controller's identity values.
        /// </summary>
        private readonly ICategoryService categoryService;
        private readonly ISpecialtyService specialityService;
        private readonly INotificationService notificationService;

        public CategoryController(ICategoryService categoryService, ISpecialtyService specialtyService, INotificationService notificationService)
        {
            this.categoryService = categoryService;
            this.specialityService = specialtyService;
            this.notificationService = notificationService;
        }

        [HttpGet("kpis")]
        public async Task<IActionResult> GetKPIs()
        {
            // KPIs are scoped by AdminId and UserIdOrParentId rather than by TenantId.
            var kpis = await categoryService.GetKPIs(AdminId, UserIdOrParentId);
            return Ok(new ResponseModel(200, kpis));
        }

        [HttpGet]
        [Route("ddl")]
        public async Task<ActionResult> GetAllCategories()
        {
            // The ddl route returns the tenant's list with no paging; the overload below is told
            // apart only by its route and its query-bound search model.
            var vms = await categoryService.GetAllVM(TenantId);
            return Ok(new ResponseModel() { StatusCode = 200, Data = vms });
        }

        [HttpGet]
        [Route("")]
        public async Task<ActionResult> GetAllCategories([FromQuery] SearchPage<CategorySearchFilter> searchPage)
        {
            // The paging and filter model is bound from the query string, and the caller's
            // Timezone is passed with it.
            var result = await categoryService.GetAll(UserIdOrParentId, TenantId, searchPage, Timezone);
            return Ok(new ResponseModel() { StatusCode = 200, Data = result });
        }

        [HttpGet]
        [Route("{id:int}")]
        public async Task<ActionResult> GetCategory(int id)
        {
            var category = await categoryService.Get(id, TenantId);
            return Ok(new ResponseModel() { StatusCode = 200, Data = category });
        }

        [HttpPost]
        [Route("")]
        public async Task<ActionResult> Add(CategoriesVM vm)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(new ResponseModel() { StatusCode = 400, Title = ExceptionErrors.InvalidInputData, Data = ModelState });
                }
                // Its return value is unused, so only an exception from this call can stop the
                // add; the catch turns that exception into a 400 carrying its message.
                categoryService.CheckDuplicate(TenantId, vm.Name);

                // Only Name and Color are copied into the DTO.
                await categoryService.Add(new CategoryDto() { Name = vm.Name, Color = vm.Color }, TenantId, UserId);
                // The notification is added after the category is saved, so if it fails the
                // category stays added but the caller gets a 400.
                await notificationService.Add(new Notification { Message = $"Category {vm.Name} is successfully added", NotifyById = UserId });
                return Ok(new ResponseModel() { StatusCode = 200, Title = $"Category {vm.Name} is successfully added", Data = true });


            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel() { StatusCode = 400, Errors = ex.Message });
            }
        }

        [HttpPost]
        [Route("speciality")]
        public async Task<ActionResult> AddSpeciality(SpecialtyAddVM vm)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(new ResponseModel() { StatusCode = 400, Title = ExceptionErrors.InvalidInputData, Data = ModelState });
                }

                // A null or empty list skips the insert and still returns 200.
                if (vm?.Specialties?.Any() ?? false)
                {
                    // Specialties are scoped by AdminId, while categories use TenantId.
                    await specialityService.AddRange(vm.Specialties, vm.CategoryId, AdminId);
                }

                return Ok(new ResponseModel() { StatusCode = 200, Title = "Category specialities are successfully added", Data = true });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel() { StatusCode = 400, Errors = ex.Message });
            }
        }

        [HttpPut]
        [Route("{id:int}")]
        public async Task<ActionResult> Update(int id, CategoriesVM vm)
        {
            try
            {
                if (id <= 0 || !ModelState.IsValid)
                {
                    return BadRequest(new ResponseModel() { StatusCode = 400, Title = ExceptionErrors.InvalidInputData, Data = ModelState });
                }

                // A null list gives null, which is not false, so it passes; only an explicit empty
                // list is rejected here.
                if (vm.Specialties?.Any() == false)
                {
                    return BadRequest(new ResponseModel() { StatusCode = 400, Title = ExceptionErrors.SpecialtyAtLatestOne, Errors = ExceptionErrors.SpecialtyAtLatestOne });
                }

                // Passing id lets the category keep its own name without being counted as a
                // duplicate.
                categoryService.CheckDuplicate(TenantId, vm.Name, id);

                var res = await categoryService.Update(new CategoryDto() { Id = id, Name = vm.Name, Color = vm.Color }, TenantId);


                // A false result is reported below as CategoryNotFound.
                if (res)
                {
                    if (vm?.Specialties?.Any() ?? false)
                    {
                        //Get all ids from the vm that we got from the front-end
                        var oldIds = vm.Specialties.Where(x => x.Id > 0).ToArray().Select(x => x.Id).ToArray(); //IDs of speciality of the vm
                        var specialities = await specialityService.GetAllByCategoryId(id, AdminId); //get all old specialities from the category id

                        //check if speciality doesn't exist any more in the list
                        if (specialities?.Any() ?? false)
                        {

                            // For example, if the stored specialties are 1, 2 and 3 and the
                            // request holds 1, 3 and a new entry, only 2 is picked for removal.
                            var specialitiesToRemove = specialities.Where(x => !oldIds.Contains(x.Id)).ToList();
                            try
                            {
                                // This check runs before any delete. If it throws, nothing is
                                // removed, but the category update above is already saved.
                                await categoryService.GetSpecialtiesToAllAssociatedEntities(specialitiesToRemove.Select(x => x.Id).ToArray());
                            } catch (Exception e)
                            {
                                return BadRequest(new ResponseModel() { StatusCode = 400, Title = e.Message, Errors = e.Message });
                            }
                            foreach (var item in specialitiesToRemove)
                            {
                                // Deletes run one at a time, so a failure partway through leaves
                                // the earlier ones deleted.
                                await specialityService.Delete(item.Id, id, AdminId);
                            }

                        }

                        var addableEntities = vm.Specialties.Where(x => x.Id == null || x.Id == 0).ToArray(); //New specialities are added with id == null or id == 0

                        // AddRange runs only when at least one entry has no Id.
                        if (addableEntities.Any())
                        {
                            await specialityService.AddRange(vm.Specialties, id, AdminId);
                        }
                    }

                    await notificationService.Add(new Notification { Message = $"Category {vm.Name} is successfully updated", NotifyById = UserId });
                }

                // The success message uses the name from the request.
                return !res ? BadRequest(new ResponseModel() { StatusCode = 400, Title = ExceptionErrors.CategoryNotFound, Errors = ExceptionErrors.CategoryNotFound })
                    : Ok(new ResponseModel() { StatusCode = 200, Title = $"Category {vm.Name} is successfully updated", Data = true });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel() { StatusCode = 400, Errors = ex.Message });
            }
        }

        [HttpDelete]
        [Route("{id:int}")]
        public async Task<ActionResult> DeleteCategory(int id)
        {
            if (id <= 0)
            {
                // ModelState is returned as Data even though the only check here is the route id.
                return BadRequest(new ResponseModel() { StatusCode = 400, Title = ExceptionErrors.InvalidInputData, Data = ModelState });
            }

            string categoryName = string.Empty;
            try
            {
                // This must run before Delete: an exception from it returns a 400 before anything
                // is removed. The name it returns is used in the messages below.
                categoryName = await categoryService.GetCategoryToAllAssociatedEntities(id);
            }
            catch (Exception e)
            {
                return BadRequest(new ResponseModel() { StatusCode = 400, Errors = e.Message, Title = e.Message });
            }


            // This action has no try/catch around Delete or the notification, so an exception from
            // either is not wrapped in a ResponseModel.
            var res = await categoryService.Delete(id, TenantId);
            if (res)
            {
                await notificationService.Add(new Notification { Message = $"Category {categoryName} is successfully deleted", NotifyById = UserId });
                return Ok(new ResponseModel() { StatusCode = 200, Title = $"Category {categoryName} is successfully deleted", Data = res });
            }

            // A false result from Delete sends no notification.
            return BadRequest(new ResponseModel() { StatusCode = 400, Title = ExceptionErrors.DeleteFailed });
        }

        [HttpDelete]
        [Route("{id:int}/specialties/{specialtyId:int}")]
        public async Task<ActionResult> DeleteSpecialty(int id, int specialtyId)
        {
            if (id <= 0 || specialtyId <= 0)
            {
                return BadRequest(new ResponseModel() { StatusCode = 400, Title = ExceptionErrors.InvalidInputData, Data = ModelState });
            }

            // The specialty delete is scoped by both the category id and AdminId, and it posts no
            // notification.
            var res = await specialityService.Delete(specialtyId, id, AdminId);


            return !res ? BadRequest(new ResponseModel() { StatusCode = 400, Title = ExceptionErrors.DeleteFailed })
                : Ok(new ResponseModel() { StatusCode = 200, Title = ResponseText.DeletedSuccessfully, Data = res });
        }


    }
}
