// Stand-in for XLabs.Platform: the device's geolocation service.
using System;

namespace XLabs.Platform.Services.Geolocation
{
    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }

        bool IsListening { get; }

        event EventHandler<PositionEventArgs> PositionChanged;

        void StartListening(uint minTime, double minDistance);

        void StopListening();
    }

    /// <summary>
    /// Only latitude and longitude here; XLabs' Position also carries altitude, accuracy, heading,
    /// speed and a timestamp.
    /// </summary>
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; private set; }
    }
}
