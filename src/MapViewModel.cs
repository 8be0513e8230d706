/*
 * View model for the map screen. When the view appears, it geocodes a selected place that has an
 * address but no coordinates and sends it through MessagingCenter as a pin. If geolocation is
 * enabled, it then listens for device position updates. Each update is broadcast at once,
 * reverse-geocoded to an address and stored in AppSettings.Location. Listening starts in
 * OnViewAppearing and stops, with the handler removed, in OnViewDisappearing. GeoPosition carries
 * a label, an address and optional coordinates, and treats an exact zero as no value.
 */
using System;
using System.Threading.Tasks;
using XLabs.Platform.Services.Geolocation;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Linq;
using Position = Xamarin.Forms.Maps.Position;

namespace MimeTro.Core
{
    public class MapViewModel : BaseViewModel
    {
        readonly ILogger logger;
        readonly IGeolocator geolocator;

        public MapViewModel(IGeolocator geolocator)
        {
            logger = Logger.Create(GetType().Name);
            this.geolocator = geolocator;
        }

        public GeoPosition Selected { get; private set; }

        public void Configure(GeoPosition position)
        {
            Selected = position;
        }

        /// <summary>
        /// async void, so exceptions are caught here rather than reaching the caller. Nothing past
        /// logging happens unless geolocation is available.
        /// </summary>
        public override async void OnViewAppearing()
        {
            base.OnViewAppearing();
            try
            {
                logger.Debug("OnViewAppearing... IsGeolocationEnabled={0} IsGeolocationAvailable={1}",
                    geolocator.IsGeolocationEnabled, geolocator.IsGeolocationAvailable);

                if (geolocator.IsGeolocationAvailable)
                {
                    if (Selected != null && !Selected.HasPosition)
                    {
                        // Only a place lacking coordinates is geocoded, and Selected is replaced
                        // with the result. A pin is sent only if the geocoding produced a
                        // position.
                        Selected = await UpdatePositionFromAddressAsync(Selected.Label, Selected.Address);
                        if(Selected.HasPosition)
                        {
                            MessagingCenter.Send(Selected, "geolocator.pin");
                            logger.Debug("OnViewAppearing... Selected Label={0} Address={1}", Selected.Label, Selected.Address);
                            logger.Debug("OnViewAppearing... Selected Latitude={0} Longitude={1}", Selected.Latitude, Selected.Longitude);
                        }
                    }
                    if(geolocator.IsGeolocationEnabled)
                    {
                        if (!geolocator.IsListening)
                        {
                            // Both thresholds are passed as 5000, one for minTime and one for
                            // minDistance.
                            geolocator.StartListening(minTime: 5000, minDistance: 5000);
                        }
                        // Each appearance adds one subscription and each disappearance removes
                        // one, so the two calls must stay paired to avoid repeated updates.
                        geolocator.PositionChanged += Geolocator_PositionChanged;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("{0} {1}", e.Message, e.StackTrace);
            }
        }

        public override void OnViewDisappearing()
        {
            logger.Debug("OnViewDisappearing...");
            // Stops listening whether or not listening was started on this appearance.
            geolocator.StopListening();
            geolocator.PositionChanged -= Geolocator_PositionChanged;

            base.OnViewDisappearing();
        }

        async Task<GeoPosition> UpdatePositionFromAddressAsync(string label, string address)
        {
            var geocoder = new Geocoder();
            logger.Debug("UpdatePositionFromAddressAsync {0} {1}", label, address);
            // If the geocoder returns an empty list, FirstOrDefault yields a default Position with
            // both coordinates zero. GeoPosition stores zero as null, so HasPosition ends up
            // false.
            var pinPositions = await geocoder.GetPositionsForAddressAsync(address);
            if (pinPositions != null)
            {
                var pinPosition = pinPositions.FirstOrDefault();
                return new GeoPosition(label, address, pinPosition.Latitude, pinPosition.Longitude);
            }
            // A null result keeps the label and address without coordinates.
            return new GeoPosition(label, address);
        }

        async void Geolocator_PositionChanged(object sender, PositionEventArgs e)
        {
            // Listeners receive this same object before its Address is set, and the address is
            // assigned to it afterwards.
            var position = new GeoPosition("Current Location", null, e.Position.Latitude, e.Position.Longitude);
            logger.Debug("Geolocator_PositionChanged... Latitude={0} Longitude={1}", position.Latitude, position.Longitude);
            MessagingCenter.Send(position, "geolocator.position");
            try
            {
                position.Address = await GetAddressForPositionAsync(position);
            }
            catch (Exception ex)
            {
                logger.Error("{0} {1}", ex.Message, ex.StackTrace);
            }
            logger.Debug("Geolocator_PositionChanged... Address={0}", position.Address);
            // Saved even when the address lookup failed, in which case Address stays null.
            AppSettings.Location = position;
        }

        static async Task<string> GetAddressForPositionAsync(GeoPosition position)
        {
            var geocoder = new Geocoder();
            var address = await geocoder.GetAddressesForPositionAsync(position.ToMapsPosition());
            if (address != null)
            {
                // Takes the first address, trims it and joins its lines with commas, so "A\nB"
                // becomes "A,B". An empty list gives null.
                return address.FirstOrDefault()?.Trim().Replace("\n", ",");
            }
            return null;
        }
    }

    public class GeoPosition
    {
        public GeoPosition(string label, string address)
        {
            Label = label;
            Address = address;
        }

        public GeoPosition(string label, string address, double latitude, double longitude)
        {
            Label = label;
            Address = address;
            // An exact zero is left as null, so a coordinate of 0 counts as missing. NaN fails
            // both comparisons and also stays null.
            if (latitude < 0 || latitude > 0) Latitude = latitude;
            if (longitude < 0 || longitude > 0) Longitude = longitude;
        }

        public string Label { get; set; }
        public string Address { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }

        public bool HasPosition
        {
            get { return Latitude != null && Longitude != null;  }
        }

        public Position ToMapsPosition()
        {
            // Missing coordinates become 0, the reverse of the constructor's mapping.
            var latitude = Latitude != null ? Latitude.Value : 0;
            var longitude = Longitude != null ? Longitude.Value : 0;
            return new Position(latitude, longitude);
        }
    }
}
