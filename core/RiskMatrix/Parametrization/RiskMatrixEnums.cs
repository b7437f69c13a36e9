using System;

namespace Peltafen.Compliance.RiskMatrix.Parametrization
{
    [Flags]
    public enum MatrixConfigurationStatus
    {
        None = 0,
        Draft = 1,
        IsComplement = 2
    }

    /// <summary>
    /// What a matrix evaluates.
    /// </summary>
    public static class MatrixTargetEntity
    {
        public const string Person = "Person";
        public const string Customer = "Customer";
        public const string Supplier = "Supplier";
    }

    /// <summary>
    /// A concept's value as the assessment's result: the highest bad one is the risk, the highest good one its
    /// counterpart.
    /// </summary>
    public enum RiskAssessmentValueTypes
    {
        None,
        GoodType,
        BadType
    }

    public enum RiskAssessmentConceptParameterValueType
    {
        Value,
        Function
    }

    public enum IgrMapMode
    {
        Direct,
        Mapped
    }

    public enum ParameterType
    {
        Input,
        Select
    }

    /// <summary>
    /// Normal evaluates every row of the data source; OnlyLast evaluates each once more; Smart too, without saving an
    /// unchanged risk.
    /// </summary>
    public enum RiskAssessmentMethodType
    {
        Normal,
        OnlyLast,
        Smart
    }

    public enum RiskAssessmentFilteringOption
    {
        None,
        Predicate
    }
}
