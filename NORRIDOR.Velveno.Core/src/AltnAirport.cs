namespace NORRIDOR.Velveno.Core
{
    /// <summary>
    /// A destination and its alternates, one line of the alternates database.
    /// </summary>
    public class AltnAirport
    {
        public string DestAirport;
        public string[] Alternates;
    }
}
