/*
 * Maps a VisitVM to a Visits row with the shared Mapper, adds it and returns whether saving
 * succeeded.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Models.DB.Customers;
using Models.VM;

namespace Data.Services.Implementation;

public class VisitService : BaseService, IVisitService
{
    public async Task<bool> Add(VisitVM vm)
    {
        var model = Mapper.Map<Visits>(vm);
        UnitOfWork.Visits.Add(model);
        return await UnitOfWork.SaveChangesAsync();
    }
}
