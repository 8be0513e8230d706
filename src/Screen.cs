using XLabs.Ioc;

namespace MimeTro.Core
{
    /// <summary>
    /// Screen measures of the device, read from the platform's IScreenService.
    /// </summary>
    public static class Screen
    {
        static IScreenService Service
        {
            get { return Resolver.Resolve<IScreenService>(); }
        }

        public static double Width
        {
            get { return Service.Width; }
        }

        public static bool IsPlusSize
        {
            get { return Service.IsPlusSize; }
        }
    }
}
