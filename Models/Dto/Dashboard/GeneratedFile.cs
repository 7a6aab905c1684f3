namespace Models.Dto.Dashboard
{
    public class GeneratedFile
    {
        public string? Name { get; set; }
        public string? Path { get; set; }
        /// <summary>
        /// Free text; nothing here limits it to known formats.
        /// </summary>
        public string? Type { get; set; }
    }
}
