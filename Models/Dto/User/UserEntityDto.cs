/*
 * Describes an entity linked to a user: address, contact, ratings, coordinates, numeric city,
 * state and county codes, owner, creator, linked entities, category, specialties and service
 * providers. Latitude and Longitude round to six decimal places on set and pass null through.
 * UserEntityIdDto carries only the long id, and UserEntityLocationDto repeats the location codes
 * with a location text that defaults to empty and creation fields kept as strings.
 */
using Models.Dto.CategoriesSpecialty;
using Models.VM;
using System;

namespace Models.Dto.User
{
    public class UserEntityBasicDetails
    {
        private decimal? latitude;
        private decimal? longitude;
        public long Id { get; set; }
        public string? AddressLine1 { get; set; }
        public string? AddressLine2 { get; set; }
        /// <summary>
        /// Rating and TotalRating are doubles that both start at 0.
        /// </summary>
        public double Rating { get; set; } = 0;
        public double TotalRating { get; set; } = 0;
        /// <summary>
        /// Email starts as an empty string, so it is null only when null is assigned, for example
        /// by a deserializer.
        /// </summary>
        public string? Email { get; set; } = "";
        public string? CountryCode { get; set; }
        public string? Phone { get; set; }
        public decimal? Latitude
        {
            get => latitude;
            // Rounding is half to even, so 0.0000005 becomes 0.000000 and 0.0000015 becomes
            // 0.000002.
            set => latitude = (value.HasValue) ? Math.Round(value.Value, 6) : null;
        }

        public decimal? Longitude
        {
            get => longitude;
            set => longitude = (value.HasValue) ? Math.Round(value.Value, 6) : null;
        }
        /// <summary>
        /// City, State and County are ints, so an unset value reads as 0 rather than null.
        /// </summary>
        public int City { get; set; }
        public int State { get; set; }
        public int County { get; set; }
        public string? UserId { get; set; }
        public string? EntityId { get; set; }
        public int EntityType { get; set; }
        public UserBasicDetails? Entity { get;set; }
        public int LinkEntitiesCount { get; set; } = 0;
        public string? EntityLinkId { get; set; }
        public SPEntityAddressSpecialtyVM[]? LinkEntityAddressesIds {  get; set; }
        public string? Created_at { get; set; }
        public string? CreatedById { get; set; }
        public UserMinimalDetails? CreatedBy { get; set; }
        /// <summary>
        /// LocationId and CategoryId default to 0 when unset, even when the Category object is
        /// null.
        /// </summary>
        public int LocationId { get; set; }
        public EntityAddressDto[]? EntityAddresses { get; set; }
        public int CategoryId { get; set; }
        public CategoryDto? Category {get; set;}
        public EntitySpecialtyDto[]? EntitySpecialties { get; set; }

        public UserEntityLocationDto? EntityLocation { get; set; }

        public string[]? EntityServiceProviders { get; set; }
        public string? ServiceProviderEntity { get; set; }


    }
    public class UserEntityIdDto
    {
        public long Id { get; set; }
    }

    public class UserEntityLocationDto
    {
        public int City { get; set; }
        public int State { get; set; } 
        public int County { get; set; }
        public string Location { get; set; } = string.Empty;
        public string? Created_at { get; set; }
        public string? Created_by { get; set; }

    }
}
