/*
 * Stores a named color string under an int key.
 */
namespace Models.DB.CategoriesSpecialty;

public class CategoryColor : BaseModel<int>
{
    public required string Name { get; set; }
    public required string Color { get; set; }
}
