/*
 * Builds a service container with two named stores kept under a temp folder and one handler that
 * prints change notifications. It then runs the Sensors store through clearing, adding, upserting,
 * querying and deleting, and prints each result. The handler is registered once as a singleton and
 * is exposed under both handler interfaces.
 */
using DigitalTwinStore;
using Microsoft.Extensions.DependencyInjection;
using NetTopologySuite.Geometries;

var folder = Path.Combine(Path.GetTempPath(), "DigitalTwinStore.Example");
var services = new ServiceCollection()
    .AddLogging()
    .AddDigitalTwinStores(["Sensors", "Buildings"], folder)
    .AddSingleton<PrintingHandler>()
    .AddSingleton<ISingleItemChangedHandler<Sensor>>(p => p.GetRequiredService<PrintingHandler>())
    .AddSingleton<ICollectionChangedHandler<Sensor>>(p => p.GetRequiredService<PrintingHandler>());
using var provider = services.BuildServiceProvider();

using var store = provider.GetRequiredService<IDataStoreServiceFactory>().GetStore("Sensors");
// Clearing first lets ids 1 to 3 be added again when an earlier run left items in the same folder.
// The tests expect a repeated id to make AddAsync throw.
await store.DeleteAllAsync<Sensor>();

await store.AddAsync(new Sensor { Id = 1, Name = "Thermometer", Location = new Point(8.54, 47.37) });
await store.AddRangeAsync(new[]
{
    new Sensor { Id = 2, Name = "Hygrometer", Location = new Point(8.55, 47.38) },
    new Sensor { Id = 3, Name = "Barometer", Location = new Point(8.56, 47.39) },
});
await store.UpsertAsync(new Sensor { Id = 1, Name = "Thermometer (calibrated)", Location = new Point(8.54, 47.37) });

// The upsert replaced item 1 by its id, so this finds 1 with the calibrated name, and also finds
// 2.
var found = await store.Query<Sensor>().Where(s => s.Id < 3).ToListAsync();
Console.WriteLine($"Query Id < 3: {string.Join(", ", found)}");

await store.DeleteAsync<Sensor>(2);
var left = await store.Query<Sensor>().ToListAsync();
Console.WriteLine($"After deleting 2: {string.Join(", ", left)}");
Console.WriteLine($"Collections: {string.Join(", ", await store.GetCollectionNamesAsync())}");

/// <summary>A sensor with a position.</summary>
public class Sensor
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public Point? Location { get; set; }

    public override string ToString() => $"{this.Id} {this.Name} at {this.Location}";
}

/// <summary>Prints every change that the store reports.</summary>
public class PrintingHandler : ISingleItemChangedHandler<Sensor>, ICollectionChangedHandler<Sensor>
{
    public Task ChangeReceived(Sensor item)
    {
        Console.WriteLine($"Handler got item: {item}");
        return Task.CompletedTask;
    }

    public Task ChangeReceived(IEnumerable<Sensor> items)
    {
        Console.WriteLine($"Handler got collection: {string.Join(", ", items)}");
        return Task.CompletedTask;
    }
}
