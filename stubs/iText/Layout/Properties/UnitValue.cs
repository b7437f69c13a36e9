// Stand-in for iText 7's iText.Layout.Properties.UnitValue: a length in points or in percent.
namespace iText.Layout.Properties
{
    public class UnitValue
    {
        private UnitValue(bool isPercent, float value)
        {
            IsPercent = isPercent;
            Value = value;
        }

        internal bool IsPercent { get; }

        internal float Value { get; }

        public static UnitValue CreatePercentValue(float value)
        {
            return new UnitValue(true, value);
        }
    }
}
