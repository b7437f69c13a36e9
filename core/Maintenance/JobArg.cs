/*
 * A named text argument of a maintenance job, converted on demand to a requested type. Also
 * provides a filter that selects arguments by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Peltafen.Compliance.Maintenance
{
    /// <summary>
    /// One named argument of a maintenance job, read as the type the step asks for.
    /// </summary>
    public class JobArg
    {
        public JobArg(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        public T GetValue<T>()
        {
            // A nullable target converts to its underlying type, so GetValue<int?> on "5" converts
            // to int 5 and returns it as int?.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (string.IsNullOrWhiteSpace(Value))
            {
                // Blank or null text gives default(T), for example null for int? and 0 for int.
                return default;
            }

            // Parsed with the invariant culture, so "1.5" means one and a half on any machine.
            // Text that does not fit the type throws.
            return (T)Convert.ChangeType(Value, type, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return $"{Name}={Value}";
        }
    }

    public static class JobArgExtensions
    {
        public static IEnumerable<JobArg> WhereArgNameIs(this IEnumerable<JobArg> args, string name)
        {
            return args.Where(a => a.Name == name);
        }
    }
}
