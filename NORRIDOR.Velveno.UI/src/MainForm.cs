/*
 * Handles the ACARS side of the CDU: key codes arriving in a split message drive the init, crew
 * and menu pages, and several of them reset shared flight state, persist it with WriteXML, and
 * send commands over NORRIDORSocket. Boarding can also start a pre-fuel session that is checked
 * again after its await, because the crew may toggle the state while it runs. Tech log defects are
 * turned into a socket command plus a follow-up message, and their result is queued to the
 * checkout client. A telemetry heartbeat copies turnaround state into streamInfo and queues it
 * only once the portal is authorised and a registration is known. The page enums give the numbers
 * stored in ActiveVelveno.
 */
using System;
using MetroFramework.Controls;
using MetroFramework.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORRIDOR.Velveno.Core;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WindowsFormsTimer = System.Windows.Forms.Timer;
using DrawingFont = System.Drawing.Font;
using DrawingPoint = System.Drawing.Point;
using DrawingRectangle = System.Drawing.Rectangle;
using DrawingSize = System.Drawing.Size;
namespace NORRIDOR.Velveno.UI
{
    public partial class MainForm : MetroForm
    {
        /// <summary>
        /// SplitLine[1] carries the key code, and each block below tests it in turn; because every
        /// code is different, at most one block runs. Codes 54 and 44 can return early.
        /// </summary>
        private async void ProcessCDUButton(string[] SplitLine)
        {
            // Opening the previous flight ends handling before any other code is tested.
            if (SplitLine[1] == "54")
            {
                this.OpenPreviousFlight();
                return;
            }
            if (SplitLine[1].Equals("53"))
            {
                this.ActiveVelveno = (int)VelvenoPage.Crew;
                this.AcarsMenuActive = true;
                this.ClearScreen();
                this.DrawCrewMenu();
            }
            if (SplitLine[1].Equals("52"))
            {
                // The boarding flag toggles between "[_]" and "[Y]"; any other value falls to the
                // else branch and becomes "[_]".
                if (Acars.ReadyToBoard == "[_]")
                {
                    Acars.ReadyToBoard = "[Y]";
                    CDULine(Acars.Dept + "_________________" + Acars.ReadyToBoard, "Qs80", "+");

                    // Short-circuiting means BeginLocalFuelSession is only attempted when boarding
                    // does pre-fuel.
                    if (BoardingDoesPreFuel && BeginLocalFuelSession())
                    {
                        bool commandAccepted = await WaitForFuelVehicleReadyAsync("Ready to Board pre-fuel");

                        // The crew can clear ready-to-board, or the session can end, during the
                        // await, so both are checked again before the connection starts. If the
                        // command was accepted but the state changed, the vehicle preparation is
                        // cancelled instead; if it was not accepted, nothing further happens.
                        if (commandAccepted && Acars.ReadyToBoard == "[Y]" && _localFuelSessionActive)
                        {
                            StartManagedFuelConnection(null, "Boarding pre-fuel command");
                        }
                        else if (commandAccepted)
                        {
                            CancelFuelVehiclePreparation();
                        }
                    }
                }
                else
                {
                    Acars.ReadyToBoard = "[_]";
                    CDULine(Acars.Dept + "_________________" + Acars.ReadyToBoard, "Qs80", "+");
                    if (BoardingDoesPreFuel)
                    {
                        CancelFuelVehiclePreparation();
                        NORRIDORSocket.SendMessage("Qi220=0\n");
                        HandleFuelTruckState(0, "Boarding pre-fuel disconnect command");

                        // The end time is stamped only when a fuel start was recorded.
                        if (streamInfo.FuelStartTime != null)
                        {
                            streamInfo.FuelEndTime = DateTime.UtcNow;
                        }
                    }
                }
            }
            if (SplitLine[1].Equals("55")) // Data Init
            {
                // The pending AZF, the final report timer and all per-flight state are cleared
                // before the uplink, so nothing from the earlier flight survives into the new one.
                this.CancelPendingAzf("new INIT DATA REQ");
                AcarsFinalRepTimer.Enabled = false;
                Acars.Reset(false, CloudUserName.Text.Trim());
                ResetExtendedAcarsPages(true);
                ResetFinalLoadsheetEngineRuntimeState();
                RestoreConfiguredAirlineIdentity();
                Hoppie.Reset();

                this.ClearScreen();
                this.ShowCduScratchpadMessage("UPLINKING DATA");
                this.DrawInitPage(false);

                // The request token is taken before the await. Afterwards, IsCompanyInitCurrent
                // can tell whether a newer INIT superseded this one while the uplink was in
                // flight.
                var turnaroundRequest = orchestrationLink.BeginCompanyInit();

                bool hoppieUplinkSucceeded = await DispatchDataUplinkAsync("full");
                // Saved whether or not the uplink succeeded.
                WriteXML();

                if (hoppieUplinkSucceeded && orchestrationLink.IsCompanyInitCurrent(turnaroundRequest))
                {
                    orchestrationLink.CompleteCompanyInit(
                        turnaroundRequest,
                        _activePortalFlightId?.ToString(CultureInfo.InvariantCulture),
                        NORRIDORReg,
                        _activePortalFlightContext?.DepartureIcao);
                    _departureTurnaroundRequestedByInit = true;
                    _departureTurnaroundRequestedUtc = DateTime.UtcNow;
                    UiDiagnosticsLog.Write("INIT DATA turnaround", "Departure turnaround requested.");
                    TryStartInitDepartureTurnaround();

                    // Failures here are swallowed so they cannot stop the AZF scheduling that
                    // follows.
                    try { QueueFlightStatus("Boarding", null); } catch { }
                }

                // An AZF is scheduled only when the uplink succeeded, STD parses, and STD is not
                // within 25 minutes.
                if (hoppieUplinkSucceeded &&
                    TryConvertToDateTime(Acars.STD, out DateTime stdTime))
                {
                    if (!IsWithin25Minutes(stdTime))
                    {
                        Console.WriteLine("STD is not within 25 minutes, scheduling AZF message");
                        ScheduleAzfMessage(_activePortalFlightContext);
                    }
                    else
                    {
                        Console.WriteLine("STD is within 25 minutes, not sending an AZF");
                    }
                }
            }
            if (SplitLine[1].Equals("41"))
            {
                this.CancelPendingAzf("flight number changed");
                // Both airline codes are stripped from the scratchpad. Empty codes are skipped,
                // because string.Replace throws on an empty search value. The long code goes
                // first: with "NRD" and "NR", "NRD45" becomes "45", whereas stripping "NR" first
                // would leave "D45".
                string FltNumber = new[] { this.LongAirLineCode, this.AirLineCode }.Where(code => code.Length > 0).Aggregate(this.CDUScratchpad, (text, code) => text.Replace(code, ""));
                // DELETE is tested on the raw scratchpad; it also clears the Hoppie flight
                // identity.
                if (this.CDUScratchpad == "DELETE")
                {
                    Acars.Reset(true, CloudUserName.Text.Trim());
                    ResetExtendedAcarsPages(false);
                    ResetFinalLoadsheetEngineRuntimeState();
                    ClearHoppieFlightIdentity();
                    ClearCDUScratchPad();
                    this.ClearScreen();
                    this.DrawInitPage(false);
                    this.WriteXML();
                }
                else if (FltNumber.Length > 0 && FltNumber.Length < 5)
                {
                    AcarsFinalRepTimer.Enabled = false;
                    // The reset happens before FltNo is assigned, so the new number survives it.
                    Acars.Reset(true, CloudUserName.Text.Trim());
                    ResetExtendedAcarsPages(false);
                    ResetFinalLoadsheetEngineRuntimeState();

                    RestoreConfiguredAirlineIdentity();
                    Acars.FltNo = FltNumber;
                    ConfirmFallbackHoppieCallsign(FltNumber);
                    Hoppie.ClearStoredMessages();

                    ClearCDUScratchPad();
                    this.ClearScreen();
                    this.DrawInitPage(false);
                    WriteXML();

                    this.QueueFlightStatus("Boarding", null);
                }
                else
                {
                    this.InvalidCDUScratchPad();
                }
            }
            if (SplitLine[1].Equals("42"))
            {
                // Any entry of one to four characters is accepted as it stands, with no other
                // check.
                if (this.CDUScratchpad.Length > 0 && this.CDUScratchpad.Length < 5)
                {
                    Acars.Dept = this.CDUScratchpad;
                    ClearCDUScratchPad();
                    this.DrawInitPage(false);
                    WriteXML();
                }
                else
                {
                    this.InvalidCDUScratchPad();
                }
            }
            if (SplitLine[1].Equals("43"))
            {
                if (this.CDUScratchpad.Length > 0 && this.CDUScratchpad.Length < 5)
                {
                    Acars.Dest = this.CDUScratchpad;
                    ClearCDUScratchPad();
                    this.DrawInitPage(false);
                    WriteXML();
                }
                else
                {
                    this.InvalidCDUScratchPad();
                }
            }
            if (SplitLine[1].Equals("44"))
            {
                // Manual fuel entry is refused while ready-to-board is set.
                if (Acars.ReadyToBoard == "[Y]")
                {
                    this.ShowCduScratchpadMessage("NOT AVAIL WHEN RTB");
                    return;
                }
                else
                {
                    double LoadSheetFuel;
                    try
                    {
                        // Text that is not a number, including an empty scratchpad, is rejected
                        // here.
                        LoadSheetFuel = Convert.ToDouble(this.CDUScratchpad);
                    }
                    catch
                    {
                        this.InvalidCDUScratchPad();
                        return;
                    }

                    if (this.CDUScratchpad.Length > 0 && this.CDUScratchpad.Length < 6 && LoadSheetFuel >= 0 && !double.IsNaN(LoadSheetFuel) && !double.IsInfinity(LoadSheetFuel))
                    {
                        // The entry is in thousands of the display unit. For example, 12.5 in KG
                        // gives 12500 kg, and 12.5 in LB gives 12500 / 2.2046 ≈ 5670 kg.
                        double manualFuelKg = LoadSheetFuel * 1000D / (UnitsOfMeasure == "LB" ? 2.2046226218487757D : 1D);
                        // Entries above 200000 kg are rejected, as are negative, NaN and infinite
                        // values, and scratchpads of six characters or more.
                        if (manualFuelKg <= 200000D)
                        {
                            Acars.InitFobOverrideKg = manualFuelKg;
                            // One decimal place, padded with underscores to five characters: 8
                            // becomes "8.0__".
                            Acars.FOB = LoadSheetFuel.ToString("0.0").PadRight(5, '_');
                            RecordManualLoadsheetFuel((decimal)LoadSheetFuel, UnitsOfMeasure == "LB");
                            ClearCDUScratchPad();
                            this.DrawInitPage(false);
                            WriteXML();

                            // The pre-fuel command is sent only when no fuel order or portal
                            // ordered fuel already sets the target.
                            if (BoardingDoesPreFuel && _activeFuelOrder == null && _activePortalFlightContext?.OrderedFuelKg == null)
                            {
                                // The value is built in pounds. For a KG entry of 12.5, this gives
                                // 12.5 × 2.20462 × 1000 ≈ 27558; an LB entry is only multiplied by
                                // 1000.
                                string CDU_FuelStr = ((Convert.ToDouble(Acars.FOB.Replace("_", "").Trim()) * 2.20462) * 1000).ToString("0");
                                if (UnitsOfMeasure.ToUpper() == "LB")
                                {
                                    CDU_FuelStr = ((Convert.ToDouble(Acars.FOB.Replace("_", "").Trim())) * 1000).ToString("0");
                                }
                                string fuelBitCommand = "";

                                // FuelBits 0 to 8 go out unchanged; the fuel value takes the next
                                // field instead of FuelBits[9], and FuelBits[10] follows it.
                                for (int i = 0; i < 9; i++)
                                {
                                    fuelBitCommand += FuelBits[i] + ";";
                                }

                                // Converted back to kilograms and rounded, so 27558 becomes 12500.
                                streamInfo.FuelRequestedKgs = (int)Math.Round(Convert.ToDouble(CDU_FuelStr) / 2.20462);
                                SetLocalFuelTarget(streamInfo.FuelRequestedKgs.GetValueOrDefault());

                                fuelBitCommand += CDU_FuelStr + ";";
                                fuelBitCommand += FuelBits[10] + ";";

                                // A result of one character, such as "0", is not sent.
                                if (CDU_FuelStr.Length > 1)
                                {
                                    NORRIDORSocket.SendMessage("Qs438=" + fuelBitCommand + "\n");
                                }
                            }
                            // This return skips the invalid-scratchpad message below, which is
                            // reached only for bad length or out-of-range values.
                            return;
                        }
                    }
                }
                this.InvalidCDUScratchPad();
            }
            if (SplitLine[1].Equals("45"))
            {
                // Entries with a dot, or of five or more characters, are refused. Other characters
                // are not checked, and "45" is stored as "0045".
                if (!this.CDUScratchpad.Contains(".") && this.CDUScratchpad.Length > 0 && this.CDUScratchpad.Length < 5)
                {
                    Acars.ETE = this.CDUScratchpad.PadLeft(4, '0');
                    ClearCDUScratchPad();
                    this.DrawInitPage(false);
                    WriteXML();
                }
                else
                {
                    this.InvalidCDUScratchPad();
                }
            }
            if (SplitLine[1].Equals("46"))
            {
                this.ActiveVelveno = (int)VelvenoPage.Menu;
                this.AcarsMenuActive = true;
                this.ClearScreen();
                this.DrawAcarsMenu();
            }
            if (SplitLine[1].Equals("50"))
            {
                // InitAfterOff is page 3, which is drawn by DrawInitPage2.
                this.ActiveVelveno = (int)VelvenoPage.InitAfterOff;
                this.AcarsMenuActive = true;
                this.ClearScreen();
                this.DrawInitPage2(false);
            }
        }

        /// <summary>
        /// The defect's mapping has the form "name-part". The name is looked up for a Q code, and
        /// the value is 1 when the second part contains "Sev", otherwise 0. The method returns true
        /// once both messages are sent.
        /// </summary>
        private async Task<bool> ApplyAcarsTechLogAsync(NORRIDOR.Velveno.Core.AcarsInfo.TechLogEntry t)
        {
            Console.WriteLine($"[TechLogSync] New TechLog: {t.Id} - {t.MalfunctionName}");
            // Cleared first, so a caller reads only this call's error.
            _lastTechLogOperationError = string.Empty;

            try
            {
                if (string.IsNullOrWhiteSpace(t.MEL?.NORRIDOR_Malfunction))
                {
                    return FailTechLogOperation(t.Id, "missing NORRIDOR malfunction mapping");
                }

                // Only the first two hyphen-separated parts are used; any further parts are
                // ignored.
                var mwords = t.MEL.NORRIDOR_Malfunction.Split('-');
                if (mwords.Length < 2)
                {
                    return FailTechLogOperation(t.Id, "invalid NORRIDOR malfunction mapping");
                }

                string code = norridorVariables.GetQcode(mwords[0]);
                if (string.IsNullOrWhiteSpace(code))
                {
                    return FailTechLogOperation(t.Id, "NORRIDOR variable is not recognised");
                }

                string val = mwords[1].Contains("Sev") ? "1" : "0";
                NORRIDORSocket.SendMessage(code + "=" + val + ";6;082547\n");
                // The pause keeps the malfunction message ahead of the follow-up message.
                await Task.Delay(200);
                NORRIDORSocket.SendMessage("Qi130=1\n");
                // State 1 is queued on success. A failure to queue it is only logged and does not
                // turn the result into false.
                try { aircraftCheckoutClient?.QueueTechLogState(t.Id, 1); }
                catch (Exception stateException)
                {
                    Console.WriteLine($"[TechLogSync] Malfunction {t.Id} applied but audit update failed: {stateException.Message}");
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[TechLogSync] Error sending malfunction {t.Id}: {ex.Message}");
                _lastTechLogOperationError = $"defect {t.Id} could not be applied";
                // State 2 records the failed apply; this call also runs inside its own catch, so
                // the method still returns false.
                try { aircraftCheckoutClient?.QueueTechLogState(t.Id, 2); }
                catch (Exception stateException)
                {
                    Console.WriteLine($"[TechLogSync] Failed to record apply failure for {t.Id}: {stateException.Message}");
                }
                return false;
            }
        }

        /// <summary>
        /// Runs as a heartbeat that copies the turnaround state into streamInfo and queues it to
        /// the checkout client.
        /// </summary>
        private async void UpdateTelemetryAsync()
        {
            if (!IsNorridorConnected) return;
            // Takes the gate without waiting, so a run that overlaps one in progress is simply
            // skipped. Returns after this point still release the gate in finally.
            if (!await _turnaroundTelemetryGate.WaitAsync(0)) return;
            try
            {
                TryStartInitDepartureTurnaround();
                // The turnaround fields are copied before the authorisation checks, so streamInfo
                // reflects them even when nothing is queued.
                streamInfo.TurnaroundCycleId = orchestrationLink.CurrentCycleId;
                streamInfo.TurnaroundRevision = orchestrationLink.CurrentRevision;
                streamInfo.TurnaroundMode = orchestrationLink.CurrentMode;
                streamInfo.TurnaroundSnapshot = orchestrationLink.CurrentSnapshot;
                if (aircraftCheckoutClient == null || !aircraftCheckoutClient.IsAuthorized)
                {
                    aircraftCheckoutClient?.ReportTurnaroundTelemetryIdle("portal authorization required");
                    return;
                }
                if (!_norridorRegistrationReceived || string.IsNullOrWhiteSpace(NORRIDORReg))
                {
                    aircraftCheckoutClient.ReportTurnaroundTelemetryIdle("waiting for NORRIDOR aircraft registration");
                    return;
                }

                // Identity fields other than fleet and registration are cleared on every
                // heartbeat.
                streamInfo.FlightBoardId = null;
                streamInfo.FleetId = aircraftCheckoutClient.SelectedFleetId;
                streamInfo.WorkspaceId = null;
                streamInfo.OperatingDateUtc = null;
                streamInfo.Registration = NORRIDORReg;
                streamInfo.FlightNumber = null;
                streamInfo.SampledUtc = DateTime.UtcNow;
                aircraftCheckoutClient.QueueStreamInfo(streamInfo);
                // Records the same timestamp that was queued in the sample.
                _lastTurnaroundQueuedUtc = streamInfo.SampledUtc;
            }
            catch (Exception ex)
            {
                UiDiagnosticsLog.Write("Turnaround telemetry heartbeat failed", ex);
            }
            finally
            {
                _turnaroundTelemetryGate.Release();
            }
        }

        /// <summary>
        /// The values match the ActiveVelveno numbers assigned on key presses, such as 3 for Init
        /// Page 2 and 4 for Crew.
        /// </summary>
        enum VelvenoPage
        {
            Menu = 0,
            Init = 1,
            Weather = 2,
            InitAfterOff = 3,
            Crew = 4,
            Messages = 5,
            Uplinks = 6,
            ReadMessage = 7,
            FreeText1 = 8,
            FreeText2 = 9,
            Summary = 10,
            WeightBalance = 11,
            AtcRequest = 12,
            PreDeparture = 13,
            Oceanic = 14,
            Defect = 15,
            DefectText = 16,
            FlightPlan = 17,
            Diversion = 18,
            DepartureArrival = 19,
            DepartureDelay = 20,
            ArrivalMessage = 21,
            Miscellaneous = 22,
            CommunicationsMode = 23,
            StoredDownlinks = 24,
            StoredDownlinkDetail = 25,
            PreviousFlight1 = 26,
            PreviousFlight2 = 27,
            PreviousFlightCrew = 28,
            Initial = 999

        }

        /// <summary>
        /// None, at 0, is the default value of the type.
        /// </summary>
        private enum FlightPlanRequestSelection
        {
            None = 0,
            RouteAndWind = 1,
            Route = 2,
            Winds = 3
        }

        private enum TechLogWorkspaceState
        {
            Pending = 0,
            Matched = 1,
            NotFound = 2,
            LookupFailed = 3
        }
    }

    /// <summary>
    /// Holds one seatbelt state change, with its team, event, source session and sequence number;
    /// Kind defaults to "seatbelt".
    /// </summary>
    internal sealed class SeatbeltOverlayChange
    {
        public Guid ExpectedTeamId { get; set; }
        public Guid EventId { get; set; }
        public Guid SourceSession { get; set; }
        public long Sequence { get; set; }
        public DateTime OccurredUtc { get; set; }
        public string Kind { get; set; } = "seatbelt";
        public bool IsOn { get; set; }
    }
}
