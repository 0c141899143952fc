// Stand-in for Microsoft.Drawing, the phone's imaging API (IImagingFactory). Image bytes are decoded
// with System.Drawing; the list control draws the resulting IImage like a Bitmap thumbnail.
using System.Drawing;
using System.IO;

namespace Microsoft.Drawing
{
    public interface IImage
    {
    }

    public enum BufferDisposalFlag
    {
        BufferDisposalFlagNone
    }

    public class ImagingFactory
    {
        public static ImagingFactory GetImaging()
        {
            return new ImagingFactory();
        }

        /// <summary>Decodes the first <paramref name="size"/> bytes of the buffer into an image.</summary>
        public void CreateImageFromBuffer(byte[] buffer, uint size, BufferDisposalFlag disposalFlag, out IImage image)
        {
            using (MemoryStream stream = new MemoryStream(buffer, 0, (int)size))
            using (Image decoded = Image.FromStream(stream))
            {
                image = new DecodedImage(new Bitmap(decoded));
            }
        }
    }

    /// <summary>An IImage holding the decoded bitmap.</summary>
    internal class DecodedImage : IImage
    {
        internal DecodedImage(Image bitmap)
        {
            Bitmap = bitmap;
        }

        internal Image Bitmap { get; private set; }
    }
}
