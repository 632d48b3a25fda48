using System.Collections.Generic;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// A captured final report: the aircraft registration and the report's fields in order.
    /// </summary>
    internal sealed class FinalReportSnapshot
    {
        public string Registration { get; set; } = "";
        public List<KeyValuePair<string, string>> Fields { get; set; } = new List<KeyValuePair<string, string>>();
    }

    internal static class FinalReportFormatter
    {
        /// <summary>
        /// A blank or missing value is shown as "—"; any other is trimmed.
        /// </summary>
        internal static string Clean(string value) => string.IsNullOrWhiteSpace(value) ? "—" : value.Trim();
    }
}
