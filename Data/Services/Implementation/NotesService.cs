/*
 * Stores notes tied to a user, and optionally to a user entity, and returns paged note lists for a
 * customer or an entity. The add overloads map a view model to a Notes record, stamp the owner and
 * creator ids, and save at once. The list methods share one pattern. They filter the notes and
 * return the search object untouched when nothing matches. Otherwise they fetch one page
 * newest-first with its creator loaded, fill the paging fields from a total count, and render each
 * creation time as a string using the timezone and formats from the JWT service.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB;
using Models.Dto;
using Models.VM;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    public class NotesService : BaseService, INotesService
    {
        private IJwtService _jwtService;
        public NotesService(IJwtService jwtService)
        {
            _jwtService = jwtService;
        }

        public async Task<bool> AddNotes(NotesCustomerVM vm, string userId, string createdById)
        {
            var model = Mapper.Map<Notes>(vm);
            model.UserId = userId;
            model.CreatedById = createdById;
            UnitOfWork.Notes.Add(model);
            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Unlike the other overloads, this one returns the new record's Id, read after saving so
        /// the database-generated key is filled in.
        /// </summary>
        public async Task<long> AddNotes(NotesVM vm, string userId, string createdById)
        {
            var model = Mapper.Map<Notes>(vm);
            model.UserId = userId;
            model.CreatedById = createdById;
            UnitOfWork.Notes.Add(model);
            await UnitOfWork.SaveChangesAsync();
            return model.Id;
        }

        public async Task<bool> AddNotes(NotesEntityVM vm, string userId, long userEntityId, string createdById)
        {
            var model = Mapper.Map<Notes>(vm);
            model.UserId = userId;
            model.UserEntityId = userEntityId;
            model.CreatedById = createdById;
            UnitOfWork.Notes.Add(model);
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<SearchPage<int>> GetAllNotesByCustomerId(Guid customerId, string userId, int noteType, bool isAdmin, SearchPage<int> search, string timezone)
        {
            // The timezone argument is replaced by the value from the JWT service, so whatever the
            // caller passes is not used.
            timezone = _jwtService.ExtractTimezone();
            string dateFormat = _jwtService.ExtractDateFormat();
            string timeFormat = _jwtService.ExtractTimeFormat();

            var query = UnitOfWork.Notes.GetQueryable(x => x.CustomerId.Equals(customerId) && x.NoteType == noteType);
            // For note type 2 a non-admin sees only notes whose UserId is theirs; admins, and all
            // other types, see every note of the customer.
            if (!isAdmin && noteType == 2)
            {
                query = query.Where(x => x.UserId.Equals(userId));
            }

            if (query?.Any() != true)
            {
                return search;
            }
            // Paging example: CurrentPage 3 with PageSize 10 skips 20 rows and takes up to 10.
            var entities = await query.Include(x => x.CreatedBy).OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize).ToListAsync();

            search.TotalCount = query.Count();
            // Example: 25 matching notes at page size 10 give Ceiling(2.5) = 3 pages, so page 3
            // has HasNext false and HasPrevious true.
            search.TotalPages = (int)Math.Ceiling(search.TotalCount / (double)search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;

            var data = Mapper.Map<NotesDto[]>(entities);
            if (data != null)
            {
                foreach (var item in data)
                {
                    // The DTO holds the time as a string, so the raw DateTime is looked up again
                    // from the loaded entity by Id; DateTime.Now is used only if no entity
                    // matches.
                    DateTime time = entities.FirstOrDefault(x => x.Id == item.Id)?.Created_at ?? DateTime.Now;
                    item.Created_at = time.ConvertToTimezone(timezone).ToString(dateFormat + " " + timeFormat);
                }
            }
            search.Data = data;
            return search;
        }

        public async Task<SearchPage<int>> GetAllNotesByEntityId(string entityId, string userId, int noteType, SearchPage<int> search, string timezone)
        {
            timezone = _jwtService.ExtractTimezone();
            string dateFormat = _jwtService.ExtractDateFormat();
            string timeFormat = _jwtService.ExtractTimeFormat();

            // Type 1 notes are read for the entity regardless of who owns it or wrote them; every
            // other type requires the entity to belong to userId and returns only that user's
            // notes.
            if (noteType == 1)
            {
                // Looked up by EntityId alone; no match returns the search unchanged.
                var entity = await UnitOfWork.UserEntity.Get(x => x.EntityId.Equals(entityId));
                if (entity == null)
                    return search;

                var query = UnitOfWork.Notes.GetQueryable(x => x.UserEntityId == entity.Id && x.NoteType == noteType);
                if (!query.Any())
                {
                    return search;
                }

                var entities = await query.Include(x => x.CreatedBy).OrderByDescending(x => x.Created_at)
                   .Skip((search.CurrentPage - 1) * search.PageSize)
                   .Take(search.PageSize).ToListAsync();

                search.TotalCount = query.Count();
                search.TotalPages = (int)Math.Ceiling(search.TotalCount / (double)search.PageSize);
                search.HasNext = search.CurrentPage < search.TotalPages;
                search.HasPrevious = search.CurrentPage > 1;

                var data = Mapper.Map<NotesDto[]>(entities);
                if (data != null)
                {
                    foreach (var item in data)
                    {
                        DateTime time = entities.FirstOrDefault(x => x.Id == item.Id)?.Created_at ?? DateTime.Now;
                        item.Created_at = time.ConvertToTimezone(timezone).ToString(dateFormat + " " + timeFormat);
                    }
                }
                search.Data = data;
                return search;
            }
            else
            {
                // Here the entity must also belong to userId, otherwise the search comes back
                // unchanged.
                var entity = await UnitOfWork.UserEntity.Get(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId));
                if (entity == null)
                    return search;

                var query = UnitOfWork.Notes.GetQueryable(x => x.UserEntityId == entity.Id && x.NoteType == noteType && x.UserId.Equals(userId));
                if (!query.Any())
                {
                    return search;
                }

                var entities = await query.Include(x => x.CreatedBy).OrderByDescending(x => x.Created_at)
                   .Skip((search.CurrentPage - 1) * search.PageSize)
                   .Take(search.PageSize).ToListAsync();

                search.TotalCount = query.Count();
                search.TotalPages = (int)Math.Ceiling(search.TotalCount / (double)search.PageSize);
                search.HasNext = search.CurrentPage < search.TotalPages;
                search.HasPrevious = search.CurrentPage > 1;

                var data = Mapper.Map<NotesDto[]>(entities);
                if (data != null)
                {
                    foreach (var item in data)
                    {
                        DateTime time = entities.FirstOrDefault(x => x.Id == item.Id)?.Created_at ?? DateTime.Now;
                        item.Created_at = time.ConvertToTimezone(timezone).ToString(dateFormat + " " + timeFormat);
                    }
                }
                search.Data = data;
                return search;
            }
        }
    }
}
