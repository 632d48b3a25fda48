/*
 * Flat, mutable record of runtime state at one moment, covering connections, uplinks, telemetry,
 * portal, configuration and situation loading. It holds no logic, so every value is whatever the
 * filler assigned. Unassigned members keep language defaults: null for strings and nullable
 * values, zero for ints and false for flags. Several text statuses sit beside an
 * OperationsStatusState for the same area.
 */
using System;
using System.Collections.Generic;
using NORRIDOR.Velveno.Core;

namespace NORRIDOR.Velveno.UI
{
    internal sealed class VelvenoRuntimeSnapshot
    {
        public string Version { get; set; }
        public string NorridorStatus { get; set; }
        public OperationsStatusState NorridorState { get; set; }
        public string HoppieStatus { get; set; }
        public OperationsStatusState HoppieState { get; set; }
        public string FmcCallsign { get; set; }
        public string ConnectedHoppieCallsign { get; set; }
        public string LastPdcSendResult { get; set; }
        public string ActivePdcAddress { get; set; }
        public string ActivePdcState { get; set; }
        public string LastPdcDiagnostic { get; set; }
        public string AcarsCommunicationsMode { get; set; }
        public int AcarsManagementUnit { get; set; }
        public int StoredDownlinkCount { get; set; }
        public string PortalStatus { get; set; }
        public OperationsStatusState PortalState { get; set; }
        public string FlightNumber { get; set; }
        public string AirlineIdentity { get; set; }
        public bool AirlineIdentityInferred { get; set; }
        public string Route { get; set; }
        public string Aircraft { get; set; }
        public string FlightPhase { get; set; }
        public string Altitude { get; set; }
        public string Eta { get; set; }
        public string Fuel { get; set; }
        public string CrewUplink { get; set; }
        public OperationsStatusState CrewUplinkState { get; set; }
        public string RouteUplink { get; set; }
        public OperationsStatusState RouteUplinkState { get; set; }
        public string WindUplink { get; set; }
        public OperationsStatusState WindUplinkState { get; set; }
        public string PlanUplink { get; set; }
        public OperationsStatusState PlanUplinkState { get; set; }
        public string TechLog { get; set; }
        public string EFuelingStatus { get; set; }
        public OperationsStatusState EFuelingState { get; set; }
        public string EFuelingDetail { get; set; }
        public string GpsStatus { get; set; }
        public OperationsStatusState GpsState { get; set; }
        public string GpsDetail { get; set; }
        /// <summary>
        /// SensiboEnabled is a separate flag, so a disabled integration can still carry status,
        /// error and timestamp values if the filler sets them. Each timestamp stays null until
        /// assigned, and a SensiboPodCount of zero looks the same as never counted.
        /// </summary>
        public bool SensiboEnabled { get; set; }
        public string SensiboStatus { get; set; }
        public OperationsStatusState SensiboState { get; set; }
        /// <summary>
        /// The Utc suffix on these DateTime members is only a name; each value carries whatever
        /// Kind the assigner gave it.
        /// </summary>
        public DateTime? SensiboLastSuccessUtc { get; set; }
        public DateTime? SensiboLastFailureUtc { get; set; }
        public DateTime? SensiboNextRetryUtc { get; set; }
        public string SensiboLastError { get; set; }
        public int SensiboPodCount { get; set; }
        public bool LhLoadsheetEnabled { get; set; }
        public string FinalLoadsheetStatus { get; set; }
        /// <summary>
        /// A null target means no time was assigned; FinalLoadsheetLeadSeconds defaults to 0 on its
        /// own and is not validated here.
        /// </summary>
        public DateTime? FinalLoadsheetTargetUtc { get; set; }
        public int FinalLoadsheetLeadSeconds { get; set; }
        public string FinalLoadsheetTrigger { get; set; }
        public string MessageRate { get; set; }
        public int PendingCloudOperations { get; set; }
        public DateTime? LastCloudSyncUtc { get; set; }

        public string PositionTelemetryStatus { get; set; }
        public OperationsStatusState PositionTelemetryState { get; set; }
        /// <summary>
        /// Queued, sent and failure times are held apart, so one snapshot can report an older
        /// successful send next to a newer failure.
        /// </summary>
        public DateTime? LastPositionQueuedUtc { get; set; }
        public DateTime? LastPositionSentUtc { get; set; }
        public DateTime? LastPositionFailureUtc { get; set; }
        public string LastPositionError { get; set; }

        /// <summary>
        /// Nullable ids let null mean "not set", distinct from any real numeric id or Guid value.
        /// </summary>
        public int? TurnaroundFlightId { get; set; }
        public int? TurnaroundFleetId { get; set; }
        public Guid? TurnaroundWorkspaceId { get; set; }
        public DateTime? LastTurnaroundQueuedUtc { get; set; }
        public DateTime? LastTurnaroundSentUtc { get; set; }
        public DateTime? LastTurnaroundFailureUtc { get; set; }
        public string TurnaroundTelemetryStatus { get; set; }
        public string LastTurnaroundError { get; set; }
        public Guid? LastTurnaroundRequestId { get; set; }
        /// <summary>
        /// Null means no HTTP status was recorded; otherwise it holds the raw integer code, such as
        /// 200.
        /// </summary>
        public int? LastTurnaroundHttpStatus { get; set; }
        public int? LastTurnaroundAcceptedFlightId { get; set; }
        public DateTime? LastTurnaroundStoredUtc { get; set; }
        public string LastTurnaroundPortalMessage { get; set; }

        public bool PortalAuthorized { get; set; }
        public bool FlightSynchronizationAllowed { get; set; }
        public string FlightSynchronizationStatus { get; set; }
        public string ActiveFlightPortalStatus { get; set; }
        public int? PendingActiveFlightId { get; set; }
        /// <summary>
        /// Pending and confirmed ids are separate nullables, so both may hold values at once, for
        /// example pending 42 while confirmed is still null.
        /// </summary>
        public int? ConfirmedActiveFlightId { get; set; }
        public DateTime? LastActiveFlightQueuedUtc { get; set; }
        public DateTime? LastActiveFlightConfirmedUtc { get; set; }
        public DateTime? LastActiveFlightFailureUtc { get; set; }
        public string LastActiveFlightError { get; set; }

        public bool PortalActionBusy { get; set; }
        public string PortalActionStatus { get; set; }
        public string SelectedWorkspace { get; set; }
        public string AuthenticatedPortalAccount { get; set; }
        public string CheckedOutRegistration { get; set; }
        public DateTime? CheckoutExpiresUtc { get; set; }
        /// <summary>
        /// HasActivePortalCheckout is not derived from CheckedOutRegistration or
        /// CheckoutExpiresUtc; the filler must keep the three consistent.
        /// </summary>
        public bool HasActivePortalCheckout { get; set; }

        public string ConfigurationPath { get; set; }
        public int ConfigurationSchemaVersion { get; set; }
        public string ConfigurationStatus { get; set; }
        public string ConfigurationWarning { get; set; }

        public string SituationLoadStage { get; set; }
        /// <summary>
        /// Progress is kept as raw counts with no check that Completed stays at or below Total.
        /// Total can be 0, so a percentage such as 3 of 12 = 25% needs a zero guard.
        /// </summary>
        public int SituationLoadCompleted { get; set; }
        public int SituationLoadTotal { get; set; }
        public string SituationCatalogueVersion { get; set; }
        public string SituationCatalogueSource { get; set; }
        public string SituationCaptureFile { get; set; }
        public TimeSpan? SituationCaptureDuration { get; set; }

        /// <summary>
        /// Starts as an empty array so readers can enumerate without a null check, though the
        /// public setter still allows null to be assigned.
        /// </summary>
        public IReadOnlyList<WeatherStatus> WeatherRequests { get; set; } = new WeatherStatus[0];
    }
}
