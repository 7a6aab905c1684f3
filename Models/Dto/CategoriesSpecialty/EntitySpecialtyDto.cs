/*
 * Pairs an entity specialty id with its specialty id and optional specialty details.
 */
using Models.Dto.CategoriesSpeciality;

namespace Models.Dto.CategoriesSpecialty
{
    public class EntitySpecialtyDto 
    {
        public int Id { get; set; }
        public int SpecialtyId { get; set; }
        public SpecialtyDto? Specialty { get; set; }
    }
}
