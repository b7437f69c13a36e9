/*
 * An entity that stores one tenant's import into a repository, linked to the repository by its
 * name. The import model is kept as JSON in Configuration. ToPlainTextConfiguration turns it,
 * together with the loaded Repository and its columns, into the PlainTextImportConfiguration that
 * a plain-text import reads. The two NotMapped lists are never stored.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json;
using Abp.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Peltafen.Compliance.Agent;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// How a tenant's files are imported into a repository: the stored model (Configuration, JSON), whether it is
    /// imported on a schedule, and the folders a scheduled import reads and keeps files in.
    /// </summary>
    [EntityTypeConfiguration(typeof(ImportConfigurationConfiguration))]
    public class ImportConfiguration : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string RepositoryName { get; set; }

        public virtual Repository Repository { get; set; }

        public virtual ImportType ImportType { get; set; }

        /// <summary>
        /// JSON of an ImportConfigurationModel, which ToPlainTextConfiguration reads back.
        /// </summary>
        public virtual string Configuration { get; set; }

        public virtual bool IsRecurrent { get; set; }

        public virtual string SourceDirectory { get; set; }

        public virtual string BackupDirectory { get; set; }

        /// <summary>
        /// Not stored in the database; it is only filled in memory.
        /// </summary>
        [NotMapped]
        public List<PlainTextImportConfiguration> ImportConfigurations { get; set; } = new();

        /// <summary>
        /// Not stored in the database; it is only filled in memory.
        /// </summary>
        [NotMapped]
        public List<ScheduleBase> Schedules { get; set; } = new();

        /// <summary>
        /// The stored model as the import reads it: the repository column of each mapped column, its position in a
        /// line (field number, or start and length), and the option mappings to the column's options.
        /// </summary>
        public PlainTextImportConfiguration ToPlainTextConfiguration()
        {
            // Throws when Configuration is null or is not valid JSON. Repository must be loaded
            // before this call, because every model column is looked up in its Columns.
            var model = JsonSerializer.Deserialize<ImportConfigurationModel>(Configuration);
            // Model columns whose name matches no repository column are dropped and left out of
            // the result.
            var columns = model.Columns
                .Select(c => (Model: c, Column: Repository.Columns.FirstOrDefault(rc => rc.ColumnName == c.ColumnName)))
                .Where(c => c.Column != null)
                .ToList();

            // DetailsLineLength is the largest StartIndex plus Length, with nulls counted as 0.
            // For example, columns at (0, 10) and (10, 5) give 15, and delimited columns give 0.
            // Index fills both Index and OrdinalIndex. Each option mapping's OutputValue is
            // matched against the option keys of its column, giving one option mapping per
            // matching option, keyed by its InputValue. An OutputValue with no matching key adds
            // nothing.
            return new PlainTextImportConfiguration
            {
                ConfigurationType = model.ImportOptions.FileFormat,
                Delimiter = model.ImportOptions.Delimiter,
                DetailsLineLineSeparatorString = "\r\n",
                DetailsLineLength = columns.Select(c => (c.Model.StartIndex ?? 0) + (c.Model.Length ?? 0)).DefaultIfEmpty(0).Max(),
                ColumnMappings = columns.Select(c => new PlainTextColumnMapping
                {
                    ColumnName = c.Model.ColumnName,
                    Index = c.Model.Index,
                    HasOptions = c.Model.HasOptions,
                    RepositoryColumnId = c.Column.Id,
                    OrdinalIndex = c.Model.Index,
                    StartIndex = c.Model.StartIndex,
                    Length = c.Model.Length,
                    DefaultValue = c.Model.DefaultValue
                }).ToList(),
                OptionMappings = columns
                    .SelectMany(c => (c.Model.OptionMappings ?? new List<OptionMappingModel>())
                        .SelectMany(om => c.Column.GetRepositoryColumnsOptions()
                            .SelectMany(o => o.Options)
                            .Where(o => o.Key == om.OutputValue)
                            .Select(o => new PlainTextOptionMapping
                            {
                                OptionMappingType = OptionMappingType.Repository,
                                RepositoryColumnId = c.Column.Id,
                                RepositoryColumnOptionId = o.Id,
                                MappingKey = om.InputValue
                            })))
                    .ToList()
            };
        }
    }

    internal class ImportConfigurationConfiguration : IEntityTypeConfiguration<ImportConfiguration>
    {
        public void Configure(EntityTypeBuilder<ImportConfiguration> builder)
        {
            // The relation uses RepositoryName as both the foreign key and the principal key, so a
            // repository is found by its name and not by its id.
            builder.HasOne(c => c.Repository).WithMany()
                .HasForeignKey(c => c.RepositoryName)
                .HasPrincipalKey(r => r.RepositoryName);
        }
    }
}
