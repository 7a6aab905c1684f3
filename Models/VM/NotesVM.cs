/*
 * Holds a note as returned with its creator's basic details, and the inputs for adding a note to a
 * customer or to an entity.
 */
using Models.Dto.User;
using System.ComponentModel.DataAnnotations;
using System.Numerics;


namespace Models.VM;
public class NotesVM
{
    public long Id { get; set; }
    public required string Note { get; set; }
    public int NoteType { get; set; }
    /// <summary>
    /// The creator's id and details are both optional.
    /// </summary>
    public string? CreatedById { get; set; }
    public UserBasicDetails? CreatedBy { get; set; }
}

public class NotesCustomerVM
{
    [Required(ErrorMessage = "Note is required")]
    public required string Note { get; set; }
    [Required(ErrorMessage = "Customer is required")]
    public required Guid CustomerId { get; set; }
    /// <summary>
    /// NoteType defaults to 1 when the request omits it.
    /// </summary>
    public int NoteType { get; set; } = 1;
}

public class NotesEntityVM
{
    [Required(ErrorMessage = "Note is required")]
    public required string Note { get; set; }
    [Required(ErrorMessage = "Entity is required")]
    public required string EntityId { get; set; }
    public int NoteType { get; set; } = 1;
}
