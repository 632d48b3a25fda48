/*
 * Holds an editable ATC request as string fields keyed by numeric codes, with separate validation
 * rules for oceanic and non-oceanic modes, and tracks its send lifecycle. Every edit bumps
 * Revision and returns State to DRAFT. BeginSend copies the fields into an AtcRequestSnapshot and
 * sets PENDING. Observe then accepts status updates only for the matching revision and request id.
 * Sync copies in the callsign and, outside oceanic mode, departure and destination, unless the
 * user has set those fields directly.
 */
namespace NORRIDOR.Velveno.UI;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

internal sealed class AtcRequestSnapshot
{
    private readonly Dictionary<string, string> fields;

    public bool Oceanic { get; }
    public string Callsign { get; }
    public string Route { get; }
    public string RouteDestination { get; }
    public string Sid { get; }
    public string this[string key] =>
        fields.ContainsKey(key)
            ? fields[key]
            : "";

    /// <summary>
    /// The address key depends on the mode, and it is the same key that Valid checks against the
    /// address pattern.
    /// </summary>
    public string Address => this[Oceanic ? "41" : "52"];
    public string Body =>
        !Oceanic
            ? AtcMessageBody.Pdc(Callsign,
                this["43"], this["51"], this["41"], this["42"],
                this["44"].Replace("_", ""))
            : AtcMessageBody.Oceanic(this["42"],
                this["51"], this["52"], this["43"], this["44"]);

    public AtcRequestSnapshot(bool oceanic, string callsign,
        Dictionary<string, string> values, string route,
        string destination, string sid)
    {
        Oceanic = oceanic;
        Callsign = callsign;
        // A new dictionary is built so that edits to the draft after BeginSend leave this snapshot
        // unchanged.
        fields = new Dictionary<string, string>(values);
        Route = route ?? "";
        RouteDestination = destination ?? "";
        Sid = sid ?? "";
    }
}

internal sealed class AtcRequestDraft
{
    /// <summary>
    /// Reset starts oceanic drafts at the first entry, and Set steps through these in order when
    /// field 41 is entered empty.
    /// </summary>
    static readonly string[] Addresses = [
        "PIKCLXS", "YQXXRAC", "REKCLXS", "SMACLXS"
    ];
    public bool Oceanic { get; }
    public string Callsign { get; private set; } = "";
    public long Revision { get; private set; }
    public Guid? RequestId { get; private set; }
    public string State { get; private set; } = "DRAFT";
    public DateTime? ClearAt { get; private set; }

    public string this[string key] =>
        fields.ContainsKey(key)
            ? fields[key]
            : "";

    /// <summary>
    /// Any state other than the three listed, such as PENDING, shows SENDING.
    /// </summary>
    public string Prompt => State switch
    {
        "SENT" => "SENT>",
        "FAILED" => "SEND FAILED",
        "DRAFT" => "SEND>",
        _ => "SENDING",
    };

    readonly Dictionary<string, string> fields = new();
    /// <summary>
    /// Once the user sets field 51 or 43 by hand, Sync stops overwriting it until Reset clears
    /// these flags.
    /// </summary>
    bool depOverride;
    bool destOverride;

    public AtcRequestDraft(bool oceanic)
    {
        Oceanic = oceanic;
        Reset();
    }

    public void Reset()
    {
        fields.Clear();
        depOverride = destOverride = false;
        if (Oceanic) fields["41"] = Addresses[0];
        Edit();
    }

    /// <summary>
    /// The new Revision makes Observe and CanClear reject updates carrying an older revision, so a
    /// request sent before the edit can no longer change this draft.
    /// </summary>
    void Edit()
    {
        Revision++;
        RequestId = null;
        State = "DRAFT";
        ClearAt = null;
    }

    /// <summary>
    /// Trims whitespace and then underscores, and uppercases the result; for example " __kjfk_ "
    /// becomes "KJFK". A value made only of 'b' becomes empty.
    /// </summary>
    public static string Clean(string value)
    {
        value = (value ?? "").Trim().Trim('_');
        return value.Length > 0 && value.All(c => c == 'b')
            ? ""
            : value.ToUpperInvariant();
    }

    public void Sync(string callsign, string departure, string destination)
    {
        callsign = callsign ?? "";
        // A callsign change alone counts as an edit, even in oceanic mode.
        var changed = Callsign != callsign;
        Callsign = callsign;
        if (!Oceanic)
        {
            departure = Clean(departure);
            destination = Clean(destination);
            if (!depOverride && this["51"] != departure)
            {
                fields["51"] = departure;
                changed = true;
            }
            if (!destOverride && this["43"] != destination)
            {
                fields["43"] = destination;
                changed = true;
            }
        }
        if (changed) Edit();
    }

    public bool Set(string key, string input)
    {
        if (key == "53") return false;
        // Field 44 is stored as typed, while other fields are trimmed and uppercased.
        var value = key == "44"
            ? input ?? ""
            : (input ?? "").Trim().ToUpperInvariant();
        // An empty entry advances the address: "PIKCLXS" is at index 0, so it becomes index 1. A
        // value not in the list gives -1 + 1, the first address.
        if (Oceanic && key == "41" && value.Length == 0)
            value = Addresses[(Array.IndexOf(Addresses, this[key]) + 1)
                % Addresses.Length];
        if (!Valid(key, value)) return false;
        fields[key] = value;
        if (!Oceanic && key == "51") depOverride = true;
        if (!Oceanic && key == "43") destOverride = true;
        Edit();
        return true;
    }

    public bool Valid(string key, string value)
    {
        if (key == "44")
            return value.Length <= 24
                && value.All(c => c >= 32 && c <= 126);
        if (key == (Oceanic ? "41" : "52"))
            return Regex.IsMatch(value, "^\\.?[A-Z]{3,7}$");
        if (Oceanic)
        {
            if (key == "42")
                return Regex.IsMatch(value, "^[A-Z0-9]{1,10}$");
            if (key == "43")
                return Regex.IsMatch(value, "^([01][0-9]|2[0-3])[0-5][0-9]$");
            if (key == "51")
                return Regex.IsMatch(value, "^[0-9]{2}$");
            if (key == "52")
                return Regex.IsMatch(value, "^[0-9]{3}$");
        }
        else
        {
            if (key == "41")
                return Regex.IsMatch(value, "^[A-Z0-9]{1,5}$");
            if (key == "42")
                return Regex.IsMatch(value, "^[A-Z]$");
            if (key == "43" || key == "51")
                return Regex.IsMatch(value, "^[A-Z]{4}$");
        }
        // Unknown keys are invalid, so Set rejects them.
        return false;
    }

    public bool Complete =>
        Callsign.Length > 0 && new[] {
            "41", "42", "43", "51", "52"
        }.All(k => Valid(k, this[k]));

    public AtcRequestSnapshot BeginSend(string route,
        string destination, string sid)
    {
        // Returns null while a send is in progress or when fields are incomplete.
        if (State != "DRAFT" || !Complete) return null;
        State = "PENDING";
        return new AtcRequestSnapshot(Oceanic, Callsign, fields,
            route, destination, sid);
    }

    public void SubmitFailed()
    {
        // Reverts only if no request id has been observed yet; once an id is known, State stays so
        // Observe can keep updating it.
        if (!RequestId.HasValue) State = "DRAFT";
    }

    public bool Observe(long revision, Guid id, string state, DateTime now)
    {
        // Updates are ignored if the draft was edited since sending, if it is not sending, or if
        // they carry a different id.
        if (Revision != revision || State == "DRAFT"
            || RequestId != null && RequestId != id)
            return false;
        RequestId = id;
        // After SENT the id is still recorded, but the state no longer changes.
        if (State == "SENT") return false;
        State = state;
        if (state == "SENT") ClearAt = now.AddSeconds(5);
        return true;
    }

    public bool CanClear(long revision, Guid id, DateTime now) =>
        Revision == revision
            && RequestId == id
            && State == "SENT"
            && ClearAt.HasValue
            && now >= ClearAt.Value;

    public static string Row(string left, string right = "")
    {
        left = left ?? "";
        right = right ?? "";
        if (left.Length + right.Length > 24)
            throw new ArgumentException(
                "ATC row exceeds 24 columns");
        // For example, Row("CALL", "ABC") pads "CALL" with 17 underscores to 21 columns, then
        // appends "ABC".
        return left.PadRight(24 - right.Length, '_') + right;
    }
    /// <summary>
    /// Prefixes half the spare columns, using integer division; for "ATC", (24 - 3) / 2 gives 10
    /// underscores, and Row adds the remaining 11.
    /// </summary>
    public static string Title(string text) => Row(
        new string(
            '_',
            (24 - text.Length) / 2
        ) + text);
}
