/*
 * Holds the id, code and name of the descriptive entry chosen in a form's combo, and reads one of
 * them by property name.
 */
using Peltafen.Compliance.Commons;

namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// The entry of a descriptive table that a form's combo selected.
    /// </summary>
    public class ComboItem
    {
        public ComboItem(Descriptive descriptive)
        {
            Id = descriptive.Id;
            Code = descriptive.Code;
            Description = descriptive.Name;
        }

        public long Id { get; }

        public string Code { get; }

        public string Description { get; }

        /// <summary>
        /// For example, "Code" returns Code and "Id" returns the id as text. Any other name returns
        /// null.
        /// </summary>
        public string GetStringValue(string name)
        {
            return name switch
            {
                nameof(Id) => Id.ToString(),
                nameof(Code) => Code,
                nameof(Description) => Description,
                _ => null
            };
        }
    }
}
