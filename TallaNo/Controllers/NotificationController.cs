/*
 * Serves the caller's notifications one page at a time and marks them all read. The listing asks
 * the notification service for a filtered page. It then rewrites the ProfileImage of each
 * notification's sender and recipient in place. A stored image becomes a signed cloud-storage URL,
 * and a missing one becomes a generated-avatar URL built from the person's name or email.
 */
using Data.Services.Contract;
using Data.Utility;
using static Data.Utility.Constants;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.Dto;
using System.Threading.Tasks;

namespace TallaNo.Controllers;

[Route("api/notifications")]
[Authorize]
public class NotificationController : BaseController
{

    private readonly INotificationService notificationService;
    private readonly IGoogleCloudStorageService googleCloudStorageService;
    private readonly IConfiguration configuration;
    public NotificationController(INotificationService notificationService, IGoogleCloudStorageService googleCloudStorageService, IConfiguration configuration)
    {
        this.notificationService = notificationService;
        this.googleCloudStorageService = googleCloudStorageService;
        this.configuration = configuration;
    }

    [HttpGet]
    [Route("")]
    public async Task<IActionResult> GetAllUnread(int filter = 0, int pageNo = 1, int pageSize = 10)
    {
        // When Data is non-null it is cast to List<NotificationDto>, and the cast throws if the
        // service put any other type there.
        var result = await notificationService.GetAll(UserIdOrParentId, Timezone, new SearchPage<int>() { FilterBy = filter, CurrentPage = pageNo, PageSize = pageSize });
        if (result.Data != null)
        {
            foreach (var item in (List<NotificationDto>)result.Data)
            {
                if (item.NotifyBy != null)
                {
                    if (!string.IsNullOrEmpty(item.NotifyBy.ProfileImage))
                    {
                        // Signed URLs are awaited one after another. A page of 10 notifications
                        // with both parties set therefore makes up to 20 sequential storage calls.
                        item.NotifyBy.ProfileImage = await googleCloudStorageService.GetSignedUrlAsync(item.NotifyBy.ProfileImage, false, 30);
                    }
                    else
                    {
                        var nameAvtar = item.NotifyBy.FirstName != null && item.NotifyBy.LastName != null ? Uri.EscapeDataString(item.NotifyBy.FirstName) + "+" + Uri.EscapeDataString(item.NotifyBy.LastName) : Uri.EscapeDataString(item.NotifyBy?.Email?.Split("@")[0] ?? string.Empty);
                        item.NotifyBy.ProfileImage = "https://ui-avatars.com/api/?name=" + nameAvtar + "&size=330";
                    }
                }
                // The recipient is handled the same way, independently of the sender, so either
                // side may be null without affecting the other.
                if (item.NotifyTo != null)
                {
                    if (!string.IsNullOrEmpty(item.NotifyTo.ProfileImage))
                    {
                        item.NotifyTo.ProfileImage = await googleCloudStorageService.GetSignedUrlAsync(item.NotifyTo.ProfileImage, false, 30);
                    }
                    else
                    {
                        var nameAvtar = item.NotifyTo.FirstName != null && item.NotifyTo.LastName != null ? Uri.EscapeDataString(item.NotifyTo.FirstName) + "+" + Uri.EscapeDataString(item.NotifyTo.LastName) : Uri.EscapeDataString(item.NotifyTo?.Email?.Split("@")[0] ?? string.Empty);
                        item.NotifyTo.ProfileImage = "https://ui-avatars.com/api/?name=" + nameAvtar + "&size=330";
                    }
                }
            }
        }
        // Data carries the whole service result, including the images rewritten above, not only
        // the notification list.
        return Ok(new ResponseModel() { StatusCode = StatusCodes.Status200OK, Data = result });
    }


    /// <summary>
    /// Over a GET, this calls the service's MarkAllAsRead for UserIdOrParentId. The response holds
    /// only a fixed success title, not the value the service returned.
    /// </summary>
    [HttpGet]
    [Route("markAllUnread")]
    public async Task<IActionResult> MarkAllUnread()
    {
        var result = await notificationService.MarkAllAsRead(UserIdOrParentId);

        return Ok(new ResponseModel() { StatusCode = StatusCodes.Status200OK, Title = ResponseText.MarkAllAsReadSuccessfully });
    }
}
