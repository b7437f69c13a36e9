/*
 * Describes one column of a repository and how it is filled: a source expression or static value,
 * and whether it is active and transformed. Catalogue columns also carry the target property,
 * type, lookup and import rule. GetHashCode combines exactly the two fields that Equals compares,
 * which keeps the pair consistent in hash sets and dictionaries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json.Serialization;

namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// A column of a repository, the same as another of its name in the same repository; one read
    /// through an expression carries it. A column of the catalogue names the property of the
    /// repository's rows it fills (DatabaseColumn), its type, whether a row needs it and whether an
    /// import must or may map it.
    /// </summary>
    public class RepositoryColumn
    {
        public RepositoryColumn()
        {
        }

        public RepositoryColumn(string id, string repositoryId, string name)
        {
            ID = id;
            RepositoryId = repositoryId;
            Name = name;
        }

        /// <summary>
        /// A Guid id is stored as its default lower-case hyphenated text, whereas Repository
        /// upper-cases its ids.
        /// </summary>
        public RepositoryColumn(Guid id, string repositoryId, string name)
            : this(id.ToString(), repositoryId, name)
        {
        }

        public RepositoryColumn(string id, string repositoryId, string name, string expression)
            : this(id, repositoryId, name)
        {
            Expression = expression;
        }

        public RepositoryColumn(Guid id, string repositoryId, string name, string expression, bool isApplyTransform)
            : this(id.ToString(), repositoryId, name)
        {
            Expression = expression;
            IsApplyTransform = isApplyTransform;
        }

        public RepositoryColumn(Guid id, string repositoryId, string name, bool isActive, bool isApplyTransform)
            : this(id.ToString(), repositoryId, name)
        {
            IsActive = isActive;
            IsApplyTransform = isApplyTransform;
        }

        public string ID { get; set; }

        /// <summary>
        /// A read-only alias of ID that is not stored or serialised.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public string Id => ID;

        public string RepositoryId { get; set; }

        public string Name { get; set; }

        [NotMapped]
        public string ColumnName => Name;

        public string Expression { get; set; }

        public string StaticValue { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Defaults to true; only the constructors that take isApplyTransform, or a caller, set it
        /// to false.
        /// </summary>
        public bool IsApplyTransform { get; set; } = true;

        public DynamicForms.DynFormControl DynFormControl { get; set; }

        public string DatabaseColumn { get; set; }

        public RepositoryColumnTypes Type { get; set; }

        public bool IsMandatory { get; set; }

        public string EnumType { get; set; }

        public ImportRequirement ImportRequirement { get; set; }

        public string LookupTableType { get; set; }

        public string LookupRepository { get; set; }

        /// <summary>
        /// Not stored, so a column read from the database starts with this empty list.
        /// </summary>
        public IEnumerable<RepositoryColumnOptions> RepositoryColumnOptions { get; set; } = new List<RepositoryColumnOptions>();

        public IEnumerable<RepositoryColumnOptions> GetRepositoryColumnsOptions()
        {
            // Returns a new list on each call, so adding to the result leaves the column
            // unchanged; a null RepositoryColumnOptions throws.
            return RepositoryColumnOptions.ToList();
        }

        public override bool Equals(object obj)
        {
            // Comparison is case-sensitive and ignores ID; e.g. two "Score" columns of repository
            // "R1" with ids A and B are equal.
            return obj is RepositoryColumn other && other.RepositoryId == RepositoryId && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(RepositoryId, Name);
        }
    }
}
