// Stand-in for iText 7's iText.IO.Image.ImageData: the data of an image, read by iTextSharp.
namespace iText.IO.Image
{
    public class ImageData
    {
        internal ImageData(iTextSharp.text.Image image)
        {
            Image = image;
        }

        internal iTextSharp.text.Image Image { get; }
    }
}
