/*
 * Transfer shapes for referrals. InOutBoundDto carries a customer passed from one user to another,
 * with its notes, status and acceptance details. EntityRequestDto carries a request raised on a
 * user entity. InboundDto and OutboundDto are the flat rows of the two referral tables, whose
 * dates and names arrive already formatted as strings.
 */
using Data.Utility.EnumModels;
using Models.Dto.Clients;
using Models.Dto.User;

namespace Models.Dto
{
    // These DTOs carry an EnumStatusModel of the data layer, so they live in the Data project.
    public class InOutBoundDto
    {
        /// <summary>
        /// Each key property (CustomerId, ReferToId, ReferToAddressId, ReferById) sits beside a
        /// nullable detail object of the matching name, so the DTO can travel with only the key or
        /// with the details filled in.
        /// </summary>
        public long Id { get; set; }
        public Guid CustomerId { get; set; }
        public CustomerDto? Customer { get; set; }
        public Guid GroupId { get; set; }
        public string? ReferToId { get; set; }
        public UserBasicDetails? ReferTo { get; set; }
        public long? ReferToAddressId { get; set; }
        public EntityAddressDto? ReferToAddress { get; set; }
        public string? ReferById { get; set; }
        public UserBasicDetails? ReferBy { get; set; }
        public string? ParentEntityId { get; set; }
        public long? AssignToId { get; set; }
        public string? AssignToName { get; set; }
        public string? CreatedById { get; set; }
        public Guid? TenantId { get; set; }
        public string? CustomerNotes { get; set; }
        public string? Notes { get; set; }
        public string? RejectionNotes { get; set; }
        public int PathType { get; set; }
        public int PathOrder { get; set; }
        public DateTime? AcceptanceDate { get; set; }
        public bool IsReinitiate { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// Created_at is a DateTime here but a string in EntityRequestDto, so formatting that one
        /// is left to whoever fills it.
        /// </summary>
        public DateTime Created_at { get; set; }
        public EnumStatusModel? EnumStatusModel { get; set; }
    }

    public class EntityRequestDto
    {
        public long Id { get; set; }
        public int RequestType { get; set; }
        public int Status { get; set; }
        public long UserEntityId { get; set; }
        public UserEntityBasicDetails? UserEntity { get; set; }
        public NotesDto? Notes { get; set; }
        public NotesDto? RejectionNotes { get; set; }
        /// <summary>
        /// Obj is typed object, so its content is whatever the filler puts there, and it serializes
        /// by its runtime type.
        /// </summary>
        public object? Obj { get; set; }
        public string? Created_at { get; set; }
        public EnumStatusModel? EnumStatusModel { get; set; }
    }
}

namespace Models.Dto
{
    // Rows of the inbound and outbound referral tables.
    public class InboundDto
    {
        public long Id { get; set; }
        public string? CustomerId { get; set; }
        public string? Name { get; set; }
        public string? Referred_by { get; set; }
        public string? Date { get; set; }
        public string? Note { get; set; }
        public string? Expiration { get; set; }
        public int Status { get; set; }
        public string? Assigned_to { get; set; }
        public string? Assigned_To_Id { get; set; }
    }

    public class OutboundDto
    {
        public string? CustomerId { get; set; }
        public string? Name { get; set; }
        public string? Referred_to { get; set; }
        public string? Date { get; set; }
        public string? Note { get; set; }
        public string? Expiration { get; set; }
        /// <summary>
        /// Status is a string here but an int in InboundDto.
        /// </summary>
        public string? Status { get; set; }
    }
}
