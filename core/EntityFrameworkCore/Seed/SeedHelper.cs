/*
 * Seeds a fresh or partly seeded database in one unit of work with tenant filters off. It first
 * ensures the schema exists. A private builder then looks up each default record by name and adds
 * only the missing ones, in a fixed order because later steps need the ids of earlier ones. The
 * edition precedes the tenant that points at it, each role precedes its permissions and admin, and
 * each user is saved before its UserRole link. SaveChanges is called right after such inserts so
 * the generated ids are ready.
 */
using System;
using System.IO;
using System.Linq;
using Abp.Application.Editions;
using Abp.Authorization;
using Abp.Authorization.Users;
using Abp.Configuration;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Abp.Localization;
using Abp.MultiTenancy;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.MultiTenancy;

namespace Peltafen.Compliance.EntityFrameworkCore.Seed
{
    /// <summary>
    /// Creates the database when it is absent and adds what a fresh install needs: the default
    /// language, the default edition, the host admin, the Default tenant with its admin, and the static roles with every
    /// permission of their side granted to the admin roles. Runs at every start; adds only what is missing.
    /// </summary>
    public static class SeedHelper
    {
        public static void SeedDb(IIocResolver iocResolver, string connectionString, string adminPassword)
        {
            // This context is resolved from the connection string only to create the schema and is
            // then released. The seeding itself runs on the unit of work's own context.
            var dbContext = iocResolver.Resolve<IDbContextResolver>().Resolve<ComplianceDbContext>(connectionString, null);
            // EnsureCreated builds the schema from the model only when the database is missing. An
            // existing database is left untouched, and migrations are not applied.
            dbContext.Database.EnsureCreated();
            iocResolver.Release(dbContext);

            var unitOfWorkManager = iocResolver.Resolve<IUnitOfWorkManager>();
            var permissionManager = iocResolver.Resolve<IPermissionManager>();
            using var uow = unitOfWorkManager.Begin();
            // With both tenant filters off, lookups see host rows with a null tenant and the
            // Default tenant's rows alike. Without this, the existence checks could miss tenant
            // rows and add duplicates.
            using (unitOfWorkManager.Current.DisableFilter(AbpDataFilters.MayHaveTenant, AbpDataFilters.MustHaveTenant))
            {
                var context = iocResolver.Resolve<IDbContextProvider<ComplianceDbContext>>().GetDbContext();
                new SeedBuilder(context, permissionManager, adminPassword).Create();
            }

            // Complete commits. If Create throws, the unit is disposed without completing, and
            // with a transactional unit the rows saved so far are rolled back.
            uow.Complete();
        }

        private class SeedBuilder
        {
            private readonly ComplianceDbContext _context;
            private readonly IPermissionManager _permissionManager;
            private readonly string _adminPassword;

            public SeedBuilder(ComplianceDbContext context, IPermissionManager permissionManager, string adminPassword)
            {
                _context = context;
                _permissionManager = permissionManager;
                _adminPassword = adminPassword;
            }

            public void Create()
            {
                // Looked up by name. When created, the same name also serves as its display name.
                var edition = _context.Editions.FirstOrDefault(e => e.Name == EditionManager.DefaultEditionName);
                if (edition == null)
                {
                    edition = _context.Editions.Add(new SubscribableEdition { Name = EditionManager.DefaultEditionName, DisplayName = EditionManager.DefaultEditionName }).Entity;
                    // Saved at once so edition.Id is set before the tenant references it.
                    _context.SaveChanges();
                }

                // Only a host-wide setting with no tenant and no user counts. A new one is written
                // by the next SaveChanges below.
                if (!_context.Settings.Any(s => s.TenantId == null && s.UserId == null && s.Name == LocalizationSettingNames.DefaultLanguage))
                {
                    _context.Settings.Add(new Setting { Name = LocalizationSettingNames.DefaultLanguage, Value = "en" });
                }

                // The host admin role is not a default role, and it receives every host-side
                // permission.
                var hostAdminRole = GetOrCreateRole(null, StaticRoleNames.Host.Admin, false);
                GrantAll(hostAdminRole, MultiTenancySides.Host);
                CreateAdminIfMissing(null, hostAdminRole, "admin@peltafen.local");

                var tenant = _context.Tenants.FirstOrDefault(t => t.TenancyName == Tenant.DefaultTenantName);
                if (tenant == null)
                {
                    tenant = _context.Tenants.Add(new Tenant(Tenant.DefaultTenantName, Tenant.DefaultTenantName) { EditionId = edition.Id }).Entity;
                    _context.SaveChanges();
                }

                // This runs even for a tenant that already existed, so older rows also get a path.
                // A tenancy name T gives ImportFiles/T under the app's base directory. Only the
                // path is stored; no folder is created here.
                if (tenant.ImportFilesDirectory == null)
                {
                    tenant.ImportFilesDirectory = Path.Combine(AppContext.BaseDirectory, "ImportFiles", tenant.TenancyName);
                    _context.SaveChanges();
                }

                // Runs after the tenant row exists and saves its own additions.
                new RepositoryCatalogueBuilder(_context).Create();

                // All three roles are static. Only User is marked default, and only Admin is
                // granted permissions here.
                var tenantAdminRole = GetOrCreateRole(tenant.Id, StaticRoleNames.Tenants.Admin, false);
                GetOrCreateRole(tenant.Id, StaticRoleNames.Tenants.User, true);
                GetOrCreateRole(tenant.Id, StaticRoleNames.Tenants.Leader, false);
                GrantAll(tenantAdminRole, MultiTenancySides.Tenant);
                CreateAdminIfMissing(tenant.Id, tenantAdminRole, "admin@default.peltafen.local");
                // Both seeders run after the tenant and its admin exist and receive the tenant's
                // id.
                new PeopleSeedBuilder(_context, tenant.Id).Create();
                SupplierSeedBuilder.Create(_context, tenant.Id);
            }

            private Role GetOrCreateRole(int? tenantId, string name, bool isDefault)
            {
                // A null tenantId matches host roles, because EF translates the comparison with a
                // nullable to IS NULL.
                var role = _context.Roles.FirstOrDefault(r => r.TenantId == tenantId && r.Name == name);
                if (role == null)
                {
                    // The name doubles as the display name. Saved at once so role.Id is ready for
                    // permissions and UserRole rows.
                    role = _context.Roles.Add(new Role(tenantId, name, name) { IsStatic = true, IsDefault = isDefault }).Entity;
                    _context.SaveChanges();
                }

                return role;
            }

            private void GrantAll(Role role, MultiTenancySides side)
            {
                // Granted names are read once. Any stored permission is skipped even if its
                // IsGranted is false, so a rerun adds only permissions defined since the last run
                // and never re-grants a revoked one.
                var granted = _context.RolePermissions.Where(p => p.RoleId == role.Id).Select(p => p.Name).ToList();
                // Only permissions available on the given side are granted, so host and tenant
                // admins get different sets.
                foreach (var permission in _permissionManager.GetAllPermissions(side).Where(p => !granted.Contains(p.Name)))
                {
                    _context.RolePermissions.Add(new RolePermissionSetting
                    {
                        TenantId = role.TenantId,
                        RoleId = role.Id,
                        Name = permission.Name,
                        IsGranted = true
                    });
                }

                _context.SaveChanges();
            }

            private void CreateAdminIfMissing(int? tenantId, Role adminRole, string emailAddress)
            {
                // An existing admin is matched by user name within the tenant and left unchanged,
                // so rerunning with another adminPassword does not reset its password.
                if (_context.Users.Any(u => u.TenantId == tenantId && u.UserName == User.AdminUserName))
                {
                    return;
                }

                var user = new User
                {
                    TenantId = tenantId,
                    UserName = User.AdminUserName,
                    Name = "admin",
                    Surname = "admin",
                    EmailAddress = emailAddress,
                    IsEmailConfirmed = true,
                    IsActive = true,
                    SecurityStamp = Guid.NewGuid().ToString()
                };
                // Fills the normalized user name and email that Identity lookups compare against.
                user.SetNormalizedNames();
                // Hashed with ASP.NET Core Identity's PasswordHasher, so only the hash is stored.
                user.Password = new PasswordHasher<User>().HashPassword(user, _adminPassword);
                _context.Users.Add(user);
                // Saved first so user.Id is generated before the UserRole row refers to it.
                _context.SaveChanges();

                _context.UserRoles.Add(new UserRole(tenantId, user.Id, adminRole.Id));
                _context.SaveChanges();
            }
        }
    }
}
