// Stand-in for iText 7's iText.Layout.Element.Image: an image in its own size.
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
            var image = iTextSharp.text.Image.GetInstance(_imageData.Image);
            image.WidthPercentage = 0;
            return image;
        }
    }
}
