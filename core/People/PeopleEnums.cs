namespace Peltafen.Compliance.People
{
    public enum PersonTipos
    {
        Fisica,
        Juridica
    }

    public enum ResponsibilityTypes
    {
        Primary,
        Secondary,
        Any
    }

    /// <summary>
    /// The portal a list is asked from: the operational one, the administrative (eBank) one or the group's.
    /// </summary>
    public enum HostPortalSource
    {
        Operational,
        Administrative,
        PeltaFen
    }

    public enum WsRiskLevel
    {
        Low,
        Medium,
        High
    }

    public enum DocumentVersionType
    {
        Draft,
        Final
    }

    public enum DocumentType
    {
        Documentation,
        Other
    }

    public enum EBankVisibilityLevel
    {
        Hidden,
        Visible
    }

    public enum EventType
    {
        WsCustomer,
        WsSupplier
    }
}
