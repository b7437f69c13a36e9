using System.Collections.Generic;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Peltafen.Compliance.Alerts.Parametrization;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.People.Domiciles;

namespace Peltafen.Compliance.Data.Rules
{
    /// <summary>
    /// A rule built with the rule builder: conditions on columns of data sets that all must hold.
    /// </summary>
    [EntityTypeConfiguration(typeof(RuleEntityConfiguration))]
    public class Rule : FullAuditedEntity<long>, IMustHaveTenant
    {
        public int TenantId { get; set; }

        public string Name { get; set; }

        public StatusOptions Status { get; set; }

        public List<RuleCondition> Conditions { get; set; } = new List<RuleCondition>();

        /// <summary>
        /// A rule as evaluated on one subject: the info service that evaluated it holds the result.
        /// </summary>
        public class RuleContext
        {
            public Rule Rule { get; set; }

            public ISegmentedInfoService InfoService { get; set; }

            public bool IsValid()
            {
                return InfoService?.IsValid == true;
            }
        }
    }

    internal class RuleEntityConfiguration : IEntityTypeConfiguration<Rule>
    {
        public void Configure(EntityTypeBuilder<Rule> builder)
        {
            builder.ToTable("Rules");
            builder.Property(r => r.Conditions).HasJsonConversion();
        }
    }

    /// <summary>
    /// A column of a data set compared with a value (=, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;=, LIKE with % as wildcard).
    /// </summary>
    public class RuleCondition
    {
        public string DataSet { get; set; }

        public string Column { get; set; }

        public string Operator { get; set; } = "=";

        public string Value { get; set; }
    }

    /// <summary>
    /// The outcome of a rule on a subject: whether all its conditions hold, and the conditions that held; alert
    /// generation adds the segments it was evaluated on and the subject's keys.
    /// </summary>
    public class RuleResult
    {
        public Rule Rule { get; set; }

        public long? PersonId { get; set; }

        public bool IsValid { get; set; }

        public List<RuleCondition> MatchedConditions { get; set; } = new List<RuleCondition>();

        public long RuleConfigurationId { get; set; }

        public IEnumerable<ISegmentedInfoService> ResultSegment { get; set; }

        public Domicile Domicile { get; set; }

        public string HashCode { get; set; }

        public string ExecutionId { get; set; }

        public long[] Exceptions { get; set; }

        public int? EmpresaPersonaId { get; set; }

        public int? SucursalPersonaId { get; set; }

        public int? EmpresaOperacionId { get; set; }

        public int? SucursalOperacionId { get; set; }

        public string ClaveSujeto { get; set; }

        public Rule.RuleContext[] Dependents { get; set; }
    }
}
