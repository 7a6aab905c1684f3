/*
 * Saves notifications, serves a user's unseen ones paged and converted to their timezone, and can
 * mark them all as seen. Reading and marking use the same filter for which notifications belong to
 * a user.
 */
using Models.Dto.User;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB;
using Models.Dto;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    public class NotificationService : BaseService, INotificationService
    {
        public async Task<bool> Add(Notification model)
        {
            UnitOfWork.Notification.Add(model);
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<SearchPage<int>> GetAll(string userId, string timezone, SearchPage<int> search)
        {
            // A notification belongs to the user when it has no recipient and the user sent it, or
            // when the user is its recipient; seen ones are excluded.
            var query = UnitOfWork.Notification.GetQueryable(x => !x.IsSeen && ((x.NotifyBy != null && x.NotifyById.Equals(userId) && x.NotifyTo == null) || (x.NotifyTo != null && x.NotifyToId.Equals(userId))));
            if (query?.Any() != true)
            {
                return search;
            }

            // Counted before paging so TotalCount covers all unseen notifications, not just this
            // page.
            int totalCount = await query.CountAsync();
            // Projected inside the query, so only these columns and the sender's and recipient's
            // names, email and image are read; a missing sender or recipient stays null.
            var data = await query
                .OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize).Select(x => new NotificationDto
                {
                    Created_at = x.Created_at,
                    Id = x.Id,
                    IsSeen = x.IsSeen,
                    Message = x.Message,
                    NotificationType = x.NotificationType,
                    NotifyById = x.NotifyById,
                    NotifyBy = x.NotifyBy == null ? null : new UserBasicDetails { FirstName = x.NotifyBy.FirstName, LastName = x.NotifyBy.LastName, Email = x.NotifyBy.Email, ProfileImage = x.NotifyBy.ProfileImage },
                    NotifyToId = x.NotifyToId,
                    NotifyTo = x.NotifyTo == null ? null : new UserBasicDetails { FirstName = x.NotifyTo.FirstName, LastName = x.NotifyTo.LastName, Email = x.NotifyTo.Email, ProfileImage = x.NotifyTo.ProfileImage },
                    Route = x.Route,
                    Type = x.Type,
                }).ToListAsync();

            search.TotalCount = totalCount;
            search.TotalPages = (int)Math.Ceiling(search.TotalCount / (double)search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;

            foreach (var item in data)
            {
                // Converted after the query has run, on each loaded DTO.
                item.Created_at = item.Created_at.ConvertToTimezone(timezone);
            }

            search.Data = data;
            return search;
        }

        public async Task<bool> MarkAllAsRead(string userId)
        {
            var notifications = UnitOfWork.Notification.GetQueryable(x => !x.IsSeen && ((x.NotifyBy != null && x.NotifyById.Equals(userId) && x.NotifyTo == null) || (x.NotifyTo != null && x.NotifyToId.Equals(userId))));
            // Loads every matching unseen notification and flags it, then one save writes all
            // changes; with none matching it still calls save.
            foreach(var item in notifications.ToArray())
            {
                item.IsSeen = true;
            }
            return await UnitOfWork.SaveChangesAsync();
        }
    }
}
