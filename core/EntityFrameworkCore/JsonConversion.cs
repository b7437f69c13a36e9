/*
 * Stores a property as JSON text through an EF Core value converter. Change tracking compares the
 * property by its serialized form, using one shared set of serializer options.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Peltafen.Compliance
{
    /// <summary>
    /// A property kept as JSON text, compared by its JSON.
    /// </summary>
    public static class JsonConversion
    {
        /// <summary>
        /// Case-insensitive names let JSON written with other casing still load.
        /// AllowOutOfOrderMetadataProperties lets polymorphic type metadata appear anywhere in an
        /// object.
        /// </summary>
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            AllowOutOfOrderMetadataProperties = true,
            PropertyNameCaseInsensitive = true
        };

        public static PropertyBuilder<T> HasJsonConversion<T>(this PropertyBuilder<T> builder)
        {
            // The comparer serializes both sides, so distinct instances with equal content count
            // as unchanged and in-place edits are still detected. Snapshots are deep copies made
            // by a serialize and deserialize round trip.
            return builder.HasConversion(
                v => JsonSerializer.Serialize(v, Options),
                v => JsonSerializer.Deserialize<T>(v, Options),
                new ValueComparer<T>(
                    (a, b) => JsonSerializer.Serialize(a, Options) == JsonSerializer.Serialize(b, Options),
                    v => JsonSerializer.Serialize(v, Options).GetHashCode(),
                    v => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(v, Options), Options)));
        }
    }
}
