// Plain stand-in for the H3 library's LatLng type (pocketken.H3), written for this
// project because NuGet does not serve that package here. Not the real library; own code.
// A point on the sphere; Latitude and Longitude are in radians, the *Degrees properties
// give the same values in degrees.
using System;

namespace H3.Model
{
    /// <summary>A latitude/longitude pair in radians.</summary>
    public readonly struct LatLng
    {
        /// <summary>Creates a point from latitude and longitude in radians.</summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>Latitude in radians.</summary>
        public double Latitude { get; }

        /// <summary>Longitude in radians.</summary>
        public double Longitude { get; }

        /// <summary>Latitude in degrees.</summary>
        public double LatitudeDegrees => Latitude * 180.0 / Math.PI;

        /// <summary>Longitude in degrees.</summary>
        public double LongitudeDegrees => Longitude * 180.0 / Math.PI;
    }
}
