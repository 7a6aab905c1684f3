namespace Data.Services.Contract
{
    /// <summary>Reading one record or all of a user's records of an entity as DTOs.</summary>
    public interface ICrudService<TEntity, TDto, TKey> where TEntity : class
    {
        /// <summary>
        /// Both reads are scoped to userId. TKey is the key type of TEntity.
        /// </summary>
        Task<TDto> Get(TKey id, string userId);
        Task<List<TDto>> GetAll(string userId);
    }
}
