namespace Peltafen.Compliance.People.Structures
{
    /// <summary>
    /// What a member of a level of a corporate structure is.
    /// </summary>
    public enum TypeLevels
    {
        Person,
        Company
    }
}
