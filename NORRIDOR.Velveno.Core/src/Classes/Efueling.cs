/*
 * Holds one user's fuelling request and status as settable properties, with no logic of its own.
 */
namespace NORRIDOR.Velveno.Core.Classes
{
    public class Efueling
    {
        public string Username { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays null instead of reading as zero.
        /// </summary>
        public long? PrefuelRequested { get; set; }
        public long? CurrentFuel { get; set; }
        public long? FuellingState { get; set; }
        public string FuelGrade { get; set; }
        public long? OrderSubmitted { get; set; }

        public long? NORRIDORActualFuel { get; set; }
    }
}
