/*
 * Carries input for category requests and specialty requests.
 */
namespace Models.Dto.CategoriesSpecialty
{
    public class CategoriesRequestDto
    {
        public string? Name { get; set; }
        public string? Color { get; set; }
        public SpecialtyRequestDto[] Specialties { get; set; }
    }
    public class SpecialtyRequestDto
    {
        public string? Name { get; set; }
        /// <summary>
        /// Index is 1 when the caller does not set it.
        /// </summary>
        public int Index { get; set; } = 1;
    }
    public class AddSpecialtyRequestDto
    {
        public int CategoryId { get; set; }
        public string? CategoryName { get;set; }
        public string? Color { get; set; }
        /// <summary>
        /// Specialties is required, so an initializer without it does not compile, but the array
        /// may still be empty.
        /// </summary>
        public required SpecialtyRequestDto[] Specialties { get; set; }
    }
}
