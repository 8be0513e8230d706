/*
 * Supplies the app's platform services for the console phone. Analytics go to the log, the HUD
 * message and status bar state are kept on ConsolePlatform, screen size and GPS come from
 * ConsoleSettings, and photos come from file paths typed at a prompt. ConsoleMediaPicker and
 * ConsolePlatformStyles share MaxPixelDimension: each pick records the size limit from its
 * options, and ScaleAndRotateImage applies the limit of the most recent pick, so it must follow
 * that pick. ConsoleGeolocator hands its one fixed position to phone.Post and checks IsListening
 * again when that runs.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ExifLib;
using MimeTro.Core;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;
using SixLabors.ImageSharp.Processing;
using Xamarin.Forms.Platform.Console;
using XLabs.Platform.Services.Geolocation;
using XLabs.Platform.Services.Media;

namespace MimeTro.Console
{
    /// <summary>Analytics: page views and events go to the log.</summary>
    public class ConsoleAnalytics : IAnalyticsService
    {
        public void TrackPage(string page)
        {
            Logger.Debug("Analytics", "page {0}", page);
        }

        public void TrackEvent(string category, string evt)
        {
            Logger.Debug("Analytics", "event {0} {1}", category, evt);
        }
    }

    /// <summary>The platform's look and picture handling.</summary>
    public class ConsolePlatformStyles : IPlatformStyles
    {
        readonly ConsoleSettings settings;
        readonly ConsolePlatform phone;
        readonly ConsoleMediaPicker picker;

        public ConsolePlatformStyles(ConsoleSettings settings, ConsolePlatform phone, ConsoleMediaPicker picker)
        {
            this.settings = settings;
            this.phone = phone;
            this.picker = picker;
        }

        public string PlatformName
        {
            // Holds "Android" or "iOS" whenever the value came from the default or from Apply.
            get { return settings.Platform; }
        }

        public void SetStatusBarHidden(bool state)
        {
            phone.StatusBarHidden = state;
        }

        /// <summary>Turns the JPEG upright by its EXIF orientation and scales it down to the picker's maximum dimension.</summary>
        public byte[] ScaleAndRotateImage(byte[] imageData, ExifOrientation sourceOrientation)
        {
            // Image.Load detects the input format itself; the result is always re-encoded as JPEG.
            using (var image = Image.Load(imageData))
            {
                image.Mutate(x =>
                {
                    // Each case undoes one EXIF orientation; TopLeft, already upright, and any
                    // other value leave the pixels as they are.
                    switch (sourceOrientation)
                    {
                        case ExifOrientation.TopRight: x.Flip(FlipMode.Horizontal); break;
                        case ExifOrientation.BottomRight: x.Rotate(RotateMode.Rotate180); break;
                        case ExifOrientation.BottomLeft: x.Flip(FlipMode.Vertical); break;
                        case ExifOrientation.LeftTop: x.RotateFlip(RotateMode.Rotate90, FlipMode.Horizontal); break;
                        case ExifOrientation.RightTop: x.Rotate(RotateMode.Rotate90); break;
                        case ExifOrientation.RightBottom: x.RotateFlip(RotateMode.Rotate270, FlipMode.Horizontal); break;
                        case ExifOrientation.LeftBottom: x.Rotate(RotateMode.Rotate270); break;
                    }
                    var max = picker.MaxPixelDimension;
                    // 0 turns scaling off. Both sides are tested, so a quarter turn before this
                    // does not change the outcome.
                    if (max > 0 && (image.Width > max || image.Height > max))
                    {
                        // Max mode keeps the aspect ratio inside a max by max box: 4000x3000 with
                        // max 1024 becomes 1024x768.
                        x.Resize(new ResizeOptions { Mode = ResizeMode.Max, Size = new Size(max, max) });
                    }
                });
                // The tag is set to 1, upright, because the pixels are now turned and a viewer
                // would otherwise rotate them again; a picture without an EXIF profile skips this.
                image.Metadata.ExifProfile?.SetValue(ExifTag.Orientation, (ushort)1);
                using (var output = new MemoryStream())
                {
                    image.SaveAsJpeg(output);
                    return output.ToArray();
                }
            }
        }
    }

    /// <summary>The progress HUD: its message is shown on the screen while it is up.</summary>
    public class ConsoleProgressHud : IProgressHudService
    {
        readonly ConsolePlatform phone;

        public ConsoleProgressHud(ConsolePlatform phone)
        {
            this.phone = phone;
        }

        public void Show(string message)
        {
            // Show replaces any message still up and Hide clears it, so calls do not nest: one
            // Hide ends any number of Shows.
            phone.Hud = message;
        }

        public void Hide()
        {
            phone.Hud = null;
        }
    }

    /// <summary>The size of the phone the console stands for.</summary>
    public class ConsoleScreen : IScreenService
    {
        readonly ConsoleSettings settings;

        public ConsoleScreen(ConsoleSettings settings)
        {
            this.settings = settings;
        }

        public double Width
        {
            get { return settings.ScreenWidth; }
        }

        public double Height
        {
            get { return settings.ScreenHeight; }
        }

        /// <summary>The height below the status and navigation bars.</summary>
        public double ContentHeight
        {
            get { return settings.ScreenHeight - 64; }
        }

        public bool IsPlusSize
        {
            // A width of exactly 414 counts as plus size; the default 375 does not.
            get { return settings.ScreenWidth >= 414; }
        }
    }

    /// <summary>Camera and photo library: the person gives the path of a picture file.</summary>
    public class ConsoleMediaPicker : IMediaPicker
    {
        readonly ConsolePlatform phone;

        public ConsoleMediaPicker(ConsolePlatform phone)
        {
            this.phone = phone;
        }

        /// <summary>The largest side asked for by the last pick (0: any).</summary>
        public int MaxPixelDimension { get; private set; }

        public Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options)
        {
            return PickAsync("Camera", options);
        }

        public Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options)
        {
            return PickAsync("Photo library", options);
        }

        async Task<MediaFile> PickAsync(string source, CameraMediaStorageOptions options)
        {
            // Recorded before the prompt, so even a cancelled or failed pick sets the limit
            // ScaleAndRotateImage uses next; null options mean no limit.
            MaxPixelDimension = options?.MaxPixelDimension ?? 0;
            var path = await phone.Ask(source + ": the path of a picture file (empty to cancel)");
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            // Spaces and surrounding double quotes are stripped, so a quoted path pasted in works;
            // a relative path resolves against the working directory.
            path = Path.GetFullPath(path.Trim().Trim('"'));
            if (!File.Exists(path))
            {
                phone.Print("(no picture at " + path + ")");
                return null;
            }
            var bytes = File.ReadAllBytes(path);
            // The bytes are read once; each stream request gets a new read-only MemoryStream over
            // that array, so the picture can be read more than once and later changes on disk are
            // not seen.
            var file = new MediaFile(path, () => new MemoryStream(bytes, false));
            var exif = file.Exif;
            Logger.Debug("MediaPicker", "{0} {1} bytes {2}x{3} {4}", path, bytes.Length, exif?.Width, exif?.Height, exif?.Orientation);
            return file;
        }
    }

    /// <summary>GPS: reports the position given by the --gps setting; unavailable without it.</summary>
    public class ConsoleGeolocator : IGeolocator
    {
        readonly ConsoleSettings settings;
        readonly ConsolePlatform phone;

        public ConsoleGeolocator(ConsoleSettings settings, ConsolePlatform phone)
        {
            this.settings = settings;
            this.phone = phone;
        }

        public bool IsGeolocationAvailable
        {
            get { return settings.Latitude != null && settings.Longitude != null; }
        }

        public bool IsGeolocationEnabled
        {
            get { return IsGeolocationAvailable; }
        }

        public bool IsListening { get; private set; }

        public event EventHandler<PositionEventArgs> PositionChanged;

        public void StartListening(uint minTime, double minDistance)
        {
            // Without both coordinates it returns at once and IsListening stays false, so no
            // position is reported.
            if (!IsGeolocationAvailable)
            {
                return;
            }
            IsListening = true;
            // The position is read from the settings at this call and reported once per
            // StartListening.
            var position = new Position { Latitude = settings.Latitude.Value, Longitude = settings.Longitude.Value };
            phone.Post(() =>
            {
                // A StopListening between this call and the posted action drops the report.
                if (IsListening)
                {
                    PositionChanged?.Invoke(this, new PositionEventArgs(position));
                }
            });
        }

        public void StopListening()
        {
            IsListening = false;
        }
    }
}
