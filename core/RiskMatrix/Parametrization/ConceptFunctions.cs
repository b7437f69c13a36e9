using System.Collections.Generic;
using System.Linq;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.RiskMatrix.Parametrization
{
    /// <summary>
    /// What a risk matrix function scores: its risk index (IGR).
    /// </summary>
    public class ComputationResult
    {
        public ComputationResult()
        {
        }

        public ComputationResult(decimal igr)
        {
            Igr = igr;
        }

        public decimal Igr { get; set; }
    }

    public class FunctionParameter
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class FunctionParameterCollection : List<FunctionParameter>
    {
    }

    /// <summary>
    /// A range of a number (both ends inclusive, an open end takes all) and its risk index.
    /// </summary>
    public class RangeConceptItem
    {
        public string Name { get; set; }

        public decimal From { get; set; }

        public decimal? To { get; set; }

        public decimal Igr { get; set; }
    }

    public class RangeConceptItemCollection : List<RangeConceptItem>
    {
        public RangeConceptItem Find(decimal value)
        {
            return this.FirstOrDefault(r => r.From <= value && (r.To == null || r.To >= value));
        }
    }

    /// <summary>
    /// The risk index of a function's parameter value that falls in the range named by the concept value.
    /// </summary>
    public class FunctionConceptIgrMapOption
    {
        public string FunctionParameterValue { get; set; }

        public string ConceptValue { get; set; }

        public decimal Igr { get; set; }
    }

    public class FunctionConceptIgrMapOptionCollection : List<FunctionConceptIgrMapOption>
    {
        public int Length => Count;
    }

    /// <summary>
    /// A value a function's parameter can be mapped from, for the kinds of entity (Person, Company) it serves.
    /// </summary>
    public class FunctionIgrMapOptionDescriptor
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string[] InfoKinds { get; set; } = new string[0];

        public string FunctionParameterName { get; set; }

        public string ConceptValue { get; set; }
    }

    public class FunctionParameterDescriptor
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public ParameterType ParameterType { get; set; }

        public string DataTypeName { get; set; }

        public bool IsRequired { get; set; }

        public bool AllowsTextInput { get; set; }
    }

    /// <summary>
    /// Scores a function concept with the risk matrix function of its name.
    /// </summary>
    public interface IRiskMatrixConceptFunctionManager
    {
        ComputationResult ComputeIgr(string functionName, ComplianceDbContext cntx, int tenantId, long personId, FunctionConcept concept);
    }
}
