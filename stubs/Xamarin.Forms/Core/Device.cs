// Stand-in for Xamarin.Forms: Device (platform, main thread, named sizes, opening addresses).
using System;
using System.Threading;

namespace Xamarin.Forms
{
    public enum TargetPlatform { Other = 0, iOS = 1, Android = 2, WinPhone = 3, Windows = 4 }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string WinPhone = "WinPhone";
        public const string Windows = "Windows";

        // The platform the app runs as; the start of the app names it.
        public static string RuntimePlatform { get; set; } = Android;

        public static TargetPlatform OS
        {
            get
            {
                switch (RuntimePlatform)
                {
                    case iOS: return TargetPlatform.iOS;
                    case Android: return TargetPlatform.Android;
                    case WinPhone: return TargetPlatform.WinPhone;
                    case Windows: return TargetPlatform.Windows;
                    default: return TargetPlatform.Other;
                }
            }
        }

        // The size pages are laid out with until the platform lays them out itself.
        public static Size ScreenSize { get; set; } = new Size(360, 640);

        // Where Device.OpenUri hands an address; by default it is written to the console.
        public static Action<Uri> OpenUriHandler { get; set; } = uri => Console.Out.WriteLine("Open URI: " + uri);

        // The context of the UI thread; BeginInvokeOnMainThread posts to it (and runs inline when none is set).
        public static SynchronizationContext MainThreadContext { get; set; }

        public static bool IsInvokeRequired => MainThreadContext != null && SynchronizationContext.Current != MainThreadContext;

        public static void OpenUri(Uri uri) => OpenUriHandler?.Invoke(uri);

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var context = MainThreadContext;
            if (context == null) action();
            else context.Post(_ => action(), null);
        }

        public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
        {
            switch (OS)
            {
                case TargetPlatform.Android: return Android;
                case TargetPlatform.WinPhone:
                case TargetPlatform.Windows: return WinPhone;
                default: return iOS;
            }
        }

        public static void OnPlatform(Action iOS = null, Action Android = null, Action WinPhone = null, Action Default = null)
        {
            Action action;
            switch (OS)
            {
                case TargetPlatform.iOS: action = iOS; break;
                case TargetPlatform.Android: action = Android; break;
                case TargetPlatform.WinPhone:
                case TargetPlatform.Windows: action = WinPhone; break;
                default: action = null; break;
            }
            (action ?? Default)?.Invoke();
        }

        public static double GetNamedSize(NamedSize size, Type targetElementType) => GetNamedSize(size, targetElementType, false);

        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }
    }
}
