/*
 * Stores one customer's value for one custom field. Both links are foreign keys, and the customer
 * is keyed by Guid through the Client navigation.
 */
using Models.DB.Clients;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.CustomFields
{
    public class CustomerCustomFields : BaseModel<long>
    {
        [ForeignKey("CustomFields")]
        public long CustomFieldsId { get; set; }
        public CustomFields? CustomFields { get; set; }
        public string? Value { get; set; }

        [ForeignKey("Client")]
        public Guid ClientId { get; set; }
        public Customer? Client { get; set; }
    }
}
