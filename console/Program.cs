/*
 * Parses the settings and, on any parse error, prints the message and usage to standard error and
 * exits with 2; otherwise it prints a banner, launches the phone on the standard streams, runs it
 * until Run returns, disposes it and exits with 0.
 */
using System;

namespace MimeTro.Console
{
    /// <summary>
    /// Starts MimeTro on this machine: the console stands for the phone.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            ConsoleSettings settings;
            try
            {
                settings = ConsoleSettings.Parse(args);
            }
            catch (Exception e)
            {
                System.Console.Error.WriteLine(e.Message);
                System.Console.Error.WriteLine(ConsoleSettings.Usage);
                return 2;
            }

            System.Console.WriteLine("MimeTro on {0} {1}x{2}, backend {3}, data in {4} ('help' lists the commands)",
                settings.Platform, settings.ScreenWidth, settings.ScreenHeight, settings.Api, settings.DataFolder);
            using (var phone = Startup.Launch(settings, System.Console.Out))
            {
                phone.Run(System.Console.In);
            }
            return 0;
        }
    }
}
