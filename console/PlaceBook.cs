using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Console;

namespace MimeTro.Console
{
    /// <summary>
    /// The geocoder's places, read from places.json (name, address, lat, lon): an address finds the places
    /// it names, a position finds the nearest place. Also shows maps and their pins on the console screen.
    /// </summary>
    public class PlaceBook : IGeocoderSource
    {
        public class Place
        {
            public string Name { get; set; }
            public string Address { get; set; }
            public double Lat { get; set; }
            public double Lon { get; set; }
        }

        public PlaceBook(string path)
        {
            Places = File.Exists(path) ? JsonConvert.DeserializeObject<List<Place>>(File.ReadAllText(path)) : new List<Place>();
        }

        public List<Place> Places { get; private set; }

        /// <summary>The places whose name or address the text contains (or whose address contains the text), best match first.</summary>
        public async Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            // A lookup answers later, as a real geocoder does.
            await Task.Yield();
            var text = (address ?? "").ToLowerInvariant();
            var found = Places
                .Select(p => new { p, score = Score(text, p) })
                .Where(x => x.score > 0)
                .OrderByDescending(x => x.score)
                .Select(x => new Position(x.p.Lat, x.p.Lon))
                .ToList();
            return found;
        }

        /// <summary>The address of the nearest place.</summary>
        public async Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
        {
            await Task.Yield();
            var nearest = Places.OrderBy(p => Distance.BetweenPositions(position, new Position(p.Lat, p.Lon)).Meters).FirstOrDefault();
            return nearest == null ? new string[0] : new[] { nearest.Address };
        }

        static int Score(string text, Place place)
        {
            if (text.Length == 0)
            {
                return 0;
            }
            var address = place.Address.ToLowerInvariant();
            if (text == address || address.Contains(text))
            {
                return 1000 + text.Length;
            }
            if (text.Contains(address))
            {
                return 500 + address.Length;
            }
            var name = place.Name.ToLowerInvariant();
            return text.Contains(name) ? name.Length : 0;
        }

        /// <summary>Shows a map as its region and pins; a pin is tapped like any other element.</summary>
        public void RegisterMapRenderer()
        {
            ScreenWriter.Register<Map>((map, screen, indent) =>
            {
                var region = map.VisibleRegion;
                screen.Line(indent, string.Format(CultureInfo.InvariantCulture, "[map around {0}, radius {1:0.#} km{2}]",
                    region.Center, region.Radius.Kilometers, map.IsShowingUser ? ", showing you" : ""), map);
                foreach (var pin in map.Pins.ToList())
                {
                    screen.Tap(map, indent + 2, "pin " + pin.Label + (string.IsNullOrEmpty(pin.Address) ? "" : ", " + pin.Address) + " at " + pin.Position, () => pin.SendTap());
                }
            });
        }
    }
}
