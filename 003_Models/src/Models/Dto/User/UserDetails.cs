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
        public int City { get; set; }
        public int State { get; set; }
        public int County { get; set; }
        public string? CityName { get; set; }
        public string? StateName { get; set; }
        public string? CountyName { get; set; }
        public string[]? Specialties { get; set; }
    }
}
