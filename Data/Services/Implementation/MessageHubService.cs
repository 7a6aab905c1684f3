/*
 * Keeps a process-wide map from each authenticated user identifier to that user's latest SignalR
 * connection id, and uses it to push typed messages to chosen users. The hub's connect and
 * disconnect callbacks fill and clear the map. SignalR creates a new hub instance per call, so the
 * map is static. Sends go through the injected hub context, so they also work when the service is
 * called outside a hub invocation. Each sender turns user ids into connection ids, skips the send
 * when none are connected, and calls one typed client method.
 */
using Data.Services.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    [Authorize]
    public class MessageHubService : Hub<IMessageHubClient>, IMessageHubService
    {
        /// <summary>
        /// Holds one entry per user id, so a second connection by the same user replaces the first
        /// and only the latest one receives targeted messages.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> UserConnection = new();

        private readonly IHubContext<MessageHubService, IMessageHubClient> _hubContext;

        public MessageHubService(IHubContext<MessageHubService, IMessageHubClient> hubContext)
        {
            _hubContext = hubContext;
        }

        /// <summary>
        /// Sends to every connection in the map, whatever its user, and unlike the other senders it
        /// does not check for an empty list.
        /// </summary>
        public async Task HandleClientRequest(string message)
        {
            var lstConnections = UserConnection.Select(user => user.Value).ToArray();

            await _hubContext.Clients.Clients(lstConnections).FromServer(message);
        }

        public async Task SendNotification(string[] userIds, string message)
        {
            // Ids with no live connection are dropped; for example, userIds [a, b] with only a
            // connected yields one connection id.
            var lstConnections = UserConnection.Where(x => userIds.Contains(x.Key)).Select(user => user.Value).ToArray();
            if (lstConnections.Any())
                await _hubContext.Clients.Clients(lstConnections).SendMsg(message);
        }

        public async Task EntityAcceptInvitation(string[] userIds)
        {
            var lstConnections = UserConnection.Where(x => userIds.Contains(x.Key)).Select(user => user.Value).ToArray();
            if (lstConnections.Any())
                await _hubContext.Clients.Clients(lstConnections).OnEntityAcceptInvitation(true);
        }

        public async Task OnChangeRequestStatus(string[] userIds)
        {
            var lstConnections = UserConnection.Where(x => userIds.Contains(x.Key)).Select(user => user.Value).ToArray();
            if (lstConnections.Any())
                await _hubContext.Clients.Clients(lstConnections).OnChangeRequestStatus(true);
        }

        public async Task TotalPendingRequests(string[] userIds, int message, int type)
        {
            var lstConnections = UserConnection.Where(x => userIds.Contains(x.Key)).Select(user => user.Value).ToArray();
            if (lstConnections.Any())
            {
                //Pending Requests Type: Client->0, Location->1, Category->2, Organization->3, Entity->4
                switch (type)
                {
                    case 0:
                        await _hubContext.Clients.Clients(lstConnections).TotalPendingRequests(message);
                        break;
                    case 1:
                        await _hubContext.Clients.Clients(lstConnections).TotalLocationPendingRequests(message);
                        break;
                    case 2:
                        await _hubContext.Clients.Clients(lstConnections).TotalCategoryPendingRequests(message);
                        break;
                    case 3:
                        await _hubContext.Clients.Clients(lstConnections).TotalOrganizationPendingRequests(message);
                        break;
                    case 4:
                        await _hubContext.Clients.Clients(lstConnections).TotalEntityPendingRequests(message);
                        break;
                    default:
                        break;
                }
            }
        }

        public override Task OnConnectedAsync()
        {
            var userId = Context.UserIdentifier;
            var connectionId = Context.ConnectionId;
            // Indexer assignment adds or replaces, so reconnecting refreshes the stored connection
            // id.
            UserConnection[userId] = connectionId;
            return base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            var userId = Context.UserIdentifier;
            // Removes the entry only if it still holds this connection id, so closing an older
            // connection does not drop a newer one that replaced it.
            UserConnection.TryRemove(new KeyValuePair<string, string>(userId, Context.ConnectionId));
            return base.OnDisconnectedAsync(exception);
        }
    }
}
