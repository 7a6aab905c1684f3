/*
 * Exposes the authenticated referral API under api/refers. It reports inbound and outbound KPIs,
 * lists and filters referrals, creates and re-initiates referrals to entities, changes a
 * referral's status and assigns service providers. Persistence and lookups go through the injected
 * services. Follow-up work is handed to Hangfire: notifications, trail entries, HTML emails, and
 * delayed 24-hour, 72-hour and survey jobs. Those jobs target the public [NonAction] methods in
 * this class or service methods. Hangfire records the method and its arguments and runs it later,
 * outside the HTTP request. For that reason, the caller's ids and name are captured as plain
 * arguments when the job is enqueued.
 */
using AutoMapper;
using Data.Services.Contract;
using static Data.Utility.Constants;
using Hangfire;
using Models;
using Models.Utility.Constants;
using Models.VM;
using System.Security.Claims;
using Data.Utility.EnumModels;
using Models.Utility;
using Data.Utility.Helpers;
using System.Text;
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Models.DB;
using Models.DB.Customers;
using Models.Dto;
using Models.Dto.Clients;

namespace TallaNo.Controllers;

/// <summary>
/// The route prefix and [Authorize] apply to every action here, so each endpoint requires an
/// authenticated caller; the background-job methods are excluded from routing by [NonAction].
/// </summary>
[Route("api/refers")]
[Authorize]
public class ReferController(IBackgroundJobClient backgroundJobClient, IReferService referralService, IGoogleCloudStorageService googleCloudStorageService, IEmailService emailService, ITrailService trailService, IMessageHubService messageHub, IEntityService entityService, ICustomerService customerService, INotificationService notificationService, IConfiguration configuration, IHostEnvironment hostEnvironment, IImageConverter imageConverter, ISurveyService surveyService) : BaseController
{
    /// <summary>
    /// Each field is initialised from the primary-constructor parameter of the same name, and the
    /// members read these readonly fields.
    /// </summary>
    private readonly IBackgroundJobClient backgroundJobClient = backgroundJobClient;
    private readonly IReferService referralService = referralService;
    private readonly IGoogleCloudStorageService googleCloudStorageService = googleCloudStorageService;
    private readonly IEmailService emailService = emailService;
    private readonly ITrailService trailService = trailService;
    private readonly IMessageHubService messageHub = messageHub;
    private readonly IEntityService entityService = entityService;
    private readonly ICustomerService customerService = customerService;
    private readonly INotificationService notificationService = notificationService;
    private readonly IConfiguration configuration = configuration;
    private readonly IHostEnvironment hostEnvironment = hostEnvironment;

    private readonly IImageConverter imageConverter = imageConverter;
    private readonly ISurveyService surveyService = surveyService;

    [HttpGet("inbound/kpis")]
    public IActionResult ReferralInboundKPIs()
    {
        // The KPIs are scoped by UserIdOrParentId, the same owner key that the list, add and
        // status-change calls below pass to the referral service.
        var data = referralService.GetInboundKPIs(UserIdOrParentId);
        return Ok(new ResponseModel(200, data));
    }

    [HttpGet("outbound/kpis")]
    public IActionResult ReferralOutboundKPIs()
    {
        var data = referralService.GetOutboundKPIs(UserIdOrParentId);
        return Ok(new ResponseModel(200, data));
    }

    [HttpGet]
    [Route("all/status")]
    public IActionResult GetAllStatus()
    {
        // Builds one EnumStatusModel per BoundStatus member, in the order Enum.GetValues returns
        // them, so clients can show every status without hard-coding the enum.
        List<EnumStatusModel> res = [];
        var list = Enum.GetValues(typeof(BoundStatus)).OfType<BoundStatus>().ToList();
        foreach (var el in list)
        {
            res.Add(new EnumStatusModel(el));
        }
        return Ok(new ResponseModel { StatusCode = 200, Data = res });
    }

    [HttpPost]
    [Route("entity-to-customer")]
    public async Task<IActionResult> Refer(CustomerReferVM vm)
    {
        try
        {
            // Validation and the customer lookup both run before anything is written, so a bad
            // request or an unknown CustomerId leaves no referral and queues no jobs.
            if (!ModelState.IsValid)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Data = ModelState, Title = ExceptionErrors.InvalidInputData });
            }
            var customer = await customerService.Get(vm.CustomerId);
            if (customer == null)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Data = ModelState, Title = "Customer not found" });
            }
            // Add returns a tuple: Item1 is success, Item2 is the referral group id used by the
            // notification and 24-hour jobs, Item3 decides whether to schedule the expiry job, and
            // Item4 is the numeric referral id that job needs.
            var isSuccess = await referralService.Add(vm, UserIdOrParentId, UserId, TenantId);
            if (isSuccess.Item1)
            {
                // The notification job gets AdminId, UserId and UserName as values because it runs
                // after this request has ended.
                backgroundJobClient.Enqueue(() => SendNotificationAfterCreate(isSuccess.Item2, customer, vm, AdminId, UserId, UserName));
                // Scheduled for 24 hours later, the service call then decides from the group's
                // state what, if anything, to send.
                backgroundJobClient.Schedule(() => SendFirstReferralRequestExceed24Hours(isSuccess.Item2), DateTime.UtcNow.AddHours(24));
                if (isSuccess.Item3)
                {
                    // The expiry check is queued only when Add reports it is needed, and it
                    // receives the long referral id rather than the group id.
                    backgroundJobClient.Schedule(() => ExpiredReferralRequestExceed72Hours(isSuccess.Item4), DateTime.UtcNow.AddHours(72));
                }

                return Ok(new ResponseModel { StatusCode = 200, Title = $"Referred {customer?.FirstName ?? string.Empty} {customer?.LastName ?? string.Empty} successfully" });
            }
            else
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Data = ModelState, Title = ExceptionErrors.InvalidInputData });
            }
        }
        catch (Exception ex)
        {
            // Any exception, including ones thrown by the services, becomes a 400 response whose
            // title is the exception message.
            return BadRequest(new ResponseModel { StatusCode = 400, Title = ex.Message });
        }
    }

    [HttpGet]
    [Route("reinitiate")]
    public async Task<IActionResult> Reinitiate([FromQuery] Guid referralGroupId)
    {
        try
        {
            // The service rebuilds a CustomerReferVM from the earlier group, or returns null when
            // the group has no details; null yields a 200 with an explanatory title instead of an
            // error.
            var vm = await referralService.Reinitiate(referralGroupId, AdminId);
            if (vm == null)
            {
                return Ok(new ResponseModel { StatusCode = 200, Title = "There is no details with this referral" });
            }
            var customer = await customerService.Get(vm.CustomerId);
            if (customer == null)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Data = ModelState, Title = "Customer not found" });
            }

            // The rebuilt request goes through the same Add path as a new referral, so it gets the
            // same tuple and the same follow-up jobs.
            var isSuccess = await referralService.Add(vm, UserIdOrParentId, UserId, TenantId);
            if (isSuccess.Item1)
            {
                // The old group is marked as re-initiated only after the new referral was added,
                // so a failed Add leaves the original group untouched.
                await referralService.MarkDoneReinitiated(referralGroupId);

                backgroundJobClient.Enqueue(() => SendNotificationAfterCreate(isSuccess.Item2, customer, vm, AdminId, UserId, UserName));
                backgroundJobClient.Schedule(() => SendFirstReferralRequestExceed24Hours(isSuccess.Item2), DateTime.UtcNow.AddHours(24));
                if (isSuccess.Item3)
                {
                    backgroundJobClient.Schedule(() => ExpiredReferralRequestExceed72Hours(isSuccess.Item4), DateTime.UtcNow.AddHours(72));
                }

                return Ok(new ResponseModel { StatusCode = 200, Title = $"This referral re-initiate successfully" });
            }
            else
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Data = ModelState, Title = ExceptionErrors.InvalidInputData });
            }
        }
        catch (Exception ex)
        {
            return BadRequest(new ResponseModel { StatusCode = 400, Title = ex.Message });
        }
    }

    [HttpGet]
    [Route("outbound")]
    public async Task<IActionResult> Outbound([FromQuery] SearchPage<OutboundReferralSearchFilter> searchPage, string? customerId = null)
    {
        // Without a customerId the outbound list is unfiltered; a non-empty value that is not a
        // valid Guid is rejected instead of being ignored.
        Guid? customer = null;
        if (!string.IsNullOrEmpty(customerId))
        {
            if (!Guid.TryParse(customerId, out var parsedCustomerId))
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = ExceptionErrors.InvalidInputData });
            customer = parsedCustomerId;
        }
        var res = await referralService.GetAllOutBound(UserIdOrParentId, AdminId, searchPage, Timezone, customer);
        return Ok(new ResponseModel { StatusCode = 200, Data = res });
    }

    [HttpGet]
    [Route("inbound")]
    public async Task<IActionResult> Inbound([FromQuery] SearchPage<InboundReferralSearchFilter> searchPage)
    {
        var res = await referralService.GetAllInBound(UserIdOrParentId, AdminId, searchPage, Timezone);
        return Ok(new ResponseModel { StatusCode = 200, Data = res });
    }

    [HttpPatch]
    [Route("changeStatus/{id:long}")]
    public async Task<IActionResult> ChangeStatus(IOBoundStatusVM vm)
    {
        // Zero in either field means the body did not carry a usable status or id. The checks use
        // vm.Id from the body, and the {id} route value is not read here.
        if (vm.Status == 0 || vm.Id == 0)
        {
            return BadRequest(new ResponseModel { StatusCode = 400, Errors = ExceptionErrors.InvalidInputData });
        }
        var referralBound = await referralService.Get(vm.Id);
        if (referralBound == null)
        {
            return BadRequest(new ResponseModel { StatusCode = 400, Errors = ExceptionErrors.DataNotFound });
        }
        // Only Accepted, Rejected and Cancelled refuse a repeat of the current status. For
        // example, setting Contacted on a referral that is already Contacted passes this check and
        // goes on to the service.
        if ((vm.Status == (int)BoundStatus.Accepted || vm.Status == (int)BoundStatus.Rejected || vm.Status == (int)BoundStatus.Cancelled) && referralBound.Status == vm.Status)
        {
            return BadRequest(new ResponseModel { StatusCode = 400, Errors = $"Request already {(BoundStatus)vm.Status}" });
        }
        Guid referralId = Guid.Empty;
        var res = false;
        try
        {
            (res, referralId) = await referralService.ChangeStatus(vm, UserIdOrParentId);
        }
        catch (Exception ex)
        {
            return BadRequest(new ResponseModel { StatusCode = 400, Errors = ex.Message });
        }
        if (!res)
        {
            return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.SomethingGoesWrong });
        }

        var status = 0;
        var title = string.Empty;
        var notes = string.Empty;
        string comment = string.Empty;
        // A missing middle name leaves two spaces between first and last name. For example, "Ana",
        // null, "Lee" produces "Ana  Lee".
        var customerName = $"{referralBound?.Customer?.FirstName} {referralBound?.Customer?.MiddleName ?? string.Empty} {referralBound?.Customer?.LastName ?? string.Empty}";
        var referrerName = referralBound?.ReferTo?.FirstName + " " + (referralBound?.ReferTo?.LastName ?? string.Empty);
        // Each branch sets the trail title, comment and status for one target status. A status not
        // listed here leaves title and comment empty and status 0 in the trail.
        if (vm.Status == (int)BoundStatus.Accepted)
        {
            title = "Service Accepted";
            comment = referrerName + " has accepted the referred customer, " + customerName + ".";
            status = (int)BoundStatus.Accepted;
            // Accepting schedules the 72-hour expiry check with vm.Id, the same long id used by
            // the create path.
            backgroundJobClient.Schedule(() => ExpiredReferralRequestExceed72Hours(vm.Id), DateTime.UtcNow.AddHours(72));
        }
        else if (vm.Status == (int)BoundStatus.Rejected)
        {
            title = "Service Rejected";
            comment = referrerName + " has rejected the referred customer, " + customerName + ".";
            // Rejection is the only branch that copies notes into the trail.
            notes = vm?.RejectionNotes ?? string.Empty;
            status = (int)BoundStatus.Rejected;
        }
        else if (vm.Status == (int)BoundStatus.ServiceCompleted)
        {
            title = "Service Completed";
            comment = referrerName + " has successfully completed the new service for " + customerName + ".";
            status = (int)BoundStatus.ServiceCompleted;

            // Get survey settings for this tenant
            var settings = await surveyService.GetSurveySettings(TenantId);
            // The delay comes from the tenant's settings. With InitialSendTimeHours 48, both jobs
            // below are due 48 hours from now.
            var initialDueTime = DateTime.UtcNow.AddHours((double)settings.InitialSendTimeHours);
            var frequencyDays = (int)settings.RepeatFrequency;
            // The completion email is always scheduled for a completed service, regardless of the
            // reminder settings.
            backgroundJobClient.Schedule(() => referralService.SendReferCompleteEmail(vm.Id, TenantId, false), initialDueTime);
            var details = await referralService.GetCustomerReferralsCompleted(vm.Id);
            // The reminder tracker is created only when completed-referral details exist and a
            // non-default RepeatFrequency is set, so tenants without a frequency get just the
            // single email.
            if (details != null && settings.RepeatFrequency != default)
            {
                backgroundJobClient.Schedule(() => referralService.CreateSurveyReminderTracker(
                    vm.Id,
                    details.CustomerId,
                    TenantId,
                    frequencyDays,
                    settings.ReminderChannel,
                    settings.ReminderSendTimeHours
                ), initialDueTime);
            }
        }
        else if (vm.Status == (int)BoundStatus.Contacted)
        {
            title = "Service Contacted";
            comment = $"The new customer, {customerName}, has been contacted by {referrerName}.";
            status = (int)BoundStatus.Contacted;
        }
        else if (vm.Status == (int)BoundStatus.NonResponsive)
        {
            title = "Non Responsive Customer Service";
            comment = referrerName + " is unable to proceed with the new service for " + customerName + " due to a lack of response from the customer.";
            status = (int)BoundStatus.NonResponsive;
        }
        else if (vm.Status == (int)BoundStatus.NotBooked)
        {
            title = "Service Not Booked";
            comment = referrerName + " has not booked the new service for " + customerName + ".";
            status = (int)BoundStatus.NotBooked;
        }
        else if (vm.Status == (int)BoundStatus.NotCompleted)
        {
            title = "Service Not Completed";
            comment = referrerName + " has not completed the new service for " + customerName + ".";
            status = (int)BoundStatus.NotCompleted;
        }
        else if (vm.Status == (int)BoundStatus.Cancelled)
        {
            title = "Service Canceled";
            comment = referrerName + " has canceled the referred customer, " + customerName + ".";
            status = (int)BoundStatus.Cancelled;
        }
        else if (vm.Status == (int)BoundStatus.Expired)
        {
            title = "Service Expired";
            comment = referrerName + " has expired the referred customer, " + customerName + ".";
            status = (int)BoundStatus.Expired;
        }
        else if (vm.Status == (int)BoundStatus.Requested)
        {
            title = "Service Requested";
            comment = referrerName + " has requested the referred customer, " + customerName + ".";
            status = (int)BoundStatus.Requested;
        }
        else if (vm.Status == (int)BoundStatus.Booked)
        {
            title = "Service Booked";
            comment = referrerName + " has booked the new service for " + customerName + ".";
            status = (int)BoundStatus.Booked;
        }
        // The trail is built here from the referral loaded before the change, but it is written by
        // the background job, not in this request.
        var newTrail = new Trail
        {
            CustomerId = referralBound.CustomerId,
            Title = title,
            Type = (int)TrailType.Notification,
            ReferById = referralBound.ReferById,
            ReferToId = referralBound.ReferToId,
            Notes = notes,
            Comments = comment,
            Status = status,
        };
        // The Trail object and the view model are stored as job arguments, so the job writes
        // exactly the values computed above.
        backgroundJobClient.Enqueue(() => SendNotificationAfterStatusChange(newTrail, referralBound.CustomerId, referralBound.ReferById, vm, UserId, UserName));
        return Ok(new ResponseModel { StatusCode = 200, Title = $"Refer has been {(BoundStatus)vm.Status} successfully" });
    }

    [HttpPatch]
    [Route("assign/sp")]
    public async Task<IActionResult> SetAssignServiceProvider(IOBoundAssignServiceProviderVM vm)
    {
        try
        {
            // The service returns false for a failed assignment; exceptions are turned into a 400
            // with their message.
            var res = await referralService.SetAssignServiceProvider(vm, UserIdOrParentId, AdminId, UserName);
            return !res ? BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.SomethingGoesWrong }) : Ok(new ResponseModel { StatusCode = 200, Title = "Service Provider is successfully assigned" });
        }
        catch (Exception ex)
        {
            return BadRequest(new ResponseModel { StatusCode = 400, Errors = ex.Message });
        }
    }

    /// <summary>
    /// This method is public so Hangfire can invoke it, and [NonAction] keeps it from becoming an
    /// endpoint. It writes two trail entries, stores one notification and then pushes two hub
    /// messages to the referrer. If a later step throws and the job is retried, the earlier trail
    /// and notification writes run again.
    /// </summary>
    [NonAction]
    public async Task SendNotificationAfterStatusChange(Trail newTrail, Guid CustomerId, string ReferById, IOBoundStatusVM vm, string userId, string username)
    {
        var status = (BoundStatus)vm.Status;
        await trailService.Add(newTrail);
        // The second trail records who made the change, and its comment reuses the first trail's
        // title, e.g. "Jo has changed status to Service Accepted".
        await trailService.Add(new Trail
        {
            Title = "Customer referral status has changed",
            CustomerId = CustomerId,
            Notes = "",
            Comments = username + " has changed status to " + newTrail.Title,
            ChangedById = userId,
            Type = (int)TrailType.Action,
            Status = (int)TrailStatus.SendNoteToCustomer
        });

        await notificationService.Add(new Notification
        {
            Message = $"Refer has been {status} successfully",
            NotifyById = userId,
            NotifyToId = ReferById,
        });

        // Both hub calls target only ReferById, so the referring user receives the live message
        // and the status-change signal.
        await messageHub.SendNotification([ReferById],
    $"{username} {status} your referral");
        await messageHub.OnChangeRequestStatus([ReferById]);
    }

    [NonAction]
    public async Task SendNotificationAfterCreate(Guid groupId, CustomerDto customer, CustomerReferVM vm, string adminId, string userId, string username)
    {
        // The admin's own id is left out of the recipients, so the admin is neither notified about
        // nor sent a hub message for a referral to themselves.
        var entitiesIds = vm.EntitiesIdAddress?.Select(x => x.Id).Where(x => !x.Equals(adminId)).ToArray();
        var entities = await entityService.GetEntitiesByIds(entitiesIds);
        // Each entity gets two notifications. The first has no NotifyToId and records the sender's
        // confirmation; the second is addressed to the entity.
        foreach (var item in entities)
        {

            await notificationService.Add(new Notification
            {
                Message = $"Referred {customer?.FirstName ?? string.Empty} {customer?.LastName ?? string.Empty} to {item?.Entity?.FirstName ?? string.Empty} {item?.Entity?.LastName ?? string.Empty} successfully",
                NotifyById = userId,
            });
            await notificationService.Add(new Notification
            {
                Message = $"{username} referred you customer {customer?.FirstName ?? string.Empty} {customer?.LastName ?? string.Empty}",
                NotifyToId = item?.EntityId ?? string.Empty,
                NotifyById = userId,
            });
        }

        //here we send signalR to entity
        await messageHub.SendNotification(entitiesIds,
    $"{username} referred you customer {customer?.FirstName ?? string.Empty} {customer?.LastName ?? string.Empty}");

        // The emails go out last, after all notifications and the hub message, and inside the same
        // job.
        await SendReferEmail(groupId, adminId, username);
    }

    /// <summary>
    /// A thin wrapper that gives Hangfire a controller method to schedule; all the 24-hour logic is
    /// in the referral service.
    /// </summary>
    [NonAction]
    public async Task SendFirstReferralRequestExceed24Hours(Guid groupId)
    {
        await referralService.SendFirstReferralRequestExceed24Hours(groupId);
    }

    /// <summary>
    /// A thin wrapper for the delayed expiry job; the service decides whether the referral
    /// identified by this long id should expire.
    /// </summary>
    [NonAction]
    public async Task ExpiredReferralRequestExceed72Hours(long referralId)
    {
        await referralService.ExpiredReferralRequestExceed72Hours(referralId);
    }

    [NonAction]
    public async Task SendReferEmail(Guid groupId, string adminId, string username)
    {
        // When the service finds no details for the group and admin, the method returns without
        // sending any email.
        var result = await referralService.GetCustomerReferralsDetails(groupId, adminId);
        if (result != null)
        {
            // The count is taken before the loop and fills the template's entityCount placeholder.
            var entitiesCountStr = result.ReferralUsers.Count().ToString();
            var stringBuilder = new StringBuilder();

            // Iterate through providers to build HTML for listing providers
            foreach (var (val, i) in result.ReferralUsers.Select((val, i) => (val, i)))
            {
                var referral = val;
                var entity = referral;
                var providerUser = entity.Entity;
                var entitySpecialties = entity.EntitySpecialties;

                var imageUrl = (providerUser == null || string.IsNullOrEmpty(providerUser?.ProfileImage))
                    ? string.Empty
                    : providerUser.ProfileImage;
                // Initials are the upper-cased first letters of first and last name; a missing
                // name contributes nothing.
                var rawInitials = $"{providerUser?.FirstName?.FirstOrDefault()}{providerUser?.LastName?.FirstOrDefault()}".Trim().ToUpper();

                // When only one initial results and a first name exists, up to two words of the
                // first name are used. For example, FirstName "mary ann" with LastName null gives
                // raw "M", which becomes "MA".
                var firstInitial = rawInitials.Length == 1 && !string.IsNullOrEmpty(providerUser?.FirstName)
                    ? string.Concat(providerUser.FirstName.Split(' ', 2).Take(2).Select(n => n.FirstOrDefault())).Trim().ToUpper()
                    : rawInitials;

                // Each provider card links to the public network page for the group and is
                // numbered from 1. If the image fails to load, the onerror handler hides it and
                // shows the initials block instead.
                stringBuilder
                    .Append(
                    $@"
                    <a href=""{configuration["AppBaseUrl"]}/public/network?groupId={groupId}"" style=""text-decoration: none;"" target=""_blank"">
                    <div class=""provider"">
                        <div class=""provider-number"">{i + 1}</div>
                        <div class=""provider-image"">
                            <img height=""20px"" width=""20px"" style=""border-radius: 50%;"" src=""{imageUrl}"" alt=""{providerUser?.FirstName ?? string.Empty} {providerUser?.LastName ?? string.Empty}""
                                    onerror =""this.style.display='none'; this.nextElementSibling.style.display='block';"" >"
                        + $@"
                            <div class=""initials"" style=""display: none;"">
                                {firstInitial}
                            </div>
                        </div>
                        <div class=""provider-info"">
                            <strong>{providerUser?.FirstName ?? string.Empty} {providerUser?.LastName ?? string.Empty}</strong>
                            <span style=""font-size: 14px; font-weight: 400;"">{(entitySpecialties?.Count() <= 0 ? "" : string.Join(", ", entitySpecialties?.Select(s => s.Specialty?.Name ?? "") ?? []))}</span>
                        </div>
                    </div>
                    </a>
                ");
            }

            // Keys in lower camel case carry the customer, sender and provider data. The
            // upper-case keys are passed with empty values.
            var input = new Dictionary<string, string>
            {
                { "clientName",$"{result?.Customer?.FirstName ?? string.Empty} {result?.Customer?.LastName ?? string.Empty}"},
                {"apiUrl",$"{configuration["ApiBaseUrl"]}/EmailTemplates"},
                {"referByName",username},
                {"clientContactNo",result?.Customer?.Phone ?? string.Empty},
                {"clientEmail",result?.Customer?.Email ?? string.Empty},
                {"comments",result?.CustomerNotes ?? string.Empty},
                {"referrals",stringBuilder.ToString()},
                {"entityCount",entitiesCountStr},
                {"viewDetailsHref",$"{configuration["AppBaseUrl"]}/public/network?groupId={groupId}"},
                {"NEW_ENTITY",string.Empty},{"REFERRING_REQUEST",string.Empty},{"HELLO_CLIENT",string.Empty},{"REFER_SEND_TO_CUSTOMER_INFO",string.Empty},{"REFER_TO",string.Empty},{"CUSTOMER_NAME",string.Empty},{"CONTACT_NO",string.Empty},{"EMAIL",string.Empty}
                ,{"COMMENTS",string.Empty},{"VIEW_DETAILS",string.Empty},
            };
            // The customer's preferred language selects the email language, with English used when
            // it is unset or zero. The same language is also used for every provider email below.
            var language = GeneralHelper.GetLanguageCode(result?.Customer?.PreferredLanguage != null && result.Customer.PreferredLanguage != 0 ? (PreferredLanguage)result.Customer.PreferredLanguage : PreferredLanguage.English);
            // One email goes to the customer's address using referring-request.html from
            // wwwroot/EmailTemplates under the content root.
            await emailService.Send(new EmailTemplateData("ENTITY_REFERRING_REQUEST_SUBJECT", result?.Customer?.Email ?? string.Empty, Path.Combine(
              hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"), "referring-request.html", input), language);
            // Each referred entity then gets its own email from referring-request-to-entity.html.
            // Its notes and interest fields are empty, and the language field holds the enum name
            // of the customer's language.
            foreach (var referralUser in result.ReferralUsers)
            {
                var dictionary = new Dictionary<string, string>
                {
                    {"userNameTo", referralUser.Entity?.FirstName + " " + referralUser.Entity?.LastName},
                    {"userNameFrom", username},
                    {"customerName",$"{result?.Customer?.FirstName ?? string.Empty} {result?.Customer?.LastName ?? string.Empty}"},
                    {"phone",result?.Customer?.Phone ?? string.Empty},
                    {"email",result?.Customer?.Email ?? string.Empty},
                    {"language",result?.Customer?.PreferredLanguage == null? string.Empty : Enum.GetName(typeof(PreferredLanguage),result?.Customer?.PreferredLanguage??0) ?? ""},
                    {"notes",string.Empty},
                    {"interest",string.Empty},{"href",$"{configuration["AppBaseUrl"]}/public/network?groupId={groupId}"}
                };
                //here we send email to referral provider
                await emailService.Send(new EmailTemplateData("New_Referral_Request_Subject", referralUser.Entity?.Email ?? string.Empty, Path.Combine(
                       hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"), "referring-request-to-entity.html", dictionary), language);
            }
        }

    }


    /// <summary>
    /// Returns HTML star markup: a filled star for each integer below the rating, then gray stars
    /// until 5. For example, a rating of 3 gives 3 filled and 2 gray; a fractional rating rounds
    /// the filled count up.
    /// </summary>
    private string GenerateStarRating(double rating)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < rating; i++)
        {
            sb.Append("<div style='margin-left: 2px' class='star'></div>");
        }
        for (double i = rating; i < 5; i++)
        {
            sb.Append("<div style='margin-left: 2px' class='gray-star'></div>");
        }
        return sb.ToString();
    }

}
