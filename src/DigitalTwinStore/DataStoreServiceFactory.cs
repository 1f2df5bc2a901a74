using System.Collections.Generic;

namespace DigitalTwinStore;

/// <summary>
/// Provides access to data store services by database name, enabling retrieval of <see cref="IDataStoreService"/>
/// instances from a pre-registered collection.
/// </summary>
/// <param name="services">A dictionary that maps database names to their corresponding <see cref="IDataStoreService"/> implementations.
/// Cannot be null.</param>
internal class DataStoreServiceFactory(IDictionary<string, IDataStoreService> services) : IDataStoreServiceFactory
{
    /// <summary>
    /// Retrieves the data store service associated with the specified database name.
    /// </summary>
    /// <param name="databaseName">The name of the database for which to obtain the corresponding data store service. Cannot be null or empty.</param>
    /// <returns>An <see cref="IDataStoreService"/> instance that provides access to the specified database.</returns>
    /// <exception cref="KeyNotFoundException">Thrown if no data store service is registered for the specified database name.</exception>
    public IDataStoreService GetStore(string databaseName)
    {
        // For the dictionary built in AddDigitalTwinStores, names match case-sensitively, and a
        // null name throws ArgumentNullException.
        if (services.TryGetValue(databaseName, out var store))
        {
            return store;
        }

        // Throwing instead of returning null makes an unregistered name fail at lookup rather than
        // at first use.
        throw new KeyNotFoundException($"No store registered for database '{databaseName}'");
    }
}
