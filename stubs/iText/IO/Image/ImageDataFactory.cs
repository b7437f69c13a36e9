// Stand-in for iText 7's iText.IO.Image.ImageDataFactory: image data from an image file, its bytes or raw pixels.
using System.IO;

namespace iText.IO.Image
{
    public static class ImageDataFactory
    {
        public static ImageData Create(string path)
        {
            return Create(File.ReadAllBytes(path));
        }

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
