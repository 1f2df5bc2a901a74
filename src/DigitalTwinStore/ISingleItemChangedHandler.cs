namespace DigitalTwinStore;

/// <summary>
/// Defines a contract for handling notifications when a single item of a specified type changes.
/// </summary>
/// <remarks>Implement this interface to receive asynchronous notifications when an item of type <typeparamref
/// name="T"/> changes, such as in observer patterns or event-driven systems. This interface is typically used in
/// scenarios where targeted updates are required for individual items rather than collections.</remarks>
/// <typeparam name="T">The type of item for which change notifications will be handled.</typeparam>
public interface ISingleItemChangedHandler<T>
{
    /// <summary>
    /// Asynchronously processes notification that a specified item has changed.
    /// </summary>
    /// <param name="item">The item that has changed. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous handling of the change notification.</returns>
    Task ChangeReceived(T item);
}
