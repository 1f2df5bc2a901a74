namespace DigitalTwinStore;

using LiteDB.Async;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

/// <summary>
/// Provides extension methods for registering digital twin data stores with an <see cref="IServiceCollection"/>.
/// </summary>
/// <remarks>Use these extensions to configure and register data stores for multiple databases as singleton
/// services. This approach enables dependency injection of strongly named data stores and a factory for dynamic access.
/// Typically called during application startup to prepare all required data services.</remarks>
public static class DataStoreServiceExtensions
{
    /// <summary>
    /// Registers digital twin data stores for multiple databases as singleton services in the specified service
    /// collection.
    /// </summary>
    /// <remarks>Each database in the provided array is registered as a strongly named singleton implementing
    /// <see cref="IDataStoreService"/>, and a factory service <see cref="IDataStoreServiceFactory"/> is also added to
    /// resolve data stores by name at runtime.</remarks>
    /// <param name="services">The service collection to which the data stores will be added.</param>
    /// <param name="databaseNames">An array of database names for which to register digital twin data stores. Each name must be unique and
    /// non-null.</param>
    /// <param name="folderPath">The optional root folder path where database folders will be automatically generated. If not provided, the
    /// parent of the base executable folder will be used.</param>
    /// <param name="folderName">The optional name of the database folder. If not provided, "Data" will be used as the folder name.</param>
    /// <returns>The same <see cref="IServiceCollection"/> instance with the digital twin data stores and related services registered.</returns>
    public static IServiceCollection AddDigitalTwinStores(this IServiceCollection services, string[] databaseNames, string? folderPath = null, string? folderName = null)
    {
        // Register one named singleton per database
        services.AddSingleton<IDictionary<string, IDataStoreService>>(provider =>
        {
            // This factory runs on the first resolution of the dictionary, so the databases open
            // then and only once, not at registration.
            var loggerFactory = provider.GetRequiredService<ILoggerFactory>();
            var dict = new Dictionary<string, IDataStoreService>();

            foreach (var databaseName in databaseNames)
            {
                // ILogger<T> is covariant, so this logger passes where ILogger<IDataStoreService>
                // is expected. Its category stays DataStoreService.
                var logger = loggerFactory.CreateLogger<DataStoreService>();
                // All stores share folderPath and folderName, so they live in one folder and
                // differ only by file name.
                var store = new DataStoreService(provider, logger, databaseName, folderPath, folderName);
                // A duplicate name overwrites the earlier entry, and the last store created for
                // that name wins.
                dict[databaseName] = store;
            }

            return dict;
        });

        // Register the factory that resolves by name
        services.AddSingleton<IDataStoreServiceFactory, DataStoreServiceFactory>();
        return services;
    }
}
