using System;

namespace Peltafen.Compliance.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The value of T with the same number; default(T) for null.
        /// </summary>
        public static T ToEnum<T>(this Enum value) where T : struct, Enum
        {
            return value == null ? default : (T)Enum.ToObject(typeof(T), Convert.ToInt64(value));
        }
    }
}
