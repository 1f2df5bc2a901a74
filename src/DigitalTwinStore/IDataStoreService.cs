namespace DigitalTwinStore;

using LiteDB;
using LiteDB.Async;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

/// <summary>
/// Defines a contract for asynchronous data access and management operations across multiple data models using LiteDB within a
/// Digital Twin context.
/// </summary>
/// <remarks>IDataStoreService provides a comprehensive set of methods for querying, adding, updating, deleting,
/// and managing indexes for collections of documents of any type. All operations are performed asynchronously, allowing for
/// scalable and responsive data access in distributed or high-throughput applications. Implementations of this interface are
/// typically used to abstract underlying LiteDB storage and support CRUD (Create, Read, Update, Delete) operations for diverse
/// data models within a Digital Twin solution. Thread safety and consistency depend on the implementation. Unless otherwise
/// specified, concurrent access is allowed and retrieved <see cref="ILiteQueryable{T}"/> instances are valid until the underlying <see cref="ILiteDatabaseAsync"/> connection is not closed.</remarks>
public interface IDataStoreService : IDisposable
{
    /// <summary>
    /// Queryies items of the specified type from the data store.
    /// </summary>
    /// <typeparam name="T">The type of items to query.</typeparam>
    /// <returns>An <see cref="ILiteQueryableAsync{T}"/> containing items of type <typeparamref name="T"/>.</returns>
    ILiteQueryableAsync<T> Query<T>();

    /// <summary>
    /// Asynchronously retrieves the names of all collections in the LiteDB database.
    /// </summary>
    /// <returns>An enumerable of collection names in the LiteDB database.</returns>
    Task<IEnumerable<string>> GetCollectionNamesAsync();

    /// <summary>
    /// Asynchronously adds the specified item to the collection of type <typeparamref name="T"/>, and notifies any
    /// item receiver associated with that type.
    /// </summary>
    /// <remarks>If no item receiver is registered for the type <typeparamref name="T"/>, the operation
    /// completes without sending a notification. Any exceptions encountered during the operation will be logged via the
    /// logger, if available, and rethrown to the caller.</remarks>
    /// <typeparam name="T">The type of the item to add. Must be a reference type supported by the collection.</typeparam>
    /// <param name="item">The item to add to the collection. Cannot be <c>null</c>.</param>
    /// <returns>A task that represents the asynchronous add operation.</returns>
    Task AddAsync<T>(T item);

    /// <summary>
    /// Asynchronously adds a range of items to the database collection of type <typeparamref name="T"/>, and notifies any registered collection change handlers.
    /// </summary>
    /// <remarks>If the operation fails, the exception is logged and not rethrown. After inserting the items,
    /// any registered receivers for type <typeparamref name="T"/> are notified with the complete collection.</remarks>
    /// <typeparam name="T">The type of items to add to the collection. Must be a reference type supported by the database schema.</typeparam>
    /// <param name="items">The collection of items to insert into the database. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous add operation.</returns>
    Task AddRangeAsync<T>(IEnumerable<T> items);

    /// <summary>
    /// Asynchronously inserts a new item or updates an existing item of type <typeparamref name="T"/> in the database
    /// collection, depending on whether the item already exists.
    /// </summary>
    /// <remarks>The method uses the collection's upsert capability, which inserts the item if it does not
    /// already exist, or updates it if a matching item is found. This operation is performed asynchronously and is
    /// suitable for use in applications requiring non-blocking database access. If the database operation fails, the
    /// exception is logged but not propagated to the caller.</remarks>
    /// <typeparam name="T">The type of the item to insert or update in the database collection. Must be a reference type.</typeparam>
    /// <param name="item">The item to insert into the database or update if it already exists. Cannot be <c>null</c>.</param>
    /// <returns>A task that represents the asynchronous upsert operation.</returns>
    Task UpsertAsync<T>(T item);

    /// <summary>
    /// Asynchronously inserts or updates a collection of items of the specified type in the underlying database.
    /// </summary>
    /// <typeparam name="T">The type of items to upsert. Must be a reference type supported by the underlying database.</typeparam>
    /// <param name="items">The collection of items to insert or update in the database. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous upsert operation.</returns>
    Task UpsertRangeAsync<T>(IEnumerable<T> items);

    /// <summary>
    /// Asynchronously replaces all items in the database collection of type <typeparamref name="T"/> with the specified items.
    /// </summary>
    /// <remarks>If the operation fails, the exception is logged and the method returns <see
    /// langword="false"/>. This method performs a delete followed by an insert operation on the collection.</remarks>
    /// <typeparam name="T">The type of items to store in the collection. Must be a reference type supported by the database schema.</typeparam>
    /// <param name="items">The collection of items to insert into the database. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous operation. The task result is <see langword="true"/> if the collection
    /// was updated successfully; otherwise, <see langword="false"/>.</returns>
    Task<bool> OverrideAllAsync<T>(IEnumerable<T> items);

    /// <summary>
    /// Asynchronously deletes an item of the specified type from the database collection by its unique identifier.
    /// </summary>
    /// <remarks>If an error occurs during the deletion, the exception is logged and the method returns <see
    /// langword="false"/> rather than propagating the exception to the caller.</remarks>
    /// <typeparam name="T">The type of the item to delete. Must match the collection type in the database.</typeparam>
    /// <param name="id">The unique identifier of the item to delete within the collection of type <typeparamref name="T"/>.</param>
    /// <returns><see langword="true"/> if the item was found and deleted; otherwise, <see langword="false"/>.</returns>
    Task<bool> DeleteAsync<T>(int id);

    /// <summary>
    /// Asynchronously deletes all items of type <typeparamref name="T"/> from the database collection.
    /// </summary>
    /// <remarks>If an error occurs during deletion, the method logs the exception and returns -1 instead of
    /// throwing. Use this method to remove all records of a specific type from the underlying database.</remarks>
    /// <typeparam name="T">The type of items to delete. Must match the collection type in the database.</typeparam>
    /// <returns>The number of items that were deleted. Returns -1 if an error occurs during the operation.</returns>
    Task<int> DeleteAllAsync<T>();

    /// <summary>
    /// Deletes all items that match the specified predicate asynchronously.
    /// </summary>
    /// <remarks>If the operation fails, the method logs the exception and returns -1 instead of throwing. This
    /// method constructs and executes a delete expression based on the provided predicate.</remarks>
    /// <typeparam name="T">The type of items to delete. Must correspond to a valid collection type in the data store.</typeparam>
    /// <param name="predicate">An expression that defines the condition for selecting items to delete. Only items for which the predicate
    /// returns <see langword="true"/> will be deleted.</param>
    /// <returns>The number of items that were deleted. Returns -1 if an error occurs during the operation.</returns>
    Task<int> DeleteManyAsync<T>(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// Ensures that an index exists for the specified property of the given type, optionally enforcing uniqueness.
    /// </summary>
    /// <remarks>If the index already exists, this method completes without raising an error.</remarks>
    /// <typeparam name="T">The type on which to create the index.</typeparam>
    /// <param name="property">An expression identifying the property to index.</param>
    /// <param name="unique">true to create a unique index, ensuring that no two entities have the same value for the specified property;
    /// otherwise, false.</param>
    /// <returns>A task that represents the asynchronous index creation operation.</returns>
    Task EnsureIndexAsync<T>(Expression<Func<T, object>> property, bool unique = false);
}
