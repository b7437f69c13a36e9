using System.Collections.Generic;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// Named string arguments of an agent job. The tenant, the user and the TaskStatus row of the
    /// execution are kept as entries too, so they survive the job store's serialization.
    /// </summary>
    public class JobArgs : Dictionary<string, string>, IJobArgs
    {
        public JobArgs()
        {
        }

        public JobArgs(IDictionary<string, string> arguments) : base(arguments)
        {
        }

        public int? TenantId
        {
            get => int.TryParse(GetArgumentValue(nameof(TenantId)), out var value) ? value : null;
            set => this[nameof(TenantId)] = value?.ToString();
        }

        public long? UserId
        {
            get => long.TryParse(GetArgumentValue(nameof(UserId)), out var value) ? value : null;
            set => this[nameof(UserId)] = value?.ToString();
        }

        public string ExecutionId
        {
            get => GetArgumentValue(nameof(ExecutionId));
            set => this[nameof(ExecutionId)] = value;
        }

        public string GetArgumentValue(string name)
        {
            return TryGetValue(name, out var value) ? value : null;
        }

        public JobArgument ArgumentOf(string name)
        {
            return new JobArgument(name, GetArgumentValue(name));
        }
    }
}
