/*
 * Contract for storing an appointment from its view model, reporting success.
 */
using Models.VM;

namespace Data.Services.Contract
{
    public interface IAppointmentService
    {
        Task<bool> Add(AppointmentVM vm);
    }
}
