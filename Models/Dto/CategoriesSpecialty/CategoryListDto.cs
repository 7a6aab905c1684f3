/*
 * Flattens a category for listing. The id, creator and creation time are strings, and each
 * specialty is reduced to its index and name.
 */
namespace Models.Dto.CategoriesSpecialty
{
    public class CategoryListDto
    {
        public string? Id { get; set; }
        public string Name { get; set; }
        public string? Color { get; set; }
        public SpecialtyMinDto[] Specialties { get; set; }
        public string? Created_by { get; set; }
        public string? Created_at { get; set; }
    }
    public class SpecialtyMinDto
    {
        public int Index { get; set; }
        public string Name { get; set; }
    }
}
