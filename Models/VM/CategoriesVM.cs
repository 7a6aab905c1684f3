/*
 * View models for categories with their specialties and for adding specialties to a category. Also
 * defines a state, county and city hierarchy for location lists.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace Models.VM;
public class CategoriesVM
{
    public int Id { get; set; }

    /// <summary>
    /// Name is a C# required member, so every object initializer must set it.
    /// </summary>
    public required string Name { get; set; }
    public string? Color { get; set; }

    public SpecialtyVM[]? Specialties { get; set; }
}

public class SpecialtyVM
{
    /// <summary>
    /// Id is nullable, so a specialty entry may carry only a name.
    /// </summary>
    public long? Id { get; set; }
    public string? Name { get; set; }
}

/// <summary>
/// Pairs one category id with the specialties sent for it.
/// </summary>
public class SpecialtyAddVM
{
    public int CategoryId { get; set; }
    public SpecialtyVM[]? Specialties { get; set; }
}

public class State
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Code { get; set; }
    public List<County>? Counties { get; set; }
}

public class County
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public List<City>? Cities { get; set; }
}
public class City
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
