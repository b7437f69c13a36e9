/*
 * Seeds, for one tenant, the rows the people service relies on, and can be run again without
 * duplicating them: each step first queries for an existing row by tenant and key and adds one
 * only when none is found. Adds are staged on the given context and written by the final
 * SaveChanges. The one exception is the role, which is saved at once. The tenant's admin user must
 * already exist when Create runs.
 */
using System.Linq;
using Abp.Authorization.Users;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Domain.Entities;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Suppliers;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.EntityFrameworkCore.Seed
{
    /// <summary>
    /// What the people service needs to create customers and suppliers in a tenant: the branch "001" new customers
    /// are assigned to, the risk matrices of customers and suppliers, the role whose first user a new customer or
    /// supplier is assigned to (the tenant's admin holds it), the document management server's KYC directory, and the
    /// customer and supplier forms (without fields) that their views and reports show.
    /// </summary>
    public class PeopleSeedBuilder
    {
        public const string DefaultSucursalCode = "001";
        public const string ProcessingRequestRoleName = "UserListProcessingRequest";
        public const string KycDmsDocumentTypeCode = "kyc";

        private readonly ComplianceDbContext _context;
        private readonly int _tenantId;

        public PeopleSeedBuilder(ComplianceDbContext context, int tenantId)
        {
            _context = context;
            _tenantId = tenantId;
        }

        public void Create()
        {
            if (!_context.Sucursales.Any(s => s.TenantId == _tenantId && s.Code == DefaultSucursalCode))
            {
                _context.Sucursales.Add(new Sucursal { TenantId = _tenantId, Code = DefaultSucursalCode, BranchOfficeCode = DefaultSucursalCode, BranchOfficeName = "Casa matriz", IsActive = true, IsHeadquarter = true });
            }

            foreach (var entity in new[] { typeof(Customer), typeof(Supplier) })
            {
                // A configuration counts as present only if it has processing on and its external
                // key is the full type name. The Name and TargetEntity use the short name, so
                // Customer gets Name "Customer".
                if (!_context.MatrixConfigurations.Any(m => m.TenantId == _tenantId && m.UseProccessing && m.ExternalKey == entity.FullName))
                {
                    _context.MatrixConfigurations.Add(new MatrixConfiguration { TenantId = _tenantId, Name = entity.Name, TargetEntity = entity.Name, UseProccessing = true, ExternalKey = entity.FullName });
                }
            }

            foreach (var entityName in new[] { EntityNames.Customer, EntityNames.Supplier })
            {
                if (!_context.DynamicFormConfigs.Any(c => c.TenantId == _tenantId && c.EntityName == entityName))
                {
                    _context.DynamicFormConfigs.Add(new DynamicFormConfig { TenantId = _tenantId, EntityName = entityName, Name = entityName, Version = 1, IsActive = true });
                }
            }

            // This lookup matches on code alone, and the new row sets no tenant id.
            if (!_context.DMSDocumentTypes.Any(d => d.Code == KycDmsDocumentTypeCode))
            {
                _context.DMSDocumentTypes.Add(new DMSDocumentType { Code = KycDmsDocumentTypeCode, Name = "KYC" });
            }

            var role = _context.Roles.FirstOrDefault(r => r.TenantId == _tenantId && r.Name == ProcessingRequestRoleName);
            if (role == null)
            {
                role = _context.Roles.Add(new Role(_tenantId, ProcessingRequestRoleName, ProcessingRequestRoleName) { IsStatic = true }).Entity;
                // The role is saved here so that it has a database Id before the user-role row
                // below refers to it.
                _context.SaveChanges();
            }

            // First throws if the tenant has no user with the admin name, and nothing has been
            // saved except a newly created role.
            var admin = _context.Users.First(u => u.TenantId == _tenantId && u.UserName == User.AdminUserName);
            if (!_context.UserRoles.Any(r => r.UserId == admin.Id && r.RoleId == role.Id))
            {
                _context.UserRoles.Add(new UserRole(_tenantId, admin.Id, role.Id));
            }

            // This writes the branch, matrices, forms, document type and user role together.
            _context.SaveChanges();
        }
    }
}
