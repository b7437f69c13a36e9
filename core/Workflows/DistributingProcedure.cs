using System;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// The procedure by which a bundle was passed on to its recipient.
    /// </summary>
    public class DistributingProcedure : Entity<long>
    {
        public virtual string FileNumber { get; set; }

        public virtual DateTime Created { get; set; }
    }
}
