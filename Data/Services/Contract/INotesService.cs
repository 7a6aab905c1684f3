/*
 * Declares note operations: three AddNotes overloads for a general note, which returns its id, a
 * customer note and an entity note, plus paged note lists for a customer or an entity, filtered by
 * note type.
 */
using Models.VM;
using Models;

namespace Data.Services.Contract
{
    public interface INotesService
    {
        Task<long> AddNotes(NotesVM vm, string userId, string createdById);
        Task<bool> AddNotes(NotesCustomerVM vm, string userId, string createdById);
        Task<bool> AddNotes(NotesEntityVM vm, string userId, long userEntityId, string createdById);
        Task<SearchPage<int>> GetAllNotesByCustomerId(Guid customerId, string userId, int noteType, bool isAdmin, SearchPage<int> search, string timezone);
        Task<SearchPage<int>> GetAllNotesByEntityId(string entityId, string userId, int noteType, SearchPage<int> search, string timezone);
    }
}
