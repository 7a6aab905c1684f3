/*
 * Carries a category name, color and its specialty names as strings.
 */
namespace Models.Dto.CategoriesSpecialty
{
    public class EntityCategoryDto
    {
        public string? Name { get; set; }
        public string? Color { get; set; }
        public string[] EntitySpecialty { get; set; }
    }
}
