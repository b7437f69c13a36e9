/*
 * Describes a risk matrix concept function: its name, display name and description, its
 * IgrMapMode, the IGR computation, and the map options, parameter options and parameter
 * descriptors it offers. Tenant ids are nullable in the lookup methods but required when
 * computing.
 */
using Abp;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.RiskMatrix.Parametrization;
using System;

namespace Peltafen.Compliance.RiskMatrix.Functions
{
    public interface IRiskMatrixConceptFunction
    {
        string FunctionName { get; }
        string DisplayName { get; }
        string Description { get; }
        IgrMapMode IgrMapMode { get; }

        /// <summary>
        /// Computes for one tenant and person over an optional period, where either bound may be
        /// null, using the context, parameters, range items and IGR map options supplied by the
        /// caller.
        /// </summary>
        ComputationResult ComputeIgr(ComplianceDbContext cntx, int tenantId, long personId, DateTime? fromPeriod, DateTime? toPeriod, FunctionParameterCollection parameters, RangeConceptItemCollection rangeItems, FunctionConceptIgrMapOptionCollection igrMapOptions);

        FunctionIgrMapOptionDescriptor[] GetIgrMapOptions(int? tenantId);

        /// <summary>
        /// Returns name-value choices for one named parameter, with the other parameter values
        /// passed in.
        /// </summary>
        NameValue[] GetParameterOptions(int? tenantId, ComplianceDbContext cntx, string parameterName, NameValue[] parameters);

        /// <summary>
        /// Parametros de configuracion requeridos para la funcion.
        /// </summary>
        FunctionParameterDescriptor[] GetParameters(int? tenantId, ComplianceDbContext cntx);
    }
}
