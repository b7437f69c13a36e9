namespace Peltafen.Compliance.Storage
{
    /// <summary>
    /// A binary object kept for a tenant, such as the run log of an import.
    /// </summary>
    public class BinaryObject_Tenant
    {
        public BinaryObject_Tenant(BinaryObject binaryObject)
        {
            BinaryObject = binaryObject;
        }

        public BinaryObject BinaryObject { get; }
    }
}
