using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Rules
{
    /// <summary>
    /// A rule built with the rule builder: conditions on columns of data sets that all must hold.
    /// </summary>
    public class Rule
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public List<RuleCondition> Conditions { get; set; } = new List<RuleCondition>();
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
    /// The outcome of a rule on a subject: whether all its conditions hold, and the conditions that held.
    /// </summary>
    public class RuleResult
    {
        public Rule Rule { get; set; }

        public long? PersonId { get; set; }

        public bool IsValid { get; set; }

        public List<RuleCondition> MatchedConditions { get; set; } = new List<RuleCondition>();
    }
}
