/*
 * Plain data holder; EprOutIdx alone is a double, allowing fractional values.
 */
namespace NORRIDOR.Perf.Core
{
    public class EprIndex
    {
        public int Epr;
        public int EprInIdx;
        public double EprOutIdx;

        public EprIndex()
        {
        }
    }
}
