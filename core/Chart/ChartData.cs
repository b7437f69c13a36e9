/*
 * One named integer data point, such as a label and count in a chart series.
 */
namespace Peltafen.Compliance.Chart
{
    public class ChartData
    {
        public string Name { get; set; }

        public int Value { get; set; }
    }
}
