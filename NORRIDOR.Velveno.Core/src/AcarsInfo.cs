using System;

namespace NORRIDOR.Velveno.Core
{
    /// <summary>
    /// The ACARS flight state drawn on the CDU pages and kept in Resources/ACARSDATA.xml. Unset
    /// fields hold the CDU's underscore placeholders, so a page line keeps its width.
    /// </summary>
    public class AcarsInfo
    {
        public String FltNo = "";
        public String Dept = "____";
        public String Dest = "____";
        public String FOB = "_____";
        public String ETE = "____";
        public String STD = "";
        public String ReadyToBoard = "[_]";
        public double? InitFobOverrideKg;
        public String Captain = "";
        public String FirstOfficer = "";
        public String UserName = "";

        public AcarsInfo()
        {
        }

        /// <summary>
        /// Clears the flight's data. A new flight (newFlight true) also clears the flight number,
        /// departure and destination; INIT DATA keeps them, as the uplink asks for that flight.
        /// </summary>
        public void Reset(bool newFlight, string userName)
        {
            if (newFlight)
            {
                FltNo = "";
                Dept = "____";
                Dest = "____";
            }
            FOB = "_____";
            ETE = "____";
            STD = "";
            ReadyToBoard = "[_]";
            InitFobOverrideKg = null;
            Captain = "";
            FirstOfficer = "";
            UserName = userName ?? "";
        }

        /// <summary>
        /// A defect from the planning portal's tech log, applied in NORRIDOR as its mapped
        /// malfunction ("variable-severity").
        /// </summary>
        public class TechLogEntry
        {
            public string Id { get; set; }
            public string MalfunctionName { get; set; }
            public MelItem MEL { get; set; }

            public class MelItem
            {
                public string NORRIDOR_Malfunction { get; set; }
            }
        }
    }
}
