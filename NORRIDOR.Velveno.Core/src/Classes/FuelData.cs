/*
 * Holds per-tank fuel quantities plus preselect and temperature readings, and recomputes a total
 * from the tank figures on every read.
 */
namespace NORRIDOR.Velveno.Core.Classes
{
    public class FuelData
    {
        public double Main1 { get; set; }
        public double Main2 { get; set; }
        public double Main3 { get; set; }
        public double Main4 { get; set; }
        public double Reserve2 { get; set; }
        public double Reserve3 { get; set; }
        public double Center { get; set; }
        public double Stab { get; set; }
        public double Aux { get; set; }
        public double RefuelPreselect { get; set; }
        public double FuelTemperatureC { get; set; }
        /// <summary>
        /// Sums only the nine tank properties and leaves out RefuelPreselect and FuelTemperatureC;
        /// for example, Main1 = 1000 and Center = 500 with all others zero gives 1500.
        /// </summary>
        public double TotalFuelKg { get { return  Main1 + Main2 + Main3 + Main4 + Reserve2 + Reserve3 + Center + Stab + Aux; } }
    }
}
