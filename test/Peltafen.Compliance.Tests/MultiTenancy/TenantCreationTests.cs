/*
 * Checks that a tenant created from a template tenant gets its own copies of the template's rows,
 * with every reference pointing at those copies. Each fact signs in as the host admin and creates
 * a template through the service. It then writes the template's rows directly through the context,
 * creates tenants with TemplateId, and reads back the new tenant's rows. Lookups use Single
 * throughout, so each one also asserts that exactly one copy exists. The constructor must run
 * first so that tenant creation can reach the initializers that do part of the copying.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Organizations;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Documents;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.MultiTenancy.Dto;
using Peltafen.Compliance.OrganizationUnitEx;
using Peltafen.Compliance.Parameterization.Geo;
using Peltafen.Compliance.Pyc.Core;
using Peltafen.Compliance.Storage;
using Peltafen.Compliance.Workflows;
using Xunit;

namespace Peltafen.Compliance.Tests.MultiTenancy
{
    public class TenantCreationTests : ComplianceTestBase
    {
        public TenantCreationTests()
        {
            // The service finds its initializers in the static container, which in the host is the
            // application's; here it is handed the ones of this test's container.
            StaticContainer.ForwardAll<ITenantInitializer>(LocalIocManager);
        }

        [Fact]
        public async Task A_tenant_made_from_a_template_gets_copies_of_its_rows_and_its_admin_the_admin_role()
        {
            LoginAsHostAdmin();
            var service = Resolve<ITenantAppService>();
            // The template is made through the service, so it already has its roles, including the
            // User role that FillTemplate looks up.
            await service.CreateTenantTemplate(new CreateTenantTemplateInput { TenancyName = "Plantilla", Name = "Plantilla", AdminPassword = "Tpl123qwe", AdminEmailAddress = "a@p.local", IsActive = true, EditionId = 1 });
            var templateId = UsingDbContext(c => c.Tenants.Single(t => t.TenancyName == "Plantilla").Id);
            UsingDbContext(c => FillTemplate(c, templateId));

            // Passing TemplateId is what makes creation copy the template's rows into the new
            // tenant.
            await service.CreateTenant(new CreateTenantInput { TenancyName = "Cliente", Name = "Cliente", AdminPassword = "Cli123qwe", AdminEmailAddress = "a@c.local", IsActive = true, EditionId = 1, TemplateId = templateId });

            UsingDbContext(c =>
            {
                var tenant = c.Tenants.Single(t => t.TenancyName == "Cliente");
                var id = tenant.Id;
                var userRole = c.Roles.Single(r => r.TenantId == id && r.Name == "User");
                // Exactly one root unit and one child under it are expected, so the hierarchy is
                // rebuilt with the new unit ids.
                var parent = c.OrganizationUnits.Single(o => o.TenantId == id && o.ParentId == null);
                var child = c.OrganizationUnits.Single(o => o.TenantId == id && o.ParentId == parent.Id);
                var level = c.Levels.Single(l => l.TenantId == id);
                var position = c.UserPositions.Single(p => p.TenantId == id);
                var type = c.DocumentTypes.Single(t => t.TenantId == id);
                var definition = c.DocumentDefinitions.Single(d => d.TenantId == id);
                var admin = c.Users.Single(u => u.TenantId == id);
                var adminRole = c.Roles.Single(r => r.TenantId == id && r.Name == "Admin");

                // The created tenant's Services value is expected to be "Master".
                Assert.Equal("Master", tenant.Services);
                Assert.Equal(("Ventas", "Ana"), (child.DisplayName, c.OrganizationUnitDetails.Single(d => d.OrganizationUnitId == child.Id).CEO));
                // The new detail row points at the copied level, not at the template's one.
                Assert.Equal(level.Id, c.OrganizationUnitDetails.Single(d => d.OrganizationUnitId == child.Id).LevelId);
                Assert.Equal(userRole.Id, c.OrganizationUnitRoles.Single(r => r.TenantId == id).RoleId);
                // The position's level, unit and role all point at the new tenant's rows.
                Assert.Equal((level.Id, child.Id, userRole.Id), (position.LevelId, position.OuId, position.RoleId));
                // The tenant copy takes the company, and the Commons initializer copies it again with its branches.
                Assert.Equal(new[] { "Acme SA", "Acme SA" }, c.Empresas.Where(e => e.TenantId == id).Select(e => e.Nombre).ToArray());
                var country = c.Countries.Single(x => x.TenantId == id);
                // Of the two company copies, only one has a Code, and that one owns the copied
                // branch.
                var business = c.Empresas.Single(e => e.TenantId == id && e.Code != null);
                var branch = c.Sucursales.Single(b => b.TenantId == id);
                Assert.Equal(("Uruguay", country.Id), (country.Name, c.States.Single(x => x.TenantId == id).CountryId));
                // The company code is expected to be the current year and month followed by "0".
                Assert.Equal((DateTime.Now.ToString("yyyyMM") + "0", business.Id), (business.Code, branch.EmpresaId));
                // The branch code is the current date as yyyyMMdd, then the company id, then "1S".
                // With company id 42 the code would end in "421S".
                Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + business.Id + "1S", branch.Code);
                Assert.Equal("DNI", c.IdentificationType.Single(t => t.TenantId == id).Name);
                // The copied document type points at the copied chapter.
                Assert.Equal(c.PycChapters.Single(p => p.TenantId == id).Id, type.PycChapterId);
                // The template's Version of 3 comes back as HomologotedVersion. IsVisualizable is
                // false even though the template row had true.
                Assert.Equal((type.Id, 3, false), (definition.DocumentTypeId, definition.HomologotedVersion, definition.IsVisualizable));
                // The file is copied as a new row for the tenant with the same bytes, and the
                // definition points at that copy.
                Assert.Equal(new byte[] { 1, 2 }, c.BinaryObjects.Single(b => b.Id == definition.OriginalDocumentDefinitionId && b.TenantId == id).Bytes);
                Assert.Equal(definition.Id, c.DocumentTestQuestionDefinitions.Single(t => t.TenantId == id).DocumentDefinitionId);
                Assert.Equal(level.Id, c.DocumentDistributionLevels.Single(d => d.TenantId == id).LevelId);
                Assert.Equal(child.Id, c.DocumentDistributionOus.Single(d => d.TenantId == id).OuId);
                var userDocumentType = c.UserDocumentTypes.Single(u => u.TenantId == id);
                Assert.Equal((type.Id, child.Id), (userDocumentType.DocumentTypeId, userDocumentType.OuId));
                // The new tenant's admin gets the copied Admin role, and that role grants the
                // tenant dashboard.
                Assert.Equal(adminRole.Id, c.UserRoles.Single(ur => ur.UserId == admin.Id).RoleId);
                Assert.True(c.RolePermissions.Any(p => p.RoleId == adminRole.Id && p.Name == AppPermissions.Pages_Tenant_Dashboard));
                return true;
            });
        }

        [Fact]
        public async Task A_tenant_made_from_a_template_gets_copies_of_its_workflow_definitions()
        {
            LoginAsHostAdmin();
            var service = Resolve<ITenantAppService>();
            await service.CreateTenantTemplate(new CreateTenantTemplateInput { TenancyName = "Plantilla", Name = "Plantilla", AdminPassword = "Tpl123qwe", AdminEmailAddress = "a@p.local", IsActive = true, EditionId = 1 });
            var templateId = UsingDbContext(c => c.Tenants.Single(t => t.TenancyName == "Plantilla").Id);
            UsingDbContext(c =>
            {
                // Mesa is live and Archivo is soft-deleted. They are saved first so their ids
                // exist before the workflow rows refer to them.
                var mesa = c.OrganizationUnits.Add(new OrganizationUnit(templateId, "Mesa") { Code = "00001" }).Entity;
                var archivo = c.OrganizationUnits.Add(new OrganizationUnit(templateId, "Archivo") { Code = "00002", IsDeleted = true }).Entity;
                c.SaveChanges();
                // The definition's key is the string "REC", set by hand rather than generated.
                var definition = new WorkflowDefinition { TenantId = templateId, Id = "REC", Name = "Reclamos", Code = "REC" };
                var step = new Step { TenantId = templateId, WorkflowDefinition = definition, OrganizationUnitId = mesa.Id, Code = "A", Type = StepType.User };
                definition.InitialStepId = step.Id;
                c.WorkflowDefinitionOUs.Add(new WorkflowDefinitionOU { WorkflowDefinition = definition, OrganizationUnitId = mesa.Id });
                c.WorkflowDefinitionOUs.Add(new WorkflowDefinitionOU { WorkflowDefinition = definition, OrganizationUnitId = archivo.Id });
                c.StepOrganizationUnits.Add(new StepOrganizationUnit { StepId = step.Id, OrganizationUnitId = mesa.Id });
                c.StepOrganizationUnits.Add(new StepOrganizationUnit { StepId = step.Id, OrganizationUnitId = archivo.Id });
                var choice = c.Choices.Add(new Choice { WorkflowDefinition = definition, Origin = step, ChoiceLabel = "Volver" }).Entity;
                // The target's WorkflowDefinitionOUId is given a unit id (Mesa's). The copy is
                // expected to carry the new Mesa id in the same field.
                c.ChoiceTargets.Add(new ChoiceTarget { TenantId = templateId, ChoiceId = choice.Id, ReferenceId = "A", WorkflowDefinitionId = "REC", StepId = step.Id, WorkflowDefinitionOUId = mesa.Id });
                // A second step, Z, sits on the deleted unit, and the "Archivar" choice starts
                // from it. Neither is expected in the copy.
                c.Choices.Add(new Choice { WorkflowDefinition = definition, Origin = new Step { TenantId = templateId, WorkflowDefinition = definition, OrganizationUnitId = archivo.Id, Code = "Z" }, ChoiceLabel = "Archivar" });
                return c.SaveChanges();
            });

            // A unit of the template since deleted is left out; a second tenant of the template gets the same copies.
            foreach (var name in new[] { "Cliente", "Cliente2" })
            {
                // Each pass creates a tenant from the same template, so copying must not depend on
                // earlier copies or change the template.
                await service.CreateTenant(new CreateTenantInput { TenancyName = name, Name = name, AdminPassword = "Cli123qwe", AdminEmailAddress = $"a@{name}.local", IsActive = true, EditionId = 1, TemplateId = templateId });

                UsingDbContext(c =>
                {
                    var id = c.Tenants.Single(t => t.TenancyName == name).Id;
                    var mesa = c.OrganizationUnits.Single(o => o.TenantId == id && o.DisplayName == "Mesa").Id;
                    // Single on steps and choices shows that the step on the deleted unit and its
                    // choice were dropped.
                    var step = c.Steps.Single(s => s.TenantId == id);
                    var choice = c.Choices.Single(ch => ch.TenantId == id);
                    var definition = c.WorkflowDefinitions.Single(w => w.TenantId == id && w.Id == "REC");
                    Assert.Equal(("Reclamos", "REC", step.Id), (definition.Name, definition.Code, definition.InitialStepId));
                    // Only Mesa's links survive, both on the definition and on the step, even
                    // though the template linked Archivo as well.
                    Assert.Equal(mesa, c.WorkflowDefinitionOUs.Single(o => o.TenantId == id).OrganizationUnitId);
                    Assert.Equal(("A", mesa), (step.Code, step.OrganizationUnitId));
                    Assert.Equal(mesa, c.StepOrganizationUnits.Single(o => o.StepId == step.Id).OrganizationUnitId);
                    Assert.Equal(("Volver", step.Id), (choice.ChoiceLabel, choice.OriginId));
                    var target = c.ChoiceTargets.Single(t => t.TenantId == id);
                    // The target leads to the copied step in the copied unit.
                    Assert.Equal(("A", choice.Id, step.Id, (long?)mesa), (target.ReferenceId, target.ChoiceId, target.StepId, target.WorkflowDefinitionOUId));
                    return true;
                });
            }
        }

        /// <summary>
        /// Rows are saved in dependency order, so generated ids exist before other rows use them:
        /// the root before the child, the level before the details, the chapter before the type,
        /// and the file before the definition. It returns true so it can serve as the function
        /// passed to UsingDbContext.
        /// </summary>
        private static bool FillTemplate(ComplianceDbContext c, int templateId)
        {
            var userRole = c.Roles.Single(r => r.TenantId == templateId && r.Name == "User");
            var root = c.OrganizationUnits.Add(new OrganizationUnit(templateId, "Acme") { Code = "00001" }).Entity;
            c.SaveChanges();
            var child = c.OrganizationUnits.Add(new OrganizationUnit(templateId, "Ventas", root.Id) { Code = "00001.00001" }).Entity;
            var level = c.Levels.Add(new Level { TenantId = templateId, Name = "Gerencia", ParentId = root.Id }).Entity;
            c.SaveChanges();
            // The root gets a detail row with no level. Only the child's detail carries the level
            // and the CEO that the copy is checked against.
            c.OrganizationUnitDetails.Add(new OrganizationUnitDetails { TenantId = templateId, OrganizationUnitId = root.Id });
            c.OrganizationUnitDetails.Add(new OrganizationUnitDetails { TenantId = templateId, OrganizationUnitId = child.Id, LevelId = level.Id, CEO = "Ana" });
            c.OrganizationUnitRoles.Add(new OrganizationUnitRole(templateId, userRole.Id, child.Id));
            c.UserPositions.Add(new UserPosition { TenantId = templateId, Name = "Gerente", LevelId = level.Id, OuId = child.Id, RoleId = userRole.Id });
            var empresa = c.Empresas.Add(new Empresa { TenantId = templateId, Nombre = "Acme SA" }).Entity;
            var country = c.Countries.Add(new Country { TenantId = templateId, Name = "Uruguay" }).Entity;
            c.IdentificationType.Add(new IdentificationType { TenantId = templateId, Name = "DNI" });
            var group = c.PycGroups.Add(new PycGroup { TenantId = templateId, Name = "Calidad" }).Entity;
            c.SaveChanges();
            c.States.Add(new State { TenantId = templateId, CountryId = country.Id, Name = "Montevideo" });
            c.Sucursales.Add(new Sucursal { TenantId = templateId, EmpresaId = empresa.Id, BranchOfficeName = "Centro" });
            var chapter = c.PycChapters.Add(new PycChapter { TenantId = templateId, PycGroupId = group.Id, Name = "Procesos" }).Entity;
            c.SaveChanges();
            var type = c.DocumentTypes.Add(new DocumentType { TenantId = templateId, PycChapterId = chapter.Id, Name = "Politicas" }).Entity;
            var file = c.BinaryObjects.Add(new BinaryObject(templateId, new byte[] { 1, 2 })).Entity;
            c.SaveChanges();
            // Version 3 and IsVisualizable true are the values the copy is later compared with.
            var definition = c.DocumentDefinitions.Add(new DocumentDefinition { TenantId = templateId, PycChapterId = chapter.Id, DocumentTypeId = type.Id, Version = 3, IsVisualizable = true, OriginalDocumentDefinitionId = file.Id }).Entity;
            c.SaveChanges();
            c.DocumentTestQuestionDefinitions.Add(new DocumentTestQuestionDefinition { TenantId = templateId, DocumentDefinitionId = definition.Id, Name = "P1" });
            c.DocumentDistributionLevels.Add(new DocumentDistributionLevel { TenantId = templateId, DocumentDefinitionId = definition.Id, LevelId = level.Id });
            c.DocumentDistributionOus.Add(new DocumentDistributionOu { TenantId = templateId, DocumentDefinitionId = definition.Id, OuId = child.Id });
            // Ties a document type to the child unit for user 1, giving the copy of this row two
            // references to remap.
            c.UserDocumentTypes.Add(new UserDocumentType { TenantId = templateId, DocumentTypeId = type.Id, OuId = child.Id, UserId = 1 });
            c.SaveChanges();
            return true;
        }
    }
}
