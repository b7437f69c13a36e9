/*
 * Supplies the tenant dashboard with risk-matrix chart data and matrix configuration lists. The
 * two chart methods look at a window from the requested date to 25 days later and pass the session
 * tenant and a single matrix id to RiskAssessmentRepository. The third method maps the
 * configurations whose ids are listed in the input.
 */
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Runtime.Session;
using Abp.Localization;
using Abp.MultiTenancy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Chart;
using Peltafen.Compliance.RiskMatrix;
using Peltafen.Compliance.RiskMatrix.Dashboard;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrixModule.Dashboard
{
    [AbpAuthorize(AppPermissions.Pages_Tenant_Dashboard)]
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public class RiskMatrixDashboardApplicationService : ComplianceAppServiceBase , IRiskMatrixDashboardApplicationService
    {
        private readonly IRepository<MatrixConfiguration, long> matrixConfigurationRepository_;
        private readonly RiskAssessmentRepository riskAssessmentRepository_;

        public RiskMatrixDashboardApplicationService(ILocalizationManager localizationManager, IRepository<MatrixConfiguration, long> matrixConfigurationRepository ,RiskAssessmentRepository riskAssessmentRepository)
        {
            matrixConfigurationRepository_ = matrixConfigurationRepository;
            riskAssessmentRepository_ = riskAssessmentRepository;
        }
        /// <summary>
        /// Reads only, so the unit of work is opened without a transaction.
        /// </summary>
        [UnitOfWork(isTransactional: false)]
        public async Task<ChartData[]> GetClientsCountByRiskChartData(ClientsCountByRiskInput input)
        {

            var initDate = input.Date;
            // The window always ends 25 days after the requested date, for example a start on day
            // 1 ends on day 26.
            var endDate = initDate.AddDays(25);

            // GetTenantId needs a tenant in the session. A missing matrix id is sent as 0, still
            // inside a one-element array.
            return await riskAssessmentRepository_.GetClientsCountByRiskChartDataAsync(AbpSession.GetTenantId(), initDate, endDate, new[] { (int)(input.MatrixConfigurationId ?? 0) });
        }

        [UnitOfWork(isTransactional: false)]
        public async Task<ClientsCountByRiskAndPersonTypeOutput> GetClientsCountByRiskAndPersonTypeChartData(ClientsCountByRiskAndPersonTypeInput input)
        {
            var result = new ClientsCountByRiskAndPersonTypeOutput();

            // Parses through the value's string form, so either an enum name or its number works;
            // any other text throws.
            PersonTypeDto personType = (PersonTypeDto)Enum.Parse(typeof(PersonTypeDto), $"{input.SelectedPersonType}");

            var initDate = input.Date;
            var endDate = initDate.AddDays(25);

            // Only Total7Data is filled; the other members of the output keep their defaults.
            result.Total7Data = await riskAssessmentRepository_.GetClientsCountByRiskAndPersonTypeChartDataAsync(AbpSession.GetTenantId(), (int)personType, initDate, endDate, new[] { (int)(input.MatrixConfigurationId ?? 0) });

            return result;
        }
        public async Task <ListResultDto<MatrixConfigurationDto>> GetRiskMatrixesWithIds(GetRiskMatrixesWithIdInput input)
        {

            // Contains over the id list is translated to a set membership filter, so ids with no
            // matching configuration are simply skipped.
            var matrixConfigurationWithIds = await matrixConfigurationRepository_.GetAllListAsync(x => input.Id.Contains(x.Id));
   
            return new ListResultDto<MatrixConfigurationDto>(ObjectMapper.Map<List<MatrixConfigurationDto>>(matrixConfigurationWithIds));
        }
    }
}
