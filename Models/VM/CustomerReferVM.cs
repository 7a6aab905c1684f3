/*
 * Request for referring a customer to one or more entities. Each entity has an optional address, a
 * path order, and nested service providers that reuse the same id, address and order shape.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.VM
{
    public class CustomerReferVM
    {
        [Required(ErrorMessage = "Please select customer")]
        public Guid CustomerId { get; set; }

        public string[]? AdminId { get; set; }

        [Required(ErrorMessage = "Please select entity at least one")]
        public CustomerReferEntityAddressDto[]? EntitiesIdAddress { get; set; }

        

        public string? CustomerNotes { get; set; }
        public string? Notes { get; set; }
        public int PathType { get; set; }
    }
    public class CustomerReferAddressDto
    {
        /// <summary>
        /// Id is a string here, unlike the numeric AddressId.
        /// </summary>
        public string? Id { get; set; }
        public long? AddressId { get; set; }
        /// <summary>
        /// PathOrder is a plain int with no range check.
        /// </summary>
        public int PathOrder { get; set; }

    }
    public class CustomerReferEntityAddressDto : CustomerReferAddressDto
    {
        public CustomerReferServiceProviderAddressDto[]? ServiceProviders { get; set; }
    }
    /// <summary>
    /// Adds nothing to the base, so providers and entities share one shape.
    /// </summary>
    public class CustomerReferServiceProviderAddressDto : CustomerReferAddressDto
    {
       
    }
}
