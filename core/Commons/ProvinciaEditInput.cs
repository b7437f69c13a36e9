/*
 * Edit input that maps both ways with Provincia, with the country given by PaisId.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.Commons
{
    [AutoMap(typeof(Provincia))]
    public class ProvinciaEditInput
    {
        public long Id { get; set; }

        public string ProvinciaName { get; set; }

        public long PaisId { get; set; }

        public bool IsActive { get; set; }
    }
}
