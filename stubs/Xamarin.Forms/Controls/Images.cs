// Stand-in for Xamarin.Forms: images and image sources (file, stream, uri).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public enum Aspect { AspectFit = 0, AspectFill = 1, Fill = 2 }

    public abstract class ImageSource : Element
    {
        protected ImageSource() { }

        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        public static ImageSource FromStream(Func<Stream> stream)
            => new StreamImageSource { Stream = token => Task.Run(stream, token) };

        public static ImageSource FromUri(Uri uri)
        {
            if (!uri.IsAbsoluteUri) throw new ArgumentException("uri is relative");
            return new UriImageSource { Uri = uri };
        }

        // An absolute non-file address makes a UriImageSource, anything else a file name.
        public static implicit operator ImageSource(string source)
            => source == null ? null
                : Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create("File", typeof(string), typeof(FileImageSource), null);

        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }

        public static implicit operator FileImageSource(string file) => file == null ? null : (FileImageSource)FromFile(file);

        public override string ToString() => File;
    }

    public class StreamImageSource : ImageSource
    {
        public static readonly BindableProperty StreamProperty = BindableProperty.Create("Stream", typeof(Func<CancellationToken, Task<Stream>>), typeof(StreamImageSource), null);

        public virtual Func<CancellationToken, Task<Stream>> Stream
        {
            get => (Func<CancellationToken, Task<Stream>>)GetValue(StreamProperty);
            set => SetValue(StreamProperty, value);
        }

        public override string ToString() => "(stream)";
    }

    /// <summary>
    /// This UriImageSource only holds the address and never fetches it; in Xamarin.Forms it also
    /// has CachingEnabled and CacheValidity and downloads the image when it is loaded.
    /// </summary>
    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(Uri), typeof(UriImageSource), null,
            validateValue: (b, v) => v == null || ((Uri)v).IsAbsoluteUri);

        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }

        public override string ToString() => Uri?.ToString();
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image), null);
        public static readonly BindableProperty AspectProperty = BindableProperty.Create("Aspect", typeof(Aspect), typeof(Image), Aspect.AspectFit);

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }
}
