// Stand-in for XLabs.Platform: the camera and photo library service and the pictures it gives.
using System;
using System.IO;
using System.Threading.Tasks;
using ExifLib;

namespace XLabs.Platform.Services.Media
{
    public interface IMediaPicker
    {
        Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options);

        Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options);
    }

    public enum CameraDevice
    {
        Rear = 0
    }

    public class MediaStorageOptions
    {
        public int? MaxPixelDimension { get; set; }
    }

    public class CameraMediaStorageOptions : MediaStorageOptions
    {
        public CameraDevice DefaultCamera { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        readonly Func<Stream> streamGetter;
        JpegInfo exif;
        bool exifRead;

        /// <param name="streamGetter">Opens the picture; by default the file at path is opened.</param>
        public MediaFile(string path, Func<Stream> streamGetter = null)
        {
            Path = path;
            this.streamGetter = streamGetter ?? (() => File.OpenRead(path));
        }

        public string Path { get; private set; }

        /// <summary>A new stream over the picture on every read.</summary>
        public Stream Source
        {
            get { return streamGetter(); }
        }

        /// <summary>Size and orientation of the picture, or null when it cannot be read.</summary>
        public JpegInfo Exif
        {
            get
            {
                if (!exifRead)
                {
                    exifRead = true;
                    try
                    {
                        using (var stream = Source)
                        {
                            exif = ExifReader.ReadJpeg(stream);
                        }
                    }
                    catch (Exception)
                    {
                        exif = null;
                    }
                }
                return exif;
            }
        }

        /// <summary>Nothing is held open: every stream read from Source belongs to its reader.</summary>
        public void Dispose()
        {
        }
    }
}
