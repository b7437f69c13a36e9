/*
 * An entity that stores one tenant's API import into a repository. ConfigurationID is set when the
 * entity is created and is unique in the database. The column mappings are saved as a single JSON
 * value. Configuration serializes the settings an import runs with into the JSON shape of
 * ApiImportConfiguration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// How rows pushed to the import API (or read from BaseUrl) fill a repository; a push names it by ConfigurationID.
    /// </summary>
    [EntityTypeConfiguration(typeof(ImportConfigurationApiConfiguration))]
    public class ImportConfigurationApi : CreationAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        /// <summary>
        /// Gets a new random Guid when the entity is constructed. The unique index makes a second
        /// row with the same value fail on save.
        /// </summary>
        public virtual Guid ConfigurationID { get; set; } = Guid.NewGuid();

        public virtual string RepositoryName { get; set; }

        public virtual string RepositoryID { get; set; }

        public virtual string BaseUrl { get; set; }

        public virtual string AuthenticationJson { get; set; }

        public virtual string ContentType { get; set; }

        public virtual string PagingPath { get; set; }

        public virtual ApiImportListType ListType { get; set; }

        public virtual string ListPath { get; set; }

        public virtual string FlattenDelimiter { get; set; }

        public virtual List<ColumnMappingModel> ColumnMappings { get; set; } = new();

        /// <summary>
        /// The settings an import runs with, as JSON.
        /// </summary>
        [NotMapped]
        public string Configuration => JsonSerializer.Serialize(new ApiImportConfiguration
        {
            ContentType = ContentType,
            ListType = ListType,
            ListPath = ListPath,
            FlattenDelimiter = FlattenDelimiter,
            ColumnMappings = ColumnMappings
        });
    }

    internal class ImportConfigurationApiConfiguration : IEntityTypeConfiguration<ImportConfigurationApi>
    {
        public void Configure(EntityTypeBuilder<ImportConfigurationApi> builder)
        {
            builder.HasIndex(c => c.ConfigurationID).IsUnique();
            // The list is stored as one JSON value. The comparer compares two lists by their
            // serialized JSON, so a change made inside the list is also detected on save. The
            // snapshot is a deep copy made by serializing and deserializing, so the tracked list
            // and its snapshot never share objects.
            builder.Property(c => c.ColumnMappings).HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null),
                v => JsonSerializer.Deserialize<List<ColumnMappingModel>>(v, (JsonSerializerOptions)null),
                new Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<List<ColumnMappingModel>>(
                    (a, b) => JsonSerializer.Serialize(a, (JsonSerializerOptions)null) == JsonSerializer.Serialize(b, (JsonSerializerOptions)null),
                    v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null).GetHashCode(),
                    v => JsonSerializer.Deserialize<List<ColumnMappingModel>>(JsonSerializer.Serialize(v, (JsonSerializerOptions)null), (JsonSerializerOptions)null)));
        }
    }
}
