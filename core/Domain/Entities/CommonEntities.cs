using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.Domain.Entities
{
    /// <summary>
    /// The tenant that holds the entity of an id.
    /// </summary>
    public class EntityIdTenantId : Entity<long>
    {
        public virtual int TenantId { get; set; }
    }

    /// <summary>
    /// A company of the group: a tenant as the lists of persons order and name it.
    /// </summary>
    public class Company : Entity<int>
    {
        public virtual string Name { get; set; }

        public virtual int CompanyType { get; set; }

        public virtual int Order { get; set; }
    }

    /// <summary>
    /// A directory of the document management server and its code.
    /// </summary>
    public class DMSDocumentType : Entity<long>
    {
        public virtual string Code { get; set; }

        public virtual string Name { get; set; }
    }

    public class MimeType : Entity<long>
    {
        public virtual string Extension { get; set; }
    }

    /// <summary>
    /// A file an outside provider left for a subject; its form names the provider, the subject and the file's type.
    /// </summary>
    public class ExternalFileStorage : DynFormDataEntity, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }
    }

    /// <summary>
    /// A note written on a subject (of an event type) when its status changed.
    /// </summary>
    public class SubjectNotas : CreationAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual int EventType { get; set; }

        public virtual long SubjectId { get; set; }

        public virtual long? StatusChangeId { get; set; }

        public virtual string Notas { get; set; }
    }

    /// <summary>
    /// A change of the status of a subject (of an event type); Active false for a deactivation.
    /// </summary>
    public class StatusChange : CreationAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual int EventType { get; set; }

        public virtual long SubjectId { get; set; }

        public virtual bool Active { get; set; }
    }

    public class UserRequestHistory : CreationAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }
    }
}
