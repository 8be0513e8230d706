/*
 * Builds the console phone's settings in one pass. Parse starts from the property defaults, then
 * lays any MIMETRO_* environment variables over them, then each command-line option, so an option
 * beats its variable. Both sources go through Apply, which parses one named value and keeps the
 * current one when the value is blank. LogFile and CacheFolder are derived from DataFolder on
 * every read, so moving DataFolder moves both.
 */
using System;
using System.Globalization;
using System.IO;

namespace MimeTro.Console
{
    /// <summary>
    /// What the phone the console stands for is like: backend address, data folder, GPS position,
    /// screen size and platform. Read from the command line, else from MIMETRO_* environment variables.
    /// </summary>
    public class ConsoleSettings
    {
        public Uri Api { get; set; } = new Uri("http://127.0.0.1:5080");

        /// <summary>Folder of the settings file, the cache and the log.</summary>
        public string DataFolder { get; set; } = Path.GetFullPath(".mimetro-data");

        /// <summary>
        /// Stays null until a gps value is applied, which sets it together with Longitude;
        /// ConsoleGeolocator reports no GPS while either is null.
        /// </summary>
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public double ScreenWidth { get; set; } = 375;

        public double ScreenHeight { get; set; } = 667;

        /// <summary>"Android" or "iOS".</summary>
        public string Platform { get; set; } = "iOS";

        public string LogFile
        {
            get { return Path.Combine(DataFolder, "mimetro.log"); }
        }

        public string CacheFolder
        {
            get { return Path.Combine(DataFolder, "cache"); }
        }

        public static string Usage
        {
            get
            {
                return "MimeTro.Console [--api http://127.0.0.1:5080] [--data ./.mimetro-data] [--gps lat,lon] [--screen 375x667] [--platform iOS|Android]\n"
                     + "(or MIMETRO_API, MIMETRO_DATA, MIMETRO_GPS, MIMETRO_SCREEN, MIMETRO_PLATFORM)";
            }
        }

        public static ConsoleSettings Parse(string[] args)
        {
            var s = new ConsoleSettings();
            s.Apply("api", Environment.GetEnvironmentVariable("MIMETRO_API"));
            s.Apply("data", Environment.GetEnvironmentVariable("MIMETRO_DATA"));
            s.Apply("gps", Environment.GetEnvironmentVariable("MIMETRO_GPS"));
            s.Apply("screen", Environment.GetEnvironmentVariable("MIMETRO_SCREEN"));
            s.Apply("platform", Environment.GetEnvironmentVariable("MIMETRO_PLATFORM"));
            // An option is a name after any number of dashes, with its value either after '=' or
            // as the next argument: ["--screen", "414x896"] and ["--screen=414x896"] both set 414
            // by 896.
            for (int i = 0; i < args.Length; i++)
            {
                var name = args[i].TrimStart('-');
                var eq = name.IndexOf('=');
                string value;
                if (eq >= 0)
                {
                    value = name.Substring(eq + 1);
                    name = name.Substring(0, eq);
                }
                else
                {
                    if (i + 1 >= args.Length)
                    {
                        throw new ArgumentException("--" + name + " needs a value");
                    }
                    value = args[++i];
                }
                // The name is lowercased, so --API works as --api; format errors thrown inside
                // Apply reach the caller.
                if (!s.Apply(name.ToLowerInvariant(), value))
                {
                    throw new ArgumentException("Unknown setting --" + name);
                }
            }
            return s;
        }

        bool Apply(string name, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return true;
            }
            var inv = CultureInfo.InvariantCulture;
            switch (name)
            {
                case "api":
                    Api = new Uri(value.Contains("://") ? value : "http://" + value);
                    return true;
                case "data":
                    DataFolder = Path.GetFullPath(value);
                    return true;
                case "gps":
                    // The invariant culture fixes '.' as the decimal point, leaving ',' to split
                    // the pair: "10.5,20.25" gives latitude 10.5 and longitude 20.25.
                    var ll = value.Split(',');
                    Latitude = double.Parse(ll[0], inv);
                    Longitude = double.Parse(ll[1], inv);
                    return true;
                case "screen":
                    // Lowercasing first lets "414X896" work as well, giving width 414 and height
                    // 896.
                    var wh = value.ToLowerInvariant().Split('x');
                    ScreenWidth = double.Parse(wh[0], inv);
                    ScreenHeight = double.Parse(wh[1], inv);
                    return true;
                case "platform":
                    // Any value other than android, in any letter case, becomes iOS.
                    Platform = value.Equals("android", StringComparison.OrdinalIgnoreCase) ? "Android" : "iOS";
                    return true;
            }
            return false;
        }
    }
}
