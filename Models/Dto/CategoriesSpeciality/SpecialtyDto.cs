/*
 * Carries a specialty's name, owning user id and index for transfer.
 */
namespace Models.Dto.CategoriesSpeciality
{
    public class SpecialtyDto: BaseModel<int>
    {
        public required string Name { get; set; }
        public required string UserId { get; set; }
        public required int Index { get; set; }
    }
}
