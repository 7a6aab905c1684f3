/*
 * Exposes authenticated HTTP endpoints that add notes to an entity or a customer and return those
 * notes a page at a time. Each action first checks its input and the caller's link to the target.
 * For entities that check goes through the entity service, and for customers through the trail
 * service; the action then hands storage or querying to the notes service and wraps every outcome
 * in a ResponseModel. Caller identity comes from the base controller's AdminId, UserId and
 * UserIdOrParentId. The entity listing also uses the Identity user manager to refuse note type 2
 * to callers in the entity role.
 */
using Data.Services.Contract;
using Data.Utility;
using static Data.Utility.Constants;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.DB.Users;
using Models.VM;

namespace TallaNo.Controllers;

/// <summary>
/// Every action requires an authenticated caller, and routes split into entity and customer
/// sub-paths under api/notes.
/// </summary>
[Route("api/notes")]
[Authorize]
public class NotesController : BaseController
{
    private readonly INotesService notesService;
    private readonly ICustomerService customerService;
    private readonly IEntityService entityService;
    private readonly ITrailService trailService;
    /// <summary>
    /// Read only by the entity listing, which uses it to load the AdminId user and fetch its roles.
    /// </summary>
    private readonly UserManager<User> userManager;

    public NotesController(INotesService notesService, ICustomerService customerService, IEntityService entityService, ITrailService trailService, UserManager<User> userManager)
    {
        this.notesService = notesService;
        this.customerService = customerService;
        this.entityService = entityService;
        this.trailService = trailService;
        this.userManager = userManager;
    }

    /// <summary>
    /// Adds an entity note only after the entity resolves to a user id for AdminId, then passes
    /// that resolved id to the service together with UserIdOrParentId and UserId.
    /// </summary>
    [HttpPost]
    [Route("entity")]
    public async Task<IActionResult> Add(NotesEntityVM vm)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(new ResponseModel { StatusCode = StatusCodes.Status400BadRequest, Title = ExceptionErrors.InvalidInputData, Data = ModelState });
        }
        // A null result means no entity user matches for this admin, and the action reports it as
        // user-not-found.
        var entityUserId = entityService.GetUserEntityId(vm.EntityId, AdminId);
        if (!entityUserId.HasValue)
        {
            return BadRequest(new ResponseModel { StatusCode = StatusCodes.Status400BadRequest, Title = ExceptionErrors.UserNotFound, Errors = ExceptionErrors.UserNotFound });
        }

        // A false return from the service becomes a generic 400 response rather than an exception.
        if (!await notesService.AddNotes(vm, UserIdOrParentId, entityUserId.Value, UserId))
        {
            return BadRequest(new ResponseModel { StatusCode = StatusCodes.Status400BadRequest, Title = ExceptionErrors.SomethingGoesWrong });
        }

        // The int is cast to NoteType so the message shows the enum member's name; a value with no
        // matching member prints as the bare number.
        return Ok(new ResponseModel { StatusCode = StatusCodes.Status200OK, Title = $"{(NoteType)vm.NoteType} notes successfully added" });
    }

    /// <summary>
    /// Pages an entity's notes, with defaults of page 1 and 5 items, unlike the customer listing's
    /// 10.
    /// </summary>
    [HttpGet]
    [Route("entity/{entityId}/{noteType}")]
    public async Task<IActionResult> Get([FromRoute] string entityId, [FromRoute] int noteType, int pageNo = 1, int pageSize = 5)
    {
        // The id arrives as a string, so the empty guid is matched by its default text form; this
        // ordinal comparison lets other spellings through to the existence check.
        if (Guid.Empty.ToString().Equals(entityId))
        {
            return BadRequest(new ResponseModel { StatusCode = StatusCodes.Status400BadRequest, Errors = ExceptionErrors.CustomerIsRequired, Title = ExceptionErrors.CustomerIsRequired });
        }
        if (!entityService.IsExistEntity(entityId, AdminId))
        {
            return BadRequest(new ResponseModel { StatusCode = StatusCodes.Status400BadRequest, Errors = ExceptionErrors.UserNotFound, Title = ExceptionErrors.UserNotFound });
        }

        // Note type 2 gets an extra gate. The AdminId user is loaded; if it is missing the action
        // returns 401, and if it holds the entity role the action returns 400 with a private-notes
        // message.
        if (noteType == 2)
        {
            var user = await userManager.FindByIdAsync(AdminId.ToString());
            if (user == null)
            {
                return Unauthorized(new ResponseModel()
                {
                    StatusCode= StatusCodes.Status401Unauthorized,
                    Errors = ExceptionErrors.Unauthorized
                });
            }
            var roles = await userManager.GetRolesAsync(user);
            if (roles.Any(x => x.Equals(RolesConstant.EntityRole)))
            {
                return BadRequest(new ResponseModel { StatusCode = StatusCodes.Status400BadRequest, Errors = "You have no rights to access private notes" });
            }
        }
        // Page number and size go into SearchPage unchecked, and Timezone is forwarded for the
        // service to use.
        var notes = await notesService.GetAllNotesByEntityId(entityId, UserIdOrParentId, noteType, new SearchPage<int>() { CurrentPage = pageNo, PageSize = pageSize }, Timezone);

        return Ok(new ResponseModel { StatusCode = StatusCodes.Status200OK, Data = notes });
    }

    /// <summary>
    /// Adds a customer note only when the trail service links the customer to UserIdOrParentId;
    /// this overload has no entity lookup and passes only UserIdOrParentId and UserId.
    /// </summary>
    [HttpPost]
    [Route("customer")]
    public async Task<IActionResult> Add(NotesCustomerVM vm)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(new ResponseModel { StatusCode = StatusCodes.Status400BadRequest, Title = ExceptionErrors.InvalidInputData, Data = ModelState });
        }
        var checkTrailUserToCustomerExist = trailService.CheckCustomer(vm.CustomerId, UserIdOrParentId);
        if (!checkTrailUserToCustomerExist)
        {
            return BadRequest(new ResponseModel { StatusCode = StatusCodes.Status400BadRequest, Title = ExceptionErrors.UserNotFound, Errors = ExceptionErrors.UserNotFound });
        }

        if (!await notesService.AddNotes(vm, UserIdOrParentId, UserId))
        {
            return BadRequest(new ResponseModel { StatusCode = StatusCodes.Status400BadRequest, Title = ExceptionErrors.SomethingGoesWrong });
        }

        return Ok(new ResponseModel { StatusCode = StatusCodes.Status200OK, Title = $"{(NoteType)vm.NoteType} notes successfully added" });
    }

    [HttpGet]
    [Route("customer/{customerId}/{noteType}")]
    public async Task<IActionResult> Get([FromRoute] Guid customerId, [FromRoute] int noteType, int pageNo = 1, int pageSize = 10)
    {
        if (Guid.Empty.Equals(customerId))
        {
            return BadRequest(new ResponseModel { StatusCode = StatusCodes.Status400BadRequest, Errors = ExceptionErrors.CustomerIsRequired, Title = ExceptionErrors.CustomerIsRequired });
        }

        // The caller counts as admin if either its own role or its parent role equals the admin
        // role. Admins skip the trail check, and the flag is also passed to the service.
        var isAdmin = (RoleName.Equals(RolesConstant.AdminRole) || ParentRoleName.Equals(RolesConstant.AdminRole));
        if (!isAdmin)
        {
            var checkTrailUserToCustomerExist = trailService.CheckCustomer(customerId, UserIdOrParentId);
            if (!checkTrailUserToCustomerExist)
            {
                return BadRequest(new ResponseModel { StatusCode = StatusCodes.Status400BadRequest, Errors = ExceptionErrors.UserNotFound, Title = ExceptionErrors.UserNotFound });
            }
        }
        var notes = await notesService.GetAllNotesByCustomerId(customerId, UserIdOrParentId, noteType, isAdmin, new SearchPage<int>() { CurrentPage = pageNo, PageSize = pageSize }, Timezone);

        return Ok(new ResponseModel { StatusCode = StatusCodes.Status200OK, Data = notes });
    }
}
