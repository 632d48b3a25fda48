/*
 * Three public integer fields; the empty constructor leaves each at zero.
 */
namespace NORRIDOR.Perf.Core
{
    public class PressureIndex
    {
        public int Pressure;
        public int PressureInIdx;
        public int PressureOutIdx;

        public PressureIndex()
        {
        }
    }
}
