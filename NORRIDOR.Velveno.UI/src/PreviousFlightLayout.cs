/*
 * Lays out a stored final report as rows 24 columns wide for three display pages: page 3 shows
 * crew, page 2 shows times, fuel and autoland, and any other page number shows flight details.
 * Field values are looked up by key and converted to uppercase. Values that
 * FinalReportFormatter.Clean reports as empty are shown as dashes, and fuel figures are converted
 * to tonnes or thousands of pounds.
 */
using System;
using System.Globalization;
using System.Linq;

namespace NORRIDOR.Velveno.UI
{
    internal static class PreviousFlightLayout
    {
        internal static string Value(FinalReportSnapshot report, string key)
        {
            string value=report.Fields.FirstOrDefault(f=>f.Key==key).Value;
            // When Clean gives the em dash placeholder, five dashes are shown; otherwise the
            // trimmed uppercase raw value is shown.
            return FinalReportFormatter.Clean(value)=="—" ? "-----" : value.Trim().ToUpperInvariant();
        }

        internal static string Columns(string left,string right)
        {
            // Spaces become underscores, which fill blank columns on the display.
            left=(left ?? "").Replace(' ','_'); right=(right ?? "").Replace(' ','_');
            // The right text is capped at 14 characters, and the left text is cut to fit whatever
            // space remains, so each row is exactly 24 characters.
            if(right.Length>14) right=right.Substring(0,14);
            const int width=24; int max=width-right.Length;
            if(left.Length>max) left=left.Substring(0,max);
            return left.PadRight(max,'_')+right;
        }

        internal static string ThreeColumns(string left,string centre,string right)
        {
            var row=new string('_',24).ToCharArray();
            // Writes at most 8 characters of the text, starting at the given column.
            Action<string,int> place=(text,start)=>{ for(int i=0;i<Math.Min(text.Length,8);i++) row[start+i]=text[i]; };
            place(left,0);
            // The centre text is centred by its length, capped at 8, so "DOORS" starts at column
            // (24-5)/2 = 9; the right text is then right-aligned and written last, so it
            // overwrites any overlap.
            place(centre,(24-Math.Min(centre.Length,8))/2);
            place(right,24-Math.Min(right.Length,8));
            return new string(row);
        }

        internal static string Fuel(FinalReportSnapshot report,bool arrival,bool pounds)
        {
            double fuel;
            // Text that is not a number, NaN, infinite or negative shows as "---.-".
            if(!double.TryParse(Value(report,arrival?"ARRIVAL FUEL T":"DEPARTURE FUEL KG"),NumberStyles.Float,CultureInfo.InvariantCulture,out fuel) || double.IsNaN(fuel) || double.IsInfinity(fuel) || fuel<0) return "---.-";
            // Departure fuel is stored in kilograms and converted to tonnes; arrival fuel is
            // already in tonnes.
            if(!arrival) fuel/=1000d;
            // Divides by kilograms per pound, giving thousands of pounds: 12345 kg becomes 12.345
            // t, shown as "12.3", or 27.2 in pounds.
            if(pounds) fuel/=.45359237;
            return fuel.ToString("0.0",CultureInfo.InvariantCulture);
        }

        internal static string[] Lines(FinalReportSnapshot report,int page,bool pounds)
        {
            Func<string,string> value=key=>Value(report,key);
            // Each page returns 12 rows, with the dashed separator as row 11 and the prompts as
            // row 12.
            if(page==3) return new[]{Columns("CAPT","CO-PILOT"),Columns(value("CAPT"),value("FO")),
                Columns("FC REPORT","SUPL 1"),Columns(value("FC REPORT"),value("SUPL 1")),
                Columns("SUPL 2","SUPL 3"),Columns(value("SUPL 2"),value("SUPL 3")),
                Columns("SCCM","CC REPORT"),Columns(value("SCCM"),value("CC REPORT")),
                Columns("",""),Columns("",""),new string('-',24),Columns("<PREV FLT","")};
            if(page==2) return new[]{ThreeColumns("OUT","DOORS","OFF"),ThreeColumns(value("OUT"),value("DOORS"),value("OFF")),Columns("ON","IN"),Columns(value("ON"),value("IN")),
                Columns("BLK TIME","FLT TIME"),Columns(value("BLOCK TIME"),value("FLIGHT TIME")),Columns("FUEL REM","LDG PILOT"),Columns(Fuel(report,true,pounds),value("LANDING PILOT")),Columns("AUTOLAND",""),Columns(value("AUTOLAND"),""),new string('-',24),Columns("<INIT/PRES","PRINT>")};
            return new[]{Columns("FLT NO","FLT DATE"),Columns(value("FLIGHT"),value("FLIGHT DATE")),Columns("DEP",""),Columns(value("FROM"),""),
                Columns("DEST",""),Columns(value("TO"),"CREW DETAILS>"),Columns("FOB",""),Columns(Fuel(report,false,pounds),""),
                Columns("ETE",""),Columns(value("PLANNED ETE"),""),new string('-',24),Columns("<INIT/PRES","PRINT>")};
        }
    }
}
