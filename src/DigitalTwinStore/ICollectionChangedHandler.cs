namespace DigitalTwinStore;

/// <summary>
/// Defines a contract for handling changes to a collection of items, enabling asynchronous processing of updated
/// collection data.
/// </summary>
/// <typeparam name="T">The type of items contained in the collection.</typeparam>
public interface ICollectionChangedHandler<T>
{
    /// <summary>
    /// Handles notification of a change in the specified collection by processing the provided items.
    /// </summary>
    /// <param name="items">The collection of items that have changed. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task ChangeReceived(IEnumerable<T> items);
}
