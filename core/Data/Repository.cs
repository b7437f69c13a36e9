/*
 * Stores the catalogue of data repositories as an EF Core entity keyed by a string id, with its
 * columns owned and kept in their own table. A new repository gets an upper-case GUID id. A
 * form-built repository gets one column per control, whose id is the repository id and control
 * name joined by a dot. Several unmapped properties are aliases of Id and Columns, or hold
 * navigation details that are not stored. SetRepositoryProperty changes a property both here and
 * on the stored row with the same name, in a separate transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json.Serialization;
using Abp.Dependency;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// A data repository: its name, how it shows in the navigation and whether its feature lets it show, and the
    /// columns an import can fill. The catalogue of repositories with columns is kept in the table "Repositories".
    /// </summary>
    [EntityTypeConfiguration(typeof(RepositoryConfiguration))]
    public class Repository : Entity<string>
    {
        /// <summary>
        /// Used by EF Core when it materialises rows; leaves Id unset.
        /// </summary>
        protected Repository()
        {
        }

        public Repository(string name)
        {
            Id = Guid.NewGuid().ToString().ToUpperInvariant();
            RepositoryName = name;
        }

        /// <summary>
        /// The repository of a form: a column for each of its controls.
        /// </summary>
        public Repository(string name, IEnumerable<DynamicForms.DynFormControl> fields)
            : this(name)
        {
            foreach (var control in fields)
            {
                // ID is already set by the chained constructor. A control "Score" in a repository
                // with id X therefore gets the column id "X.Score". Every such column starts
                // active and keeps its control, which is not stored.
                Columns.Add(new RepositoryColumn($"{ID}.{control.Name}", ID, control.Name) { DynFormControl = control, IsActive = true });
            }
        }

        /// <summary>
        /// An alias of Id that is neither mapped nor serialised, so only Id is stored and sent.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public string ID
        {
            get => Id;
            set => Id = value;
        }

        public string RepositoryName { get; set; }

        [NotMapped]
        public string Name => RepositoryName;

        public string FriendlyName { get; set; }

        public DateTime? LastImportTimeStamp { get; set; }

        /// <summary>
        /// Never null on a new object; EF Core fills it from the owned RepositoryColumns table.
        /// </summary>
        public RepositoryColumns Columns { get; set; } = new RepositoryColumns();

        /// <summary>
        /// AllColumns, RepositoryColumns and Fields all return the same list, so a change through
        /// any of them changes Columns.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public RepositoryColumns AllColumns => Columns;

        [NotMapped]
        [JsonIgnore]
        public RepositoryColumns RepositoryColumns => Columns;

        [NotMapped]
        [JsonIgnore]
        public RepositoryColumns Fields => Columns;

        /// <summary>
        /// The NotMapped properties from here on are not stored; they hold only what a caller sets
        /// on this instance.
        /// </summary>
        [NotMapped]
        public string DisplayName { get; set; }

        [NotMapped]
        public string IconName { get; set; }

        [NotMapped]
        public int Position { get; set; }

        [NotMapped]
        public string PermissionName { get; set; }

        [NotMapped]
        public bool HasSequentialIdentificator { get; set; }

        [NotMapped]
        public bool HasAutonumericIdentificator { get; set; }

        [NotMapped]
        public bool IsNavigationEnabled { get; set; }

        /// <summary>
        /// The option lists of the columns that have one.
        /// </summary>
        public IEnumerable<RepositoryColumnOptions> GetRepositoryColumnsOptions()
        {
            // Flattens every column's option list into one new list. Columns loaded from the
            // database contribute nothing, because their option lists are not mapped.
            return Columns.SelectMany(c => c.GetRepositoryColumnsOptions()).ToList();
        }

        /// <summary>
        /// Sets the property here and on the stored repository.
        /// </summary>
        public void SetRepositoryProperty<T>(Expression<Func<Repository, T>> property, T value)
        {
            // Takes the member from an expression such as r => r.FriendlyName. A body that is not
            // a plain member access, or a member that is not a property, throws
            // InvalidCastException.
            var propertyInfo = (PropertyInfo)((MemberExpression)property.Body).Member;
            propertyInfo.SetValue(this, value);

            using (var unitOfWorkManager = IocManager.Instance.ResolveAsDisposable<IUnitOfWorkManager>())
            using (var repositories = IocManager.Instance.ResolveAsDisposable<IRepository<Repository, string>>())
            using (var uow = unitOfWorkManager.Object.Begin(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                // The stored row is matched by RepositoryName, not by Id; when none is found, only
                // this object changes.
                var stored = repositories.Object.FirstOrDefault(r => r.RepositoryName == RepositoryName);
                if (stored != null)
                {
                    // The unit of work tracks the stored entity, so Complete saves this change.
                    propertyInfo.SetValue(stored, value);
                }

                uow.Complete();
            }
        }
    }

    internal class RepositoryConfiguration : IEntityTypeConfiguration<Repository>
    {
        public void Configure(EntityTypeBuilder<Repository> builder)
        {
            builder.ToTable("Repositories");
            // RepositoryName is unique as an alternate key, and EF Core does not let an alternate
            // key value change once it has been saved.
            builder.HasAlternateKey(r => r.RepositoryName);
            builder.OwnsMany(r => r.Columns, column =>
            {
                column.ToTable("RepositoryColumns");
                // Columns are keyed by their own ID and linked back through RepositoryId; the
                // option lists and the form control stay in memory only.
                column.WithOwner().HasForeignKey(c => c.RepositoryId);
                column.HasKey(c => c.ID);
                column.Ignore(c => c.RepositoryColumnOptions);
                column.Ignore(c => c.DynFormControl);
            });
        }
    }
}
