using System.Linq;
using Abp.Dependency;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix.Functions
{
    /// <summary>
    /// The risk matrix functions (each registered IRiskMatrixConceptFunction, such as the age function) and the
    /// scoring of a function concept with the one of its name.
    /// </summary>
    public class RiskMatrixConceptFunctionManager : IRiskMatrixConceptFunctionManager, ITransientDependency
    {
        public static IRiskMatrixConceptFunction[] GetFunctions()
        {
            return IocManager.Instance.ResolveAll<IRiskMatrixConceptFunction>();
        }

        public ComputationResult ComputeIgr(string functionName, ComplianceDbContext cntx, int tenantId, long personId, FunctionConcept concept)
        {
            var function = GetFunctions().FirstOrDefault(f => f.FunctionName == functionName)
                ?? throw new CalculationException($"Function: {concept.Name} names the unknown function '{functionName}'");

            return function.ComputeIgr(cntx, tenantId, personId, null, null, concept.FunctionParameters, concept.RangeItems, concept.IgrMapOptions);
        }
    }
}
