/*
 * Drives DueDilligenceApplicationService for suppliers, with every call wrapped in a completed
 * unit of work. Forwarding a supplier's process finds or creates its process and appends a
 * numbered step. An approval makes the new step current; a rejection clears the current step. The
 * reply carries the matrix configuration's tree JSON and binary object. Afterwards the process,
 * the supplier form data and the external e-mail check are read back through the same service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using Castle.MicroKernel.Registration;
using Microsoft.AspNetCore.Hosting;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.DueDilligence;
using Peltafen.Compliance.People.Suppliers;
using Peltafen.Compliance.RiskMatrix.Parametrization;
using Peltafen.Compliance.Storage;
using Xunit;

namespace Peltafen.Compliance.Tests.People
{
    public class DueDilligenceTests : ComplianceTestBase
    {
        private readonly DueDilligenceApplicationService _service;

        public DueDilligenceTests()
        {
            // Registered before the service is resolved, so that resolving it finds an
            // IWebHostEnvironment instance.
            LocalIocManager.IocContainer.Register(Component.For<IWebHostEnvironment>().Instance(new Data.DataCaptureTests.HostEnvironment()));
            _service = Resolve<DueDilligenceApplicationService>();
        }

        /// <summary>
        /// The service is called as the host's action filters call it: in a unit of work.
        /// </summary>
        private async Task<T> InUnitOfWork<T>(Func<DueDilligenceApplicationService, Task<T>> call)
        {
            using (var uow = Resolve<IUnitOfWorkManager>().Begin())
            {
                var result = await call(_service);
                // Completing saves the changes; if the call throws, this line is skipped and
                // disposal ends the unit of work without completing it.
                await uow.CompleteAsync();
                return result;
            }
        }

        [Fact]
        public async Task Each_forward_adds_a_step_to_the_process_in_course_of_the_supplier()
        {
            var tenantId = AbpSession.TenantId.Value;
            var supplierId = UsingDbContext(c =>
            {
                var supplier = c.Suppliers.Add(new Supplier { TenantId = tenantId, SupplierName = "Prov", CreatorUserId = AbpSession.UserId }).Entity;
                // The matrix configuration supplies the tree JSON and a one-byte binary object
                // that the forward call echoes back.
                c.MatrixConfigurations.Add(new MatrixConfiguration { TenantId = tenantId, Name = "DD", DueDilligenceSetup = { Json = "[\"Docs\"]" }, BinaryObject = new BinaryObject(tenantId, new byte[] { 1 }) });
                c.SaveChanges();
                return supplier.Id;
            });

            var result = await InUnitOfWork(s => s.ForwardSupplierDueDilligenceProcess(new DueDilligenceActionEditInput { ProcessId = supplierId, Approved = true, Observations = "ok" }));
            // Taken after the first forward: the single step must be the process's current step.
            var approved = UsingDbContext(c => (c.DueDilligenceProcesses.Single().CurrentStepId, c.DueDilligenceProcessSteps.Single().Id));
            await InUnitOfWork(s => s.ForwardSupplierDueDilligenceProcess(new DueDilligenceActionEditInput { ProcessId = supplierId, Approved = false, Observations = "falta" }));

            // Read outside any unit of work, after the rejection.
            var process = UsingDbContext(c => c.DueDilligenceProcesses.Single());
            var dto = await InUnitOfWork(s => s.GetDueDilligenceProcess(process.Id));
            Assert.Equal(("[\"Docs\"]", 1), (result.TreeDataJson, result.BinaryObject.Bytes.Length));
            Assert.Equal(approved.Id, approved.CurrentStepId);
            Assert.Null(process.CurrentStepId);
            // Worked case: the approval made step 1 Approved, and the rejection added step 2 as
            // Waiting with no current step.
            Assert.Equal(new[] { (1, DueDilligenceStepState.Approved), (2, DueDilligenceStepState.Waiting) }, dto.Steps.OrderBy(s => s.Sequence).Select(s => (s.Sequence, s.State)));
            // The first step's observations end with the id of its process.
            Assert.EndsWith($"de id {process.Id}", dto.Steps.Single(s => s.Sequence == 1).Observations);
            var form = await InUnitOfWork(s => s.GetSupplierDueDilligenceFormData(supplierId));
            Assert.Equal((process.Id, "[\"Docs\"]"), (form.DueDilligenceProcess.Id, form.TreeDataJson));
            var hostAdminEmail = UsingDbContext(c => c.Users.Single(u => u.TenantId == null && u.UserName == "admin").EmailAddress);
            // An address already used by the host admin is refused for a new external user.
            Assert.False(await InUnitOfWork(s => s.ValidateEmailForExternalUserCreation(hostAdminEmail)));
            Assert.True(await InUnitOfWork(s => s.ValidateEmailForExternalUserCreation("nadie@t.local")));
        }

        [Fact]
        public async Task The_process_of_an_unknown_supplier_is_refused()
        {
            // ProcessId here is a supplier id; with no such supplier the call throws
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => InUnitOfWork(s => s.ForwardSupplierDueDilligenceProcess(new DueDilligenceActionEditInput { ProcessId = 999, Approved = true })));
            // The failed unit of work was not completed, so no process row was left behind.
            Assert.Equal(0, UsingDbContext(c => c.DueDilligenceProcesses.Count()));
        }
    }
}
