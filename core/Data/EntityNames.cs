/*
 * Entity names as text constants, used as keys such as the entity name of a form configuration.
 */
namespace Peltafen.Compliance.Data
{
    public static class EntityNames
    {
        public const string Person = "Person";

        public const string Customer = "Customer";

        public const string Supplier = "Supplier";

        public const string Domicilio = "Domicilio";

        public const string PersonActividad = "PersonActividad";

        public const string CorporateStructure = "CorporateStructure";
    }
}
