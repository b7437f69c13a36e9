// Stand-in for iText 7's iText.Kernel.Colors.DeviceRgb: a colour of red, green and blue from 0 to 255.
using iTextSharp.text;

namespace iText.Kernel.Colors
{
    public class DeviceRgb : Color
    {
        public DeviceRgb(int r, int g, int b) : base(new BaseColor(r, g, b))
        {
        }
    }
}
