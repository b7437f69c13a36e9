/*
 * DTOs for editing and listing rule configurations and their schedules. Edit inputs refer to
 * related items by id lists: workflow definition strings, user ids and configuration strings. The
 * schedule edit DTO returns whole RuleConfiguration entities instead. The EditDto types extend an
 * input or a list DTO, so one shape serves both loading for edit and saving back. AutoMapFrom lets
 * AutoMapper fill them from the entities by matching member names.
 */
using System;
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.Domain.Values;

namespace Peltafen.Compliance.Alerts.Parametrization
{
    public class RuleConfigurationEditInput
    {
        /// <summary>
        /// Nullable, so a new configuration can be sent without an id.
        /// </summary>
        public long? Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool NotificarResponsableAnalistaIncumplimiento { get; set; }

        public bool AprobacionObligatoria { get; set; }

        public int TipoRegla { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Conditions keep the entity's own value types, so they pass between DTO and entity
        /// without conversion.
        /// </summary>
        public UnvalidatedSQLString ConditionSQL { get; set; }

        public UnvalidatedXPathString ConditionXPath { get; set; }

        public AxaptaXPathString ConditionAxaptaXPath { get; set; }

        public bool? ScopeCiaPrincipal { get; set; }

        public bool? ScopeCiaAdherida { get; set; }

        public bool? ScopeCiaAdicional { get; set; }

        public bool? ValorBoolAuxiliar { get; set; }

        public decimal? ValorDecimalAuxiliar { get; set; }

        public string ValorStringAuxiliar { get; set; }

        /// <summary>
        /// Each id list defaults to an empty array, so an input that omits it carries no items
        /// instead of null.
        /// </summary>
        public IEnumerable<string> WorkflowDefinitions { get; set; } = new string[0];

        public IEnumerable<long> AprobadoresUser { get; set; } = new long[0];

        public IEnumerable<long> ResponsableAnalistaIncumplimientoUser { get; set; } = new long[0];
    }

    /// <summary>
    /// Adds no members, so editing reads and writes the same shape as RuleConfigurationEditInput.
    /// </summary>
    [AutoMapFrom(typeof(RuleConfiguration))]
    public class RuleConfigurationEditDto : RuleConfigurationEditInput
    {
    }

    /// <summary>
    /// A configuration as alert generation runs it; AlertGenerationStarted and AlertGenerationEnded bound the run it
    /// belongs to.
    /// </summary>
    [AutoMapFrom(typeof(RuleConfiguration))]
    public class RuleConfigurationDto : EntityDto<long>
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public int TipoRegla { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsApproved { get; set; }

        public bool AprobacionObligatoria { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// Holds RulePerRole entities as they are, each with its Rule navigation, rather than a DTO
        /// of them.
        /// </summary>
        public ICollection<RulePerRole> RulesPerRole { get; set; } = new List<RulePerRole>();

        public DateTime? AlertGenerationStarted { get; set; }

        public DateTime? AlertGenerationEnded { get; set; }

        public string WorkflowInstanceId { get; set; }
    }

    public class RuleScheduleConfigurationEditInput
    {
        public long? Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Schedule { get; set; }

        public ExecutionOptions ExecutionType { get; set; }

        /// <summary>
        /// Configurations arrive here as strings but come back as whole entities in
        /// RuleScheduleConfigurationEditDto.
        /// </summary>
        public string[] RuleConfigurations { get; set; }
    }

    [AutoMapFrom(typeof(RuleScheduleConfiguration))]
    public class RuleScheduleConfigurationDto : EntityDto<long>
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Schedule { get; set; }

        public ExecutionOptions ExecutionType { get; set; }

        /// <summary>
        /// IsDeleted lets a list that includes deleted items mark the soft-deleted ones.
        /// </summary>
        public bool IsDeleted { get; set; }
    }

    [AutoMapFrom(typeof(RuleScheduleConfiguration))]
    public class RuleScheduleConfigurationEditDto : RuleScheduleConfigurationDto
    {
        /// <summary>
        /// Full entities, so each carries its own navigation properties.
        /// </summary>
        public RuleConfiguration[] RuleConfigurations { get; set; }
    }
}
