// Stand-in for ExifLib.PCL: reads the size and orientation of a JPEG.
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;

namespace ExifLib
{
    public class JpegInfo
    {
        public int Width;
        public int Height;
        public ExifOrientation Orientation = ExifOrientation.Undefined;
    }

    public static class ExifReader
    {
        public static JpegInfo ReadJpeg(Stream stream)
        {
            var image = Image.Identify(stream);
            if (image == null)
            {
                throw new InvalidDataException("Not a picture");
            }
            var info = new JpegInfo { Width = image.Width, Height = image.Height };
            var value = image.Metadata.ExifProfile?.GetValue(ExifTag.Orientation);
            if (value != null && value.Value >= 1 && value.Value <= 8)
            {
                info.Orientation = (ExifOrientation)value.Value;
            }
            return info;
        }
    }
}
