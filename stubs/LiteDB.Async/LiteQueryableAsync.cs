// Stand-in for the LiteDB.Async package, which NuGet here does not serve.
// Only the members that a caller of DigitalTwinStore's Query<T>() needs; each hands on to LiteDB's ILiteQueryable.
namespace LiteDB.Async;

using System.Linq.Expressions;

/// <summary>
/// An asynchronous query over a LiteDB collection.
/// </summary>
/// <typeparam name="T">The type of the documents queried.</typeparam>
public interface ILiteQueryableAsync<T>
{
    /// <summary>
    /// Keeps only the documents for which <paramref name="predicate"/> holds.
    /// </summary>
    ILiteQueryableAsync<T> Where(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// Runs the query and lists what it finds.
    /// </summary>
    Task<List<T>> ToListAsync();
}

/// <summary>
/// Runs an <see cref="ILiteQueryable{T}"/> off the caller's thread.
/// </summary>
/// <param name="query">The LiteDB query that does the work.</param>
internal class LiteQueryableAsync<T>(ILiteQueryable<T> query) : ILiteQueryableAsync<T>
{
    public ILiteQueryableAsync<T> Where(Expression<Func<T, bool>> predicate) => new LiteQueryableAsync<T>(query.Where(predicate));

    public Task<List<T>> ToListAsync() => Task.Run(() => query.ToList());
}
