/*
 * Pages a user's notifications, marks all of them as read, and adds a notification record.
 */
using Models;
using Models.DB;

namespace Data.Services.Contract
{
    public interface INotificationService
    {
        Task<SearchPage<int>> GetAll(string userId, string timezone, SearchPage<int> search);
        Task<bool> MarkAllAsRead(string userId);
        Task<bool> Add(Notification model);
    }
}
