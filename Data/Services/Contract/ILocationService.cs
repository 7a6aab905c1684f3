/*
 * Extends the generic crud contract for Location with LocationDto and int keys, and adds per-user
 * create, update, search, name lookup, existence and delete calls.
 */
using Models.DB.Users;
using Models.Dto.User;
using Models;
using Models.VM;

namespace Data.Services.Contract
{
    public interface ILocationService : ICrudService<Location, LocationDto, int>
    {
        Task<int> Add(LocationVM dto, string userId, string createdById);
        /// <summary>
        /// Update takes a long id, although the entity's key type is int.
        /// </summary>
        Task<bool> Update(long Id, LocationVM vm, string userId);
        Task<SearchPage<int>> GetAll(string userId, SearchPage<int> search);
        Task<string> GetByName(string loc, string userId);
        Task<bool> IsExist(string newTitle, int id, string userId);
        Task GetLocationToAllAssociatedEntities(int id);
        Task<bool> Delete(int id, string userId);
    }
}
