/*
 * Contract for storing a visit from its view model, reporting success.
 */
using Models.VM;

namespace Data.Services.Contract
{
    public interface IVisitService
    {
        Task<bool> Add(VisitVM vm);
    }
}
