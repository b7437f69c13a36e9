using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Documents
{
    /// <summary>
    /// A reader's test on a document definition with a mandatory test, and its score.
    /// </summary>
    public class UserTest : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long UserId { get; set; }

        public virtual long TestId { get; set; }

        [ForeignKey(nameof(TestId))]
        public virtual DocumentDefinition Test { get; set; }

        public virtual decimal QuestionScore { get; set; }
    }
}
