/*
 * Stores, fetches by entity id, and deletes one-time-password validation records.
 */
using Models.DB;

namespace Data.Services.Contract
{
    public interface IOtpValidationService
    {
        Task<bool> Add(OTPValidation model);
        Task<OTPValidation> GetEntityOTP(string entityId);
        Task<bool> Delete(int id);
    }
}
