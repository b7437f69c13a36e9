/*
 * Resolves a customer id to its person and reads that person's PersonActividad rows as ActivityDto
 * values. The two repositories are queried one after the other, with no join: first the customer's
 * PersonId, then the activities for that id.
 */
using System.Collections.Generic;
using System.Linq;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Peltafen.Compliance.People.Customers;

namespace Peltafen.Compliance.People.ActivitiesQuestionnaire
{
    /// <summary>
    /// The activities a customer's person declared.
    /// </summary>
    public class ActivitiesQuestionaireService : DomainService, ITransientDependency
    {
        private readonly IRepository<Customer, long> _customerRepository;
        private readonly IRepository<PersonActividad, long> _personActividadRepository;

        public ActivitiesQuestionaireService(IRepository<Customer, long> customerRepository, IRepository<PersonActividad, long> personActividadRepository)
        {
            _customerRepository = customerRepository;
            _personActividadRepository = personActividadRepository;
        }

        /// <summary>
        /// The customer's activities, newest first; the activities questionnaire has one version (1).
        /// </summary>
        public IEnumerable<ActivityDto> GetLatestActivitiesForCustomer(long customerId)
        {
            // FirstOrDefault over the projected PersonId gives null in two cases: when no customer
            // has this id, and when the customer's PersonId is null.
            var personId = _customerRepository.GetAll().Where(c => c.Id == customerId).Select(c => c.PersonId).FirstOrDefault();
            // The first ToList runs the ordered query in the database. The DTO projection after it
            // runs in memory.
            return _personActividadRepository.GetAll().Where(a => a.PersonId == personId).OrderByDescending(a => a.Id).ToList()
                .Select(a => new ActivityDto { PersonId = a.PersonId, CodigoActividad = a.CodigoActividad, QueryVersionNumber = 1 })
                .ToList();
        }
    }

    /// <summary>
    /// One activity row: the person it belongs to, its activity code and the questionnaire version.
    /// </summary>
    public class ActivityDto
    {
        public long PersonId { get; set; }

        public string CodigoActividad { get; set; }

        public int QueryVersionNumber { get; set; }
    }
}
