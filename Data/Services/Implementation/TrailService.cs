/*
 * Stores trail records of a customer and pages through them for display. Get filters a customer's
 * trail rows by type and, unless the caller is an admin, narrows them to rows the user referred or
 * received. It then pages them newest first, fills the SearchPage counters and returns DTOs whose
 * Created_at is text in the user's time zone, formatted with the date and time formats read from
 * the token.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.Customers;
using Models.Dto.Clients;
using static Data.Utility.Constants;

namespace Data.Services.Implementation
{
    /// <summary>The referral path and audit trail of a customer.</summary>
    public class TrailService : BaseService, ITrailService
    {
        private readonly IJwtService _jwtService;

        public TrailService(IJwtService jwtService)
        {
            _jwtService = jwtService;
        }

        public async Task<bool> Add(Trail model)
        {
            UnitOfWork.Trail.Add(model);
            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>A user reaches a customer it owns, or one a trail refers to or from it.</summary>
        public bool CheckCustomer(Guid customerId, string userId)
        {
            // Access holds if the user owns the client row, or appears on either side of any trail
            // row of that customer.
            return UnitOfWork.Client.GetQueryable(x => x.Id.Equals(customerId) && x.UserId.Equals(userId)).Any()
                || UnitOfWork.Trail.GetQueryable(x => x.CustomerId.Equals(customerId) && (x.ReferToId == userId || x.ReferById == userId)).Any();
        }

        public async Task<SearchPage<int>> Get(Guid customerId, TrailTypes[] types, bool isAdmin, SearchPage<int> search, string userId, string timezone)
        {
            string dateFormat = _jwtService.ExtractDateFormat();
            string timeFormat = _jwtService.ExtractTimeFormat();

            var trailTypes = types.Select(x => (int)x).ToArray();
            var query = UnitOfWork.Trail.GetQueryable(x => x.CustomerId.Equals(customerId) && trailTypes.Contains(x.Type));
            if (!isAdmin)
            {
                query = query.Where(x => x.ReferToId == userId || x.ReferById == userId);
            }

            // CurrentPage counts from 1: page 3 with PageSize 10 skips 20 rows.
            var entities = await query.OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize).ToListAsync();

            // A second query counts the full filtered set, not just the page.
            search.TotalCount = query.Count();
            // E.g. 25 rows at size 10 give 3 pages, and HasNext is true on pages 1 and 2.
            search.TotalPages = (int)Math.Ceiling(search.TotalCount / (double)search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;

            var data = Mapper.Map<TrailDto[]>(entities);
            foreach (var item in data)
            {
                // The mapped DTO holds Created_at as text, so the DateTime is taken from the
                // entity with the same Id.
                var created = entities.First(x => x.Id == item.Id).Created_at;
                item.Created_at = created.ConvertToTimezone(timezone).ToString(dateFormat + " " + timeFormat);
            }
            search.Data = data;
            return search;
        }
    }
}
