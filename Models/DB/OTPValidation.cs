/*
 * Stores a one-time code whose expiry defaults to five minutes after the object is constructed, in
 * UTC.
 */
namespace Models.DB
{
    public class OTPValidation:BaseModel<int>
    {
        public required string OTP { get; set; }
        public int Type { get; set; } 
        public string? Data { get; set; }
        public DateTime ExpiryDate { get; set; } = DateTime.UtcNow.AddMinutes(5);
    }
}
