/*
 * Stores a cover image as an optional path or color, plus a required image type.
 */
namespace Models.DB
{
    public class CoverImages : BaseModel<int>
    {
        public string? Path { get; set; }
        public string? Color { get; set; }
        public required string ImageType { get; set; }
    }
}
