using Data.Utility.Helpers;

namespace Data.Utility.EnumModels
{
    /// <summary>An enum member as the front end lists it: its value, its name and its name spelt out.</summary>
    public class EnumStatusModel
    {
        public EnumStatusModel(Enum value)
        {
            // Throws OverflowException for an enum value outside the int range.
            Value = Convert.ToInt32(value);
            Name = value.ToString();
            DisplayName = Name.AddSpaceBeforeCapitalLetter();
        }

        public int Value { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }
}
