using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Peltafen.Compliance.Core;

namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// The answer to one control of a form: a value, or the options selected.
    /// </summary>
    public class DynFormDataControl
    {
        public string DynFormControlID { get; set; }

        public string Name { get; set; }

        public DynFormDisplayType DisplayType { get; set; }

        [JsonIgnore]
        public DynFormControl DynFormControl { get; set; }

        /// <summary>
        /// Kept in the invariant culture.
        /// </summary>
        public string Value { get; set; }

        public DynFormControlState ReadOnly { get; set; } = new DynFormControlState();

        public DynFormControlState Visible { get; set; } = new DynFormControlState { IsActive = true };

        public bool IsHostOnly { get; set; }

        public List<string> Selected { get; set; } = new List<string>();

        public List<DynFormControlOption> Options { get; set; } = new List<DynFormControlOption>();

        public List<DynFormDataControl> Children { get; set; } = new List<DynFormDataControl>();

        [JsonIgnore]
        public DynFormDataControl ParentDynFormDataControl { get; set; }

        [JsonIgnore]
        public DynFormControlOption ParentDynFormDataControlOption { get; set; }

        public string GetValue()
        {
            return Selected.Any() ? string.Join(CONSTANTS.DYNAMIC_FORM_SELECTED_VALUES_SEPARATOR, Selected) : Value;
        }

        /// <summary>
        /// The value as a user of the given culture reads it: numbers and dates kept in the invariant
        /// culture are written in the user's.
        /// </summary>
        public string GetValue(DynFormDisplayType displayType, string culture, string invariantCulture)
        {
            var from = CultureInfo.GetCultureInfo(invariantCulture);
            var to = CultureInfo.GetCultureInfo(culture);
            if (displayType == DynFormDisplayType.Number && decimal.TryParse(Value, NumberStyles.Number, from, out var number))
                return number.ToString(to);
            if (displayType == DynFormDisplayType.Date && DateTime.TryParse(Value, from, DateTimeStyles.None, out var date))
                return date.ToString("d", to);
            return Value;
        }

        public bool HasValue()
        {
            return !string.IsNullOrEmpty(Value) || Selected.Any();
        }

        /// <summary>
        /// Takes the state of the control as the configuration has it now.
        /// </summary>
        public void Harmonize(DynFormDataControl current)
        {
            Name = current.Name ?? Name;
            ReadOnly = current.ReadOnly;
            Visible = current.Visible;
            IsHostOnly = current.IsHostOnly;
        }

        /// <summary>
        /// Takes the state and, with values, the value of the control, but for the properties named in excludes.
        /// </summary>
        public void Harmonize(DynFormDataControl current, bool values, string[] excludes)
        {
            Harmonize(current);
            if (values && !excludes.Contains(CONSTANTS.DYNAMIC_FORM_VALUE_TYPE_NAMES.Value))
                Value = current.Value;
        }

        /// <summary>
        /// The options of this control and of the controls under them and under its children.
        /// </summary>
        public IEnumerable<DynFormControlOption> AllOptionsList()
        {
            return Options
                .Concat(Options.SelectMany(o => o.Controls).SelectMany(c => c.AllOptionsList()))
                .Concat(Children.SelectMany(c => c.AllOptionsList()));
        }
    }
}
