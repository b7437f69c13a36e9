/*
 * Application service contract for alert rule configurations and the schedules that group them.
 * Configurations and schedules share a lifecycle: create or update, soft delete with recovery,
 * fetch for editing, and paged listing that can include deleted items. Configurations can also be
 * disabled and approved. The contract also starts alert generation as a background job and returns
 * an alert report as a file.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Alerts.Parametrization;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Alerts
{
    public interface IRulesParametrizationApplicationService : IApplicationService
    {
        Task CreateOrUpdateRuleConfiguration(RuleConfigurationEditInput input);

        Task DeleteRuleConfiguration(EntityDto<long> input);

        Task RecoverRuleConfiguration(EntityDto<long> input);

        Task DisableRuleConfiguration(EntityDto<long> input);

        Task ApproveRuleConfiguration(EntityDto<long> input);

        Task<RuleConfigurationEditDto> GetRuleConfigurationForEdit(EntityDto<long> input);

        Task<PagedResultDto<RuleConfigurationDto>> GetRuleConfigurations(NamePagedSortedAndFilteredWithShowDeletedItemsInputDto input);

        /// <summary>
        /// The id selects the configuration or item that this launch acts on.
        /// </summary>
        Task LaunchAuditoriaIncumplimiento(EntityDto<long> input);

        Task CreateOrUpdateRuleSchedule(RuleScheduleConfigurationEditInput input);

        Task DeleteRuleSchedule(EntityDto<long> input);

        Task RecoverRuleSchedule(EntityDto<long> input);

        Task<RuleScheduleConfigurationEditDto> GetRuleScheduleForEdit(EntityDto<long> input);

        Task<PagedResultDto<RuleScheduleConfigurationDto>> GetRuleSchedules(NamePagedSortedAndFilteredWithShowDeletedItemsInputDto input);

        Task LaunchAlertGenerationBackgroundJob(EntityDto<long> input);

        /// <summary>
        /// The report comes back as a FileDto, not as data rows.
        /// </summary>
        Task<FileDto> GetAlertReport(EntityDto<long> input);
    }
}
