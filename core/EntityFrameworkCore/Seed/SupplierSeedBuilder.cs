using System.Linq;
using Abp.DynamicEntityProperties;

namespace Peltafen.Compliance.EntityFrameworkCore.Seed
{
    /// <summary>
    /// What the people service needs to create suppliers in a tenant: the Code property of the identification types,
    /// which names the descriptive table a supplier's register (its identification type's entry) is read from.
    /// </summary>
    public static class SupplierSeedBuilder
    {
        public const string IdentificationTypeTable = "IdentificationType";

        public static void Create(ComplianceDbContext context, int tenantId)
        {
            if (context.DynamicEntityProperties.Any(p => p.TenantId == tenantId && p.EntityFullName == IdentificationTypeTable && p.DynamicProperty.PropertyName == "Code"))
            {
                return;
            }

            var property = context.DynamicProperties.FirstOrDefault(p => p.TenantId == tenantId && p.PropertyName == "Code")
                ?? context.DynamicProperties.Add(new DynamicProperty { TenantId = tenantId, PropertyName = "Code", DisplayName = "Code", InputType = "SINGLE_LINE_STRING" }).Entity;
            context.DynamicEntityProperties.Add(new DynamicEntityProperty { TenantId = tenantId, EntityFullName = IdentificationTypeTable, DynamicProperty = property });
            context.SaveChanges();
        }
    }
}
