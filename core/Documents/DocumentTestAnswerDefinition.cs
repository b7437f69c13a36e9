/*
 * Entity for one answer option of a test question, owned by a tenant and linked to its question by
 * DocumentTestQuestionId, with a flag marking it correct.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Documents
{
    public class DocumentTestAnswerDefinition : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long DocumentTestQuestionId { get; set; }

        [ForeignKey(nameof(DocumentTestQuestionId))]
        public virtual DocumentTestQuestionDefinition DocumentTestQuestion { get; set; }

        public virtual string AnswerVale { get; set; }

        public virtual bool CorrectAnswer { get; set; }
    }
}
