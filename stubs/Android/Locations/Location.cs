// Stand-in for the host: Android.Locations (a fix with the real distance between fixes, the location manager); not part of the app.
using System;
using System.Globalization;
using Android.Stub;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        double altitude;

        public Location(string provider) { Provider = provider; }
        public Location(Location other)
        {
            Provider = other.Provider;
            Latitude = other.Latitude; Longitude = other.Longitude;
            altitude = other.altitude; HasAltitude = other.HasAltitude;
            Accuracy = other.Accuracy; Speed = other.Speed; Bearing = other.Bearing; Time = other.Time;
        }

        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get => altitude; set { altitude = value; HasAltitude = true; } }
        public bool HasAltitude { get; private set; }
        public float Accuracy { get; set; }
        public float Speed { get; set; }
        public float Bearing { get; set; }
        /// <summary>UTC time of the fix in milliseconds since 1970.</summary>
        public long Time { get; set; }

        /// <summary>Distance in metres on the WGS84 ellipsoid (Vincenty's inverse formula, as Android computes it).</summary>
        public float DistanceTo(Location dest) => (float)Distance(Latitude, Longitude, dest.Latitude, dest.Longitude);

        static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            const double a = 6378137.0, b = 6356752.3142, f = (a - b) / a;
            const double aSqMinusBSqOverBSq = (a * a - b * b) / (b * b);
            double rad = Math.PI / 180.0;
            lat1 *= rad; lat2 *= rad; lon1 *= rad; lon2 *= rad;

            double L = lon2 - lon1;
            double U1 = Math.Atan((1.0 - f) * Math.Tan(lat1));
            double U2 = Math.Atan((1.0 - f) * Math.Tan(lat2));
            double cosU1 = Math.Cos(U1), cosU2 = Math.Cos(U2), sinU1 = Math.Sin(U1), sinU2 = Math.Sin(U2);
            double cosU1cosU2 = cosU1 * cosU2, sinU1sinU2 = sinU1 * sinU2;

            double A = 0, sigma = 0, deltaSigma = 0, lambda = L;
            for (int iter = 0; iter < 20; iter++)
            {
                double lambdaOrig = lambda;
                double cosLambda = Math.Cos(lambda), sinLambda = Math.Sin(lambda);
                double t1 = cosU2 * sinLambda;
                double t2 = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
                double sinSigma = Math.Sqrt(t1 * t1 + t2 * t2);
                double cosSigma = sinU1sinU2 + cosU1cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                double sinAlpha = sinSigma == 0 ? 0.0 : cosU1cosU2 * sinLambda / sinSigma;
                double cosSqAlpha = 1.0 - sinAlpha * sinAlpha;
                double cos2SM = cosSqAlpha == 0 ? 0.0 : cosSigma - 2.0 * sinU1sinU2 / cosSqAlpha;

                double uSquared = cosSqAlpha * aSqMinusBSqOverBSq;
                A = 1 + (uSquared / 16384.0) * (4096.0 + uSquared * (-768 + uSquared * (320.0 - 175.0 * uSquared)));
                double B = (uSquared / 1024.0) * (256.0 + uSquared * (-128.0 + uSquared * (74.0 - 47.0 * uSquared)));
                double C = (f / 16.0) * cosSqAlpha * (4.0 + f * (4.0 - 3.0 * cosSqAlpha));
                double cos2SMSq = cos2SM * cos2SM;
                deltaSigma = B * sinSigma * (cos2SM + (B / 4.0) * (cosSigma * (-1.0 + 2.0 * cos2SMSq)
                    - (B / 6.0) * cos2SM * (-3.0 + 4.0 * sinSigma * sinSigma) * (-3.0 + 4.0 * cos2SMSq)));
                lambda = L + (1.0 - C) * f * sinAlpha * (sigma + C * sinSigma * (cos2SM + C * cosSigma * (-1.0 + 2.0 * cos2SM * cos2SM)));

                if (Math.Abs((lambda - lambdaOrig) / lambda) < 1.0e-12) break;
            }
            return b * A * (sigma - deltaSigma);
        }

        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "Location[" + Provider + " " + Latitude.ToString("0.000000", c) + "," + Longitude.ToString("0.000000", c)
                + " hAcc=" + Accuracy.ToString(c) + " t=" + Time.ToString(c)
                + (HasAltitude ? " alt=" + Altitude.ToString(c) : "") + " vel=" + Speed.ToString(c) + " bear=" + Bearing.ToString(c) + "]";
        }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string FusedProvider = "fused";
        internal static readonly LocationManager Instance = new LocationManager();

        /// <summary>
        /// All three providers follow one location switch here, and any other name gives false;
        /// Android can enable gps and network separately.
        /// </summary>
        public bool IsProviderEnabled(string provider) =>
            Device.LocationEnabled && (provider == GpsProvider || provider == NetworkProvider || provider == FusedProvider);
    }
}
