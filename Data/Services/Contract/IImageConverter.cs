namespace Data.Services.Contract
{
    /// <summary>Injected into ReferController; no caller uses a member of it.</summary>
    public interface IImageConverter
    {
    }
}
