/*
 * Holds the current zone list under a lock: Replace swaps the whole list reference, and Snapshot
 * returns the current list without copying it.
 */
using System.Collections.Generic;

namespace NORRIDOR.Velveno.Core.Classes
{
    public sealed class GpsInterferenceZoneStore
    {
        private readonly object _sync = new object();
        private IReadOnlyList<GpsInterferenceZone> _zones = new List<GpsInterferenceZone>();

        public IReadOnlyList<GpsInterferenceZone> Snapshot()
        {
            lock (_sync)
            {
                return _zones;
            }
        }

        public void Replace(IReadOnlyList<GpsInterferenceZone> zones)
        {
            lock (_sync)
            {
                // A null argument is stored as an empty list, so Snapshot never returns null.
                _zones = zones ?? new List<GpsInterferenceZone>();
            }
        }
    }
}
