namespace DigitalTwinStore;

/// <summary>
/// Defines a contract for creating or retrieving instances of data store services associated with a specific database
/// name.
/// </summary>
public interface IDataStoreServiceFactory
{
    /// <summary>
    /// Retrieves the data store service associated with the specified database name.
    /// </summary>
    /// <param name="databaseName">The name of the database for which to obtain the corresponding data store service. Cannot be null or empty.</param>
    /// <returns>An <see cref="IDataStoreService"/> instance that provides access to the specified database.</returns>
    IDataStoreService GetStore(string databaseName);
}
