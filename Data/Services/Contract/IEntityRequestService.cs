/*
 * Declares entity request workflows: reading, listing and counting requests by type, user and
 * role, adding a request, changing its status with optional linked notes, and totals of pending
 * requests.
 */
using Models;
using Models.Dto;
using static Data.Utility.Constants;


namespace Data.Services.Contract
{
    public interface IEntityRequestService
    {
        (int pendingCount, int acceptedCount, int rejectCount) GetKPIs(int requestType, string userId, string roleName);
        Task<RequestDto> Get(long requestId);
        EntityRequestDto Get(int requestId, string userId, string roleName,string timezone, bool isEntity);
        /// <summary>
        /// The payload is typed object, so any type compiles here; requestType is passed alongside
        /// it.
        /// </summary>
        Task<bool> Add(object vm, long userEntityId, int requestType);
        Task<SearchPage<RequestFilter>> GetAll(EntityRequestType requestType, string userId, string roleName, string timezone, bool isEntity, SearchPage<RequestFilter> searchPage);
        /// <summary>
        /// noteId and rejectionNoteId are optional and default to null; the call returns the
        /// updated EntityRequest record.
        /// </summary>
        Task<Models.DB.EntityRequest> ChangeStatus(long requestId, int status, string userId, long? noteId = null, long? rejectionNoteId = null);
        Task<string> CheckAndGetEntityId(int requestId, string userId);
        Task<bool> UpdateIsAddedStatus(int requestId, string userId);
        int GetTotalPendingRequest(string userId, bool isReferral);
        int GetTotalPendingRequest(string userId, bool isReferral, int requestType);
        Task<EntityRequestKPIDto> GetAllKPIs(string userId, bool isEntity);

    }
}
