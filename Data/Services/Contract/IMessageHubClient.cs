/*
 * Lists the calls the server can make on connected clients: text messages, pending-request counts
 * for each request kind, and boolean signals for accepted invitations and status changes.
 */
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface IMessageHubClient
    {
        Task FromServer(string message);
        Task SendMsg(string message);
        Task TotalPendingRequests(int count);
        Task TotalLocationPendingRequests(int count);
        Task TotalCategoryPendingRequests(int count);
        Task TotalEntityPendingRequests(int count);
        Task TotalOrganizationPendingRequests(int count);
        Task OnEntityAcceptInvitation(bool msg);
        Task OnChangeRequestStatus(bool msg);
    }
}
