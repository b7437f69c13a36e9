// Stand-in for iText 7's iText.Layout.Element.Image: an image laid out in the space it is given.
using iText.IO.Image;

namespace iText.Layout.Element
{
    public class Image
    {
        private readonly ImageData _imageData;

        public Image(ImageData imageData)
        {
            _imageData = imageData;
        }

        internal iTextSharp.text.Image ToPdfImage()
        {
            return iTextSharp.text.Image.GetInstance(_imageData.Image);
        }
    }
}
