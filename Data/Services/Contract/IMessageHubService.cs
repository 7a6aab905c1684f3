/*
 * Server-side sender that pushes notifications, pending-request counts and status signals to an
 * array of user ids.
 */
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface IMessageHubService
    {
        Task SendNotification(string[] userIds, string message);
        Task TotalPendingRequests(string[] userIds, int message, int type);
        Task EntityAcceptInvitation(string[] userIds);
        Task OnChangeRequestStatus(string[] userIds);
    }
}
