/*
 * Entity owned by a tenant that describes a document type: display and ordering settings, download
 * and re-sign limits, mail texts and result display flags, plus the name, alias, description,
 * global flag and owner that DocumentManager sets when creating one.
 */
using System;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Documents
{
    /// <summary>
    /// Because it implements IMustHaveTenant, ABP's data filter limits queries to rows of the
    /// current tenant.
    /// </summary>
    public class DocumentType : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long PycChapterId { get; set; }

        public virtual string Code { get; set; }

        public virtual string Name { get; set; }

        public virtual string Color { get; set; }

        public virtual bool Active { get; set; }

        public virtual bool ActiveDoc { get; set; }

        public virtual bool CanBeDownload { get; set; }

        public virtual bool LimitedDownload { get; set; }

        public virtual DateTime? DateLimitDownload { get; set; }

        public virtual DateTime? DateLimitReSign { get; set; }

        public virtual int DaysBeforeToAlertReSign { get; set; }

        public virtual int DaysBeforeToCheckExpire { get; set; }

        public virtual int DaysBeforeToExpireToAlert { get; set; }

        public virtual int DaysExpireTraining { get; set; }

        public virtual string Declaration { get; set; }

        public virtual string DeclarationSubtitle { get; set; }

        public virtual string DescriptionText { get; set; }

        public virtual string Slogan { get; set; }

        public virtual bool IsBlocking { get; set; }

        public virtual bool NextToBlock { get; set; }

        public virtual string MailSubject { get; set; }

        public virtual string MailBody { get; set; }

        public virtual string NameFileDocument { get; set; }

        public virtual int NumberDays { get; set; }

        public virtual int PriorWarning { get; set; }

        public virtual int OrderView { get; set; }

        public virtual int OrgChartOrder { get; set; }

        public virtual bool OrgChartView { get; set; }

        public virtual int MandatorysOrder { get; set; }

        public virtual int PendingOrder { get; set; }

        public virtual int QualityOrder { get; set; }

        public virtual int SafetyOrder { get; set; }

        public virtual int TrainingOrder { get; set; }

        public virtual int SamplingElements { get; set; }

        public virtual bool SendLevels { get; set; }

        public virtual bool UseDynamicSend { get; set; }

        public virtual bool ShowCertificateResult { get; set; }

        public virtual bool ShowFinalResult { get; set; }

        public virtual bool ShowPdfResult { get; set; }

        public virtual bool ShowQuestionsResult { get; set; }

        public virtual int GPredefinedConfigType { get; set; }

        public virtual string IdentificationPDF { get; set; }

        public virtual string CertificatePDF { get; set; }

        /// <summary>
        /// DocumentName, DocumentAlias and DocumentDescription are the only descriptive fields that
        /// CreateDocumentType fills; Name and the other settings keep their defaults there.
        /// </summary>
        public virtual string DocumentName { get; set; }

        public virtual string DocumentAlias { get; set; }

        public virtual string DocumentDescription { get; set; }

        /// <summary>
        /// Nullable: CreateDocumentType stores whatever the caller passes, null included.
        /// </summary>
        public virtual bool? IsGlobal { get; set; }

        /// <summary>
        /// The user who created the type.
        /// </summary>
        public virtual long? UserId { get; set; }
    }
}
