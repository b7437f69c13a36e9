using Abp.Domain.Entities;

namespace Peltafen.Compliance.Commons
{
    public class Sucursal : Entity
    {
    }
}
