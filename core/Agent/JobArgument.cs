using Peltafen.Compliance.Maintenance;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// One named argument of an agent job, as text, read as the type it is used as.
    /// </summary>
    public class JobArgument : JobArg
    {
        public JobArgument(string name, string value) : base(name, value)
        {
        }

        public static implicit operator long(JobArgument argument) => argument.GetValue<long>();

        public static implicit operator bool(JobArgument argument) => argument.GetValue<bool>();

        public override string ToString() => Value;
    }
}
