/*
 * Plain data shapes passed between services, controllers and the mapper: settings, token contents,
 * attachments, organisations, request counts, cover images, notes, requests, e-mail jobs,
 * notifications, team members and user summaries. Only EmailTemplateData's constructor has logic:
 * it replaces a null payload with an empty dictionary, so Parameters starts non-null. Kinds and
 * statuses that are enums elsewhere appear here as plain int fields.
 */
using Models.Dto.User;

namespace Models.Dto
{
    public class SettingsDto
    {
        /// <summary>
        /// required members must be set in the object initializer, or the code does not compile.
        /// </summary>
        public required string Timezone { get; set; }
        public required string DateFormat { get; set; }
        public required string TimeFormat { get; set; }
    }

    /// <summary>What <c>JwtService.GenerateJwtToken</c> signs.</summary>
    public class JwtToken
    {
        /// <summary>
        /// Signing settings travel in the same object as the user claims. Every string defaults to
        /// empty, so an unset claim is empty text rather than null.
        /// </summary>
        public string JwtKey { get; set; } = string.Empty;
        public string Issuer { get; set; } = string.Empty;
        public string Audience { get; set; } = string.Empty;
        public int ExpiryDays { get; set; }
        public string UserId { get; set; } = string.Empty;
        public string UserEmail { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string RoleName { get; set; } = string.Empty;
        public string ParentRoleName { get; set; } = string.Empty;
        public string ParentId { get; set; } = string.Empty;
        public string OwnerId { get; set; } = string.Empty;
        public string Timezone { get; set; } = string.Empty;
        public string DateFormat { get; set; } = string.Empty;
        public string TimeFormat { get; set; } = string.Empty;
        /// <summary>
        /// Guid.Empty when never set.
        /// </summary>
        public Guid TenantId { get; set; }
        public bool NotificationByEmail { get; set; }
        public bool NotificationByPhone { get; set; }
    }

    public class AttachmentDto
    {
        public long Id { get; set; }
        public string? Path { get; set; }
        public string? UserId { get; set; }
    }

    public class OrganizationDto
    {
        public int Id { get; set; }
        public string? AddressLine1 { get; set; }
        public string? AddressLine2 { get; set; }
        public string? NetworkId { get; set; }
        public int Rating { get; set; }
        public string? CountryCode { get; set; }
        public string? Phone { get; set; }
        /// <summary>
        /// Coordinates are nullable floats, so an organisation may have no position.
        /// </summary>
        public float? Latitude { get; set; }
        public float? Longitude { get; set; }
        public long? AttachmentId { get; set; }
        public int CategoryId { get; set; }
        public int LocationId { get; set; }
        public string? UserId { get; set; }
        public string? OrganizationEntityId { get; set; }
    }

    public class EntityRequestKPIDto
    {
        /// <summary>
        /// Pending-request counts per request kind, each 0 unless set.
        /// </summary>
        public int TotalLocationPendingRequest { get; set; }
        public int TotalCategoryPendingRequest { get; set; }
        public int TotalEntityPendingRequest { get; set; }
        public int TotalOrganizationPendingRequest { get; set; }
        public int TotalSpecialtyPendingRequest { get; set; }
    }

    public class CoverImagesDto
    {
        public int Id { get; set; }
        public string? Path { get; set; }
        public string? Color { get; set; }
        public string? ImageType { get; set; }
    }

    public class CoverImagesWithType
    {
        public string? ImageType { get; set; }
        public CoverImagesDto[]? Images { get; set; }
    }

    public class NotesDto
    {
        public long Id { get; set; }
        public string? Note { get; set; }
        public int NoteType { get; set; }
        public UserBasicDetails? User { get; set; }
        public UserBasicDetails? CreatedBy { get; set; }
        /// <summary>
        /// Already formatted text, unlike NotificationDto.Created_at, which stays a DateTime.
        /// </summary>
        public string? Created_at { get; set; }
    }

    public class RequestDto
    {
        public long Id { get; set; }
        public long UserEntityId { get; set; }
        public int RequestType { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// The request's payload is kept as raw JSON text.
        /// </summary>
        public string? JsonObj { get; set; }
        public NotesDto? Notes { get; set; }
        /// <summary>
        /// A request carries its ordinary notes and its rejection notes as two separate entries.
        /// </summary>
        public NotesDto? RejectionNotes { get; set; }
    }

    /// <summary>An e-mail to send: a template of <see cref="ServerPath"/> filled with <see cref="Parameters"/>, or <see cref="PlainHtml"/> as it is.</summary>
    public class EmailTemplateData
    {
        public EmailTemplateData(string subject, string to, string rootPath, string templateName, Dictionary<string, string> payload)
        {
            Subject = subject;
            ReceiverEmail = to;
            ServerPath = rootPath;
            EmailTemplateName = templateName;
            // A null payload becomes an empty dictionary, so templates can read Parameters without
            // a null check.
            Parameters = payload ?? new Dictionary<string, string>();
        }

        public string Subject { get; set; }
        public string ReceiverEmail { get; set; }
        public string ServerPath { get; set; }
        public string EmailTemplateName { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
        public string? PlainHtml { get; set; }
    }
}

namespace Models.Dto
{
    public class NotificationDto
    {
        public long Id { get; set; }
        /// <summary>
        /// required: a notification cannot be built without its message text.
        /// </summary>
        public required string Message { get; set; }
        public string? NotifyById { get; set; }
        public UserBasicDetails? NotifyBy { get; set; }
        public string? NotifyToId { get; set; }
        public UserBasicDetails? NotifyTo { get; set; }
        public bool IsSeen { get; set; }
        public int? NotificationType { get; set; }
        public string? Route { get; set; }
        public int? Type { get; set; }
        public DateTime Created_at { get; set; }
    }

    public class TeamDto
    {
        public string? Id { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
        public string? PhoneNumber { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// Roles is fully qualified, so no using for Models.Dto.Roles is needed.
        /// </summary>
        public Models.Dto.Roles.RoleDto? Roles { get; set; }
    }

    // Mapping targets of AutoMapperInit.
    public class Request_UserDto
    {
        public string? Id { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
    }

    public class Request_UserEntityDto
    {
        public long Id { get; set; }
        public string? EntityId { get; set; }
        /// <summary>
        /// Entity holds the user behind EntityId as a nested Request_UserDto.
        /// </summary>
        public Request_UserDto? Entity { get; set; }
    }

    /// <summary>
    /// Adds no members; it carries Request_UserDto's four fields under a type of its own.
    /// </summary>
    public class UserReferDto : Request_UserDto
    {
    }

    /// <summary>
    /// Also adds nothing to Request_UserDto.
    /// </summary>
    public class TrailReferUserDetail : Request_UserDto
    {
    }

    public class TrailReferUserEntityDetails
    {
        public long Id { get; set; }
        public string? Email { get; set; }
        public string? Phone { get; set; }
        /// <summary>
        /// Unlike the types above, Entity here is a UserBasicDetails.
        /// </summary>
        public UserBasicDetails? Entity { get; set; }
    }
}
