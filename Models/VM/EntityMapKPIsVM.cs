/*
 * Counts of active entities and providers and of states, counties and cities.
 */
namespace Models.VM;

public class EntityMapKPIsVM
{
    public int ActiveEntities { get; set; }
    public int ActiveProviders { get; set; }
    public int TotalStates { get; set; }
    public int TotalCounties { get; set; }
    public int TotalCities { get; set; }
}
