// Example: the libraries' public jobs on input this program makes in a temp folder.
// Run under Mono with MONO_IOMAP=all (AlternateCalculator opens "Resources\alternates.db").
using H3;
using H3.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NORRIDOR.Perf.Core;
using NORRIDOR.Velveno.Core;
using NORRIDOR.Velveno.Core.Classes;
using NORRIDOR.Velveno.Shared;
using NORRIDOR.Velveno.UI;

/// <summary>
/// Runs library calls on files it writes into a fresh temporary folder, prints each result to the
/// console, and deletes the folder at the end.
/// </summary>
static class Program
{
    /// <summary>
    /// Creates any missing directories under root before writing, so callers can pass nested
    /// relative paths; an existing file is overwritten.
    /// </summary>
    static void Write(string root, string relative, string text)
    {
        string path = Path.Combine(root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    static void Main()
    {
        // Invariant culture makes every ToString and string.Format below print '.' decimals and
        // fixed date forms whatever the machine's settings.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The "N" format gives 32 hex digits without hyphens, so each run gets its own folder
        // name.
        string work = Path.Combine(Path.GetTempPath(), "velveno-example-" + Guid.NewGuid().ToString("N"));

        Console.WriteLine("== Alternates database");
        // Each line written here has a destination before ';' and its alternates after it,
        // comma-separated.
        Write(work, "Resources/alternates.db", "EGLL;EGKK,EGSS,EGGW\nEDDF;EDDK,EDDS\nLFPG;LFPO,EBBR\n");
        // Set before the calculator is created, so its relative resource path resolves inside the
        // temporary folder.
        Environment.CurrentDirectory = work;
        var altn = new AlternateCalculator();
        Console.WriteLine("LoadData: " + altn.LoadData() + ", " + altn.AltnList.Count + " destinations");
        foreach (var a in altn.AltnList) Console.WriteLine("  " + a.DestAirport + " -> " + string.Join(" ", a.Alternates));

        Console.WriteLine("== ACARS paged messages");
        var messages = new List<AcarsMessages>
        {
            new AcarsMessages { From = "OPS", ReadState = "OLD", MessageContent = "PG 2/2\nGATE B44 ON ARRIVAL" },
            new AcarsMessages { From = "DISP", ReadState = "OLD", MessageContent = "METAR EGLL 141420Z 24012KT 9999 SCT030 15/08 Q1012" },
            new AcarsMessages { From = "OPS", ReadState = "NEW", MessageContent = "PG 1/2\n\nDLH900 EXPECT STAND CHANGE" },
        };
        // The list holds page 2 before page 1 of one OPS message, with an unrelated message
        // between them; the merge works in place, so the loop below prints the changed list.
        AcarsHelper.MergePagedMessagesInPlace(messages);
        foreach (var m in messages) Console.WriteLine("  [" + m.From + " " + m.ReadState + "] " + m.MessageContent.Replace("\n", " / "));
        Console.WriteLine("Word groups (limit 24): " + string.Join(" | ", AcarsMessageForm.GetWordGroups("REQUEST FUEL FIGURES AND LOADSHEET FOR DLH900 EDDF EGLL", 24)));

        Console.WriteLine("== Stanford GPS-interference cache");
        DateTime now = DateTime.UtcNow;
        // The yyyy/MM/dd form makes the cache paths below nest as year, month and day folders.
        string cache = Path.Combine(work, "stanford"), today = now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        // Doubled braces escape string.Format, so only {0}, the pre-spoofing latitude, and {1},
        // the spoofed altitude, are filled in.
        string sample = "{{\"beforeSpoofing\":{{\"lat\":{0},\"lon\":33.0,\"alt\":11000}},\"spoofedInto\":{{\"lat\":31.99,\"lon\":35.0,\"alt\":{1}}}}}";
        Write(cache, "spoofing/" + today + "/events.json", "{\"events\":[{\"eventId\":\"7\",\"latitude\":34.6,\"longitude\":33.1,\"numFltAffected\":12}]}");
        // Event 7 gets two samples: latitude 34.0 with altitude 1000, and latitude 35.0 with
        // altitude 1200.
        Write(cache, "spoofing/" + today + "/beforeAndDuringSpoofing.json", "{\"data\":{\"event_7\":[" + string.Format(sample, 34.0, 1000) + "," + string.Format(sample, 35.0, 1200) + "]}}");
        // A day 30 days back lies outside the 7-day window used below.
        Write(cache, "spoofing/" + now.AddDays(-30).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "/events.json", "[]");
        // FromLatLng takes radians, hence the conversion; resolution 4 gives 7 + 12 = 19 cell
        // bits, split into 9 row and 10 column bits, a grid of 512 by 1024 cells.
        string cell = H3Index.FromLatLng(new LatLng(54.7 * Math.PI / 180, 20.5 * Math.PI / 180), 4).ToString();
        Write(cache, "jamming/" + today + "/heatmap.json", "{\"data\":[{\"h3Index\":\"" + cell + "\",\"timestamp\":\"" + now.ToString("yyyy-MM-dd") + "T00:00:00Z\",\"granularity\":\"DAILY\",\"lowQualityCount\":7,\"totalAircraftCount\":15}]}");
        var store = new GpsInterferenceZoneStore();
        store.Replace(StanfordGpsInterferenceEventLoader.LoadRecentEvents(cache, 7, now));
        foreach (var z in store.Snapshot())
            Console.WriteLine("  " + z.Name + ": " + z.Kind + " at " + z.LatitudeDeg.ToString("0.00") + "," + z.LongitudeDeg.ToString("0.00") + " radius " + z.DerivedRadiusNm?.ToString("0.0") + " NM, "
                + z.AffectedFlights + " flights, evidence " + z.HasEvidence + ", contains 34.7/33.0: " + z.Contains(34.7, 33.0, z.DerivedRadiusNm ?? 0) + "\n    " + z.ToQs572(z.DerivedRadiusNm ?? 0));
        // Concatenation runs left to right, so all events are counted before PruneOldDays runs.
        Console.WriteLine("All events: " + StanfordGpsInterferenceEventLoader.LoadAllEvents(cache).Count + ", pruned old days: " + StanfordGpsInterferenceCache.PruneOldDays(cache, 7, now));

        Console.WriteLine("== Loadsheet fuel");
        // The m suffixes keep every amount a decimal, which these calls take.
        var fuel = LoadsheetFuel.Calculate(LoadsheetFuel.Resolve(21000m, null, 18000m), 150000m, 500m, 15000m);
        string prelim = "LOADSHEET PRELIMINARY\nEDDF-EGLL DLH900/14 D-AIZA\nTOF 17500\nTOW 167500\nLAW 152500 MAX 182000\nUNDLD 29500\nSEATROW TRIM\n";
        string final = "LOADSHEET FINAL 0915\nALL WEIGHTS IN KILOS\nTAXI WGT 168000 MAX 174200\nTAKE OFF FUEL 17500\nTAKE OFF WEIGHT EST 167500\nLANDING WEIGHT EST 152500\n";
        Console.Write(fuel.PreliminaryWithTaxiDetails(prelim, final) + "--\n" + fuel.Detailed(final) + "--\n" + fuel.Azf("- FWT/018000\n- TOW/167500\n- OWT/043000\n", 18000m));
        Console.WriteLine("46297 LB = " + LoadsheetFuel.Kg(LoadsheetFuel.ToKg(46297m, true)) + " KG");

        Console.WriteLine("== NORRIDOR.Perf.Core holders");
        var result = new ResultData(45f, 1.42f, 18500f, 142, 151, 146);
        Console.WriteLine("ResultData: flex " + result.AssumedTemp + " EPR " + result.EPR + " payload " + result.TOPayload + " V1/VR/V2 " + result.V1 + "/" + result.VR + "/" + result.V2);
        var v = new VSpeedsIndex { Letter = "C", Weight = 170, V1 = 142, VR = 146, V2 = 151, Grey = "" };
        var w = new WeightIndex { Weight = 170, WeightInIdx = 12, WeightOutIdx = 40 };
        var p = new PressureIndex { Pressure = 1013, PressureInIdx = 3, PressureOutIdx = 9 };
        var c = new ClimbEPRIndex { ClimbPress = 2000, ClimbTemp = 15f, ClimbEPR = 1.38f };
        Console.WriteLine("VSpeedsIndex " + v.Letter + " " + v.Weight + "t: " + v.V1 + "/" + v.VR + "/" + v.V2 + ", WeightIndex " + w.Weight + " [" + w.WeightInIdx + "," + w.WeightOutIdx + "], PressureIndex "
            + p.Pressure + " [" + p.PressureInIdx + "," + p.PressureOutIdx + "], ClimbEPRIndex " + c.ClimbPress + " ft " + c.ClimbTemp + " C EPR " + c.ClimbEPR);
        // Each holder is printed straight after construction, with no property set.
        Console.WriteLine("Zeroed until set: " + new TempIndex().Temp + " " + new WindIndex().Wind + " " + new SlopeIndex().Slope + " " + new V2MinIndex().V2Speed + " " + new VMCGIndex().VMCGOutIdx + " "
            + new VRegionIndex().Region + " " + new ClimbIndex().PressAlt + " " + new EprIndex().EprOutIdx + " " + new HardyEprIndex().HardyTO);

        // The working directory still points inside the folder deleted next, so it is moved out
        // first; the recursive delete then removes every file written above.
        Environment.CurrentDirectory = Path.GetTempPath();
        Directory.Delete(work, true);
    }
}
