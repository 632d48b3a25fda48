/*
 * Drives OrchestrationLink by feeding protocol lines to ObserveNorridorLine and checks its cycle,
 * revision, snapshot, diagnostics and the lines it sends back. Every outgoing line lands in the
 * sent list, and helpers count the QUERY lines by reason. The clock is the mutable now field,
 * which the link reads through a lambda, so advancing it tests expiry and throttling without
 * waiting. The helpers State and Company build STATE3 records and company records, and each test
 * plays a sequence of them in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NORRIDOR.Velveno.Core;
using NORRIDOR.Velveno.UI;
using Syvalia.GroundServices;
using Xunit;

namespace NORRIDOR.Velveno.Tests
{
    public class OrchestrationLinkTests
    {
        /// <summary>
        /// Prefix carried by every line, both those the tests feed in and those they match in sent.
        /// </summary>
        private const string P = "addon=GROUND.HANDLING;;;;V1|";
        private readonly List<string> sent = new List<string>();
        private readonly List<string> diagnostics = new List<string>();
        /// <summary>
        /// Reassigning this moves the link's clock, because the constructor hands it a lambda that
        /// reads the field on every call.
        /// </summary>
        private DateTime now = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
        private readonly OrchestrationLink link;

        public OrchestrationLinkTests()
        {
            // The first argument receives every outgoing line; here it only appends to sent.
            link = new OrchestrationLink(sent.Add, () => now);
            link.StateDiagnostic += diagnostics.Add;
            // This reset sends one "connection reset" query, which the first test counts.
            link.ResetSession("");
        }

        /// <summary>
        /// Field order is session, revision, kind (BASE or DELTA) and cycle, then fixed fields with
        /// registration D-ABCD, then the items passed through as given, starting with their count.
        /// </summary>
        private static string State(string session, long revision, string kind, string cycle, string items) => P + "STATE3|" + session + "|" + revision + "|" + kind + "|" + cycle + "|ARRIVAL|AUTO|DEBOARDING|None|D-ABCD|" + items + "\n";
        /// <summary>
        /// The reason must match a whole pipe-delimited field after Uri.EscapeDataString, so
        /// "revision gap" is looked for as "revision%20gap".
        /// </summary>
        private int Queries(string reason) => sent.Count(l => l.StartsWith(P + "QUERY|") && l.Contains("|" + Uri.EscapeDataString(reason) + "|"));
        /// <summary>
        /// Serialises through CompanyWire.Write with airport EDDF, so tests vary only authority,
        /// cycle, revision, flight and handling.
        /// </summary>
        private string Company(string kind, string authority, string cycle, long revision, string flight, string handling) =>
            CompanyWire.Write(kind, new CompanySelection { AuthorityId = authority, CycleId = cycle, Revision = revision, FlightIdentity = flight, Airport = "EDDF", Handling = handling });

        [Fact]
        public void Baseline_and_next_delta_publish_state_and_the_snapshot_expires_after_10_seconds()
        {
            // The only query so far is the one sent by the ResetSession call in the constructor.
            Assert.Equal(1, Queries("connection reset"));
            link.ObserveNorridorLine(State("s1", 5, "BASE", "TA-1", "2|gpu|ON|replica-x|1"));
            Assert.Equal(("TA-1", 5L, "AUTO"), (link.CurrentCycleId, link.CurrentRevision, link.CurrentMode));
            Assert.Contains("\"gpu\":\"ON\"", link.CurrentSnapshot);
            Assert.DoesNotContain("replica-", link.CurrentSnapshot);
            Assert.Contains(diagnostics, d => d.StartsWith("State recovered"));

            // The delta arrives 2 s after the baseline, so the 10 s expiry checked below runs from
            // the delta, not the baseline.
            now = now.AddSeconds(2);
            // Item "door" is added and "gpu" is removed, as the next assertions show.
            link.ObserveNorridorLine(State("s1", 6, "DELTA", "TA-1", "1|door|OPEN|gpu"));
            Assert.Equal(6, link.CurrentRevision);
            Assert.Contains("\"door\":\"OPEN\"", link.CurrentSnapshot);
            Assert.DoesNotContain("gpu", link.CurrentSnapshot);

            // 9.9 s after the delta the snapshot is still there, and at exactly 10 s it returns
            // null.
            now = now.AddSeconds(9.9);
            Assert.NotNull(link.CurrentSnapshot);
            now = now.AddSeconds(0.1);
            Assert.Null(link.CurrentSnapshot);
        }

        [Fact]
        public void Rejected_deltas_request_a_throttled_baseline_until_one_arrives()
        {
            link.ObserveNorridorLine(State("s1", 5, "BASE", "TA-1", "0"));
            // A delta at the revision already held is dropped with no query.
            link.ObserveNorridorLine(State("s1", 5, "DELTA", "TA-1", "0"));
            Assert.Equal(0, Queries("stale revision"));

            // Revision 7 after 5 skips 6: state keeps TA-1/5, the snapshot is withdrawn and one
            // "revision gap" query goes out.
            link.ObserveNorridorLine(State("s1", 7, "DELTA", "TA-2", "0"));
            Assert.Equal(("TA-1", 5L), (link.CurrentCycleId, link.CurrentRevision));
            Assert.Null(link.CurrentSnapshot);
            Assert.Equal(1, Queries("revision gap"));

            // 4 s after the gap query a further rejected delta sends nothing, and at 5 s the next
            // one sends "baseline required", so requests are spaced at least 5 s apart.
            now = now.AddSeconds(4);
            link.ObserveNorridorLine(State("s1", 6, "DELTA", "TA-1", "0"));
            Assert.Equal(0, Queries("baseline required"));
            now = now.AddSeconds(1);
            link.ObserveNorridorLine(State("s2", 1, "DELTA", "TA-1", "0"));
            Assert.Equal(1, Queries("baseline required"));

            // A baseline is taken even with a new session and cycle, and the recovery time is
            // measured from the gap at t=0, giving 5.000.
            link.ObserveNorridorLine(State("s2", 9, "BASE", "TA-2", "0"));
            Assert.Equal(("TA-2", 9L), (link.CurrentCycleId, link.CurrentRevision));
            Assert.Contains("State recovered | seconds=5.000", diagnostics);
        }

        [Fact]
        public void Owner_change_forces_recovery_but_the_first_owner_does_not()
        {
            link.ObserveNorridorLine(State("s1", 5, "BASE", "TA-1", "0"));
            // The first two owner lines cause no query and leave the snapshot alone; only the
            // third one triggers recovery.
            link.ObserveNorridorLine(P + "OWNER|A|3\n");
            link.ObserveNorridorLine(P + "OWNER|B|1\n");
            Assert.Equal(0, Queries("owner changed"));
            Assert.NotNull(link.CurrentSnapshot);

            link.ObserveNorridorLine(P + "OWNER|B|4\n");
            Assert.Null(link.CurrentSnapshot);
            Assert.Equal(1, Queries("owner changed"));
            // Revision 6 would follow baseline 5, but after the owner change a delta is refused
            // until a baseline comes.
            link.ObserveNorridorLine(State("s1", 6, "DELTA", "TA-1", "0"));
            Assert.Equal(5, link.CurrentRevision);
        }

        [Fact]
        public async Task Fuel_preparation_completes_on_ready_and_is_released_on_cancel()
        {
            var stream = new StreamInfo();
            // The stream is stamped with the given time and a FUEL.PREPARE event carrying the
            // returned id is sent.
            var id = link.BeginFuelPreparation(stream, now);
            Assert.Equal(now, stream.FuelPreparationTime);
            Assert.Contains(P + "EVENT|2|FUEL.PREPARE|" + id + "\n", sent);
            var wait = link.WaitForFuelReadyAsync(id, TimeSpan.FromSeconds(10), CancellationToken.None);
            // A matching FUEL.READY line completes the pending wait with true.
            link.ObserveNorridorLine(P + "EVENT|2|FUEL.READY|" + id + "\n");
            Assert.True(await wait);

            var other = link.BeginFuelPreparation(stream, now);
            // With no READY line the wait times out and yields false.
            Assert.False(await link.WaitForFuelReadyAsync(other, TimeSpan.FromMilliseconds(20), CancellationToken.None));
            wait = link.WaitForFuelReadyAsync(other, TimeSpan.FromSeconds(10), CancellationToken.None);
            // Cancelling completes the pending wait with false, clears the stamp and sends
            // FUEL.RELEASE for that id.
            link.CancelFuelPreparation(other, stream);
            Assert.False(await wait);
            Assert.Null(stream.FuelPreparationTime);
            Assert.Contains(P + "EVENT|2|FUEL.RELEASE|" + other + "\n", sent);
            // Waiting on an id that has already been released still yields false.
            Assert.False(await link.WaitForFuelReadyAsync(other, TimeSpan.FromSeconds(10), CancellationToken.None));
        }

        [Fact]
        public void Company_proposal_is_confirmed_by_a_matching_state_and_other_states_are_held_or_dropped()
        {
            // The generation from BeginCompanyInit must be passed back to CompleteCompanyInit,
            // which sends a PROPOSE line.
            var generation = link.BeginCompanyInit();
            link.CompleteCompanyInit(generation, "NRD123", "d-abcd", "eddf");
            string kind; CompanySelection proposal;
            Assert.True(CompanyWire.TryRead(sent.Last(l => l.Contains("|PROPOSE|")), out kind, out proposal));
            // The lower-case registration and airport given above come out in upper case in the
            // proposal.
            Assert.Equal(("EDDF", "D-ABCD", "WISAG Ground Service", "Air BP"), (proposal.Airport, proposal.Registration, proposal.Handling, proposal.FuelName));
            Assert.Equal("Queued: EDDF / fuel Air BP", link.CompanyStatus);

            // Held until the state of authority s1 and cycle TA-1 is known.
            link.ObserveNorridorLine(Company("STATE", "s1", "TA-1", 1, "NRD123", "H1"));
            Assert.StartsWith("Queued", link.CompanyStatus);
            link.ObserveNorridorLine(State("s1", 5, "BASE", "TA-1", "0"));
            Assert.StartsWith("Confirmed: EDDF / handling H1", link.CompanyStatus);

            // A second state with the same cycle and revision 1 is not applied, so H1 stays.
            link.ObserveNorridorLine(Company("STATE", "s1", "TA-1", 1, "NRD123", "H2"));
            Assert.Equal("H1", link.CurrentCompanies.Handling);
            // A newer revision naming another flight leaves the status Pending rather than
            // confirmed.
            link.ObserveNorridorLine(Company("STATE", "s1", "", 2, "OTHER9", "H3"));
            Assert.StartsWith("Pending", link.CompanyStatus);
            // A newer revision with an empty flight is applied, giving H4.
            link.ObserveNorridorLine(Company("STATE", "s1", "", 3, "", "H4"));
            Assert.Equal("H4", link.CurrentCompanies.Handling);

            var before = sent.Count(l => l.Contains("|PROPOSE|"));
            // A REQUEST record makes the link send the proposal once more.
            link.ObserveNorridorLine(Company("REQUEST", "s1", "", 0, "", ""));
            Assert.Equal(before + 1, sent.Count(l => l.Contains("|PROPOSE|")));
        }
    }
}
