using System;
using System.Threading;
using System.Threading.Tasks;
using NORRIDOR.Velveno.Core;
using NORRIDOR.Velveno.Core.Classes;
using NORRIDOR.Velveno.Shared;

namespace NORRIDOR.Velveno.UI
{
    // Pre-fuel on Ready to Board and the manual loadsheet fuel. NORRIDOR's fuel truck state is
    // Qi220: 0 disconnected, any other value connected; VELVENO connects it with Qi220=1.
    public partial class MainForm
    {
        private static readonly TimeSpan FuelReadyTimeout = TimeSpan.FromMinutes(5);
        private StreamInfo streamInfo = new StreamInfo();
        private bool BoardingDoesPreFuel = true;
        private bool _localFuelSessionActive;
        private Efueling _activeFuelOrder;
        private int _localFuelTargetKg;
        private string _fuelPreparationId;
        private decimal? _manualLoadsheetFuelKg;

        // A local session needs the link and a loadsheet fuel target, and runs once at a time.
        private bool BeginLocalFuelSession()
        {
            if (!IsNorridorConnected || _localFuelSessionActive || _localFuelTargetKg <= 0) return false;
            _localFuelSessionActive = true;
            return true;
        }

        private void SetLocalFuelTarget(int kg) => _localFuelTargetKg = kg;

        // Asks the ground-handling add-on for a fuel vehicle (FUEL.PREPARE) and waits for its
        // FUEL.READY; without one in time the vehicle is released again.
        private async Task<bool> WaitForFuelVehicleReadyAsync(string reason)
        {
            string id = _fuelPreparationId = orchestrationLink.BeginFuelPreparation(streamInfo, DateTime.UtcNow);
            UiDiagnosticsLog.Write(reason, "Fuel vehicle " + id + " requested.");
            bool ready = await orchestrationLink.WaitForFuelReadyAsync(id, FuelReadyTimeout, CancellationToken.None);
            if (!ready && _fuelPreparationId == id) CancelFuelVehiclePreparation();
            UiDiagnosticsLog.Write(reason, "Fuel vehicle " + id + (ready ? " ready." : " not ready."));
            return ready;
        }

        private void StartManagedFuelConnection(string orderId, string reason)
        {
            UiDiagnosticsLog.Write(reason, "Fuel truck connected for " + (orderId ?? "local target " + _localFuelTargetKg + " kg") + ".");
            NORRIDORSocket.SendMessage("Qi220=1\n");
            HandleFuelTruckState(1, reason);
        }

        // Releases the prepared vehicle, if any, and ends the local session.
        private void CancelFuelVehiclePreparation()
        {
            _localFuelSessionActive = false;
            if (_fuelPreparationId == null) return;
            orchestrationLink.CancelFuelPreparation(_fuelPreparationId, streamInfo);
            _fuelPreparationId = null;
        }

        // A connection after none starts a new fuelling; a disconnection ends the local session.
        private void HandleFuelTruckState(int state, string reason)
        {
            if (state != 0 && streamInfo.FuelTruck.GetValueOrDefault() == 0)
            {
                streamInfo.FuelStartTime = DateTime.UtcNow;
                streamInfo.FuelEndTime = null;
            }
            if (state == 0) _localFuelSessionActive = false;
            streamInfo.FuelTruck = state;
            UiDiagnosticsLog.Write("Fuel truck", "state " + state + " (" + reason + ")");
        }

        // The loadsheet fuel is entered in thousands of the display unit.
        private void RecordManualLoadsheetFuel(decimal value, bool pounds) => _manualLoadsheetFuelKg = LoadsheetFuel.ToKg(value * 1000m, pounds);

        private void ResetFinalLoadsheetEngineRuntimeState()
        {
            _manualLoadsheetFuelKg = null;
            _localFuelTargetKg = 0;
        }
    }
}
