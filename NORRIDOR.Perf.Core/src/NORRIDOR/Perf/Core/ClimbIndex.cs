/*
 * Holds seven public integer fields; the empty constructor leaves each at zero until callers
 * assign it.
 */
namespace NORRIDOR.Perf.Core
{
    public class ClimbIndex
    {
        public int PressAlt;
        public int PressAltGraph;
        public int PressAltOutIdx;
        public int TempInIdx;
        public int TempOutIdx;
        public int ClimbWInIdx;
        public int ClimbWOutIdx;

        public ClimbIndex()
        {
        }
    }
}
