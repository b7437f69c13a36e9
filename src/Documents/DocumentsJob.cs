/*
 * Periodic worker that, inside a unit of work, loads the active and available documents and keeps
 * those created or edited in the last 60 days. For each one it gathers the users whose
 * document-type link marks them as creator or editor, then sends one notification per document
 * with the owner as reader and the file attached. Collecting and sending happen in separate loops.
 */
using Abp;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.Notifications;
using Abp.Threading.BackgroundWorkers;
using Castle.Core.Logging;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Notifications;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peltafen.Compliance.Documents
{
    public partial class DocumentsJob : AsyncPeriodicBackgroundWorkerBase, ISingletonDependency
    {
        [UnitOfWork]
        protected override async Task DoWorkAsync()
        {
            // Cutoff is local time now minus 60 days. A document qualifies if either its created
            // or its edited time is later than this.
            var cycle = DateTime.Now.AddDays(-60);
            var documents = dbContext.Documents.Where(x => x.IsActive && x.IsAvailable).ToList();
            var notifiers = new List<Notifier>(documents.Count);
            foreach (var item in documents)
                if (item.Created > cycle || item.Edited > cycle)
                    notifiers.Add(new Notifier
                    {
                        publishers = dbContext.UserDocumentTypes.Where(x => x.DocumentTypeId == item.DocumentTypeId).AsEnumerable().Where(x => x.IsCreator || x.IsEditor).Select(r => new UserIdentifier(item.TenantId, r.UserId)).ToArray(),
                        reader = new UserIdentifier(item.TenantId, item.UserId),
                        item = item
                    });
            // Notifications are awaited one at a time, in the order the documents were loaded.
            foreach (var item in notifiers)
                await _appNotifier.NotifyOf(item.publishers, AppNotificationNames.Reader, item.reader,
                    NotificationText.New_Document_by(item.item.Created, item.item.Edited),
                    new Compliance.Dto.FileDto[] { new Compliance.Dto.FileDto(item.item.FileName, item.item.FileContent) });
        }
    }
}
