namespace NORRIDOR.Velveno.Core.Classes
{
    /// <summary>
    /// Kind of a GPS-interference zone. Heatmap zones are jamming zones.
    /// </summary>
    public enum GpsInterferenceKind { Jamming, Spoofing, Confirmed, NotConfident }
}
