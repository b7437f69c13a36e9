/*
 * Checks that Draw returns a new form object, not the gauge itself, whose content stream starts by
 * stroking a line from 0,0 to 100,100 and shows the text "HOLA MUNDO!".
 */
using System.Text;
using Peltafen.Compliance.Pdf;
using Xunit;

namespace Peltafen.Compliance.Tests.Pdf
{
    public class KnobGaugeTests
    {
        [Fact]
        public void Draw_strokes_the_gauge_line_and_writes_its_text_into_a_new_form_object()
        {
            var gauge = new KnobGauge();

            var form = gauge.Draw();

            Assert.NotSame(gauge, form);
            var content = Encoding.ASCII.GetString(form.GetPdfObject().GetBytes());
            Assert.StartsWith("0 0 m\n100 100 l\nS\n", content);
            Assert.Contains("(HOLA MUNDO!)Tj", content);
        }
    }
}
