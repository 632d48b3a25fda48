using System;
using System.Threading.Tasks;
using NORRIDOR.Velveno.Core;
using NORRIDOR.Velveno.Core.Classes;

namespace NORRIDOR.Velveno.UI
{
    // Pre-fuel on Ready to Board and the manual loadsheet fuel.
    public partial class MainForm
    {
        private StreamInfo streamInfo = new StreamInfo();
        private bool BoardingDoesPreFuel = true;
        private bool _localFuelSessionActive;
        private Efueling _activeFuelOrder;

        private bool BeginLocalFuelSession() => false;

        private void SetLocalFuelTarget(int kg)
        {
        }

        private Task<bool> WaitForFuelVehicleReadyAsync(string reason) => Task.FromResult(false);

        private void StartManagedFuelConnection(string orderId, string reason)
        {
        }

        private void CancelFuelVehiclePreparation()
        {
        }

        private void HandleFuelTruckState(int state, string reason)
        {
        }

        private void RecordManualLoadsheetFuel(decimal value, bool pounds)
        {
        }

        private void ResetFinalLoadsheetEngineRuntimeState()
        {
        }
    }
}
