/*
 * Tracks one diversion request's send status, including its METS and AIS sub-requests, and
 * validates airport code and ETA input.
 */
using System;
using System.Text.RegularExpressions;

namespace NORRIDOR.Velveno.UI
{
    internal sealed class DiversionState
    {
        internal readonly Guid RequestId = Guid.NewGuid();
        internal bool Accepted, Pending, MetsPending, MetsCompleted, MetsFailed, AisQueued, AisPending, AisFailed;
        internal string ResolvedAirport, Error;
        internal string Prompt
        {
            // Any of the three pending flags shows SENDING before accepted or failed status.
            get { return Pending || MetsPending || AisPending ? "SENDING" : (Accepted ? "SENT>" : (Error == null ? "SEND>" : "SEND FAILED")); }
        }
        internal static bool AirportValid(string value) { return Regex.IsMatch(value ?? "", "^[A-Z]{3,4}$"); }
        internal static bool EtaValid(string value) { return Regex.IsMatch(value ?? "", "^(?:[01][0-9]|2[0-3])[0-5][0-9]$"); }
    }
}
