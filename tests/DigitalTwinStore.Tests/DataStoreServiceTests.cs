/*
 * Exercises the stores built by AddDigitalTwinStores against real database files in a temp folder
 * for each test. The tests check what each call stores, what it returns, which handler
 * notifications it sends and what it logs. Each test gets a fresh factory through Factory, which
 * wires the test's own Recorder and ErrorLog into a new container. Dispose then releases that
 * container and deletes the folder.
 */
namespace DigitalTwinStore.Tests;

using LiteDB;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Xunit;

public sealed class DataStoreServiceTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own GUID folder and tests
    /// never share database files.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private readonly Recorder recorder = new();
    private readonly ErrorLog log = new();
    private ServiceProvider? provider;

    public void Dispose()
    {
        // The provider is disposed before the folder is deleted, so anything it owns is released
        // before its files are removed.
        this.provider?.Dispose();
        if (Directory.Exists(this.folder))
        {
            Directory.Delete(this.folder, true);
        }
    }

    /// <summary>
    /// With no folder name the files land under Data-DoNotDelete. A given name takes the place of
    /// Data.
    /// </summary>
    [Theory]
    [InlineData(null, "Data")]
    [InlineData("Plant", "Plant")]
    public async Task Stores_AreFoundByName_EachInItsOwnFile(string? folderName, string expectedFolder)
    {
        var factory = this.Factory(folderName);
        await factory.GetStore("Twins").AddAsync(T(1, "a"));
        await factory.GetStore("Other").AddAsync(T(2, "b"));

        Assert.Equal([T(1, "a")], await Stored(factory.GetStore("Twins")));
        Assert.Equal([T(2, "b")], await Stored(factory.GetStore("Other")));
        Assert.True(File.Exists(Path.Combine(this.folder, $"{expectedFolder}-DoNotDelete", "Twins.db")));
        Assert.True(File.Exists(Path.Combine(this.folder, $"{expectedFolder}-DoNotDelete", "Other.db")));
        // Only the names passed to AddDigitalTwinStores resolve to a store; any other name throws.
        Assert.Throws<KeyNotFoundException>(() => factory.GetStore("Missing"));
    }

    [Fact]
    public async Task Add_StoresItems_AndTellsTheHandlers()
    {
        var store = this.Store();
        await store.AddAsync(T(1, "a"));
        await store.AddRangeAsync([T(2, "b"), T(3, "c")]);

        Assert.Equal([T(1, "a"), T(2, "b"), T(3, "c")], await Stored(store));
        // A single add sends one notification for its item. A range add sends one collection
        // notification holding all three items.
        Assert.Equal([T(1, "a")], this.recorder.Items);
        Assert.Equal([T(1, "a"), T(2, "b"), T(3, "c")], Assert.Single(this.recorder.Collections));
    }

    [Fact]
    public async Task Upsert_InsertsOrUpdatesById_AndTellsTheHandlers()
    {
        var store = this.Store();
        await store.UpsertAsync(T(1, "a"));
        await store.UpsertAsync(T(1, "a2"));
        await store.UpsertRangeAsync([T(1, "a3"), T(2, "b")]);

        Assert.Equal([T(1, "a3"), T(2, "b")], await Stored(store));
        // Each single upsert sends an item notification, even when it updates an existing item.
        // The range upsert replaces id 1 and adds id 2.
        Assert.Equal([T(1, "a"), T(1, "a2")], this.recorder.Items);
        Assert.Equal([T(1, "a3"), T(2, "b")], Assert.Single(this.recorder.Collections));
    }

    [Fact]
    public async Task OverrideAll_ReplacesTheCollection()
    {
        var store = this.Store();
        await store.AddRangeAsync([T(1, "a"), T(2, "b")]);

        Assert.True(await store.OverrideAllAsync([T(3, "c")]));
        Assert.Equal([T(3, "c")], await Stored(store));
        Assert.Equal([T(3, "c")], this.recorder.Collections.Last());
    }

    [Fact]
    public async Task Deletes_AnswerWhatTheyRemoved_AndTellTheHandlersWhatRemains()
    {
        var store = this.Store();
        await store.AddRangeAsync([T(1, "a"), T(2, "b"), T(3, "c"), T(4, "d")]);

        Assert.True(await store.DeleteAsync<Twin>(1));
        // After each delete, the collection handler gets what remains rather than what was
        // removed. DeleteMany with Id > 2 removes 3 and 4 and answers 2, leaving only id 2.
        // DeleteAll then answers 1 and sends an empty list.
        Assert.Equal([T(2, "b"), T(3, "c"), T(4, "d")], this.recorder.Collections.Last());
        Assert.Equal(2, await store.DeleteManyAsync<Twin>(t => t.Id > 2));
        Assert.Equal([T(2, "b")], this.recorder.Collections.Last());
        Assert.Equal([T(2, "b")], await Stored(store));
        Assert.Equal(1, await store.DeleteAllAsync<Twin>());
        Assert.Empty(this.recorder.Collections.Last());
        Assert.Empty(await Stored(store));
    }

    [Fact]
    public async Task Query_Filters_AndCollectionNamesAreListed()
    {
        var store = this.Store();
        await store.AddRangeAsync([T(1, "a"), T(2, "b")]);
        await store.AddAsync(new Shapes { Id = 1 });

        Assert.Equal([T(2, "b")], await store.Query<Twin>().Where(t => t.Name == "b").ToListAsync());
        // Each item type gets its own collection, named after the type. Order makes the check
        // independent of the order in which names are listed.
        Assert.Equal(["Shapes", "Twin"], (await store.GetCollectionNamesAsync()).Order());
    }

    [Fact]
    public async Task UniqueIndex_RefusesASecondItemWithTheSameValue()
    {
        var store = this.Store();
        await store.EnsureIndexAsync<Twin>(t => t.Name, unique: true);
        await store.AddAsync(T(1, "a"));
        // The unique index on Name refuses a second "a" with a LiteException and keeps the first
        // item.
        await Assert.ThrowsAsync<LiteException>(() => store.AddAsync(T(2, "a")));

        Assert.Equal([T(1, "a")], await Stored(store));
    }

    [Fact]
    public async Task Geometries_AreReadBackEqual()
    {
        var shapes = new Shapes
        {
            Id = 1,
            Any = Wkt<Geometry>("POLYGON ((0 0, 4 0, 4 4, 0 0))"),
            Point = new Point(1.5, 2.5),
            Line = Wkt<LineString>("LINESTRING (0 0, 1 1, 2 0)"),
            Polygon = Wkt<Polygon>("POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0), (2 2, 3 2, 3 3, 2 2))"),
            MultiPoint = Wkt<MultiPoint>("MULTIPOINT ((1 1), (2 2))"),
            MultiLine = Wkt<MultiLineString>("MULTILINESTRING ((0 0, 1 1), (2 2, 3 3))"),
            MultiPolygon = Wkt<MultiPolygon>("MULTIPOLYGON (((0 0, 1 0, 1 1, 0 0)), ((5 5, 6 5, 6 6, 5 5)))"),
            Collection = Wkt<GeometryCollection>("GEOMETRYCOLLECTION (POINT (1 1), LINESTRING (0 0, 2 2))"),
        };
        var store = this.Store();
        await store.AddAsync(shapes);

        var back = Assert.Single(await store.Query<Shapes>().ToListAsync());
        Assert.Equal(shapes.All(), back.All());
        // The property typed as Geometry comes back as a Polygon, so the concrete geometry type
        // survives the round trip.
        Assert.IsType<Polygon>(back.Any);
    }

    [Fact]
    public async Task Refusals_AnswerFalse_AndNotifyNobody()
    {
        var store = this.Store();
        await store.UpsertAsync(T(1, "a"));

        Assert.False(await store.DeleteAsync<Twin>(9));
        // An id that is not stored and an empty replacement both answer false, and neither one
        // sends a collection notification.
        Assert.False(await store.OverrideAllAsync(Array.Empty<Twin>()));
        Assert.Empty(this.recorder.Collections);
        Assert.Equal([T(1, "a")], await Stored(store));
    }

    [Fact]
    public async Task FailingDatabaseCalls_AreLogged_AndReported_AndKeepTheStoredItems()
    {
        var store = this.Store();
        await store.AddAsync(T(1, "a"));
        await Assert.ThrowsAsync<LiteException>(() => store.AddAsync(T(1, "b")));

        Assert.Equal([T(1, "a")], this.recorder.Items);
        // The test expects this predicate to fail in the database call. DeleteManyAsync then
        // answers -1 instead of throwing.
        Assert.Equal(-1, await store.DeleteManyAsync<Twin>(t => t.Name.GetHashCode() == 0));
        Assert.False(await store.OverrideAllAsync([T(2, "b"), T(2, "c")]));
        Assert.Equal([T(1, "a")], await Stored(store));
        // Three errors are logged. The first is the duplicate add, which is also rethrown. The
        // second is the failed DeleteMany. The third is the override holding two items with id 2,
        // which leaves id 1 stored.
        Assert.Equal(3, this.log.Errors.Count);
    }

    [Fact]
    public async Task ThrowingHandler_IsLogged_AndTheNextStillRuns()
    {
        var store = this.Factory(throwingHandlerFirst: true).GetStore("Twins");
        await store.AddAsync(T(1, "a"));
        await store.AddRangeAsync([T(2, "b")]);

        Assert.Equal([T(1, "a")], this.recorder.Items);
        Assert.Single(this.recorder.Collections);
        // Thrower is registered first and fails on both calls. Each failure is logged, and the
        // Recorder registered after it is still called.
        Assert.Equal(2, this.log.Errors.Count);
    }

    /// <summary>
    /// Twin is a record, so the assertions compare items by Id and Name.
    /// </summary>
    private static Twin T(int id, string name) => new() { Id = id, Name = name };

    private static TGeometry Wkt<TGeometry>(string wkt) where TGeometry : Geometry => (TGeometry)new WKTReader().Read(wkt);

    /// <summary>
    /// Reads every stored Twin back through the query path.
    /// </summary>
    private static async Task<List<Twin>> Stored(IDataStoreService store) => await store.Query<Twin>().ToListAsync();

    private IDataStoreService Store() => this.Factory().GetStore("Twins");

    /// <summary>
    /// Each call builds a new container and keeps it in provider for Dispose. The Recorder and
    /// ErrorLog are fields of the test class, so every store made here reports to them.
    /// </summary>
    private IDataStoreServiceFactory Factory(string? folderName = null, bool throwingHandlerFirst = false)
    {
        var services = new ServiceCollection()
            .AddLogging(logging => logging.AddProvider(this.log))
            .AddDigitalTwinStores(["Twins", "Other"], this.folder, folderName);
        if (throwingHandlerFirst)
        {
            services.AddSingleton<ISingleItemChangedHandler<Twin>, Thrower>().AddSingleton<ICollectionChangedHandler<Twin>, Thrower>();
        }

        services.AddSingleton<ISingleItemChangedHandler<Twin>>(this.recorder).AddSingleton<ICollectionChangedHandler<Twin>>(this.recorder);
        this.provider = services.BuildServiceProvider();
        return this.provider.GetRequiredService<IDataStoreServiceFactory>();
    }
}
