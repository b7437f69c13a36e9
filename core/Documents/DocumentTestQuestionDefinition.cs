/*
 * Entity for one test question owned by a tenant, holding its text, type, order and points.
 */
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Documents
{
    public class DocumentTestQuestionDefinition : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        /// <summary>
        /// The version Id that SendDocumentToValidate counts questions by; each question belongs to
        /// exactly one version.
        /// </summary>
        public virtual long DocumentDefinitionId { get; set; }

        public virtual string Name { get; set; }

        public virtual string Options { get; set; }

        public virtual int Intents { get; set; }

        public virtual int Order { get; set; }

        public virtual decimal Ponderation { get; set; }

        public virtual int QuestionOrder { get; set; }

        public virtual string QuestionText { get; set; }

        public virtual int QuestionType { get; set; }

        public virtual decimal Points { get; set; }
    }
}
