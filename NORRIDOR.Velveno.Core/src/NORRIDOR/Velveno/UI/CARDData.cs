/*
 * Holds a card's fields as display strings, each starting at a fixed placeholder literal, with
 * Reset putting every field back to its placeholder.
 */
using System;

namespace NORRIDOR.Velveno.UI
{
    public class CARDData
    {
        public String Perf1 = "bb";
        public String Perf2 = "bb";
        public String Perf3 = "bb";
        public String Perf4 = "bb";
        public String Airport = "bbbb";
        public String Runway = "bbb";
        /// <summary>
        /// Int, Wet, Ice and Packs use a different placeholder form from the other fields.
        /// </summary>
        public String Int = "_<N>_";
        public String Wet = "_<N>_";
        public String Ice = "<N>_";
        public String Packs = "<N>_";
        public String Wind = "bbb/bb";
        public String Temp = "bb";
        public String Tow = "bbb.b";
        public String EstMACTow = "bb";
        public String QNH = "bbbb";

        public CARDData()
        {
        }

        /// <summary>
        /// Reset repeats the field initializer literals one by one, so a new field's default must
        /// be added in both places or Reset leaves it holding its last value.
        /// </summary>
        public void Reset()
        {
            Perf1 = "bb";
            Perf2 = "bb";
            Perf3 = "bb";
            Perf4 = "bb";
            Airport = "bbbb";
            Runway = "bbb";
            Int = "_<N>_";
            Wet = "_<N>_";
            Ice = "<N>_";
            Packs = "<N>_";
            Wind = "bbb/bb";
            Temp = "bb";
            Tow = "bbb.b";
            QNH = "bbbb";
            EstMACTow = "bb";    
        }
    }
}
