/*
 * Paged entity change filter: a time window, a change type, a user, an entity type and an entity
 * id. Each field can be left unset.
 */
using System;
using Abp.Application.Services.Dto;
using Abp.Events.Bus.Entities;

namespace Peltafen.Compliance.Auditing.Dto
{
    public class GetEntityChangeInput : PagedResultRequestDto
    {
        public DateTime? FromTimestamp { get; set; }

        public DateTime? ToTimestamp { get; set; }

        public EntityChangeType? EntityChangeType { get; set; }

        public long? UserId { get; set; }

        public string UserName { get; set; }

        public string EntityTypeFullName { get; set; }

        public string EntityId { get; set; }
    }
}
