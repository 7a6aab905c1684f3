/*
 * Describes a location keyed by int through BaseModel<int>, with a required title and map location
 * text and an optional creator. The Latitude and Longitude setters round to six decimal places, so
 * 12.3456789 is stored as 12.345679, and they keep a null as null.
 */
using System;

namespace Models.Dto.User
{
    public class LocationDto: BaseModel<int>
    {
        private decimal? latitude;
        private decimal? longitude;

        public required string Title { get; set; }
        public required string MapLocation { get; set; }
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
        public string? CreatedById { get; set; }
        public UserMinimalDetails? CreatedBy { get; set; }

    }
}
