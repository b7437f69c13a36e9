using System;

namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// A column of a repository, the same as another of its name in the same repository; one read
    /// through an expression carries it.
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

        public string RepositoryId { get; set; }

        public string Name { get; set; }

        public string Expression { get; set; }

        public string StaticValue { get; set; }

        public bool IsActive { get; set; }

        public bool IsApplyTransform { get; set; } = true;

        public DynamicForms.DynFormControl DynFormControl { get; set; }

        public override bool Equals(object obj)
        {
            return obj is RepositoryColumn other && other.RepositoryId == RepositoryId && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(RepositoryId, Name);
        }
    }
}
