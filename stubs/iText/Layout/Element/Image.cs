// Stand-in for iText 7's iText.Layout.Element.Image: an image in its own size or scaled to a width, in the flow or
// at a fixed position on the page.
using iText.IO.Image;

namespace iText.Layout.Element
{
    public class Image
    {
        private readonly ImageData _imageData;
        private float? _width;
        private (float Left, float Bottom)? _fixedPosition;

        public Image(ImageData imageData)
        {
            _imageData = imageData;
        }

        public Image SetWidth(float width)
        {
            _width = width;
            return this;
        }

        public Image SetFixedPosition(float left, float bottom)
        {
            _fixedPosition = (left, bottom);
            return this;
        }

        internal iTextSharp.text.Image ToPdfImage()
        {
            var image = iTextSharp.text.Image.GetInstance(_imageData.Image);
            image.WidthPercentage = 0;
            if (_width.HasValue)
            {
                image.ScaleAbsolute(_width.Value, _width.Value * image.Height / image.Width);
            }

            if (_fixedPosition.HasValue)
            {
                image.SetAbsolutePosition(_fixedPosition.Value.Left, _fixedPosition.Value.Bottom);
            }

            return image;
        }
    }
}
