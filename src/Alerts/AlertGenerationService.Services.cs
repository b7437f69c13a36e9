/*
 * Gives alert generation its collaborators and builds the address shown on an alert. It loads the
 * customer and picks the customer's main domicile, or else the lowest-id domicile of the
 * customer's person. It then maps that domicile into a Domicile with Direccion fields.
 */
using System.Linq;
using Abp.Domain.Repositories;
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Data.Rules;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.ActivitiesQuestionnaire;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Domiciles;

namespace Peltafen.Compliance.Alerts
{
    public partial class AlertGenerationService
    {
        private readonly ExceptionsService _exceptionsService;
        private readonly ActivitiesQuestionaireService _activitiesQuestionaireService;
        private readonly RulesService _rulesService;
        private readonly ExecutionLogService _executionLogService;
        private readonly AlertsService _alertsService;
        private readonly IRepository<Customer, long> _customerRepository;
        private readonly IRepository<Domicilio, long> _domicilioRepository;

        public AlertGenerationService(
            ExceptionsService exceptionsService,
            ActivitiesQuestionaireService activitiesQuestionaireService,
            RulesService rulesService,
            ExecutionLogService executionLogService,
            AlertsService alertsService,
            IRepository<Customer, long> customerRepository,
            IRepository<Domicilio, long> domicilioRepository)
        {
            _exceptionsService = exceptionsService;
            _activitiesQuestionaireService = activitiesQuestionaireService;
            _rulesService = rulesService;
            _executionLogService = executionLogService;
            _alertsService = alertsService;
            _customerRepository = customerRepository;
            _domicilioRepository = domicilioRepository;
        }

        /// <summary>
        /// The customer's main address (or its person's first one), as an alert shows it.
        /// </summary>
        private Domicile GetDomicile(long customerId)
        {
            // A missing customer gives no domicile instead of an exception, and the result then
            // carries an empty DireccionIn.
            var customer = _customerRepository.FirstOrDefault(customerId);
            // The main domicile sorts first, with key 0, and the rest follow by id. If the main id
            // is 12 and the person also has domicile 5, domicile 12 is chosen. If no row matches
            // the main id, domicile 5 is chosen.
            var domicilio = customer == null ? null : _domicilioRepository.GetAll()
                .Where(d => d.Id == customer.MainDomicilioId || d.PersonId == customer.PersonId)
                .OrderBy(d => d.Id == customer.MainDomicilioId ? 0 : 1).ThenBy(d => d.Id)
                .FirstOrDefault();

            // Trim drops the gap left by a missing street name or number. A postal code that is
            // not an integer, such as "B1234", becomes 0, and "01234" becomes 1234. EntityId is
            // always the requested customer id.
            return new Domicile
            {
                Direccion = domicilio == null ? new DireccionIn() : new DireccionIn
                {
                    CalleNumero = $"{domicilio.PrimaryStreetName} {domicilio.PrimaryStreetNumber}".Trim(),
                    Colonia = domicilio.District,
                    Pais = domicilio.Country,
                    Estado = domicilio.Province,
                    Municipio = domicilio.City,
                    CP = int.TryParse(domicilio.PostalCode, out var cp) ? cp : 0
                },
                EntityId = customerId
            };
        }
    }
}
