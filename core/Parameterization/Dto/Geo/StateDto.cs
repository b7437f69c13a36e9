/*
 * Read view of a State with its country key and codes, built either by AutoMapper or by MapState.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.Parameterization.Geo;

namespace Peltafen.Compliance.Parameterization.Dto.Geo
{
    [AutoMapFrom(typeof(State))]
    public class StateDto : EntityDto<long>
    {
        public long CountryId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string SubCode { get; set; }

        public bool IsActive { get; set; }

        public string BankName { get; set; }

        public string AFIP { get; set; }

        public string NACIONState { get; set; }

        public string BASEState { get; set; }

        public string IVA { get; set; }

        /// <summary>
        /// Copies all eleven fields one by one. If a property is added to the DTO but not here,
        /// MapState and the AutoMapper mapping give different results. A null state throws
        /// NullReferenceException.
        /// </summary>
        public static StateDto MapState(State state)
        {
            return new StateDto
            {
                Id = state.Id, CountryId = state.CountryId, Code = state.Code, Name = state.Name, SubCode = state.SubCode, IsActive = state.IsActive,
                BankName = state.BankName, AFIP = state.AFIP, NACIONState = state.NACIONState, BASEState = state.BASEState, IVA = state.IVA
            };
        }
    }
}
