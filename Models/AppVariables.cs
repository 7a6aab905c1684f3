/*
 * Holds app-wide enums; CoverImageType numbers Solid, Texture and Gradient 0, 1 and 2.
 */
namespace Models
{
    public static class AppVariables
    {
        public enum CoverImageType
        {
            Solid,
            Texture,
            Gradient
        }
    }
}
