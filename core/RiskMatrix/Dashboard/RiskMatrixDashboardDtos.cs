/*
 * Contracts for the risk matrix dashboard. The service returns chart data for assessments from a
 * date on, optionally split by person type, and lists matrices by their ids. Each chart request
 * names a matrix and a date, and the person type variant extends that same input.
 */
using System;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Chart;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix.Dashboard
{
    public interface IRiskMatrixDashboardApplicationService : IApplicationService
    {
        Task<ChartData[]> GetClientsCountByRiskChartData(ClientsCountByRiskInput input);

        Task<ClientsCountByRiskAndPersonTypeOutput> GetClientsCountByRiskAndPersonTypeChartData(ClientsCountByRiskAndPersonTypeInput input);

        Task<ListResultDto<MatrixConfigurationDto>> GetRiskMatrixesWithIds(GetRiskMatrixesWithIdInput input);
    }

    /// <summary>
    /// The assessments of a matrix from a date on.
    /// </summary>
    public class ClientsCountByRiskInput
    {
        /// <summary>
        /// Nullable, so a request can leave the matrix unset.
        /// </summary>
        public long? MatrixConfigurationId { get; set; }

        public DateTime Date { get; set; }
    }

    public class ClientsCountByRiskAndPersonTypeInput : ClientsCountByRiskInput
    {
        /// <summary>
        /// Held as a plain int rather than the enum below.
        /// </summary>
        public int SelectedPersonType { get; set; }
    }

    public class ClientsCountByRiskAndPersonTypeOutput
    {
        /// <summary>
        /// An array of chart points, which is the same shape as the result of the unsplit chart
        /// call.
        /// </summary>
        public ChartData[] Total7Data { get; set; }
    }

    public class GetRiskMatrixesWithIdInput
    {
        /// <summary>
        /// An array, so several matrix ids can be sent in one request.
        /// </summary>
        public long[] Id { get; set; }
    }

    /// <summary>
    /// A person's type as the register keeps it (TipoPersonaId).
    /// </summary>
    public enum PersonTypeDto
    {
        Physical = 1,
        Legal = 2
    }
}
