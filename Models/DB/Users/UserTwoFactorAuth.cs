/*
 * Holds email and phone one-time codes with enable flags. Each expiry defaults to five minutes
 * after the object is constructed, in UTC.
 */
namespace Models.DB.Users
{
    public class UserTwoFactorAuth : BaseModel<long>
    {
        public bool EmailEnable {  get; set; }
        public string? EmailOTP { get; set; }
        public DateTime? EmailOTPExpiry { get; set; } = DateTime.UtcNow.AddMinutes(5);
        public bool PhoneEnable { get; set; }
        public string? PhoneOTP { get; set; }
        public DateTime? PhoneOTPExpiry { get; set; } = DateTime.UtcNow.AddMinutes(5);
    }
}
