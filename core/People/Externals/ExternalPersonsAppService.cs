/*
 * Returns the deactivation notes of a customer or supplier, using repositories the caller passes
 * in. It finds the newest inactive StatusChange for the event type and subject, then lists the
 * notes attached to that change.
 */
using System.Collections.Generic;
using System.Linq;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Peltafen.Compliance.Domain.Entities;

namespace Peltafen.Compliance.People.Externals
{
    public static class ExternalPersonsAppService
    {
        /// <summary>
        /// The notes written when the entity (a customer or a supplier, of the event type) was last deactivated.
        /// </summary>
        public static List<string> GetListPersonLastNotas(int eventType, object entity, IRepository<SubjectNotas, long> subjectNotasRepository, IRepository<StatusChange, long> statusChangeRepository)
        {
            // Anything not keyed by long, including null, yields an empty list.
            if (entity is not IEntity<long> subject)
            {
                return new List<string>();
            }

            var lastDeactivation = statusChangeRepository.GetAll()
                .Where(s => s.EventType == eventType && s.SubjectId == subject.Id && !s.Active)
                .OrderByDescending(s => s.CreationTime)
                .FirstOrDefault();
            // When no deactivation is on record, the result is also an empty list, never null.
            if (lastDeactivation == null)
            {
                return new List<string>();
            }

            // Notes are returned oldest first.
            return subjectNotasRepository.GetAll()
                .Where(n => n.StatusChangeId == lastDeactivation.Id)
                .OrderBy(n => n.CreationTime)
                .Select(n => n.Notas)
                .ToList();
        }
    }
}
