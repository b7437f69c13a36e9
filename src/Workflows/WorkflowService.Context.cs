using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Abp.Runtime.Session;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.Workflows
{
    public partial class WorkflowService
    {
        public IDbContextProvider<ComplianceDbContext> DbContextProvider { get; set; }

        public IAbpSession AbpSession { get; set; }

        protected bool IsTenancyFilterEnabled => CurrentUnitOfWork.IsFilterEnabled(AbpDataFilters.MustHaveTenant);

        protected ComplianceDbContext GetContext()
        {
            return DbContextProvider.GetDbContext();
        }

        protected int GetCurrentTenantId()
        {
            return CurrentUnitOfWork.GetTenantId() ?? AbpSession.GetTenantId();
        }

        protected long GetCurrentUserId()
        {
            return AbpSession.GetUserId();
        }

        /// <summary>
        /// Lets the rest of the unit of work read the rows of every tenant.
        /// </summary>
        protected void DisableTenancyFilters()
        {
            CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant, AbpDataFilters.MustHaveTenant);
        }

        /// <summary>
        /// The workingDays-th working day (Monday to Friday) from date on, date itself counting when it
        /// is one; skippedDays tells how many weekend days were passed over.
        /// </summary>
        protected DateTime NextWorkingDay(DateTime date, int workingDays, int tenantId, out int skippedDays, out bool startsOnWorkingDay)
        {
            skippedDays = 0;
            startsOnWorkingDay = IsWorkingDay(date);
            var counted = 0;
            while (true)
            {
                if (IsWorkingDay(date) && ++counted == workingDays)
                {
                    return date;
                }

                if (!IsWorkingDay(date))
                {
                    skippedDays++;
                }

                date = date.AddDays(1);
            }
        }

        /// <summary>
        /// The next number of the tenant's counter of a file type, from 1 to maxNumber and then from 1
        /// again.
        /// </summary>
        protected Task<FileTypeSequence> CreateGetFileTypeSequenceAsync(int tenantId, int fileTypeId, int maxNumber)
        {
            var next = NextNumber(tenantId, $"Workflows.FileType.{fileTypeId}", maxNumber);
            return Task.FromResult(new FileTypeSequence { Code = next });
        }

        protected Task<long> CreateGetAttachmentNumberSequenceAsync(int tenantId)
        {
            return Task.FromResult(NextNumber(tenantId, "Workflows.Attachment", 0));
        }

        private long NextNumber(int tenantId, string numeratorId, int maxNumber)
        {
            var dbapi = new SqlServerApi(GetContext());
            var numerator = dbapi.GetNextNumerator(tenantId, numeratorId) ?? new Numerator(tenantId, numeratorId);
            numerator.Value = maxNumber > 0 && numerator.Value >= maxNumber ? 1 : numerator.Value + 1;
            numerator.CreateOrUpdateNumerator(dbapi);
            return numerator.Value;
        }

        private static bool IsWorkingDay(DateTime date)
        {
            return date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday;
        }

        /// <summary>
        /// Gives each step of the definition its units: the definition's units of the step's own unit,
        /// each where workflows start or whereto jobs go as the definition has it.
        /// </summary>
        public async Task CalcRelevanceOfWorkflowOrgUnits(WorkflowDefinition definition)
        {
            await CurrentUnitOfWork.SaveChangesAsync();
            var cntx = GetContext();
            var units = await cntx.WorkflowDefinitionOUs.Where(o => o.TenantId == definition.TenantId && o.WorkflowDefinitionId == definition.Id).ToListAsync();
            var steps = await cntx.Steps.Where(s => s.TenantId == definition.TenantId && s.WorkflowDefinitionId == definition.Id).ToListAsync();
            foreach (var step in steps)
            {
                cntx.StepOrganizationUnits.RemoveRange(await cntx.StepOrganizationUnits.Where(s => s.StepId == step.Id).ToListAsync());
                foreach (var unit in units.Where(u => u.OrganizationUnitId == step.OrganizationUnitId))
                {
                    cntx.StepOrganizationUnits.Add(new StepOrganizationUnit { StepId = step.Id, OrganizationUnitId = unit.OrganizationUnitId, Level = unit.Level });
                }
            }
        }
    }
}
