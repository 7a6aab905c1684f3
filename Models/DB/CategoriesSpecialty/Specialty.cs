/*
 * Maps a specialty under one category, owned by a user whose string key is required; ForeignKey
 * attributes tie each key to its navigation.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Models.DB.Users;

namespace Models.DB.CategoriesSpecialty;

public class Specialty : BaseModel<int>
{
    public required string Name { get; set; }
    [ForeignKey("Category")] public required int CategoryId { get; set; }
    public Category? Category { get; set; }
    [ForeignKey("User")] public required string UserId { get; set; }
    public User? User { get; set; }
    /// <summary>
    /// Status starts at 1 on every new instance.
    /// </summary>
    public int Status { get; set; } = 1;
}
