namespace DigitalTwinStore;

using LiteDB;
using LiteDB.Async;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;

/// <summary>
/// Provides access to a LiteDB-based data store for managing collections, documents, and change notifications within a
/// specified database.
/// </summary>
/// <remarks>DataStoreService enables asynchronous querying, insertion, update, deletion, and index management for
/// collections of documents of any type. It supports change notification via registered handlers for both single items
/// and collections. All operations are performed within the context of a dedicated database file and folder, which can
/// be customized at construction. This service is typically used to encapsulate persistent storage logic for
/// application-specific data models, such as digital twins or similar entities.</remarks>
/// <param name="serviceProvider">The service provider used to resolve dependencies required by the data store service. Cannot be null.</param>
/// <param name="logger">The logger used to record diagnostic and operational messages for the data store service. Cannot be null.</param>
/// <param name="databaseName">The name of the database to be managed by the service. Cannot be null or empty.</param>
/// <param name="folderPath">The root path where the database will be stored. If not provided, the parent of the application's base directory will be used.</param>
/// <param name="folderName">The name of the folder within the root path where the database will be stored. If not provided, a default folder name
/// will be used.</param>
internal class DataStoreService(IServiceProvider serviceProvider, ILogger<IDataStoreService> logger, string databaseName, string? folderPath = null, string? folderName = null) : IDataStoreService
{
    private readonly IServiceProvider serviceProvider = serviceProvider;
    private readonly ILogger<IDataStoreService> logger = logger;
    /// <summary>
    /// The field initializer runs EnsureFolderExists first, so the folder exists before LiteDB
    /// opens the file. With the defaults, databaseName "Twins" and a base directory of
    /// /srv/app/bin/ give /srv/app/Data-DoNotDelete/Twins.db. In shared mode LiteDB opens the file
    /// for each operation, so other processes can use the same file.
    /// </summary>
    private ILiteDatabaseAsync database = new LiteDatabaseAsync($"Filename={Path.Combine(EnsureFolderExists(folderPath, folderName), $"{databaseName}.db")}; Connection=shared;", new BsonMapper().RegisterNetTopologySuiteTypes());

    /// <summary>
    /// Returns a queryable interface for accessing items of the specified type asynchronously.
    /// </summary>
    /// <typeparam name="T">The type of items to query..</typeparam>
    /// <returns>An <see cref="ILiteQueryableAsync{T}"/> instance that can be used to asynchronously query items of type <typeparamref name="T"/>.</returns>
    public ILiteQueryableAsync<T> Query<T>()
    {
        // Only building the query is guarded. Errors while it executes reach the caller, and a
        // failure here returns null, not an empty query.
        try
        {
            return this.database.GetCollection<T>().Query();
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex.Message);
            return null!;
        }
    }

    /// <summary>
    /// Asynchronously retrieves the names of all collections in the LiteDB database.
    /// </summary>
    /// <returns>An enumerable of collection names in the LiteDB database.</returns>
    public async Task<IEnumerable<string>> GetCollectionNamesAsync()
    {
        try
        {
            // On failure this returns null, not an empty list, so callers must check for null.
            return await this.database.GetCollectionNamesAsync();
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex.Message);
            return null!;
        }
    }

    /// <summary>
    /// Asynchronously adds the specified item to the collection of type <typeparamref name="T"/>, and notifies any
    /// item receiver that handles the same type.
    /// </summary>
    /// <remarks>If no item receiver is registered for the type <typeparamref name="T"/>, the operation completes
    /// without sending a notification. Any exceptions encountered during the operation will be logged via the logger, if
    /// available, and rethrown to the caller.</remarks>
    /// <typeparam name="T">The type of the item to add. Must be a type supported by the database collection.</typeparam>
    /// <param name="item">The item to add to the collection. Cannot be <c>null</c>.</param>
    /// <returns>A task that represents the asynchronous add operation.</returns>
    public async Task AddAsync<T>(T item)
    {
        try
        {
            await this.database.GetCollection<T>().InsertAsync(item);
            // Handlers run only after the insert succeeds. Their exceptions are logged inside
            // NotifySingleItemHandler and never reach this catch.
            await this.NotifySingleItemHandler(item);
        }
        catch (Exception ex)
        {
            // This is the only write method that rethrows. The other write methods log the error
            // and return normally.
            this.logger?.LogError(ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Asynchronously adds a range of items to the collection of the specified type.
    /// </summary>
    /// <typeparam name="T">The type of items to add. Must match the collection type in the database.</typeparam>
    /// <param name="items">The collection of items to add to the database. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous add operation.</returns>
    public async Task AddRangeAsync<T>(IEnumerable<T> items)
    {
        try
        {
            var collection = this.database.GetCollection<T>();
            await collection.InsertBulkAsync(items);
            // Handlers receive the whole collection read back after the insert, not only the new
            // items. Adding 2 items to a collection of 3 sends 5.
            var allItems = await collection.FindAllAsync();
            await this.NotifyCollectionHandler(allItems);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Asynchronously inserts the specified item into the database collection, or updates it if it already exists.
    /// </summary>
    /// <typeparam name="T">The type of the item to upsert. Must be a reference type.</typeparam>
    /// <param name="item">The item to insert or update in the collection. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous upsert operation.</returns>
    public async Task UpsertAsync<T>(T item)
    {
        try
        {
            await this.database.GetCollection<T>().UpsertAsync(item);
            // A single upsert notifies item handlers, while the range methods notify collection
            // handlers.
            await this.NotifySingleItemHandler(item);
        }
        catch(Exception ex)
        {
            this.logger.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Asynchronously inserts or updates a collection of items of the specified type in the underlying database.
    /// </summary>
    /// <typeparam name="T">The type of the items to upsert. Must match the collection type defined in the database.</typeparam>
    /// <param name="items">The collection of items to insert or update within the database. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous upsert operation.</returns>
    public async Task UpsertRangeAsync<T>(IEnumerable<T> items)
    {
        try
        {
            var collection = this.database.GetCollection<T>();
            // Each item is upserted separately. If one fails, the earlier items stay written and
            // no notification is sent.
            foreach (var item in items)
            {
                await collection.UpsertAsync(item);
            }

            var allItems = await collection.FindAllAsync();
            await this.NotifyCollectionHandler(allItems);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Asynchronously replaces all items in the database collection of type <typeparamref name="T"/> with the
    /// specified items.
    /// </summary>
    /// <typeparam name="T">The type of the items to be stored in the database collection.</typeparam>
    /// <param name="items">The collection of items to insert into the database. Cannot be <c>null</c>.</param>
    /// <returns>A task that represents the asynchronous operation. The task result is <see langword="true"/> if the collection
    /// was successfully replaced; otherwise, <see langword="false"/> if an error occurred.</returns>
    public async Task<bool> OverrideAllAsync<T>(IEnumerable<T> items)
    {
        try
        {
            // An empty input returns false before anything is deleted, so it never clears the
            // collection. A lazy sequence is enumerated here and again by InsertBulkAsync.
            if (items.Count() == 0)
            {
                return false;
            }

            var collection = this.database.GetCollection<T>();
            // The snapshot is taken before deletion so the catch below has the old items to put
            // back.
            var previous = await collection.FindAllAsync();
            await collection.DeleteAllAsync();
            try
            {
                await collection.InsertBulkAsync(items);
            }
            catch
            {
                // Put the previous items back so that a failed insert loses no data
                await collection.InsertBulkAsync(previous);
                // The rethrow reaches the outer catch, which logs and returns false. If the
                // restoring insert itself throws, that exception goes there instead.
                throw;
            }

            // Handlers receive the collection as it reads back after the insert.
            var allItems = await this.database.GetCollection<T>().FindAllAsync();
            await this.NotifyCollectionHandler(allItems);
            return true;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Asynchronously deletes an item of the specified type with the specified ID from the database collection.
    /// </summary>
    /// <typeparam name="T">The type of the item to delete. Must match the collection type in the database.</typeparam>
    /// <param name="id">The unique identifier of the item to delete within the collection.</param>
    /// <returns><see langword="true"/> if the item was found and deleted; otherwise, <see langword="false"/>.</returns>
    public async Task<bool> DeleteAsync<T>(int id)
    {
        try
        {
            var item = await this.database.GetCollection<T>().FindByIdAsync(id);
            // A missing id returns false without deleting or notifying anyone.
            if (item == null)
            {
                return false;
            }

            await this.database.GetCollection<T>().DeleteAsync(id);
            var allItems = await this.database.GetCollection<T>().FindAllAsync();
            await this.NotifyCollectionHandler(allItems);
            return true;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Asynchronously deletes all items of the specified type from the underlying data store.
    /// </summary>
    /// <remarks>This method removes all records associated with the specified type and notifies any registered
    /// collection observers of the change, such as caches or view models, with an empty collection. If an error occurs
    /// during deletion, the method logs the exception and returns -1 instead of propagating the exception to the
    /// caller.</remarks>
    /// <typeparam name="T">The type of items to delete. Must correspond to a valid collection type in the underlying data store.</typeparam>
    /// <returns>The number of items that were deleted. Returns -1 if an error occurred during the operation.</returns>
    public async Task<int> DeleteAllAsync<T>()
    {
        try
        {
            var result = await this.database.GetCollection<T>().DeleteAllAsync();
            // Handlers receive the collection re-read after deletion, not an assumed empty list.
            var remaining = await this.database.GetCollection<T>().FindAllAsync();
            await this.NotifyCollectionHandler(remaining);
            return result;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex.Message);
            return -1;
        }
    }

    /// <summary>
    /// Asynchronously deletes all items of type <typeparamref name="T"/> that match the specified predicate from the
    /// database collection.
    /// </summary>
    /// <remarks>If an error occurs during deletion, the method logs the exception and returns -1 instead of
    /// throwing. All registered handlers for the collection type <typeparamref name="T"/> are notified with the
    /// remaining items of the collection after the deletion.</remarks>
    /// <typeparam name="T">The type of items in the collection to delete. Must match a valid collection type in the database.</typeparam>
    /// <param name="predicate">An expression that defines the condition for selecting items to delete. Only items for which the predicate
    /// returns <see langword="true"/> will be deleted.</param>
    /// <returns>The number of items that were deleted. Returns -1 if an error occurs during the operation.</returns>
    public async Task<int> DeleteManyAsync<T>(Expression<Func<T, bool>> predicate)
    {
        try
        {
            var result = await this.database.GetCollection<T>().DeleteManyAsync(predicate);
            // The remaining items are read after deletion, so handlers see every document the
            // predicate did not match.
            var remaining = await this.database.GetCollection<T>().FindAllAsync();
            await this.NotifyCollectionHandler(remaining);
            return result;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex.Message);
            return -1;
        }
    }

    /// <summary>
    /// Ensures that an index exists for the specified property on the collection of type T. Optionally, enforces
    /// uniqueness on that property.
    /// </summary>
    /// <remarks>If the index already exists, the method completes without raising an error. Enforcing
    /// uniqueness can improve query performance and data integrity for frequently queried properties.</remarks>
    /// <typeparam name="T">The type of the collection on which to create the index.</typeparam>
    /// <param name="property">An expression identifying the property to index. This property must be a valid, indexable property of type T.</param>
    /// <param name="unique">true to create a unique index, ensuring that no two documents can have the same value for the specified
    /// property; otherwise, false.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task EnsureIndexAsync<T>(Expression<Func<T, object>> property, bool unique = false)
    {
        // Task.Run unwraps the inner task, so awaiting this waits for the index to be created.
        // Unlike the other methods, exceptions here are not caught.
        await Task.Run(() => this.database.GetCollection<T>().EnsureIndexAsync(property, unique));
    }

    /// <summary>
    /// Notifies all registered handlers for single item change events with the updated item.
    /// </summary>
    /// <remarks>This method asynchronously invokes all registered single item changed handlers, passing the
    /// provided item. Any exceptions thrown by individual handlers are caught and logged, ensuring that a failure in one
    /// handler does not prevent notification of the remaining handlers. This method is typically used internally to
    /// propagate change events to components that need to react when a specific item is modified.</remarks>
    /// <typeparam name="T">The type of the item that has changed. Must match the type expected by the handler.</typeparam>
    /// <param name="item">The item that has changed and will be sent to all registered handlers.</param>
    /// <returns>A task that represents the asynchronous notification operation for all registered handlers.</returns>
    private async Task NotifySingleItemHandler<T>(T item)
    {
        // Resolve all ISingleItemChangedHandler<T> registered in DI
        var receivers = serviceProvider.GetServices<ISingleItemChangedHandler<T>>();

        // Handlers are awaited one after another, so a slow handler delays the rest and the write
        // call that triggered them.
        foreach (var receiver in receivers)
        {
            try
            {
                await receiver.ChangeReceived(item);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error notifying item receiver.");
            }
        }
    }

    /// <summary>
    /// Notifies all registered handlers of a collection change event for the specified item type asynchronously.
    /// </summary>
    /// <remarks>This method resolves all registered handlers for the specified type from the service provider
    /// and invokes their change notification methods. Any exceptions thrown by individual handlers are caught and logged,
    /// ensuring that a failure in one handler does not prevent notification of others.</remarks>
    /// <typeparam name="T">The type of the items for which to notify change handlers. Must match a registered collection change handler.</typeparam>
    /// <param name="items">The collection of items to pass to each change handler's notification method. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous notification operation for all registered handlers.</returns>
    private async Task NotifyCollectionHandler<T>(IEnumerable<T> items)
    {
        // Resolve all ICollectionChangedHandler<T> registered in DI
        var receivers = serviceProvider.GetServices<ICollectionChangedHandler<T>>();

        // Every handler receives the same enumerable instance.
        foreach (var receiver in receivers)
        {
            try
            {
                await receiver.ChangeReceived(items);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error notifying collection receiver.");
            }
        }
    }

    /// <summary>
    /// Ensures that the folder holding the database file exists and returns its path.
    /// </summary>
    /// <param name="folderPath">The root path of the folder. If empty, the parent of the application's base directory is used.</param>
    /// <param name="folderName">The name of the folder. If not provided, "Data" is used.</param>
    /// <returns>The full path of the database folder.</returns>
    private static string EnsureFolderExists(string? folderPath, string? folderName)
    {
        // Only null falls back to "Data". An empty name still gets the suffix, giving
        // "-DoNotDelete".
        var name = folderName ?? "Data";
        var parentPath = new DirectoryInfo(AppContext.BaseDirectory).Parent?.FullName;
        // A null or whitespace folderPath falls back to the parent of the base directory. The !
        // assumes that parent exists, which fails only at a filesystem root.
        var path = Path.Combine(string.IsNullOrWhiteSpace(folderPath) ? parentPath! : folderPath, $"{name}-DoNotDelete");
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        return path;
    }

    /// <summary>
    /// Releases resources used by the current instance, including any associated database connections.
    /// </summary>
    public void Dispose()
    {
        this.database?.Dispose();
    }
}
