using System;
using System.Threading.Tasks;
using Abp.BackgroundJobs;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.Threading;
using Peltafen.Compliance.People.Customers;

namespace Peltafen.Compliance.Core.AutoTasks.BackgroundJobs.StandardJobs.BackgroundWorks
{
    /// <summary>
    /// A file kept for a member (a customer) of the tenant: who uploaded it and what it is.
    /// </summary>
    public class MemberStoredFile
    {
        public int TenantId { get; set; }

        public long? ParentId { get; set; }

        public string FileName { get; set; }

        public string FileType { get; set; }

        public string MimeType { get; set; }

        public long UploadedByUserId { get; set; }
    }

    /// <summary>
    /// The codes a file is filed under at the document management server.
    /// </summary>
    public class MembersFileCodes
    {
        public string SucursalCode { get; set; }

        public DateTime ReferenceDateTnx { get; set; }

        public DateTime OriginDate { get; set; }

        public DateTime UploadDate { get; set; }

        public DateTime OperationDate { get; set; }

        public long CustomerId { get; set; }

        public long? ApplicationId { get; set; }
    }

    /// <summary>
    /// The document management server (DMS), which files a member's documents by directory (document type) and hands
    /// them back by the name they were filed under (null when it has none of that name).
    /// </summary>
    public interface IDocumentManagementServer
    {
        Task SendFileAsync(DMSFileSenderArgs file);

        Task<(byte[] Content, string FileType)?> GetFileAsync(int tenantId, string fileName);
    }

    [Serializable]
    public class DMSFileSenderArgs
    {
        public int TenantId { get; set; }

        public long CustomerId { get; set; }

        public MemberStoredFile StoredFile { get; set; }

        public byte[] Content { get; set; }

        public string SourcePath { get; set; }

        public string FileName { get; set; }

        public int Length { get; set; }

        public long DmsDocumentTypeId { get; set; }

        public MembersFileCodes FileCodes { get; set; }
    }

    public class DMSFileSenderJob : AsyncBackgroundJob<DMSFileSenderArgs>, ITransientDependency
    {
        private readonly IDocumentManagementServer _documentManagementServer;

        public DMSFileSenderJob(IDocumentManagementServer documentManagementServer)
        {
            _documentManagementServer = documentManagementServer;
        }

        public override Task ExecuteAsync(DMSFileSenderArgs args)
        {
            return _documentManagementServer.SendFileAsync(args);
        }
    }

    public static class DMSFileSenderWork
    {
        /// <summary>
        /// Sends a customer's file to the document management server in the background, once the unit of work that
        /// keeps its record has completed.
        /// </summary>
        public static Task SendBackgroundFileAsync(Customer customer, MemberStoredFile storedFile, byte[] content, string sourcePath, string fileName,
            int length, long dmsDocumentTypeId, MembersFileCodes fileCodes, IActiveUnitOfWork unitOfWork)
        {
            var args = new DMSFileSenderArgs
            {
                TenantId = storedFile.TenantId,
                CustomerId = customer.Id,
                StoredFile = storedFile,
                Content = content,
                SourcePath = sourcePath,
                FileName = fileName,
                Length = length,
                DmsDocumentTypeId = dmsDocumentTypeId,
                FileCodes = fileCodes
            };

            unitOfWork.Completed += (sender, e) =>
            {
                using var backgroundJobManager = IocManager.Instance.ResolveAsDisposable<IBackgroundJobManager>();
                AsyncHelper.RunSync(() => backgroundJobManager.Object.EnqueueAsync<DMSFileSenderJob, DMSFileSenderArgs>(args));
            };
            return Task.CompletedTask;
        }
    }
}
