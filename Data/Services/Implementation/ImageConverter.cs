using Data.Services.Contract;

namespace Data.Services.Implementation
{
    /// <summary>ReferController takes an IImageConverter and calls nothing on it.</summary>
    public class ImageConverter : IImageConverter
    {
    }
}
