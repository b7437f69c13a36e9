/*
 * Edit input that maps both to and from Pais.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.Commons
{
    [AutoMap(typeof(Pais))]
    public class PaisEditInput
    {
        public long Id { get; set; }

        public string PaisName { get; set; }

        public bool IsActive { get; set; }
    }
}
