// Stand-in for Xamarin.Forms.Maps: positions, distances, map spans, the map with its pins, and the geocoder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position p && Equals(p);
        public override int GetHashCode() => (Latitude, Longitude).GetHashCode();
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
        public override string ToString() => FormattableString.Invariant($"{Latitude:0.######}, {Longitude:0.######}");
    }

    /// <summary>
    /// Knows only meters and kilometers in this stub; Xamarin.Forms' Distance also has miles,
    /// FromMeters and FromMiles.
    /// </summary>
    public struct Distance : IEquatable<Distance>
    {
        const double MetersPerKilometer = 1000.0;

        public Distance(double meters) { Meters = meters; }

        public double Meters { get; }
        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);

        // The great-circle distance between two positions.
        public static Distance BetweenPositions(Position a, Position b)
        {
            double lat1 = Rad(a.Latitude), lat2 = Rad(b.Latitude), dLat = lat2 - lat1, dLon = Rad(b.Longitude - a.Longitude);
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return FromKilometers(2 * MapSpan.EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(h))));
        }

        static double Rad(double degrees) => degrees * Math.PI / 180;

        public bool Equals(Distance other) => Meters.Equals(other.Meters);
        public override bool Equals(object obj) => obj is Distance d && Equals(d);
        public override int GetHashCode() => Meters.GetHashCode();
    }

    public sealed class MapSpan
    {
        internal const double EarthRadiusKm = 6371;
        const double KmPerDegree = 2 * Math.PI * EarthRadiusKm / 360;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.993216059187306E-06), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.993216059187306E-06), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        // Half the smaller side of the span.
        public Distance Radius
        {
            get
            {
                double latKm = LatitudeDegrees * KmPerDegree;
                double lonKm = LongitudeDegrees * KmPerDegree * Math.Cos(Center.Latitude * Math.PI / 180);
                return Distance.FromKilometers(Math.Min(latKm, lonKm) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double lat = 2 * radius.Kilometers / KmPerDegree;
            double cos = Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, lat, lat / cos);
        }

        public override bool Equals(object obj)
            => obj is MapSpan s && Center == s.Center && LatitudeDegrees == s.LatitudeDegrees && LongitudeDegrees == s.LongitudeDegrees;
        public override int GetHashCode() => (Center, LatitudeDegrees, LongitudeDegrees).GetHashCode();
        public static bool operator ==(MapSpan left, MapSpan right) => Equals(left, right);
        public static bool operator !=(MapSpan left, MapSpan right) => !Equals(left, right);
    }

    /// <summary>
    /// Only Generic exists here; Xamarin.Forms also defines Place, SavedPin and SearchResult.
    /// </summary>
    public enum PinType { Generic = 0 }

    public sealed class Pin : BindableObject
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.Create("Type", typeof(PinType), typeof(Pin), PinType.Generic);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create("Position", typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create("Address", typeof(string), typeof(Pin), null);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create("Label", typeof(string), typeof(Pin), null);

        public PinType Type { get => (PinType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        public event EventHandler Clicked;

        // A tap on the pin (the console platform calls it); true when someone listened.
        public bool SendTap()
        {
            var handler = Clicked;
            handler?.Invoke(this, EventArgs.Empty);
            return handler != null;
        }

        public override bool Equals(object obj)
            => ReferenceEquals(this, obj) || obj is Pin p && Type == p.Type && Position == p.Position && Label == p.Label && Address == p.Address;
        public override int GetHashCode() => (Type, Position, Label, Address).GetHashCode();
        public static bool operator ==(Pin left, Pin right) => Equals(left, right);
        public static bool operator !=(Pin left, Pin right) => !Equals(left, right);
        public override string ToString() => $"{Label} ({Address}) at {Position}";
    }

    /// <summary>
    /// Has no MapType in this stub, unlike Xamarin.Forms' Map, which switches between street,
    /// satellite and hybrid views.
    /// </summary>
    public class Map : View, IEnumerable<Pin>
    {
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create("IsShowingUser", typeof(bool), typeof(Map), false);
        public static readonly BindableProperty HasScrollEnabledProperty = BindableProperty.Create("HasScrollEnabled", typeof(bool), typeof(Map), true);
        public static readonly BindableProperty HasZoomEnabledProperty = BindableProperty.Create("HasZoomEnabled", typeof(bool), typeof(Map), true);

        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();
        MapSpan visibleRegion;

        public Map(MapSpan region)
        {
            // VisibleRegion starts as the given region in this stub; in Xamarin.Forms that region
            // only seeds the first move, and VisibleRegion stays null until the platform renderer
            // reports one.
            visibleRegion = region ?? throw new ArgumentNullException(nameof(region));
            VerticalOptions = HorizontalOptions = LayoutOptions.FillAndExpand;
            pins.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null && e.NewItems.Cast<Pin>().Any(p => p.Label == null))
                    throw new ArgumentException("Pin must have a Label to be added to a map");
                OnPropertyChanged(nameof(Pins));
            };
        }

        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }
        public bool HasScrollEnabled { get => (bool)GetValue(HasScrollEnabledProperty); set => SetValue(HasScrollEnabledProperty, value); }
        public bool HasZoomEnabled { get => (bool)GetValue(HasZoomEnabledProperty); set => SetValue(HasZoomEnabledProperty, value); }

        public IList<Pin> Pins => pins;

        // With no renderer to report it, the visible region is the region last moved to.
        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            internal set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (visibleRegion == value) return;
                visibleRegion = value;
                OnPropertyChanged();
            }
        }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
        }

        public IEnumerator<Pin> GetEnumerator() => pins.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Where the geocoder looks places up; the console platform supplies one that reads a data file.
    public interface IGeocoderSource
    {
        Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address);
        Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position);
    }

    public class Geocoder
    {
        // The place source used by every geocoder; with none set, lookups find nothing.
        public static IGeocoderSource Source { get; set; }

        /// <summary>
        /// Both lookups here give an empty sequence when Source is unset, whereas Xamarin.Forms'
        /// Geocoder throws InvalidOperationException when Xamarin.FormsMaps.Init was never called.
        /// </summary>
        public async Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            if (address == null) throw new ArgumentNullException(nameof(address));
            var source = Source;
            return source == null ? Enumerable.Empty<Position>() : await source.GetPositionsForAddressAsync(address) ?? Enumerable.Empty<Position>();
        }

        public async Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
        {
            var source = Source;
            return source == null ? Enumerable.Empty<string>() : await source.GetAddressesForPositionAsync(position) ?? Enumerable.Empty<string>();
        }
    }
}
