/*
 * Maps a tenant-owned category with a display color, a status and an optional creator, and holds
 * its specialties as a navigation collection.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Models.DB.Users;

namespace Models.DB.CategoriesSpecialty;

public class Category : BaseModel<int>
{
    public required string Name { get; set; }
    public required string Color { get; set; }
    /// <summary>
    /// Status starts at 1 on every new instance.
    /// </summary>
    public int Status { get; set; } = 1;
    public Guid TenantId { get; set; }
    public Tenant? Tenant { get; set; }
    /// <summary>
    /// The ForeignKey attribute binds this string key to the CreatedBy navigation.
    /// </summary>
    [ForeignKey("CreatedBy")] public string? CreatedById { get; set; }
    public User? CreatedBy { get; set; }
    public ICollection<Specialty>? Specialties { get; set; }
}
