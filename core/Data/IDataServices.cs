using System;

namespace Peltafen.Compliance.Data
{
    public interface IDataServices : IDisposable
    {
    }
}
