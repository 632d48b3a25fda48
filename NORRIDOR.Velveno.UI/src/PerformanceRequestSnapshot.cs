/*
 * Copies the values of a CARD, together with the flight identity and unit choices, into read-only
 * fields when it is built. Later changes to the CARD therefore do not change the request. It then
 * produces the PEROI message text and a weight converted to the local unit.
 */
using System;
using System.Globalization;

namespace NORRIDOR.Velveno.UI
{
    internal sealed class PerformanceRequestSnapshot
    {
        public readonly string Airport,Runway,Tow,MacTow,Wind,Qnh,Temp,Packs,Ice,Wet,Intersection,Perf1,Perf2,Perf3,Perf4,Units;
        public readonly string Registration,Flight,Callsign,LocalFlight,LocalMacTow;
        public readonly DateTime OperatingTime;
        public PerformanceRequestSnapshot(CARDData c,string reg,string flight,string callsign,string units,string mac,string localFlight,DateTime operatingTime)
        {
            Airport=c.Airport;Runway=c.Runway;Tow=c.Tow;Wind=c.Wind;Qnh=c.QNH;Temp=c.Temp;Packs=c.Packs;Ice=c.Ice;Wet=c.Wet;
            Intersection=c.Int;Perf1=c.Perf1;Perf2=c.Perf2;Perf3=c.Perf3;Perf4=c.Perf4;Units=units;Registration=reg;
            Flight=flight;Callsign=callsign;LocalFlight=localFlight;OperatingTime=operatingTime;
            // "bb" stands for an MAC TOW that was not entered; in that case the mac argument is
            // used.
            LocalMacTow=c.EstMACTow=="bb" ? mac : c.EstMACTow;
            // The sent value is rounded to a whole number using invariant culture, so "27.6"
            // becomes "28"; double.Parse throws if mac is not numeric.
            MacTow=c.EstMACTow=="bb"?Math.Round(double.Parse(mac,CultureInfo.InvariantCulture),0).ToString(CultureInfo.InvariantCulture):c.EstMACTow;
        }
        /// <summary>
        /// Option fields are sent as True or False; Packs and anti-ice compare with "&lt;Y&gt;_",
        /// while Wet and Intersection compare with "_&lt;Y&gt;_", matching the toggle formats in
        /// PerformanceRequestState.Set.
        /// </summary>
        public string Body => "PEROI\nReg:"+Registration+"\nFlight:"+Flight+"\nIcao:"+Airport+"\nRunway:"+Runway+
            "\nTOW:"+Tow+"\nMACTOW:"+MacTow+"\nWind:"+Wind+"\nQNH:"+Qnh+"\nTemp:"+Temp+"\nPacks:"+(Packs=="<Y>_")+
            "\nAntiIce:"+(Ice=="<Y>_")+"\nWet:"+(Wet=="_<Y>_")+"\nUnitsofMeasure:"+Units+"\nIntersection:"+(Intersection=="_<Y>_")+
            "\nPerfCorrs1:"+Perf1+"\nPerfCorrs2:"+Perf2+"\nPerfCorrs3:"+Perf3+"\nPerfCorrs4:"+Perf4;
        /// <summary>
        /// With LB units the TOW is divided by 2.2 and rounded, so "350.0" becomes "159"; with any
        /// other unit it is returned as entered.
        /// </summary>
        public string LocalTow => Units=="LB" ? Math.Round(double.Parse(Tow,CultureInfo.InvariantCulture)/2.2,0).ToString(CultureInfo.InvariantCulture) : Tow;
    }
}
