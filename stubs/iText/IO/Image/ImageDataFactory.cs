// Stand-in for iText 7's iText.IO.Image.ImageDataFactory: image data from the bytes of an image file or from raw pixels.
namespace iText.IO.Image
{
    public static class ImageDataFactory
    {
        public static ImageData Create(byte[] bytes)
        {
            return new ImageData(iTextSharp.text.Image.GetInstance(bytes));
        }

        public static ImageData Create(int width, int height, int components, int bpc, byte[] data, int[] transparency)
        {
            return new ImageData(iTextSharp.text.Image.GetInstance(width, height, components, bpc, data, transparency));
        }
    }
}
