using AutoMapper;
using Peltafen.Compliance.RiskMatrix.Operational;

namespace Peltafen.Compliance.RiskMatrix
{
    /// <summary>
    /// An assessment's concepts are listed by the service, each with its short name and decision.
    /// </summary>
    public class RiskMatrixMapProfile : Profile
    {
        public RiskMatrixMapProfile()
        {
            CreateMap<RiskAssessment, RiskAssessmentDto>()
                .ForMember(d => d.Concepts, o => o.Ignore());
        }
    }
}
