/*
 * Supplies per-platform font family names and font sizes, then combines them into Font values.
 * FontFamily picks an iOS, Android or Windows Phone family name through Device.OnPlatform.
 * FontSize resolves named sizes either from the device or from a fixed table, and derives
 * in-between sizes as midpoints. Fonts builds Light and Thin at Medium size and offers extension
 * methods that resize an existing Font. Every property is recomputed on each read, so changing
 * FontSize.UseDeviceSize affects every later read.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    public static class FontFamily
    {
        public static string Condensed
        {
            get
            {
                return Device.OnPlatform (
                    iOS: "HelveticaNeue-CondensedBold",
                    Android: "sans-serif-condensed",
					WinPhone: "Arial Black"
                );
            }
        }
        
        public static string Light
        {
            get
            {
                return Device.OnPlatform (
                    iOS: "HelveticaNeue-Light",
                    Android: "sans-serif-light",
					WinPhone: "Arial Light"
                );
            }
        }

        public static string Thin
        {
            get
            {
                return Device.OnPlatform (
                    iOS: "HelveticaNeue-Thin",
                    Android: "sans-serif-thin",
					WinPhone: "Arial Thin"
                );
            }
        }
    }

    public static class Fonts
    {
        public static Font Light
        {
            get
            {
                return Font.OfSize (FontFamily.Light, FontSize.Medium);
            }
        }

        public static Font Thin
        {
            get
            {
                return Font.OfSize (FontFamily.Thin, FontSize.Medium);
            }
        }

        /// <summary>
        /// Resizes the font to the Small to Medium midpoint. MediumLarge and Medium below do the
        /// same with their own sizes.
        /// </summary>
        public static Font EntryCell(this Font font)
        {
            return font.WithSize (FontSize.SmallMedium);
        }

        public static Font MediumLarge(this Font font)
        {
            return font.WithSize (FontSize.MediumLarge);
        }

        public static Font Medium(this Font font)
        {
            return font.WithSize (FontSize.Medium);
        }

    }

    // Due to a bug in iOS (probably a Xamarin bug), we cannot set a named font size on an iOS label
    // We get around this by knowing the default sizes by platform and working out the sizes ourselves
    public static class FontSize
    {
        /// <summary>
        /// Shared switch read on every size lookup: true asks the device for a Label's named size,
        /// false uses the fixed table in Size.
        /// </summary>
        public static bool UseDeviceSize = true;
        private static double Size(NamedSize size)
        {
            if (UseDeviceSize)
            {
                return Device.GetNamedSize(size, typeof(Label));
            }

            // The fixed table gives Micro 14, Small 18 and Large 26. Medium and any other value,
            // such as Default, fall through to 22.
            switch (size)
            {
                case NamedSize.Micro: return 14;
                case NamedSize.Small: return 18;
                case NamedSize.Large: return 26;
                default: return 22;
            }
        }

        /// <summary>
        /// Returns the midpoint of two named sizes. With the fixed table, Small and Medium give 18
        /// + (22 - 18) * 0.5 = 20.
        /// </summary>
        private static double Between(NamedSize minSize, NamedSize maxSize)
        {
            var minFontSize = Size(minSize);
            var maxFontSize = Size(maxSize);
            return minFontSize + (maxFontSize - minFontSize) * 0.5;
        }

        public static double MicroSmall
        {
            get
            {
                return Between(NamedSize.Micro, NamedSize.Small);
            }
        }

        public static double Small
        {
            get
            {
                return Size(NamedSize.Small);
            }
        }

        public static double SmallMedium
        {
            get
            {
                return Between(NamedSize.Small, NamedSize.Medium);
            }
        }

        public static double Medium
        {
            get
            {
                return Size(NamedSize.Medium);
            }
        }

        public static double MediumLarge
        {
            get
            {
                return Between(NamedSize.Medium, NamedSize.Large);
            }
        }

        public static double Large
        {
            get
            {
                return Size(NamedSize.Large);
            }
        }

        /// <summary>
        /// Four points above Large, for example 30 with the fixed table's 26.
        /// </summary>
        public static double ExtraLarge
        {
            get
            {
                return Size(NamedSize.Large) + 4;
            }
        }
    }
}
