/*
 * Stores one refresh token string for a user, with its expiry time and a long key.
 */
namespace Models.DB.Auth;

public class UserRefreshToken : BaseModel<long>
{
    public required string RefreshToken { get; set; }
    public required Guid UserId { get; set; }
    public required DateTime ExpiryDate { get; set; }
}
