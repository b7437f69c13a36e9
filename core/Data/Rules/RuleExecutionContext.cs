using System;
using System.Collections.Generic;
using Peltafen.Compliance.Data.InfoServices;

namespace Peltafen.Compliance.Data.Rules
{
    /// <summary>
    /// The rules of a configuration run on a subject: the results of all, and the segments of those that held.
    /// </summary>
    public class RuleExecutionContext : IDisposable
    {
        public List<RuleSegmentResult> ProcessResult { get; } = new List<RuleSegmentResult>();

        public List<RuleResult> Results { get; } = new List<RuleResult>();

        public void Dispose()
        {
        }
    }

    public class RuleSegmentResult
    {
        public IEnumerable<ISegmentedInfoService> ResultSegment { get; set; }

        public string ResultText { get; set; }

        public ExecutedRule Rule { get; set; }
    }

    /// <summary>
    /// A rule as run on a subject, with the query it ran.
    /// </summary>
    public class ExecutedRule
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public RuleQuery Query { get; set; }

        public long PersonId { get; set; }

        public int? EmpresaPersonaId { get; set; }

        public int? SucursalPersonaId { get; set; }

        public int? EmpresaOperacionId { get; set; }

        public int? SucursalOperacionId { get; set; }

        public long? TransaccionOperacionId { get; set; }
    }

    public class RuleQuery
    {
        public bool IsReadOnly { get; set; }
    }
}
