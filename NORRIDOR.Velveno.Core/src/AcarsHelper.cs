/*
 * Merges paged messages in place. Every message whose text starts with a "PG n/m" header is
 * collected, ordered by n, stripped of its header line and leading blank lines, and joined into
 * one new message. Messages without a header keep their relative order, and the merged message is
 * appended after them. Null entries and entries with null content are dropped. All paged messages
 * become a single message, whatever their sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORRIDOR.Velveno.Core
{
    public static class AcarsHelper
    {
        public static void MergePagedMessagesInPlace(List<AcarsMessages> messages)
        {
            if (messages == null || messages.Count == 0)
                return;

            var pgRegex = new System.Text.RegularExpressions.Regex(@"^PG\s*(\d+)\s*/\s*(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            var pages = new List<(int index, int total, AcarsMessages msg)>();
            var others = new List<AcarsMessages>();

            foreach (var msg in messages)
            {
                if (msg == null || msg.MessageContent == null)
                    continue;

                string normalized = msg.MessageContent.Replace("\r\n", "\n").Replace("\r", "\n");
                var match = pgRegex.Match(normalized);

                if (match.Success)
                {
                    // Both groups hold only digits, so parsing fails only on overflow, which
                    // leaves 0.
                    int.TryParse(match.Groups[1].Value, out int idx);
                    int.TryParse(match.Groups[2].Value, out int tot);
                    pages.Add((idx, tot, msg));
                }
                else
                {
                    // Non-paged messages are left entirely alone
                    others.Add(msg);
                }
            }

            if (pages.Any())
            {
                // Pages that arrive as 2/2 and then 1/2 are joined as page 1 followed by page 2.
                pages.Sort((a, b) => a.index.CompareTo(b.index));

                string mergedBody = string.Join("\n", pages.Select(p =>
                {
                    var lines = p.msg.MessageContent.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n').ToList();

                    // The whole first line is removed, including any text that follows the header
                    // on that line.
                    if (lines.Count > 0 && pgRegex.IsMatch(lines[0]))
                        lines.RemoveAt(0);

                    while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines[0]))
                        lines.RemoveAt(0);

                    return string.Join("\n", lines);
                }));

                var mergedMsg = new AcarsMessages
                {
                    From = pages.First().msg.From,
                    ReadState = pages.Any(p => p.msg.ReadState.Equals("NEW", StringComparison.OrdinalIgnoreCase)) ? "NEW" : pages.First().msg.ReadState,
                    MessageContent = mergedBody.TrimEnd()
                };

                others.Add(mergedMsg);
            }

            // The list is cleared and refilled, so callers holding this same list reference see
            // the result.
            messages.Clear();
            messages.AddRange(others);
        }
    }
}
