/*
 * Links a User to an entity User, with phone, rating, entity type, category and creator. It holds
 * that link's addresses, location, InOutBound records, specialties, materials, notes, requests,
 * custom fields, surveys and linked addresses. UserId, EntityId and CreatedById name their
 * navigations through ForeignKey attributes, and EntityLinkId pairs with EntityLink by EF Core's
 * naming convention. Three User navigations point at the same table, so each needs its own key
 * property.
 */
using Models.DB.CategoriesSpecialty;
using Models.DB.CustomFields;
using Models.DB.Surveys;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.Users
{
    public class UserEntity : BaseModel<long>
    {
        public int Rating {  get; set; }
        public required string CountryCode { get; set; }
        public required string Phone { get; set; }
        public int EntityType { get; set; } //0 for Personal, 1 for Professional
        [ForeignKey("User")]
        public required string UserId { get; set; }
        public User User { get; set; }
        [ForeignKey("Entity")]
        public required string EntityId { get; set; }
        public User Entity { get; set; }
        public string? EntityLinkId { get; set; }
        public bool IsSameAddress { get; set; }
        public User? EntityLink { get; set; }
        public required int CategoryId { get; set; }
        public Category Category { get; set; }
        [ForeignKey("CreatedBy")]
        public string? CreatedById { get; set; }
        public User CreatedBy { get; set; }
        /// <summary>
        /// This is a single EntityLocation rather than a collection, so each UserEntity has at most
        /// one location row.
        /// </summary>
        public EntityLocation? EntityLocations { get; set; }
        public ICollection<EntityAddress> EntityAddresses { get; set; }
        public ICollection<InOutBound> InOutBounds { get; set; }
        public ICollection<EntitySpecialty> EntitySpecialties { get; set; }
        public ICollection<Materials> Materials { get; set; }
        public ICollection<Notes> Notes { get; set; }
        public ICollection<EntityRequest> EntityRequests { get; set; }
        public ICollection<EntityCustomFields> NetworkCustomFields { get; set; }
        public ICollection<CustomerSurvey> CustomerSurvey { get; set; }
        public ICollection<SPLinkedEntityAddress> SPLinkedEntityAddresses { get; set; }
    }
}
