/*
 * Stores and reads requests whose payload is a view model serialized to JSON, each tagged with a
 * request type and a status. Add saves a new request as Pending. Get and GetAll choose the type to
 * deserialize the JSON into from the request type, format the creation time with the timezone and
 * formats read from the caller's JWT, and drop notes for entity and individual requests when
 * isEntity is set. Callers in the entity role only see requests whose UserEntity.EntityId equals
 * their id. Other callers only see requests whose UserEntity.UserId equals their id, with AddedTo
 * requests hidden in lists and counts. ChangeStatus and UpdateIsAddedStatus move a request through
 * its statuses, CheckAndGetEntityId returns the entity behind an accepted request, and the
 * counting methods total pending requests.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility;
using static Data.Utility.Constants;
using Data.Utility.EnumModels;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.CustomFields;
using Models.Dto.CategoriesSpecialty;
using Models.Utility.Constants;
using Models.VM;
using Newtonsoft.Json;
namespace Data.Services.Implementation
{
    public class EntityRequestService : BaseService, IEntityRequestService
    {
        /// <summary>
        /// Fills the column configuration of the table that GetAll returns, chosen per request type
        /// and user.
        /// </summary>
        private readonly ITableConfigurationService _tableConfigurationService;
        /// <summary>
        /// Source of the caller's timezone, date format and time format, used in place of values
        /// passed in by the caller.
        /// </summary>
        private readonly IJwtService _jwtService;

        public EntityRequestService(
            ITableConfigurationService tableConfigurationService,
            IJwtService jwtService)
        {
            _tableConfigurationService = tableConfigurationService;
            _jwtService = jwtService;
        }
        /// <summary>
        /// The view model is serialized as it is, so Get and GetAll can only read it back if its
        /// shape fits the type they pick for requestType: LocationVM, CategoriesRequestDto,
        /// AddSpecialtyRequestDto or RequestEntityVM. The result is whatever SaveChangesAsync
        /// reports.
        /// </summary>
        public async Task<bool> Add(object vm, long userEntityId, int requestType)
        {
            var entityRequest = new EntityRequest()
            {
                JsonObj = JsonConvert.SerializeObject(vm),
                UserEntityId = userEntityId,
                RequestType = requestType,
                Status = (int)EntityRequestStatus.Pending
            };
            // Only tracks the new row; nothing is written until SaveChangesAsync runs on the next
            // line.
            UnitOfWork.EntityRequest.Add(entityRequest);
            return await UnitOfWork.SaveChangesAsync();
        }
        // Counts the requests of a type by status
        public (int pendingCount, int acceptedCount, int rejectCount) GetKPIs(int requestType, string userId, string roleName)
        {
            // The query stays composable, so each of the three Count calls below runs as its own
            // query. Statuses other than Pending, Accepted and Rejected are never counted,
            // whatever role filter applies.
            var query = UnitOfWork.EntityRequest.GetQueryable(x => x.RequestType == requestType);
            if (!roleName.Equals(RolesConstant.EntityRole))
            {
                // Non-entity callers are matched on the UserId of the request's UserEntity, and
                // AddedTo requests are left out of their counts.
                query = query.Where(x => x.UserEntity != null && x.UserEntity.UserId.Equals(userId) && x.Status != (int)EntityRequestStatus.AddedTo);
            }
            else if (roleName.Equals(RolesConstant.EntityRole))
            {
                // For the entity role the same userId string is compared with EntityId rather than
                // UserId.
                query = query.Where(x => x.UserEntity != null && x.UserEntity.EntityId.Equals(userId));
            }
            int pendingRequestsCount = query.Count(x => x.Status == (int)EntityRequestStatus.Pending);
            int acceptedRequestsCount = query.Count(x => x.Status == (int)EntityRequestStatus.Accepted);
            int rejectedRequestsCount = query.Count(x => x.Status == (int)EntityRequestStatus.Rejected);
            return (pendingRequestsCount, acceptedRequestsCount, rejectedRequestsCount);
        }
        /// <summary>
        /// Returns null both when the id does not exist and when the request is outside the
        /// caller's scope, so the two cases look the same to the caller. The timezone argument is
        /// replaced by the value from the token.
        /// </summary>
        public EntityRequestDto Get(int requestId, string userId, string roleName, string timezone, bool isEntity)
        {
            timezone = _jwtService.ExtractTimezone();
            string dateFormat = _jwtService.ExtractDateFormat();
            string timeFormat = _jwtService.ExtractTimeFormat();
            // Notes and rejection notes are loaded so the mapper can copy them. The filter on
            // UserEntity below is part of the query, so it does not depend on that navigation
            // being loaded.
            var query = UnitOfWork.EntityRequest.GetQueryable(x => x.Id == requestId).Include(x => x.RejectionNotes).Include(x => x.Notes).AsQueryable();
            // The two role checks below test the same condition negated, so exactly one of them
            // applies.
            if (!roleName.Equals(RolesConstant.EntityRole))
            {
                query = query.Where(x => x.UserEntity != null && x.UserEntity.UserId.Equals(userId));
            }
            if (roleName.Equals(RolesConstant.EntityRole))
            {
                query = query.Where(x => x.UserEntity != null && x.UserEntity.EntityId.Equals(userId));
            }
            var request = query.FirstOrDefault();
            if (request == null)
            {
                return null;
            }
            var requestReturn = Mapper.Map<EntityRequestDto>(request);
            // Date and time formats are joined with a single space into one format string. The
            // stored time is converted to the caller's timezone before formatting.
            requestReturn.Created_at = (TimeZoneConverter.ConvertToTimezone(request.Created_at, timezone)).ToString($"{dateFormat} {timeFormat}");
            // The type of Obj depends on the request type. A request type not listed here leaves
            // Obj as the mapper set it.
            if (requestReturn.RequestType == (int)EntityRequestType.Location)
            {
                var obj = JsonConvert.DeserializeObject<LocationVM>(request.JsonObj);
                if (obj != null)
                {
                    requestReturn.Obj = obj;
                }
            }
            else if (requestReturn.RequestType == (int)EntityRequestType.Category)
            {
                var obj = JsonConvert.DeserializeObject<CategoriesRequestDto>(request.JsonObj);
                if (obj?.Specialties?.Any() == true)
                {
                    // Specialties get a 1-based position, so three specialties are numbered 1, 2
                    // and 3. The numbers live only on the returned object and are never saved.
                    foreach (var (val, index) in obj.Specialties.Select((val, index) => (val, index)))
                    {
                        val.Index = index + 1;
                    }
                }

                if (obj != null)
                {
                    requestReturn.Obj = obj;
                }
            }
            else if (requestReturn.RequestType == (int)EntityRequestType.Speciality)
            {
                var obj = JsonConvert.DeserializeObject<AddSpecialtyRequestDto>(request.JsonObj);
                if (obj?.Specialties?.Any() == true)
                {
                    foreach (var (val, index) in obj.Specialties.Select((val, index) => (val, index)))
                    {
                        val.Index = index + 1;
                    }
                }

                if (obj != null)
                {
                    requestReturn.Obj = obj;
                }
            }
            else if (requestReturn.RequestType == (int)EntityRequestType.Entity || requestReturn.RequestType == (int)EntityRequestType.Individual)
            {
                var obj = JsonConvert.DeserializeObject<RequestEntityVM>(request.JsonObj);
                if (obj != null)
                {
                    requestReturn.Obj = obj;
                }
            }
            // Notes are only hidden for Entity and Individual requests; other types keep them even
            // when isEntity is true.
            if (isEntity && (requestReturn.RequestType == (int)EntityRequestType.Entity || requestReturn.RequestType == (int)EntityRequestType.Individual))
            {
                requestReturn.RejectionNotes = null;
                requestReturn.Notes = null;
            }
            return requestReturn;
        }
        /// <summary>
        /// Type, caller scope and status are filtered in the database. Every remaining row is then
        /// loaded, deserialized and matched against the search term in memory, and only after that
        /// sorted and paged. As a result, TotalCount reflects the rows left after the term filter.
        /// </summary>
        public async Task<SearchPage<RequestFilter>> GetAll(EntityRequestType requestType, string userId, string roleName, string timezone, bool isEntity,
           SearchPage<RequestFilter> search)
        {
            timezone = _jwtService.ExtractTimezone();
            string dateFormat = _jwtService.ExtractDateFormat();
            string timeFormat = _jwtService.ExtractTimeFormat();
            TableDisplayFieldsDto<EntityRequestDto> dataTable = new TableDisplayFieldsDto<EntityRequestDto>();
            // UserEntity and its Entity are included here, unlike in Get, so the mapper can fill
            // entity details for each row.
            var baseQuery = UnitOfWork.EntityRequest
             .GetQueryable(x => x.RequestType == (int)requestType).Include(x => x.RejectionNotes).Include(x => x.Notes).Include(x => x.UserEntity).ThenInclude(x => x.Entity).AsQueryable();
            if (!roleName.Equals(RolesConstant.EntityRole))
            {
                baseQuery = baseQuery.Where(x => x.UserEntity != null && x.UserEntity.UserId.Equals(userId) && x.Status != (int) EntityRequestStatus.AddedTo);
            }
            else if (roleName.Equals(RolesConstant.EntityRole))
            {
                baseQuery = baseQuery.Where(x => x.UserEntity != null && x.UserEntity.EntityId.Equals(userId));
            }
            else
            {
                return search;
            }

            // A Status of All applies no status filter at all.
            if (search.Status != (int)EntityRequestStatus.All)
            {
                baseQuery = baseQuery.Where(x => x.Status == (int) search.Status);
            }

            // From this point on all work happens in memory, over every row that matched the
            // database filters.
            List<EntityRequest>? entities = baseQuery.ToList();
            // Any type not listed, Location included, falls back to the LocationRequest field set.
            CustomFieldsTypes customFieldsTypes = requestType switch
            {
                EntityRequestType.Category => CustomFieldsTypes.CategoryRequest,
                EntityRequestType.Individual => CustomFieldsTypes.IndividualRequest,
                EntityRequestType.Entity => CustomFieldsTypes.EntityRequest,
                EntityRequestType.Speciality => CustomFieldsTypes.SpecialityRequest,
                _ => CustomFieldsTypes.LocationRequest
            };
            // Loads the column configuration into dataTable, which later receives the page of rows
            // in its Data.
            await _tableConfigurationService.Get<EntityRequestDto, EntityRequest>(customFieldsTypes, userId
               , dataTable);
            if (entities != null && entities.Any())
            {
                List<EntityRequestDto> requestReturn = new List<EntityRequestDto>();
                foreach (var entityRequest in entities)
                {
                    var entityReturn = Mapper.Map<EntityRequestDto>(entityRequest);
                    // A row with no JSON payload is dropped entirely, so it is neither returned
                    // nor counted in TotalCount.
                    if (entityRequest != null && entityRequest.JsonObj != null)
                    {
                        
                        entityReturn.Created_at = (TimeZoneConverter.ConvertToTimezone(entityRequest.Created_at, timezone)).ToString($"{dateFormat} {timeFormat}");
                        // The status model built here is what the Status filter below compares
                        // against through its Name.
                        entityReturn.EnumStatusModel = new EnumStatusModel((EntityRequestStatus)entityReturn.Status);
                        // search for title
                        if (requestType == EntityRequestType.Location)
                        {
                            // For locations the term is always matched against Title, whatever
                            // FilterBy says. The match ignores case because both sides are
                            // lowered. A payload that does not deserialize drops the row.
                            var obj = JsonConvert.DeserializeObject<LocationVM>(entityRequest.JsonObj);
                            if (obj == null || (!string.IsNullOrEmpty(search.SearchTerm) &&
                                                !obj.Title.ToLower()
                                                    .Contains(search.SearchTerm.ToLower())))
                                continue;
                            entityReturn.Obj = obj;
                        }
                        else if (requestType == EntityRequestType.Category)
                        {
                            var obj = JsonConvert.DeserializeObject<CategoriesRequestDto>(entityRequest.JsonObj);
                            if (obj == null)
                                continue;
                            // The term only filters when it is non-empty and FilterBy is not All,
                            // so with FilterBy All every category row passes. A FilterBy value not
                            // handled in the switch applies no filter.
                            if (!string.IsNullOrEmpty(search.SearchTerm) && search.FilterBy != RequestFilter.All)
                            {
                                switch (search.FilterBy)
                                {
                                    case RequestFilter.Name:
                                        // A continue inside the switch moves on to the next
                                        // request and drops this row, while break only leaves the
                                        // switch and keeps the row.
                                        if (!obj.Name.ToLower()
                                                .Contains(search.SearchTerm.ToLower()))
                                            continue;
                                        break;
                                    case RequestFilter.Status:
                                        if (!((EnumStatusModel)entityReturn.EnumStatusModel).Name.ToLower()
                                                .Contains(search.SearchTerm.ToLower()))
                                            continue;
                                        break;
                                }
                            }

                            // Same 1-based numbering as in Get: the first specialty gets Index 1.
                            if (obj?.Specialties?.Any() == true)
                            {
                                foreach (var (val, i) in obj.Specialties.Select((val, index) => (val, index)))
                                {
                                    val.Index = i + 1;
                                }
                            }
                            
                            if (obj != null)
                            {
                                entityReturn.Obj = obj;
                            }
                        }

                       
                        else if (requestType == EntityRequestType.Speciality)
                        {
                            // For specialty requests, the Name filter matches CategoryName rather
                            // than a name of the specialty itself.
                            var obj = JsonConvert.DeserializeObject<AddSpecialtyRequestDto>(entityRequest.JsonObj);
                            if (obj == null)
                                continue;
                            if (!string.IsNullOrEmpty(search.SearchTerm) && search.FilterBy != RequestFilter.All)
                            {
                                switch (search.FilterBy)
                                {
                                    case RequestFilter.Name:
                                        if (!obj.CategoryName.ToLower()
                                                .Contains(search.SearchTerm.ToLower()))
                                            continue;
                                        break;
                                    case RequestFilter.Status:
                                        if (!((EnumStatusModel)entityReturn.EnumStatusModel).Name.ToLower()
                                                .Contains(search.SearchTerm.ToLower()))
                                            continue;
                                        break;
                                }
                            }
                            if (obj?.Specialties?.Any() == true)
                            {
                                foreach (var (val, i) in obj.Specialties.Select((val, index) => (val, index)))
                                {
                                    val.Index = i + 1;
                                }
                            }
                            
                            if (obj != null)
                            {
                                entityReturn.Obj = obj;
                            }
                        }
                        else if (requestType == EntityRequestType.Individual || requestType == EntityRequestType.Entity)
                        {
                            var obj = JsonConvert.DeserializeObject<RequestEntityVM>(entityRequest.JsonObj);
                            if (obj == null)
                                continue;
                            if (!string.IsNullOrEmpty(search.SearchTerm) && search.FilterBy != RequestFilter.All)
                            {
                                
                                if (obj == null)
                                    continue;

                                switch (search.FilterBy)
                                {
                                    case RequestFilter.Name:
                                        // A row passes if either the first or the last name
                                        // contains the term, and a null name simply fails its half
                                        // of the test. For example, the term "an" keeps a request
                                        // with LastName "Khan" even when FirstName is null.
                                        if ((obj.FirstName != null && obj.FirstName.ToLower()
                                                .Contains(search.SearchTerm.ToLower())) || (obj.LastName != null && obj.LastName.ToLower()
                                                .Contains(search.SearchTerm.ToLower())))
                                            break;
                                        else
                                        {
                                            continue;
                                        }
                                        
                                    case RequestFilter.Status:
                                        if (!((EnumStatusModel)entityReturn.EnumStatusModel).Name.ToLower()
                                                .Contains(search.SearchTerm.ToLower()))
                                            continue;
                                        break;
                                }
                            }
                            entityReturn.Obj = obj;
                        }
                        // The same rule as in Get: entity callers get no notes on Entity and
                        // Individual requests.
                        if (isEntity && (entityReturn.RequestType == (int)EntityRequestType.Entity || entityReturn.RequestType == (int)EntityRequestType.Individual))
                        {
                            entityReturn.RejectionNotes = null;
                            entityReturn.Notes = null;
                        }
                        requestReturn.Add(entityReturn);
                    }
                }
                // Example: 23 rows survive the filters and PageSize is 10, so TotalPages is 3.
                // Page 3 skips 20 rows and takes the last 3, HasNext is false and HasPrevious is
                // true.
                search.TotalCount = requestReturn.Count;
                // Higher ids come first. Paging happens only after the in-memory filtering, so
                // every filtered row is built even if only one page is returned.
                List<EntityRequestDto> dtos = requestReturn.OrderByDescending(x => x.Id).Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToList();
                dataTable.Data = dtos;
                search.Data = dataTable;
                search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
                search.HasNext = search.CurrentPage < search.TotalPages;
                search.HasPrevious = search.CurrentPage > 1;
            }
            else
            {
                // With no rows, the table keeps its configuration but gets no page of rows, and
                // TotalCount and the paging fields stay as the caller sent them.
                search.Data = dataTable;
            }
            return search;
        }

        /// <summary>
        /// Counts pending requests for each of the five request types with one call per type, and
        /// each call runs its own queries. isEntity is passed on as isReferral, so entity callers
        /// are matched by EntityId. Individual requests feed TotalOrganizationPendingRequest.
        /// </summary>
        public async Task<EntityRequestKPIDto> GetAllKPIs(string userId, bool isEntity)
        {
            EntityRequestKPIDto obj = new EntityRequestKPIDto()
            {
                TotalLocationPendingRequest = GetTotalPendingRequest(userId, isEntity, (int)EntityRequestType.Location),
                TotalCategoryPendingRequest = GetTotalPendingRequest(userId, isEntity, (int)EntityRequestType.Category),
                TotalEntityPendingRequest = GetTotalPendingRequest(userId, isEntity, (int)EntityRequestType.Entity),
                TotalOrganizationPendingRequest = GetTotalPendingRequest(userId, isEntity, (int)EntityRequestType.Individual),
                TotalSpecialtyPendingRequest = GetTotalPendingRequest(userId, isEntity, (int)EntityRequestType.Speciality),
            };
            return obj;
        }

        /// <summary>
        /// Throws when the id is missing. For Accepted or Rejected, the caller must be the UserId
        /// of the request's UserEntity, and a request already accepted or rejected cannot be
        /// decided again. For AddedTo, the caller must be its EntityId. Any other status gets no
        /// ownership check, and a request with no UserEntity passes every check. Returns the
        /// updated request when the save succeeds and null otherwise.
        /// </summary>
        public async Task<EntityRequest?> ChangeStatus(long requestId, int status, string userId,long? noteId = null, long? rejectionNoteId = null)
        {
            var request = await UnitOfWork.EntityRequest
                .GetQueryable(x => x.Id == requestId).Include(x => x.UserEntity)
                .ThenInclude(x => x.Entity).FirstOrDefaultAsync();
            if (request == null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }
            // if user is approving or rejecting then this block executes
            if (status is (int)EntityRequestStatus.Accepted or (int)EntityRequestStatus.Rejected)
            {
                if (request.UserEntity != null && !request.UserEntity.UserId.Equals(userId))
                {
                    throw new Exception(ExceptionErrors.RequestNotFound);
                }
                if (request.Status is (int)EntityRequestStatus.Accepted or (int)EntityRequestStatus.Rejected)
                {
                    // The message carries the enum name of the current status, such as "Request
                    // already Rejected".
                    throw new Exception($"Request already {(EntityRequestStatus)request.Status}");
                }
            }
            // if entity is adding status then block executes
            else if (status is (int)EntityRequestStatus.AddedTo && request.UserEntity != null && !request.UserEntity.EntityId.Equals(userId))
            {
                throw new Exception(ExceptionErrors.RequestNotFound);
            }
            // Updated_at is stored in UTC; only readers convert times to the caller's timezone.
            request.Status = status;
            request.Updated_at = DateTime.UtcNow;
            // Both note ids are always overwritten, so leaving an argument out clears any note
            // already linked.
            request.RejectionNotesId = rejectionNoteId;
            request.NotesId = noteId;
            if (await UnitOfWork.SaveChangesAsync())
            {
               return request; 
            }
            return null;
            
        }

        /// <summary>
        /// Returns the EntityId linked to an accepted request, and only when the caller is the
        /// UserId of that link. A request that is not accepted throws its own message; a missing
        /// request, another owner or a missing UserEntity all throw DataNotFound.
        /// </summary>
        public async Task<string?> CheckAndGetEntityId(int requestId,string userId)
        {
            var request = await UnitOfWork.EntityRequest
                .Get(x => x.Id == requestId);
            if (request == null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }
            if (request.Status != (int)EntityRequestStatus.Accepted)
            {
                throw new Exception("Request is not accepted");
            }

            if (request.Status is (int)EntityRequestStatus.Accepted or (int)EntityRequestStatus.Rejected)
            {
                // The ownership check: a caller other than the linked UserId gets the same
                // not-found error as a missing request.
                if (request.UserEntity != null && !request.UserEntity.UserId.Equals(userId))
                {
                    throw new Exception(ExceptionErrors.DataNotFound);
                }
            }

            // A request with no UserEntity has no entity to return, so it is reported as not
            // found.
            if (request.UserEntity == null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            return request.UserEntity.EntityId;
        }

        /// <summary>
        /// The caller must be the UserId of the request's UserEntity; a null UserEntity fails this
        /// check because null never equals a user id. The request is then set to AddedTo whatever
        /// its current status, and from then on it drops out of the non-entity views in GetKPIs and
        /// GetAll.
        /// </summary>
        public async Task<bool> UpdateIsAddedStatus(int requestId, string userId)
        {
            var request = await UnitOfWork.EntityRequest
                .GetQueryable(x => x.Id == requestId).Include(x => x.UserEntity).FirstOrDefaultAsync();
            if (request == null || request.UserEntity?.UserId != userId)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            if (request.Status is (int)EntityRequestStatus.Accepted or (int)EntityRequestStatus.Rejected)
            {
                if (request.UserEntity != null && !request.UserEntity.UserId.Equals(userId))
                {
                    throw new Exception(ExceptionErrors.RequestNotFound);
                }
            }

            request.Status = (int) EntityRequestStatus.AddedTo;
           
            
            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// With isReferral, userId is treated as an EntityId; otherwise it is treated as a UserId
        /// that may own several UserEntity links. Each branch runs two queries: one for the link
        /// ids and one for the count.
        /// </summary>
        public int GetTotalPendingRequest(string userId, bool isReferral)
        {
            int totalPendingRequests = 0;

            if (isReferral)
            {
                // Only the first matching link is used. When none exists, FirstOrDefault yields 0
                // and the count then looks for requests with UserEntityId 0.
                long userEntity = UnitOfWork.UserEntity
                    .GetQueryable(x => x.EntityId.Equals(userId))
                    .Select(x => x.Id)
                    .FirstOrDefault();
                totalPendingRequests = UnitOfWork.EntityRequest
                    .GetQueryable(x => x.Status == (int)EntityRequestStatus.Pending &&
                                       x.UserEntityId == userEntity).Count();
            }
            else
            {
                // The ids are brought into memory, and the Contains call below is sent to the
                // database as a set-membership test.
                var userEntities = UnitOfWork.UserEntity
                    .GetQueryable(x => x.UserId.Equals(userId))
                    .Select(x => x.Id)
                    .ToList();
                totalPendingRequests = UnitOfWork.EntityRequest
                    .GetQueryable(x => x.Status == (int)EntityRequestStatus.Pending &&
                                       userEntities.Contains(x.UserEntityId)).Count();
            }

            return totalPendingRequests;
        }

        /// <summary>
        /// Same lookup as the overload above, limited to a single request type; GetAllKPIs calls
        /// this once per type.
        /// </summary>
        public int GetTotalPendingRequest(string userId, bool isReferral, int requestType)
        {
            int totalPendingRequests = 0;

            if (isReferral)
            {
                long userEntity = UnitOfWork.UserEntity
                    .GetQueryable(x => x.EntityId.Equals(userId))
                    .Select(x => x.Id)
                    .FirstOrDefault();
                totalPendingRequests = UnitOfWork.EntityRequest
                    .GetQueryable(x =>x.RequestType == requestType && x.Status == (int)EntityRequestStatus.Pending &&
                                       x.UserEntityId == userEntity).Count();
            }
            else
            {
                var userEntities = UnitOfWork.UserEntity
                    .GetQueryable(x => x.UserId.Equals(userId))
                    .Select(x => x.Id)
                    .ToList();
                totalPendingRequests = UnitOfWork.EntityRequest
                    .GetQueryable(x => x.RequestType == requestType && x.Status == (int)EntityRequestStatus.Pending &&
                                       userEntities.Contains(x.UserEntityId)).Count();
            }

            return totalPendingRequests;
        }

        /// <summary>
        /// Applies no caller scope and no date formatting, and reads notes only. A missing id
        /// passes null to the mapper.
        /// </summary>
        public async Task<RequestDto> Get(long requestId)
        {
            var request = await UnitOfWork.EntityRequest.GetQueryable(x => x.Id == requestId).Include(x => x.Notes).Include(x => x.RejectionNotes).FirstOrDefaultAsync();
            return Mapper.Map<RequestDto>(request);
        }
    }
}
