/*
 * Shows a map and updates it from MessagingCenter messages carrying GeoPosition items while the
 * page is visible. A "geolocator.pin" message adds a tappable pin and zooms in if the view is
 * wide. A "geolocator.position" message recenters only when there are no pins and no saved
 * location. Both subscriptions are made in OnAppearing and removed in OnDisappearing, so messages
 * sent while the page is hidden are not received.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace MimeTro.Core
{
    public class MapPage : BaseView<MapViewModel>
    {
        private readonly Map map;

        public override string ID { get { return "map"; } }

        public MapPage()
        {
            Title = "Map";
            // Distance is in meters, so the default view has a 2,500 km radius; a saved location
            // replaces it with a 30 km radius.
            var center = MapSpan.FromCenterAndRadius(
                new Position(-27.9210555, 133.247866),
                new Distance(2500000));

            var geo = AppSettings.Location;

            if (geo.HasPosition)
            {
                center = MapSpan.FromCenterAndRadius(
                    geo.ToMapsPosition(),
                    new Distance(30000));
            }

            map = new Map(center)
            {
                IsShowingUser = true,
                HasZoomEnabled = true,
                HasScrollEnabled = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var mainLayout = new StackLayout()
            {
                Children = { map }
            };

            Content = mainLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<GeoPosition>(this, "geolocator.pin", item =>
            {
                var pin = new Pin
                {
                    Label = item.Label,
                    Address = item.Address,
                    Position = item.ToMapsPosition()
                };

                pin.Clicked += Pin_Clicked;

                map.Pins.Add(pin);

                // VisibleRegion can be null before the map has a region. The map only moves when
                // the view is null or wider than 30 km, so a closer zoom is kept: at 50 km it
                // jumps to 30 km around the pin, and at 10 km it stays.
                if (map.VisibleRegion == null || map.VisibleRegion.Radius.Kilometers > 30)
                {
                    var center = MapSpan.FromCenterAndRadius(
                        item.ToMapsPosition(),
                        new Distance(30000));

                    map.MoveToRegion(center);
                }
            });

            MessagingCenter.Subscribe<GeoPosition>(this, "geolocator.position", item =>
            {
                // Pins or a saved location take priority, so a position update never pulls the
                // view away from them.
                if (map.Pins.Any() || AppSettings.Location.HasPosition)
                    return;

                var center = MapSpan.FromCenterAndRadius(
                    item.ToMapsPosition(),
                    new Distance(30000));

                map.MoveToRegion(center);
            });
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<GeoPosition>(this, "geolocator.pin");
            MessagingCenter.Unsubscribe<GeoPosition>(this, "geolocator.position");
            base.OnDisappearing();
        }

        private void Pin_Clicked(object sender, EventArgs e)
        {
            App.Instance.Analytics.TrackEvent("map", "pin");

            var pin = (Pin)sender;
            if (pin != null)
            {
                // The 50 km radius frames the tapped pin more widely than the 30 km zoom used when
                // pins arrive.
                map.MoveToRegion(
                    MapSpan.FromCenterAndRadius(
                        pin.Position,
                        new Distance(50000)));
            }
        }
    }
}
