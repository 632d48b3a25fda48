/*
 * Immutable record of one spoofing event: the trigger position, the spoofed position and its
 * altitude in feet, and a derived radius in nautical miles, all fixed by the constructor.
 */
namespace NORRIDOR.Velveno.Core.Classes
{
    public sealed class GpsSpoofingDetail
    {
        public string EventId { get; private set; }
        public double TriggerLatDeg { get; private set; }
        public double TriggerLonDeg { get; private set; }
        public double SpoofLatDeg { get; private set; }
        public double SpoofLonDeg { get; private set; }
        public double SpoofAltFt { get; private set; }
        public double DerivedRadiusNm { get; private set; }

        public GpsSpoofingDetail(
            string eventId,
            double triggerLatDeg,
            double triggerLonDeg,
            double spoofLatDeg,
            double spoofLonDeg,
            double spoofAltFt,
            double derivedRadiusNm)
        {
            // Each value is stored as given, without range checks, so coordinates stay in degrees.
            EventId = eventId;
            TriggerLatDeg = triggerLatDeg;
            TriggerLonDeg = triggerLonDeg;
            SpoofLatDeg = spoofLatDeg;
            SpoofLonDeg = spoofLonDeg;
            SpoofAltFt = spoofAltFt;
            DerivedRadiusNm = derivedRadiusNm;
        }
    }
}
