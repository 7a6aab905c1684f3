/*
 * Pairs a customer with its referral entities and optional notes.
 */
using Models.Dto.User;
using System.Collections.Generic;

namespace Models.Dto.Clients
{
    public class CustomerReferralDto
    {
        /// <summary>
        /// ReferralUsers is required, so every object initializer must still assign it and replaces
        /// this empty list.
        /// </summary>
        public CustomerReferralDto()
        {
            ReferralUsers = new List<UserEntityBasicDetails>();
        }   
        public required CustomerDto Customer { get; set; }
        public required List<UserEntityBasicDetails> ReferralUsers { get; set; }
        public string? CustomerNotes { get; set; }
    }
}
