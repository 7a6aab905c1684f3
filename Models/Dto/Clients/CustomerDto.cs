/*
 * Carries one customer's names, phones, email, address, contact and language preferences, inquiry
 * details, service industry and specialty codes, and map coordinates, keyed by a Guid through
 * BaseModel<Guid>. Latitude and Longitude write through private fields, so every assignment is
 * rounded to six decimal places and a null stays null. The creator appears both as an id string
 * and as an optional UserMinimalDetails.
 */
using Models.Dto.User;
using Models.VM;
using System;

namespace Models.Dto.Clients
{
    public class CustomerDto : BaseModel<Guid>
    {
        private decimal? latitude;
        private decimal? longitude;
        public string? ClientRefId { get; set; }
        public string? FirstName { get; set; }
        public string? MiddleName { get; set; }
        public string? LastName { get; set; }
        public string? DOB {  get; set; }
        public int? Gender {  get; set; }

        /// <summary>
        /// Phone, CountryCode, Email and AddressLine1 are required members, so an object
        /// initializer that leaves any of them out does not compile.
        /// </summary>
        public required string Phone { get; set; }
        public required string CountryCode { get; set; }
        public string? Phone2 { get; set; }
        public string? CountryCode2 { get; set; }
        public string? PhoneWithCountryCode { get; set; }
        public string? PhoneWithCountryCode2 { get; set; }

        public required string Email {  get; set; }
        public required string AddressLine1 {  get; set; }
        public string? AddressLine2 { get; set; }
        public int PreferredContact {  get; set; }
        public int PreferredLanguage { get; set; }
        public bool PrivacyRegulation { get; set; }
        public bool CommunicationChannels {  get; set; }
        public bool IPLogging { get;set; }
        public int ServiceInquiryInfo {  get; set; }
        public string? ServiceInquiryInfoWebsite { get; set; }
        public string? InquiryDate { get; set; }
        public int? ServiceIndustry { get; set; }
        public string? ServiceIndustryName { get;set; }
        public int[]? ServiceSpecialty { get; set; }
        public string?[]? ServiceSpecialtyName { get; set; }

        public string? InquiryDetails {  get; set; }
        /// <summary>
        /// Math.Round on a decimal rounds half to even by default, so 1.2345665 is stored as
        /// 1.234566 and 1.2345675 as 1.234568.
        /// </summary>
        public decimal? Latitude
        {
            get => latitude;
            set => latitude = (value.HasValue) ? Math.Round(value.Value, 6) : null;
        }

        public decimal? Longitude
        {
            get => longitude;
            set => longitude = (value.HasValue) ? Math.Round(value.Value, 6) : null;
        }

        public bool IsReferred { get; set; }
        public string? CreatedById { get; set; }
        public UserMinimalDetails? CreatedBy { get; set; }
    }
}
