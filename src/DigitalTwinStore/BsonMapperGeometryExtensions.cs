using LiteDB;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace DigitalTwinStore;

/// <summary>
/// Provides extension methods for registering NetTopologySuite geometry types with
/// LiteDB BsonMappers.
/// </summary>
/// <remarks>Use this class to enable serialization and deserialization of spatial geometry objects when working 
/// with LiteDB and NetTopologySuite. Registering these mappings is required before persisting or querying geometry 
/// types in a LiteDB database. All geometry types are encoded as Well-Known Text (WKT) strings for compatibility and 
/// readability.</remarks>
internal static class BsonMapperGeometryExtensions
{
    /// <summary>
    /// Registers mapping functions for common NetTopologySuite geometry types so they can be serialized to and from 
    /// BSON using the specified BsonMapper.
    /// </summary>
    /// <param name="mapper">The <see cref="BsonMapper"/> instance to configure for NetTopologySuite geometry serialization.</param>
    /// <returns>The same <see cref="BsonMapper"/> instance that was passed in, enabling fluent configuration.</returns>
    internal static BsonMapper RegisterNetTopologySuiteTypes(this BsonMapper mapper)
    {
        // One writer and one reader are captured by every serializer below, so all registered
        // geometry types share these two instances for as long as the mapper lives.
        var writer = new WKTWriter();
        var reader = new WKTReader();

        // Geometry base type
        mapper.RegisterType<Geometry>(
            serialize: g => new BsonValue(writer.Write(g)),
            deserialize: b => reader.Read(b.AsString)
        );

        // Point
        mapper.RegisterType<Point>(
            serialize: g => new BsonValue(writer.Write(g)),
            deserialize: b => (Point)reader.Read(b.AsString)
        );

        // LineString
        mapper.RegisterType<LineString>(
            serialize: g => new BsonValue(writer.Write(g)),
            deserialize: b => (LineString)reader.Read(b.AsString)
        );

        // Polygon
        mapper.RegisterType<Polygon>(
            serialize: g => new BsonValue(writer.Write(g)),
            deserialize: b => (Polygon)reader.Read(b.AsString)
        );

        // MultiPoint
        mapper.RegisterType<MultiPoint>(
            serialize: g => new BsonValue(writer.Write(g)),
            deserialize: b => (MultiPoint)reader.Read(b.AsString)
        );

        // MultiLineString
        mapper.RegisterType<MultiLineString>(
            serialize: g => new BsonValue(writer.Write(g)),
            deserialize: b => (MultiLineString)reader.Read(b.AsString)
        );

        // MultiPolygon
        mapper.RegisterType<MultiPolygon>(
            serialize: g => new BsonValue(writer.Write(g)),
            deserialize: b => (MultiPolygon)reader.Read(b.AsString)
        );

        // GeometryCollection
        mapper.RegisterType<GeometryCollection>(
            serialize: g => new BsonValue(writer.Write(g)),
            deserialize: b => (GeometryCollection)reader.Read(b.AsString)
        );

        // The same mapper is returned so that the call can be written inline where the database is
        // constructed.
        return mapper;
    }
}
