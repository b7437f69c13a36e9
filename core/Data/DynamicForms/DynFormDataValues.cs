using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// The answers of a form read and written by control name (or id), as the invariant culture keeps them; a form
    /// that is not there has no answers.
    /// </summary>
    public static class DynFormDataValues
    {
        public static string GetStringValue(this DynFormData data, string name)
        {
            return data.FindControl(name)?.GetValue();
        }

        public static string GetStringValue(this DynFormData data, string name, string defaultValue)
        {
            var value = data.GetStringValue(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public static void SetStringValue(this DynFormData data, string name, string value)
        {
            var control = data.FindControl(name);
            if (control == null)
            {
                control = new DynFormDataControl { DynFormControlID = name, Name = name };
                data.Data.Add(control);
            }

            control.Selected.Clear();
            control.Value = value;
        }

        /// <summary>
        /// The answer as a T; the default of T when there is none.
        /// </summary>
        public static T GetData<T>(this DynFormData data, string name)
        {
            var value = data.GetStringValue(name);
            return string.IsNullOrEmpty(value) ? default : (T)Convert(value, typeof(T));
        }

        /// <summary>
        /// The answer as a T; the default of T when there is none or it is not a T.
        /// </summary>
        public static T GetDataOrNull<T>(this DynFormData data, string name)
        {
            try
            {
                return data.GetData<T>(name);
            }
            catch (FormatException)
            {
                return default;
            }
        }

        public static void RemoveData(this DynFormData data, string name)
        {
            data.Data.RemoveAll(c => IsNamed(c, name));
            foreach (var control in AllControls(data.Data))
            {
                control.Children.RemoveAll(c => IsNamed(c, name));
            }
        }

        /// <summary>
        /// Whether every answer given in other is the same here.
        /// </summary>
        public static bool MatchData(this DynFormData data, DynFormData other)
        {
            return AllControls(other.Data).Where(c => c.HasValue()).All(c => data.GetStringValue(c.Name ?? c.DynFormControlID) == c.GetValue());
        }

        private static DynFormDataControl FindControl(this DynFormData data, string name)
        {
            return data == null ? null : AllControls(data.Data).FirstOrDefault(c => IsNamed(c, name));
        }

        private static bool IsNamed(DynFormDataControl control, string name)
        {
            return control.Name == name || control.DynFormControlID == name;
        }

        private static IEnumerable<DynFormDataControl> AllControls(IEnumerable<DynFormDataControl> controls)
        {
            foreach (var control in controls)
            {
                yield return control;
                foreach (var inner in AllControls(control.Children.Concat(control.Options.SelectMany(o => o.Controls))))
                {
                    yield return inner;
                }
            }
        }

        private static object Convert(string value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }

            try
            {
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException e)
            {
                throw new FormatException(e.Message, e);
            }
        }
    }
}
