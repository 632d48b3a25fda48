/*
 * Holds one sample of state as a plain data object with public get/set properties and no
 * behaviour, so a producer can fill and a consumer can read each field independently.
 */
using System;

namespace NORRIDOR.Velveno.Core
{
    public class StreamInfo
    {
        /// <summary>
        /// Nullable ints and DateTimes stay null until set, letting a reader tell a missing value
        /// from zero or DateTime.MinValue.
        /// </summary>
        public int? FlightBoardId { get; set; }
        public int? FleetId { get; set; }
        public Guid? WorkspaceId { get; set; }
        /// <summary>
        /// Nothing here checks DateTimeKind on the Utc-named values; the code that fills them
        /// decides it.
        /// </summary>
        public DateTime? OperatingDateUtc { get; set; }
        public DateTime? SampledUtc { get; set; }

        public string Registration { get; set; }
        public string FlightNumber { get; set; }

        public int? GroundPower { get; set; }
        public int? GroundAir { get; set; }   
        public int? FuelTruck { get; set; }   
        public int? PaxDoors { get; set; }    
        public int? CargoDoors { get; set; }  
        public int? FuelLoadedKgs { get; set; }

        public int? FuelRequestedKgs { get; set; }
        public DateTime? EngineShutdownTime { get; set; }
        public DateTime? DoorsOpenedTime { get; set; }
        public DateTime? DoorsClosedTime { get; set; }

        public DateTime? FuelStartTime { get; set; }
        public DateTime? FuelPreparationTime { get; set; }
        public DateTime? FuelEndTime { get; set; }
        public int? DoorOpenMask { get; set; }
        public int? DoorManualMask { get; set; }

        public string TurnaroundCycleId { get; set; }
        public long? TurnaroundRevision { get; set; }
        public string TurnaroundMode { get; set; }
        public string TurnaroundSnapshot { get; set; }
        /// <summary>
        /// TurnaroundReset is the only non-nullable value-type property, so it reads false when
        /// never set.
        /// </summary>
        public bool TurnaroundReset { get; set; }
        public string TurnaroundResetToken { get; set; }

        public string UserName { get; set; }

    }
}
