/*
 * Inputs for requesting a password reset by email and for resetting with an email and token. Also
 * holds the set of ids named for a customer survey token.
 */
namespace Models.VM;

public class ForgotPasswordVM
{
    public required string Email { get; set; }
}

public class ForgotPasswordTokenVM
{
    public required string Email { get; set; }
    public required string Token { get; set; }
}

public class CustomerSurveyTokenVM
{
    public long InboundOutboundId { get; set; }
    public Guid CustomerId { get; set; }
    public long UserEntityId { get; set; }
    public Guid TenantId { get; set; }    
}
