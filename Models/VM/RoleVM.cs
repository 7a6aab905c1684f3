namespace Models.VM;

public class RoleVM
{
    public string? Id { get; set; }
    public required string Name { get; set; }
    public RoleAccessVM[]? RoleAccess { get; set; }
}

/// <summary>
/// Each flag grants one action on its own; all false grants nothing.
/// </summary>
public class RoleAccessVM
{
    public int Id { get; set; }
    public bool IsView { get; set; }
    public bool IsCreate { get; set; }
    public bool IsUpdate { get; set; }
    public bool IsDelete { get; set; }
}
