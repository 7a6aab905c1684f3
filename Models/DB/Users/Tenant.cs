/*
 * Describes a tenant organization: name, industry with a free-text custom value, size ranges,
 * contact and address fields, website, logo and optional coordinates. Industry carries no Column
 * attribute. The two range enums have one, which stores them as text of up to 50 characters.
 * LogoImage and LogoImagePath are separate optional strings.
 */
using Models.Utility;
using Models.Utility.Constants;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.Users
{
    public class Tenant : BaseModel<Guid>
    {
        public string? Name { get; set; }
        public OrganizationIndustry Industry { get; set; }
        public string? CustomOrganizationIndustry { get; set; }
        [Column(TypeName = "nvarchar(50)")]
        public EmployeeRange NumberOfEmployees { get; set; }
        [Column(TypeName = "nvarchar(50)")]
        public ExpectedUserRange NumberOfUsers { get; set; }
        public string? Phone { get; set; }
        public string? Address { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? ZipCode { get; set; }
        public string? Country { get; set; }
        public string? CompanyWebsite { get; set; }
        public string? LogoImage { get; set; }
        public string? LogoImagePath { get; set; }
        public string? CountryCode { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
    }
}
