using System.Collections.Generic;

namespace Peltafen.Compliance.Parameterization
{
    /// <summary>
    /// The process-wide caches of the parametrization tables, filled from their tables when read empty.
    /// </summary>
    public static class ALLICE
    {
        public static List<Currency> CurrencyCache { get; set; } = new List<Currency>();

        public static List<IvaCondition> IvaConditionCache { get; set; } = new List<IvaCondition>();

        public static List<RegulationParameter> RegulationParametersCache { get; set; } = new List<RegulationParameter>();

        public static List<RegulationType> RegulationTypesCache { get; set; } = new List<RegulationType>();
    }
}
