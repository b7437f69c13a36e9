/*
 * Entity owned by a tenant that records one answer a user selected in a user test, with a flag for
 * whether that answer is correct.
 */
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Documents
{
    public class UserTestAnswerSelected : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long UserTestId { get; set; }

        public virtual long DocumentTestAnswerId { get; set; }

        public virtual bool CorrectAnswer { get; set; }
    }
}
