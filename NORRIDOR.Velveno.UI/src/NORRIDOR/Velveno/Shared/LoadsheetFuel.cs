/*
 * Recomputes loadsheet fuel and weight figures from fuel, zero-fuel weight, taxi and trip
 * quantities, and writes them into loadsheet text. Calculate validates the inputs and builds an
 * instance holding kilogram values. Preliminary, PreliminaryWithTaxiDetails, Azf and Detailed then
 * convert those values to pounds when asked and regex-replace the numbers after fixed line
 * prefixes. Each of the text methods rounds to whole units.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace NORRIDOR.Velveno.Shared
{
    public sealed class LoadsheetFuel
    {
        public static readonly decimal PoundsPerKg = 2.2046226218487757m;
        public decimal FuelKg { get; private set; }
        public decimal TakeoffFuelKg { get; private set; }
        public decimal RampWeightKg { get; private set; }
        public decimal TakeoffWeightKg { get; private set; }
        public decimal LandingWeightKg { get; private set; }
        /// <summary>
        /// Null gives false; the phrase is matched anywhere in the text, ignoring case.
        /// </summary>
        public static bool UsesPounds(string detailed)
        {
            return (detailed ?? "").IndexOf("ALL WEIGHTS IN POUNDS", StringComparison.OrdinalIgnoreCase) >= 0;
        }
        public static decimal ToKg(decimal value, bool pounds)
        {
            return pounds ? value / PoundsPerKg : value;
        }
        static decimal ToUnits(decimal value, bool pounds)
        {
            return pounds ? value * PoundsPerKg : value;
        }
        public static decimal Parse(string value)
        {
            decimal result;
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result)) throw new InvalidOperationException("Missing or invalid loadsheet weight.");
            return result;
        }
        /// <summary>
        /// Precedence is ordered, then manual, then planned; for example (null, 9500, 10000) gives
        /// 9500.
        /// </summary>
        public static decimal Resolve(decimal? ordered, decimal? manual, decimal planned)
        {
            return ordered ?? manual ?? planned;
        }
        /// <summary>
        /// Example: fuel 10000, zfw 60000, taxi 200, trip 7000 gives takeoff fuel 9800, ramp 70000,
        /// takeoff 69800 and landing 62800.
        /// </summary>
        public static LoadsheetFuel Calculate(decimal fuel, decimal zfw, decimal taxi, decimal trip)
        {
            if (fuel < 0m || fuel > 200000m || zfw <= 0m || taxi < 0m || trip < 0m || fuel < taxi) throw new InvalidOperationException("Invalid loadsheet fuel, ZFW or taxi quantity.");
            return new LoadsheetFuel { FuelKg = fuel, TakeoffFuelKg = fuel - taxi, RampWeightKg = zfw + fuel, TakeoffWeightKg = zfw + fuel - taxi, LandingWeightKg = zfw + fuel - taxi - trip };
        }
        /// <summary>
        /// Rounds half away from zero, so 1234.5 becomes "1235".
        /// </summary>
        public static string Kg(decimal value)
        {
            return Math.Round(value, 0, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.InvariantCulture);
        }
        public static string Display(decimal kg, bool pounds, string format)
        {
            return (pounds ? kg * PoundsPerKg : kg).ToString(format, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Only a line starting with the prefix and followed by a number or a
        /// &lt;TOF&gt;/&lt;TOW&gt; placeholder is changed; the prefix is kept and the value is
        /// rounded to a whole number before formatting.
        /// </summary>
        static string Set(string text, string prefix, decimal value, string format = "0")
        {
            return Regex.Replace(text ?? "", @"(?m)^(" + prefix + @")(-?\d+(?:\.\d+)?|<TOF>|<TOW>)", m => m.Groups[1].Value + Math.Round(value, 0, MidpointRounding.AwayFromZero).ToString(format, CultureInfo.InvariantCulture));
        }
        public string Preliminary(string baseline, bool pounds = false)
        {
            string r = Set(Set(baseline, @"TOF\s+", ToUnits(TakeoffFuelKg, pounds), "0"), @"TOW\s+", ToUnits(TakeoffWeightKg, pounds), "0");
            // Reads the landing-weight maximum from the baseline, already in display units.
            var maxLaw = Regex.Match(r ?? "", @"(?m)^LAW\s+\d+\s+MAX\s+(\d+)");
            r = Set(r, @"LAW\s+", ToUnits(LandingWeightKg, pounds), "0");
            // Underload is that maximum less the landing weight, e.g. 64500 − 62800 = 1700.
            if (maxLaw.Success) r = Set(r, @"UNDLD\s+", Parse(maxLaw.Groups[1].Value) - ToUnits(LandingWeightKg, pounds), "0");
            // Any existing fuel line is removed so exactly one is appended at the end.
            r = Regex.Replace(r ?? "", @"(?m)^FUEL IN TANKS[^\r\n]*\r?\n?", "");
            return r.TrimEnd() + "\nFUEL IN TANKS " + Kg(ToUnits(FuelKg, pounds)) + "\n";
        }
        public string PreliminaryWithTaxiDetails(string baseline, string detailed, bool pounds = false)
        {
            string r = Preliminary(baseline, pounds);
            // The limit is copied from the detailed text without unit conversion and is dropped
            // when zero or unparseable.
            var limit = Regex.Match(detailed ?? "", @"\bTAXI WGT[ \t]+\d+(?:\.\d+)?[ \t]+MAX[ \t]+(\d+(?:\.\d+)?)(?=[ \t\r\n]|$)", RegexOptions.IgnoreCase);
            decimal taxiLimit;
            string limitText = limit.Success && decimal.TryParse(limit.Groups[1].Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out taxiLimit) && taxiLimit > 0m ? " MAX " + Kg(taxiLimit) : "";
            // Inserts taxi fuel and ramp weight lines after the SEATROW TRIM line, replacing such
            // lines already there and reusing that line's line ending; without that line nothing
            // is added.
            return Regex.Replace(r, @"(?m)^(SEATROW TRIM[ \t]*)(\r?\n)(?:SI TAXI FUEL[^\r\n]*\r?\n)?(?:TAXI WGT[^\r\n]*\r?\n)?", m => m.Groups[1].Value + m.Groups[2].Value + "SI TAXI FUEL " + Kg(ToUnits(FuelKg - TakeoffFuelKg, pounds)) + m.Groups[2].Value + "TAXI WGT " + Kg(ToUnits(RampWeightKg, pounds)) + limitText + m.Groups[2].Value);
        }
        public string Azf(string baseline, decimal plannedFuelKg, bool pounds = false)
        {
            // The operating weight is read before any replacement; it becomes six zero-padded
            // digits.
            var owt = Regex.Match(baseline ?? "", @"(?m)^- OWT/(\d+)");
            string r = Set(baseline, @"- FWT/", ToUnits(FuelKg, pounds), "000000");
            r = Set(r, @"- TOW/", ToUnits(TakeoffWeightKg, pounds), "000000");
            // Shifts it by actual minus planned fuel, e.g. 070000 with 10500 against 10000 gives
            // 070500.
            if (owt.Success) r = Set(r, @"- OWT/", Parse(owt.Groups[1].Value) + ToUnits(FuelKg - plannedFuelKg, pounds), "000000");
            return r;
        }
        public string Detailed(string baseline, bool pounds = false)
        {
            string r = Set(Set(Set(baseline, @"TAKE OFF FUEL\s+", ToUnits(TakeoffFuelKg, pounds), "0"), @"TAKE OFF WEIGHT\s+EST\s+", ToUnits(TakeoffWeightKg, pounds), "0"), @"LANDING WEIGHT\s+EST\s+", ToUnits(LandingWeightKg, pounds), "0");
            // TAXI WGT is matched anywhere in the text, ignoring case, not only at a line start.
            return Regex.Replace(Regex.Replace(r, @"(TAXI WGT\s+)\d+", m => m.Groups[1].Value + Kg(ToUnits(RampWeightKg, pounds)), RegexOptions.IgnoreCase), @"(?m)^FUEL IN TANKS[^\r\n]*\r?\n?", "").TrimEnd() + "\nFUEL IN TANKS " + Kg(ToUnits(FuelKg, pounds)) + "\n";
        }
    }
}
