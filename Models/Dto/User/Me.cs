/*
 * Bundles one user's profile: identity, photos and cover appearance, time zone, role name and role
 * details, two-factor and notification flags, counters, entity type and linked entity names, plus
 * optional admin and location details. AdminDetails and UserLocation keep their coordinates in
 * private fields whose setters round to six decimal places and pass null through, the same rule as
 * the other coordinate DTOs here. UserLocationTest holds its coordinates as strings, with no
 * rounding.
 */
using System;

namespace Models.Dto.User
{
    public class Me
    {
        public Guid Id { get; set; }
        public required string FirstName { get; set; }
        public required string LastName { get; set; }
        public required string Email { get; set; }
        public required string Photo { get; set; }
        public required string CoverPhoto { get; set; }
        public required string CoverColor { get; set; }
        public required string CoverType { get; set; }
        public required TimeZoneModel TimeZone { get; set; }
        public required string RoleName { get; set; } 
        public required string ColorCode { get; set; }
        public AdminDetails? Admin { get; set; }
        public UserLocation? UserLocation { get; set; }
        public bool EmailTwoFactorEnable { get; set; }
        public bool PhoneTwoFactorEnable { get; set; }

        /// <summary>
        /// UserType is typed object, so any value fits and a serializer writes whatever runtime
        /// type was stored; readers must inspect or cast it.
        /// </summary>
        public object? UserType { get; set; }

        /// <summary>
        /// UserRole is required like the string members above, so an initializer must supply a full
        /// RoleDto, whose Name is itself required.
        /// </summary>
        public required Models.Dto.Roles.RoleDto UserRole { get; set; }
        public int TotalInBounds { get; set; } = 0;
        public int TotalRequest { get; set; } = 0;
        /// <summary>
        /// Email notifications start on while NotificationByMobile starts off, and the counters and
        /// EntityType start at 0.
        /// </summary>
        public bool NotificationByEmail { get; set; } = true;
        public int EntityType { get; set; } = 0;
        public string[]? LinkedEntityName { get; set; }
        public bool NotificationByMobile { get; set; }
    }

    public class AdminDetails
    {
        private decimal? latitude;
        private decimal? longitude;

        public required string AdminId { get; set; }
        public string? AdminName { get; set; }
        public string? AdminPhoto { get; set; }
        public string? OrganizationName { get; set; }
        public string? OrganizationAddress { get; set; }
        public string? OrganizationPhone { get; set; }

        public decimal? Latitude
        {
            get => latitude;
            // For example, 51.50735089 is stored as 51.507351, and a null clears the stored value.
            set => latitude = value.HasValue ? Math.Round(value.Value, 6) : null;
        }

        public decimal? Longitude
        {
            get => longitude;
            set => longitude = value.HasValue ? Math.Round(value.Value, 6) : null;
        }
    }

    public class UserLocation
    {
        private decimal? latitude;
        private decimal? longitude;

        public string? AddressLine { get; set; }
        public string? OwnerPhoto { get; set; }
        public string? OrganizationName { get; set; }
        public string? OrganizationPhone { get; set; }
        public EntityAddressDto[]? UserAddress { get; set; }

        public decimal? Latitude
        {
            get => latitude;
            set => latitude = value.HasValue ? Math.Round(value.Value, 6) : null;
        }

        public decimal? Longitude
        {
            get => longitude;
            set => longitude = value.HasValue ? Math.Round(value.Value, 6) : null;
        }
    }

    /// <summary>
    /// Coordinates here are free text, so nothing checks their format and nothing rounds them.
    /// </summary>
    public class UserLocationTest
    {
        public string? Latitude { get; set; }
        public string? Longitude { get; set; }
    }

}
