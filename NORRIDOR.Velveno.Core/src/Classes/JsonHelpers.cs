/*
 * Reads optional values out of loosely typed JSON objects by property name, ignoring case, and
 * returns false or null instead of throwing when the token is not an object or the property is
 * absent. All three readers go through GetProperty to find the value. Numbers come either from
 * numeric tokens or from invariant-culture text. Timestamps accept Unix seconds, Unix milliseconds
 * or date strings, and every result is converted to UTC.
 */
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace NORRIDOR.Velveno.Core.Classes
{
    internal static class JsonHelpers
    {
        /// <summary>
        /// Any property whose name matches under ordinal case-insensitive comparison counts; arrays
        /// and plain values give false.
        /// </summary>
        public static bool HasPropertyIgnoreCase(JToken token, string propertyName)
        {
            if (!(token is JObject obj))
            {
                return false;
            }

            return obj.Properties().Any(p =>
                p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
        }

        public static bool TryGetDouble(JToken token, string propertyName, out double value)
        {
            // The out value stays 0 when the property is absent, and a failed text parse below
            // also leaves it 0.
            value = 0;

            var p = GetProperty(token, propertyName);
            if (p == null)
            {
                return false;
            }

            if (p.Type == JTokenType.Float || p.Type == JTokenType.Integer)
            {
                value = p.Value<double>();
                return true;
            }

            // Text such as "12.5" parses here, while "12,5" fails because the invariant culture
            // uses a dot as the decimal separator.
            return double.TryParse(p.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static string TryGetString(JToken token, string propertyName)
        {
            var p = GetProperty(token, propertyName);
            if (p == null)
            {
                return null;
            }

            // Non-string tokens come back in their text form, so a number still yields a non-null
            // string.
            return p.ToString();
        }

        public static DateTimeOffset? TryGetDateTime(JToken token, string propertyName)
        {
            var p = GetProperty(token, propertyName);
            if (p == null)
            {
                return null;
            }

            // Try numeric epoch first
            if (p.Type == JTokenType.Float || p.Type == JTokenType.Integer)
            {
                if (double.TryParse(p.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var epoch))
                {
                    return UnixSecondsOrMillisecondsToUtc(epoch);
                }
            }

            if (double.TryParse(p.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var epoch2))
            {
                return UnixSecondsOrMillisecondsToUtc(epoch2);
            }

            // A string without an offset is read as UTC, and one with an offset is shifted to UTC.
            if (DateTimeOffset.TryParse(p.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var dt))
            {
                return dt.ToUniversalTime();
            }

            return null;
        }

        private static JToken GetProperty(JToken token, string propertyName)
        {
            if (!(token is JObject obj))
            {
                return null;
            }

            // When several property names differ only in case, only the first one in the object is
            // used.
            var p = obj.Properties().FirstOrDefault(x =>
                x.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));

            if (p != null)
            {
                return p.Value;
            }

            return null;
        }

        /// <summary>
        /// Values above 1e10 are taken as milliseconds and smaller ones as seconds: 1700000000
        /// becomes 1700000000000 ms, while 1700000000000 is used as is. The long cast drops any
        /// fraction of a millisecond.
        /// </summary>
        private static DateTimeOffset UnixSecondsOrMillisecondsToUtc(double value)
        {
            // Heuristic: if value is > 1e10, it's already ms
            if (value > 1e10)
            {
                return DateTimeOffset.FromUnixTimeMilliseconds((long)value);
            }

            return DateTimeOffset.FromUnixTimeMilliseconds((long)(value * 1000));
        }
    }
}
