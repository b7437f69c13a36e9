using System;
using Peltafen.Compliance.Agent;

namespace Peltafen.Compliance.Errors
{
    public static class ValueCheckExtensions
    {
        /// <summary>
        /// The value (of a job argument: its text) to be checked: naming it with Property refuses a missing one.
        /// </summary>
        public static ValueCheck NotNull(this object value)
        {
            return new ValueCheck(value is JobArgument argument ? argument.Value : value);
        }
    }

    /// <summary>
    /// A value that must be present and may be bound to a range; a refused one throws a ValidationException.
    /// </summary>
    public class ValueCheck
    {
        private readonly object _value;

        public ValueCheck(object value)
        {
            _value = value;
        }

        public ValueCheck Property(string name)
        {
            if (_value == null || _value is string text && string.IsNullOrWhiteSpace(text))
            {
                throw new ValidationException($"{name} is required");
            }

            return this;
        }

        public ValueCheck Range(long min, long max)
        {
            var value = Property("value").AsLong();
            if (value < min || value > max)
            {
                throw new ValidationException($"{value} is not within {min}..{max}");
            }

            return this;
        }

        public long AsLong()
        {
            return _value.AsLong();
        }

        public override string ToString()
        {
            return Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
