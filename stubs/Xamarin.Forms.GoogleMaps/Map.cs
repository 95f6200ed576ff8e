// Stand-in for Xamarin.Forms.GoogleMaps, which no registry serves here. Nothing draws the map:
// it keeps its region and pins, and ToString lists them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType
    {
        /// <summary>
        /// Only Street of the library's map types.
        /// </summary>
        Street
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(
            nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>The region of the last MoveToRegion; null before the first.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan region)
        {
            VisibleRegion = region ?? throw new ArgumentNullException(nameof(region));
            OnPropertyChanged(nameof(VisibleRegion));
        }

        /// <summary>The region (center, radius in km) and one line per pin: label, position, address.</summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            if (VisibleRegion == null)
            {
                text.Append("Mapa: sin región");
            }
            else
            {
                text.Append(string.Format(CultureInfo.InvariantCulture, "Mapa: centro ({0}), radio {1} km",
                    VisibleRegion.Center, VisibleRegion.Radius.Kilometers));
            }
            foreach (var pin in Pins)
            {
                text.Append(string.Format(CultureInfo.InvariantCulture, "\n  {0} ({1}) {2}",
                    pin.Label, pin.Position, pin.Address));
            }
            return text.ToString();
        }
    }

    public class Pin
    {
        public string Label { get; set; }

        public Position Position { get; set; }

        public string Address { get; set; }

        public BitmapDescriptor Icon { get; set; }
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", Latitude, Longitude);
        }
    }

    public struct Distance
    {
        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / 1000;

        /// <summary>
        /// Only kilometres can be given; the library also offers other units, such as meters and
        /// miles.
        /// </summary>
        public static Distance FromKilometers(double kilometers)
        {
            return new Distance(kilometers * 1000);
        }
    }

    public class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }

    /// <summary>A pin icon: the image bytes as read, and their id.</summary>
    public class BitmapDescriptor
    {
        internal BitmapDescriptor(string id, byte[] bytes)
        {
            Id = id;
            Bytes = bytes;
        }

        public string Id { get; }

        public byte[] Bytes { get; }
    }

    public static class BitmapDescriptorFactory
    {
        /// <summary>
        /// Reads the whole stream into Bytes at once; nothing decodes it as an image.
        /// </summary>
        public static BitmapDescriptor FromStream(Stream stream, string id)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return new BitmapDescriptor(id, copy.ToArray());
            }
        }
    }
}
