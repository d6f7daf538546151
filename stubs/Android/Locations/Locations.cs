// Stand-in for the Android platform (Android.Locations): the phone's position comes from BRAVODEX_LOCATION,
//   "latitude,longitude[,altitude_m[,countryCode[,postalCode]]]"   e.g. "51.5072,-0.1276,11,GB,WC2N"
// With it the "gps" provider is on and gives that fix; the Geocoder answers with its country/postal code (there is no
// network geocoder on this machine, so without a code it finds no address). Without the setting location is off.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.OS;

namespace Android.Locations
{
    public enum Accuracy { NoRequirement = 0, Fine = 1, Coarse = 2 }
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
    }

    public class Address : Java.Lang.Object
    {
        public Address(Java.Util.Locale locale) { }
        public string CountryCode { get; set; }
        public string PostalCode { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    /// <summary>The BRAVODEX_LOCATION setting, read when asked.</summary>
    internal static class PhonePosition
    {
        public static string[] Parts
        {
            get
            {
                string s = System.Environment.GetEnvironmentVariable("BRAVODEX_LOCATION");
                if (string.IsNullOrWhiteSpace(s)) return null;
                string[] p = s.Split(',');
                for (int i = 0; i < p.Length; i++) p[i] = p[i].Trim();
                if (p.Length < 2) throw new FormatException("BRAVODEX_LOCATION: latitude,longitude[,altitude[,countryCode[,postalCode]]]");
                return p;
            }
        }

        public static Location Fix(string provider)
        {
            string[] p = Parts;
            if (p == null) return null;
            return new Location(provider)
            {
                Latitude = double.Parse(p[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(p[1], CultureInfo.InvariantCulture),
                Altitude = p.Length > 2 && p[2].Length > 0 ? double.Parse(p[2], CultureInfo.InvariantCulture) : 0
            };
        }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        readonly List<ILocationListener> listeners = new List<ILocationListener>();

        internal LocationManager() { }

        public bool IsLocationEnabled => PhonePosition.Parts != null;

        public IList<string> GetProviders(Criteria criteria, bool enabledOnly)
        {
            var l = new List<string>();
            if (!enabledOnly || IsLocationEnabled) l.Add(GpsProvider);
            return l;
        }

        public Location GetLastKnownLocation(string provider) { return provider == GpsProvider ? PhonePosition.Fix(provider) : null; }

        /// <summary>The fix is reported once, through the UI queue, soon after the request (as a first GPS fix).</summary>
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            // minTimeMs and minDistanceM are ignored and the fix is sent once; Android keeps
            // sending updates, and it throws IllegalArgumentException for an unknown provider,
            // where this throws the base Java.Lang.Exception.
            if (provider != GpsProvider) throw new Java.Lang.Exception("provider doesn't exist: " + provider);
            lock (listeners) listeners.Add(listener);
            new Handler().Post(() =>
            {
                lock (listeners) if (!listeners.Contains(listener)) return;
                Location fix = PhonePosition.Fix(provider);
                if (fix != null) listener.OnLocationChanged(fix);
            });
        }

        public void RemoveUpdates(ILocationListener listener) { lock (listeners) listeners.Remove(listener); }
    }

    public class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context) { }

        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
        {
            var l = new List<Address>();
            string[] p = PhonePosition.Parts;
            // The latitude and longitude passed in are ignored, so every position gets the
            // setting's country and postal code, whereas Android's Geocoder looks up the
            // coordinates it is given.
            if (p != null && p.Length > 3 && p[3].Length > 0 && maxResults > 0)
                l.Add(new Address(Java.Util.Locale.Default) { CountryCode = p[3], PostalCode = p.Length > 4 ? p[4] : null });
            return l;
        }
    }
}
