/*
 * Extends the generic crud contract for organizations with create and update calls that take a
 * view model; update returns a nullable int.
 */
using Models.DB.Organizations;
using Models.Dto;
using Models.VM;
using static Data.Utility.Constants;

namespace Data.Services.Contract
{
    public interface IOrganizationService : ICrudService<Organization, OrganizationDto, int>
    {
        Task<int> Add(OrganizationVM vm, string userId,string organizationId);
        Task<int?> Update(OrganizationVM vm, string userId, string entityId);
        

    }
}
