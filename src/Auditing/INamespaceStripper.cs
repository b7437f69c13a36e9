namespace Peltafen.Compliance.Auditing
{
    /// <summary>
    ///     Removes the namespaces of the classes for a given namespace
    /// </summary>
    public interface INamespaceStripper
    {
        string StripNameSpace(string serviceName);
    }
}
