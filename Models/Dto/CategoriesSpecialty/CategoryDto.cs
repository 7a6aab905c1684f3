/*
 * Carries a category with its name, color and specialty list. The creator is given both as an id
 * and as minimal user details.
 */
using Models.Dto.CategoriesSpeciality;
using Models.Dto.User;

namespace Models.Dto.CategoriesSpecialty
{
    public class CategoryDto : BaseModel<int>
    {
        public required string Name { get; set; }
        public string? Color { get; set; }
        public SpecialtyDto[] Specialties { get; set; }
        public string? CreatedById { get; set; }
        public UserMinimalDetails CreatedBy { get; set; }
    }
}
