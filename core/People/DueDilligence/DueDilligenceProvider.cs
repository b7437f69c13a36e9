/*
 * Entities for due diligence providers and their network history rows. The file also holds a
 * screen template of five resolved text parts and the DTO that template maps to.
 */
using System.Collections.Generic;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.People.DueDilligence
{
    /// <summary>
    /// The provider a due diligence is asked from, with the suppliers whose trade history it gave.
    /// </summary>
    public class DueDilligenceProvider : Entity<long>
    {
        public virtual string Name { get; set; }

        /// <summary>
        /// Starts as an empty list, so history can be added to a new provider without a null check.
        /// </summary>
        public virtual ICollection<NetworkHistory> NetworkHistorys { get; set; } = new List<NetworkHistory>();
    }

    public class NetworkHistory : Entity<long>
    {
        public virtual long DueDilligenceProviderId { get; set; }

        /// <summary>
        /// Optional, so a history row may have no supplier.
        /// </summary>
        public virtual long? SupplierId { get; set; }
    }

    /// <summary>
    /// Immutable: the five parts are set once in the constructor and have getters only.
    /// </summary>
    public class DDPScreenResolvedTemplate
    {
        public DDPScreenResolvedTemplate(string partGeneral, string partSusp, string partNegation, string partRegister, string partAcceptance)
        {
            PartGeneral = partGeneral;
            PartSusp = partSusp;
            PartNegation = partNegation;
            PartRegister = partRegister;
            PartAcceptance = partAcceptance;
        }

        public string PartGeneral { get; }

        public string PartSusp { get; }

        public string PartNegation { get; }

        public string PartRegister { get; }

        public string PartAcceptance { get; }
    }

    /// <summary>
    /// AutoMapper reads the template's get-only properties by name into these settable ones.
    /// </summary>
    [Abp.AutoMapper.AutoMapFrom(typeof(DDPScreenResolvedTemplate))]
    public class DDPScreenResolvedDto
    {
        public string PartGeneral { get; set; }

        public string PartSusp { get; set; }

        public string PartNegation { get; set; }

        public string PartRegister { get; set; }

        public string PartAcceptance { get; set; }
    }
}
