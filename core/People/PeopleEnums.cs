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
}
