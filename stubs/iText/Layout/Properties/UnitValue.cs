// Stand-in for iText 7's iText.Layout.Properties.UnitValue: a length in points, or in percent of the space a table
// takes.
using System.Linq;

namespace iText.Layout.Properties
{
    public class UnitValue
    {
        private UnitValue(float value, bool isPoint = false)
        {
            Value = value;
            IsPoint = isPoint;
        }

        internal float Value { get; }

        internal bool IsPoint { get; }

        public static UnitValue CreatePercentValue(float value)
        {
            return new UnitValue(value);
        }

        /// <summary>
        /// The widths of columns in percent, in the proportions given.
        /// </summary>
        public static UnitValue[] CreatePercentArray(float[] columnWidths)
        {
            var total = columnWidths.Sum();
            return columnWidths.Select(w => new UnitValue(w * 100 / total)).ToArray();
        }

        public static UnitValue[] CreatePointArray(float[] columnWidths)
        {
            return columnWidths.Select(w => new UnitValue(w, true)).ToArray();
        }
    }
}
