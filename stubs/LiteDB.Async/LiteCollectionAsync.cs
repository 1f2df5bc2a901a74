// Stand-in for the LiteDB.Async package, which NuGet here does not serve.
// Only the members that DigitalTwinStore calls; each hands on to the same call of LiteDB's ILiteCollection.
namespace LiteDB.Async;

using System.Linq.Expressions;

/// <summary>
/// An asynchronous view of a LiteDB collection.
/// </summary>
/// <typeparam name="T">The type of the documents in the collection.</typeparam>
/// <param name="collection">The LiteDB collection that does the work.</param>
public class LiteCollectionAsync<T>(ILiteCollection<T> collection)
{
    public ILiteQueryableAsync<T> Query() => new LiteQueryableAsync<T>(collection.Query());

    public Task<BsonValue> InsertAsync(T entity) => Task.Run(() => collection.Insert(entity));

    public Task<int> InsertBulkAsync(IEnumerable<T> entities) => Task.Run(() => collection.InsertBulk(entities));

    public Task<bool> UpsertAsync(T entity) => Task.Run(() => collection.Upsert(entity));

    public Task<IEnumerable<T>> FindAllAsync() => Task.Run(() => collection.FindAll().ToList().AsEnumerable());

    public Task<T> FindByIdAsync(BsonValue id) => Task.Run(() => collection.FindById(id));

    public Task<bool> DeleteAsync(BsonValue id) => Task.Run(() => collection.Delete(id));

    public Task<int> DeleteAllAsync() => Task.Run(() => collection.DeleteAll());

    public Task<int> DeleteManyAsync(Expression<Func<T, bool>> predicate) => Task.Run(() => collection.DeleteMany(predicate));

    public Task<bool> EnsureIndexAsync<K>(Expression<Func<T, K>> keySelector, bool unique) =>
        Task.Run(() => collection.EnsureIndex(keySelector, unique));
}
