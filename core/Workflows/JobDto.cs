/*
 * Maps a Job into a DTO that carries only its long id.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Workflows
{
    [AutoMapFrom(typeof(Job))]
    public class JobDto : EntityDto<long>
    {
    }
}
