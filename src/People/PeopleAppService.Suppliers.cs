using System.Collections.Generic;
using System.Linq;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.People
{
    public partial class PeopleAppService
    {
        /// <summary>
        /// The ids of the tenant's persons whose form answers the risk level (RiskUserLevel); the answers are read
        /// from the stored forms, which the database cannot look into.
        /// </summary>
        private List<long> PersonIdsOfRiskLevel(int riskLevel)
        {
            return PersonRepository.GetAll().Where(p => p.SerializedDynFormData != null).ToList()
                .Where(p => p.DynamicFormData.GetStringValue("RiskUserLevel") == riskLevel.ToString())
                .Select(p => p.Id)
                .ToList();
        }
    }
}
