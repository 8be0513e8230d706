/*
 * Formats each log line as local time with milliseconds, level, tag and message and passes it to
 * Trace.WriteLine. Create returns an ILogger that fixes the tag, while the static methods take the
 * tag per call.
 */
using System;
using System.Diagnostics;

namespace MimeTro.Core
{
    /// <summary>
    /// Writes tagged log lines ("LEVEL [tag] message") through System.Diagnostics.Trace,
    /// so the start decides where they go by adding trace listeners.
    /// </summary>
    public static class Logger
    {
        public static ILogger Create(string tag)
        {
            return new TraceLogger { Tag = tag };
        }

        public static void Debug(string tag, string format, params object[] args)
        {
            Write("DEBUG", tag, format, args);
        }

        public static void Error(string tag, string format, params object[] args)
        {
            Write("ERROR", tag, format, args);
        }

        static void Write(string level, string tag, string format, object[] args)
        {
            // A null format logs an empty message; arguments are applied only when there are some,
            // so a format with braces and no arguments prints as is.
            string message = format ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(message, args);
                }
                catch (FormatException)
                {
                    // A bad format, such as {2} with one argument, falls back to the raw format
                    // followed by the arguments joined by spaces: "{2} failed" with 5 gives "{2}
                    // failed 5".
                    message = message + " " + string.Join(" ", args);
                }
            }
            Trace.WriteLine(string.Format("{0:HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, level, tag, message));
        }

        class TraceLogger : ILogger
        {
            public string Tag { get; set; }

            public void Debug(string format, params object[] args)
            {
                Write("DEBUG", Tag, format, args);
            }

            public void Error(string format, params object[] args)
            {
                Write("ERROR", Tag, format, args);
            }
        }
    }
}
