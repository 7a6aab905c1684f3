/*
 * Gives a minimal view of a user: a long entity id, a string id, required first and last names, a
 * state id and name, and entity addresses that the constructor starts as an empty list.
 */
using System.Collections.Generic;

namespace Models.Dto.User
{
    public class UserNameOnly
    {
        public long UserEntityId { get; set; }
        public string? Id { get; set; }
        public required string FirstName { get; set; }
        public required string LastName { get; set; }
        public int StateId { get; set; }
        public string? StateName { get; set; }
        public List<EntityAddressDto> EntityAddresses { get; set; }
        public UserNameOnly()
        {
            EntityAddresses = new List<EntityAddressDto>();
        }
    }
}
