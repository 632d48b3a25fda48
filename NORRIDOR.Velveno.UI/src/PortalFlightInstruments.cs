/*
 * Parses raw simulator variable strings into range-checked instrument readings, with null for
 * anything missing or out of range. It also derives Mach from a true airspeed and the stored
 * temperature. Accept must have received a temperature before Mach can return a value.
 */
using System;
using System.Globalization;

namespace NORRIDOR.Velveno.UI
{
    // Instrument values read from simulator variables. Missing or invalid
    // values produce null so callers can show blanks truthfully.
    internal sealed class PortalFlightInstruments
    {
        public double? GroundSpeed { get; private set; }
        public double? OutsideAirTemperature { get; private set; }
        public int? McpAltitude { get; private set; }
        public int? McpHeading { get; private set; }
        public double? McpSpeed { get; private set; }
        public string McpSpeedMode { get; private set; }
        public void Accept(string variable, string value)
        {
            // Parsed once up front and reused by each integer variable below; Qs483 parses its own
            // field instead.
            int integer; bool numeric = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer);
            if (variable == "Qs483") { var parts = value.Split(';');
                int raw;
                // Only the second semicolon-separated field is read, in tenths of a degree, so
                // "x;-125" gives -12.5 and anything beyond ±100.0 gives null.
                OutsideAirTemperature = parts.Length > 1 && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out raw) && raw>=-1000 && raw<=1000 ? raw/10.0 : (double?)null;
            } else if (variable=="Qi271") GroundSpeed = numeric && integer>=0 && integer<=2000 ? integer : (double?)null;
            else if (variable=="Qi35") McpAltitude = numeric && integer>=0 && integer <=500 ? integer*100 : (int?)null;
            else if (variable=="Qi33") McpHeading = numeric && integer>=0 && integer<=359 ? integer : (int?)null;
            else if (variable=="Qi32") { McpSpeed=null; McpSpeedMode=null; if(numeric && integer>=0 && integer<=1950) { if(integer>950) McpSpeedMode="Blank"; else { McpSpeedMode = integer>399 ? "Mach" : "IAS"; McpSpeed = integer>399 ? integer/1000.0 : integer; } } }
        }
        public double? Mach(double tas)
        {
            if(!OutsideAirTemperature.HasValue || double.IsNaN(tas) || double.IsInfinity(tas) || tas<0 || tas>2000) return null;
            // Knots are converted to m/s and divided by the speed of sound sqrt(γRT) at the Kelvin
            // temperature. For example 450 kt at -50 °C gives 231.5 / 299.5 ≈ 0.773.
            double metresPerSecond=tas * 0.5144444444444445, gammaR=401.874018, sat=OutsideAirTemperature.Value+273.15;
            return metresPerSecond/Math.Sqrt(gammaR*sat);
        }
    }
}
