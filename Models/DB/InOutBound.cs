/*
 * Links a Customer to the users who create, refer, receive and parent the record. It also holds an
 * optional address, assignee and tenant, free-text notes and a status. Only CustomerId and
 * ReferToAddressId carry explicit ForeignKey attributes. The other Id properties pair with their
 * navigations by EF Core's naming convention, for example ReferToId with ReferTo.
 */
using Models.DB.Clients;
using Models.DB.Users;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB
{
    public class InOutBound : BaseModel<long>
    {
        [ForeignKey("Customer")]
        public Guid CustomerId { get; set; }
        public Customer? Customer { get; set; }

        [ForeignKey("ReferToAddress")]
        public long? ReferToAddressId { get; set; }
        public EntityAddress? ReferToAddress { get; set; }

        /// <summary>
        /// GroupId has no navigation, so nothing in this model ties it to another table.
        /// </summary>
        public Guid GroupId { get; set; }
        public string? ReferToId { get; set; }
        public User? ReferTo { get; set; }
        public string? ReferById { get; set; }
        public User? ReferBy { get; set; }
        public string? ParentEntityId { get; set; }
        public User? ParentEntity { get; set; }
        public long? AssignToId { get; set; }
        public UserEntity? AssignTo { get; set; }
        public string? CreatedById { get; set; }
        public User? CreatedBy { get; set; }
        public Guid? TenantId { get; set; }
        public Tenant? Tenant { get; set; }
        public string? CustomerNotes { get; set; }
        public string? Notes { get; set; }
        public string? RejectionNotes { get; set; }
        public int PathType { get; set; } //0-Single, 1-Circular, 2-Multi-stop

        public int PathOrder { get; set; }
        
        public DateTime? AcceptanceDate { get; set; }
        public bool IsReinitiate { get; set; }
        public int Status { get; set; }
    }
}
