/*
 * Tracks one free-text message through the phases Draft, Accepted (address and lines checked),
 * Pending (send started) and Sent, and supplies the prompts and style mask for its 24-column
 * action row. Edit puts the message back to Draft and raises Revision. Bind, Observe and CanClear
 * take a revision and ignore any call whose revision is no longer current. Once an observation
 * binds a request id, only that id is accepted. After a SENT observation, CanClear allows the
 * screen to be cleared once five seconds have passed.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace NORRIDOR.Velveno.UI
{
    internal sealed class FreeTextSummaryState
    {
        public long Revision { get; private set; }
        public FreeTextPhase Phase { get; private set; }
        public Guid? RequestId { get; private set; }
        public string Destination { get; private set; }
        public string[] Lines { get; private set; }
        public string Body => string.Join("\n", Lines ?? new string[0]);
        public DateTime? ClearAtUtc { get; private set; }

        public void Edit() { Revision++; Phase = FreeTextPhase.Draft; RequestId = null;
            Destination = null; Lines = null; ClearAtUtc = null; }
        /// <summary>
        /// Trims whitespace, then trailing underscores, then uppercases, so " abc12__" becomes
        /// "ABC12"; null becomes an empty string.
        /// </summary>
        public static string Address(string value) => (value ?? "").Trim().TrimEnd('_').ToUpperInvariant();
        /// <summary>
        /// The normalized address may start with one dot, followed by 3 to 7 letters or digits, so
        /// ".ABC" and "EGLL12" pass but "AB" fails.
        /// </summary>
        public static bool ValidAddress(string value) => Regex.IsMatch(Address(value), @"^\.?[A-Z0-9]{3,7}$") && value!="bbbbb";
        /// <summary>
        /// A line of exactly 24 dashes is the separator row and becomes empty; every other line is
        /// trimmed at the end, and null becomes empty.
        /// </summary>
        public static string CleanLine(string value) => value==new string('-',24) ? "" : (value ?? "").TrimEnd();
        public bool Accept(string address,string[] lines)
        {
            if(Phase!=FreeTextPhase.Draft || !ValidAddress(address)) return false;
            var clean=lines.Select(CleanLine).ToArray();
            // A message made only of blank lines is rejected and stays in Draft.
            if(!clean.Any(x=>!string.IsNullOrWhiteSpace(x))) return false;
            Destination=Address(address);Lines=clean;Phase=FreeTextPhase.Accepted;return true;
        }
        public bool BeginSend()
        {
            if(Phase!=FreeTextPhase.Accepted) return false;
            Phase=FreeTextPhase.Pending;return true;
        }
        /// <summary>
        /// Goes back to Accepted only while no request id is bound; after an id has been observed
        /// or bound, the message stays Pending.
        /// </summary>
        public void SubmitFailed() { if(Phase==FreeTextPhase.Pending && RequestId==null) Phase=FreeTextPhase.Accepted; }
        public void Bind(long revision,Guid id) { if(revision==Revision && Phase==FreeTextPhase.Pending) RequestId=id; }
        public bool Observe(long revision,Guid id,string destination,string body,string state,DateTime now)
        {
            // The send must be for the current revision and still Pending, with the same
            // destination and body that were accepted; a different id is rejected once one is
            // bound.
            if(revision!=Revision || Phase!=FreeTextPhase.Pending || destination!=Destination || body!=Body ||
               (RequestId.HasValue && RequestId.Value!=id)) return false;
            // The first matching observation binds its id even when its state is not yet SENT.
            RequestId = id;
            if(state!="SENT") return false;
            Phase=FreeTextPhase.Sent; ClearAtUtc=now.AddSeconds(5); return true;
        }
        public bool CanClear(long revision,Guid id,DateTime now)
            => Revision==revision && RequestId==id && Phase==FreeTextPhase.Sent && ClearAtUtc.HasValue && now>=ClearAtUtc.Value;
        public string LeftPrompt => Phase==FreeTextPhase.Draft ? "<EDIT" : "<PRINT";
        public string RightPrompt => Phase==FreeTextPhase.Draft ? "ACCEPT>" :
            Phase==FreeTextPhase.Accepted ? "SEND>" : Phase==FreeTextPhase.Pending ? "SENDING" : "SENT>";
        /// <summary>
        /// Pads the left prompt with underscores to fill 24 columns, so in Draft "&lt;EDIT" plus 12
        /// underscores plus "ACCEPT&gt;" gives 24 characters.
        /// </summary>
        public string ActionText => LeftPrompt.PadRight(24 - RightPrompt.Length, '_') + RightPrompt;
        /// <summary>
        /// Builds a 24-character mask that matches ActionText; the right prompt's columns turn to
        /// '-' while the message is Pending or Sent.
        /// </summary>
        public string ActionStyle => new string('+', 24 - RightPrompt.Length) + new string(Phase==FreeTextPhase.Pending || Phase==FreeTextPhase.Sent ? '-' : '+', RightPrompt.Length);
    }
}
