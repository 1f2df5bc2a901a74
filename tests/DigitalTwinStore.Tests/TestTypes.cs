/*
 * Supplies the item types, handlers and logger that the store tests use. These are a record for
 * items, a class holding one property for each geometry kind, a handler that records every
 * notification, one that throws on every call, and a logger that keeps only error messages.
 */
namespace DigitalTwinStore.Tests;

using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;

public record Twin
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;
}

public class Shapes
{
    public int Id { get; set; }

    public Geometry? Any { get; set; }

    public Point? Point { get; set; }

    public LineString? Line { get; set; }

    public Polygon? Polygon { get; set; }

    public MultiPoint? MultiPoint { get; set; }

    public MultiLineString? MultiLine { get; set; }

    public MultiPolygon? MultiPolygon { get; set; }

    public GeometryCollection? Collection { get; set; }

    /// <summary>
    /// Lists the geometries in a fixed order, so two Shapes can be compared element by element.
    /// </summary>
    public Geometry?[] All() => [this.Any, this.Point, this.Line, this.Polygon, this.MultiPoint, this.MultiLine, this.MultiPolygon, this.Collection];
}

/// <summary>Keeps what the store tells its handlers.</summary>
public class Recorder : ISingleItemChangedHandler<Twin>, ICollectionChangedHandler<Twin>
{
    public List<Twin> Items { get; } = [];

    public List<List<Twin>> Collections { get; } = [];

    public Task ChangeReceived(Twin item)
    {
        this.Items.Add(item);
        return Task.CompletedTask;
    }

    public Task ChangeReceived(IEnumerable<Twin> items)
    {
        // ToList copies the items at the moment of the notification, so enumerating the source
        // later does not change what was recorded.
        this.Collections.Add(items.ToList());
        return Task.CompletedTask;
    }
}

/// <summary>A handler that fails on every change.</summary>
public class Thrower : ISingleItemChangedHandler<Twin>, ICollectionChangedHandler<Twin>
{
    public Task ChangeReceived(Twin item) => throw new InvalidOperationException("item");

    public Task ChangeReceived(IEnumerable<Twin> items) => throw new InvalidOperationException("collection");
}

/// <summary>Keeps the errors that are logged.</summary>
public class ErrorLog : ILoggerProvider, ILogger
{
    public List<string> Errors { get; } = [];

    /// <summary>
    /// Every category gets this same instance, so all logged errors land in one list.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => this;

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    /// <summary>
    /// Only Error and Critical pass this check, so the tests count errors alone.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Error;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (this.IsEnabled(logLevel))
        {
            this.Errors.Add(formatter(state, exception));
        }
    }

    public void Dispose()
    {
    }
}
