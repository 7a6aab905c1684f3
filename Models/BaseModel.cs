/*
 * Generic base entity with a database-generated key of type TKey and creation and update
 * timestamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models;

public class BaseModel<TKey> : IBaseModel<TKey>
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public TKey Id { get; set; }
    public DateTime? Updated_at { get; set; }
    /// <summary>
    /// Created_at is set to the current UTC time when the object is constructed, not when it is
    /// saved.
    /// </summary>
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
}
