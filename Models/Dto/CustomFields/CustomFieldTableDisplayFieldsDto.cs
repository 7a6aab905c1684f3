namespace Models.Dto.CustomFields
{
    public class CustomFieldTableDisplayFieldsDto
    {
        public long Id { get; set; }
        public string? Name { get; set; }
        /// <summary>
        /// Defaults to false when the sender leaves it out.
        /// </summary>
        public bool IsActive { get; set; }
        public int OrderNo { get; set; }
    }
}
