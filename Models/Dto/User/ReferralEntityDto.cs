/*
 * Describes an entity that can receive referrals, keyed by long through BaseModel: address,
 * network id, rating, contact, coordinates, category, location, specialties and materials. Here
 * Latitude and Longitude are plain auto-properties, so their values are stored without the
 * six-place rounding that other DTOs apply. CategoryId and LocationId are required ids, while the
 * matching Category and Location objects are optional.
 */
namespace Models.Dto.User
{
    public class ReferralEntityDetails: BaseModel<long>
    {
        public required string AddressLine1 { get; set; }
        public string? AddressLine2 { get; set; }
        public required string NetworkId { get; set; }
        /// <summary>
        /// Rating is an int that starts at 0, unlike the double Rating in UserEntityBasicDetails.
        /// </summary>
        public int Rating { get; set; } = 0;
        public required string CountryCode { get; set; }
        public required string Phone { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public int EntityType { get; set; }
        public UserBasicDetails? Entity { get; set; }
        public required int CategoryId { get; set; }
        public CategoriesReferralDto? Category { get; set; }
        public required int LocationId { get; set; }
        public LocationDto? Location { get; set; }
        public SpecialtyReferralDto[]? Specialty { get; set; }
        public MaterialDto[]? Materials { get; set; }
    }

    /// <summary>
    /// Category names and colors are both required, so each embedded category must carry both.
    /// </summary>
    public class CategoriesReferralDto
    {
        public required string Name { get; set; }
        public required string Color { get; set; }
    }

    public class SpecialtyReferralDto
    {
        public string? Name { get; set; }
    }
}
