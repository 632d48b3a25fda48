/*
 * Mutable GPS interference configuration whose constructor sets the defaults: disabled, 150 nm
 * jamming and 80 nm spoofing radii, Stanford event times ignored, three days back and a 30-minute
 * refresh.
 */
using System;
using System.IO;

namespace NORRIDOR.Velveno.Core.Classes
{
    public sealed class GpsInterferenceSettings
    {
        public bool Enabled { get; set; }

        public double DefaultJammingRadiusNm { get; set; }

        public double DefaultSpoofingRadiusNm { get; set; }

        public bool IgnoreStanfordEventTimes { get; set; }

        public int StanfordDaysBack { get; set; }

        public int StanfordRefreshIntervalMinutes { get; set; }

        public GpsInterferenceSettings()
        {
            Enabled = false;
            DefaultJammingRadiusNm = 150.0;
            DefaultSpoofingRadiusNm = 80.0;
            IgnoreStanfordEventTimes = true;
            StanfordDaysBack = 3;
            StanfordRefreshIntervalMinutes = 30;
        }

        public TimeSpan StanfordRefreshInterval
        {
            // The value is clamped to at least one minute, so a setting of 0 or -5 gives a
            // one-minute interval.
            get { return TimeSpan.FromMinutes(Math.Max(1, StanfordRefreshIntervalMinutes)); }
        }

        public string ResolveStanfordDataRoot()
        {
            // The path is built from the application base directory, not the working directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StanfordData");
        }
    }
}
