/*
 * Adds, looks up and deletes OTP validation records, saving each change immediately through the
 * unit of work.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Models.DB;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    public class OtpValidationService : BaseService, IOtpValidationService
    {
        public async Task<bool> Add(OTPValidation model)
        {
            UnitOfWork.OTPValidation.Add(model);
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<OTPValidation> GetEntityOTP(string entityId)
        {
            // Only type 1 records are considered, so records of other types with the same Data are
            // ignored.
            var otp = await UnitOfWork.OTPValidation.Get(x => x.Data.Equals(entityId) && x.Type == 1);
            return otp;
        }
        public async Task<bool> Delete(int id)
        {
            var otp = await UnitOfWork.OTPValidation.Get(id);
            UnitOfWork.OTPValidation.Delete(otp);
            return await UnitOfWork.SaveChangesAsync();
        }
    }
}
