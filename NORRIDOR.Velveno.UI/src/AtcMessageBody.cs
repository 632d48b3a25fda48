/*
 * Builds clearance request texts for oceanic entry and pre-departure by joining the given fields
 * into fixed uppercase phrases, with no checks on the fields; the pre-departure text always names
 * B744.
 */
namespace NORRIDOR.Velveno.UI
{
    internal static class AtcMessageBody
    {
        public static string Oceanic(string entry,string mach,string level,string eta,string remarks)
            => "REQUEST OCEANIC CLEARANCE ENTRY POINT "+entry+" MACH NO "+mach+" FL"+level+" ETA "+eta+" "+remarks;
        public static string Pdc(string callsign,string dest,string dep,string gate,string atis,string remarks)
            => "REQUEST PREDEP CLEARANCE "+callsign+" B744 TO "+dest+" AT "+dep+" STAND "+gate+" ATIS "+atis+" "+remarks;
    }
}
