/*
 * Describes an organization with address lines, phone, optional float coordinates, a rating, a
 * network id and an optional attachment. It also has a category, a location, two User links, and
 * its specialties, materials and notes. UserId and OrganizationEntityId both point at User rows,
 * and each ForeignKey attribute names its own navigation so the two relationships stay apart.
 * CategoryId and LocationId pair with Category and Location by EF Core's naming convention. The
 * virtual navigations can be lazy-loaded only when proxies are enabled.
 */
using Models.DB.Users;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Policy;

namespace Models.DB.Organizations
{
    public class Organization : BaseModel<int>
    {
        public required string AddressLine1 { get; set; }
        public string? AddressLine2 { get; set; }
        public required string NetworkId { get; set; }
        public int Rating { get; set; }
        public required string CountryCode { get; set; }
        public required string Phone { get; set; }
        public float? Latitude { get; set; }
        public float? Longitude { get; set; }
        [ForeignKey("Attachments")]
        public long? AttachmentId { get; set; }
        public virtual Attachments? Attachments { get; set; }
        public required int CategoryId { get; set; }
        public virtual CategoriesSpecialty.Category Category { get; set; }
        public required int LocationId { get; set; }
        public virtual Users.Location Location { get; set; }
        [ForeignKey("User")]
        public required string UserId { get; set; }
        [ForeignKey("OrganizationEntity")]
        public required string OrganizationEntityId { get; set; }
        public virtual User OrganizationEntity { get; set; }
        public virtual User User { get; set; }
        public virtual ICollection<CategoriesSpecialty.EntitySpecialty> EntitySpecialties { get; set; }
        public virtual ICollection<Materials> Materials { get; set; }
        public virtual ICollection<Notes> Notes { get; set; }
    }
}
