/*
 * Reads a semicolon-separated text file into AltnList, one AltnAirport per line, with a
 * destination and its comma-separated alternates.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace NORRIDOR.Velveno.Core
{
    public class AlternateCalculator
    {
        public List<AltnAirport> AltnList = new List<AltnAirport>();

        public bool LoadData()
        {
            using StreamReader rd = new StreamReader("Resources\\alternates.db");
            string line;
            while( (line = rd.ReadLine()) != null)
            {
                // For example "ABCD;EFGH,IJKL" gives DestAirport ABCD and Alternates [EFGH, IJKL];
                // fields after the second are ignored, and a line without ';' throws at splits[1].
                string[] splits = line.Split(';');
                AltnAirport alt = new AltnAirport();
                alt.DestAirport = splits[0];
                alt.Alternates = splits[1].Split(',');
                AltnList.Add(alt);
            }
            return true;
        }
    }
}
