/*
 * Identifies which record kind a custom field belongs to, numbered 1 to 15, with zero left
 * unnamed.
 */
namespace Models.Utility.Constants;

public enum CustomFieldsTypes
{
    Entity = 1,
    Customer = 2,
    Individual = 3,
    Inbound = 4,
    Outbound = 5,
    Category = 6,
    Location = 7,
    LocationRequest = 8,
    CategoryRequest = 9,
    EntityRequest = 10,
    IndividualRequest = 11,
    SpecialityRequest = 12,
    Role = 13,
    Team = 14,
    Specialty = 15
}
