/*
 * Declares an application service that lists segment options for the given categories string.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.Data.Segments;

namespace Peltafen.Compliance.Data
{
    public interface ISegmentApplicationService : IApplicationService
    {
        Task<Segment[]> GetSegmentOptions(string categories);
    }
}
