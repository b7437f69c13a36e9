using System.Collections.Generic;

namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// The value a column stores (MappedValue) for an input value and its other spellings.
    /// </summary>
    public class OptionMapping
    {
        public string MappedValue { get; set; }

        public string DefaultInputValue { get; set; }

        public List<string> InputValues { get; set; }

        public string Description { get; set; }
    }
}
