/*
 * Platform hooks for the platform name, status bar visibility, and image scaling and rotation from
 * an EXIF orientation.
 */
using ExifLib;

namespace MimeTro.Core {
    public interface IPlatformStyles {
        string PlatformName { get; }
        void SetStatusBarHidden(bool state);
        byte[] ScaleAndRotateImage(byte[] imageData, ExifOrientation sourceOrientation);
    }
}
