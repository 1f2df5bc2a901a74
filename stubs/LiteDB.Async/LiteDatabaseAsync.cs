// Stand-in for the LiteDB.Async package, which NuGet here does not serve.
// Only the members that DigitalTwinStore calls; each hands on to the same call of LiteDB's LiteDatabase.
namespace LiteDB.Async;

/// <summary>
/// An asynchronous view of a LiteDB database.
/// </summary>
public interface ILiteDatabaseAsync : IDisposable
{
    /// <summary>
    /// Gets the collection that holds documents of type <typeparamref name="T"/>.
    /// </summary>
    LiteCollectionAsync<T> GetCollection<T>();

    /// <summary>
    /// Gets the names of all collections in the database.
    /// </summary>
    Task<IEnumerable<string>> GetCollectionNamesAsync();
}

/// <summary>
/// Opens a LiteDB database and runs its calls off the caller's thread.
/// </summary>
/// <param name="connectionString">The LiteDB connection string.</param>
/// <param name="mapper">The mapper that turns documents into objects and back.</param>
public class LiteDatabaseAsync(string connectionString, BsonMapper mapper) : ILiteDatabaseAsync
{
    private readonly LiteDatabase database = new(connectionString, mapper);

    /// <inheritdoc/>
    public LiteCollectionAsync<T> GetCollection<T>() => new(this.database.GetCollection<T>());

    /// <inheritdoc/>
    public Task<IEnumerable<string>> GetCollectionNamesAsync() => Task.Run(() => this.database.GetCollectionNames());

    /// <summary>
    /// Closes the database.
    /// </summary>
    public void Dispose() => this.database.Dispose();
}
