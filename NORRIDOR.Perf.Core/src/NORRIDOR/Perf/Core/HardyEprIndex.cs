/*
 * Holds five public integer fields, each left at zero by the empty constructor.
 */
namespace NORRIDOR.Perf.Core
{
    public class HardyEprIndex
    {
        public int HardyPress;
        public int HardyTemp;
        public int HardyTO;
        public int HardyTO1;
        public int HardyTO2;

        public HardyEprIndex()
        {
        }
    }
}
