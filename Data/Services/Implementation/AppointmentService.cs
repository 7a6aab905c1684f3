/*
 * Maps an appointment view model to its database entity with the shared mapper, queues it on the
 * unit of work, then saves and returns the save result.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Models.DB.Customers;
using Models.VM;

namespace Data.Services.Implementation;

public class AppointmentService : BaseService, IAppointmentService
{
    public async Task<bool> Add(AppointmentVM vm)
    {
        var model = Mapper.Map<Appointment>(vm);
        UnitOfWork.Appointment.Add(model);
        return await UnitOfWork.SaveChangesAsync();
    }
}
