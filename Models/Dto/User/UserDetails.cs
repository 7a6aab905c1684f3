using Models.Dto.CategoriesSpecialty;

namespace Models.Dto.User
{
    public class UserMinimalDetails
    {
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
    }

    public class UserBasicDetails
    {
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
        public string? ProfileImage { get; set; }
        public CategoryDto? Category { get; set; }
    }

    public class EntityAddressDto
    {
        public long Id { get; set; }
        public int Index { get; set; }
        public int Type { get; set; }
        public string? AddressLine1 { get; set; }
        public string? AddressLine2 { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        /// <summary>
        /// These hold numbers, and the Name fields below carry their text.
        /// </summary>
        public int City { get; set; }
        public int State { get; set; }
        public int County { get; set; }
        public string? CityName { get; set; }
        public string? StateName { get; set; }
        public string? CountyName { get; set; }
        public string[]? Specialties { get; set; }
    }
}

namespace Models.Dto.User
{
    public class UserEntityFullDetailsDto : UserEntityBasicDetails
    {
        public int TotalInBound { get; set; }
        public int TotalOutBound { get; set; }
    }
}

namespace Models.Dto.User
{
    public class EntityMapDetails
    {
        public string? Id { get; set; }
        public long UserEntityId { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
        public string? CountryCode { get; set; }
        public string? Phone { get; set; }
        public string? ProfileImage { get; set; }
        public EntityAddressDto[]? EntityAddresses { get; set; }
        public EntityCategoryDto? Categories { get; set; }
        /// <summary>
        /// A double, so fractions survive; UserEntity.Rating is an int.
        /// </summary>
        public double Rating { get; set; }
        public int TotalRating { get; set; }
    }

    public class Entity_SPMapDetails : EntityMapDetails
    {
        /// <summary>
        /// Nests more EntityMapDetails under this one; the list starts empty.
        /// </summary>
        public List<EntityMapDetails> ServicesProviders { get; set; } = new List<EntityMapDetails>();
    }
}
