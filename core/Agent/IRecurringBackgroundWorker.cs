using System.Threading.Tasks;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// Work that a recurring background worker manager runs on its schedule.
    /// </summary>
    public interface IRecurringBackgroundWorker
    {
        Task DoWorkAsync();
    }
}
