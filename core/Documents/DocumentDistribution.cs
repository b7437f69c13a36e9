using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Documents
{
    /// <summary>
    /// A document definition sent to the users of a level; a document type's distribution names
    /// the level (Name) under the type (Document).
    /// </summary>
    public class DocumentDistributionLevel : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long DocumentDefinitionId { get; set; }

        public virtual long LevelId { get; set; }

        public virtual long? DocumentTypeId { get; set; }

        [ForeignKey(nameof(DocumentTypeId))]
        public virtual DocumentType Document { get; set; }

        public virtual string Name { get; set; }
    }

    /// <summary>
    /// A document definition sent to the users of an organization unit; a document type's
    /// distribution names the unit (Name) under the type (Document).
    /// </summary>
    public class DocumentDistributionOu : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long DocumentDefinitionId { get; set; }

        public virtual long OuId { get; set; }

        public virtual long? DocumentTypeId { get; set; }

        [ForeignKey(nameof(DocumentTypeId))]
        public virtual DocumentType Document { get; set; }

        public virtual string Name { get; set; }
    }
}
