using Abp.Domain.Entities;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// How far an execution got in a file, to resume it.
    /// </summary>
    public class LastImportedPosition : Entity<long>, IMayHaveTenant
    {
        public virtual int? TenantId { get; set; }

        public virtual string ExecutionId { get; set; }

        public virtual string Folder { get; set; }

        public virtual string File { get; set; }

        public virtual long Position { get; set; }
    }
}
