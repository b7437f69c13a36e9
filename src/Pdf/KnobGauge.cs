/*
 * Builds a 190 by 190 form XObject, strokes a line from (0, 0) to (100, 100) on it and lays a
 * paragraph over it through a layout Canvas.
 */
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Kernel.Pdf.Xobject;
using iText.Layout;
using iText.Layout.Element;

namespace Peltafen.Compliance.Pdf
{
    public class KnobGauge : PdfFormXObject
    {
        /// <summary>
        /// Returns a separate form object, not this KnobGauge instance.
        /// </summary>
        public PdfFormXObject Draw()
        {
            PdfFormXObject formXObject = new PdfFormXObject(new iText.Kernel.Geom.Rectangle(190, 190));
            // The form's canvas is bound to a separate in-memory PdfDocument.
            PdfCanvas formCanvas = new PdfCanvas(formXObject, new PdfDocument(new PdfWriter(new System.IO.MemoryStream())));

            Canvas imgCanvas = new Canvas(formCanvas, new iText.Kernel.Geom.Rectangle(190, 190));
            formCanvas.MoveTo(0, 0).LineTo(100, 100).Stroke();

            imgCanvas.Add(new Paragraph("HOLA MUNDO!"));
            return formXObject;
        }
    }
}
