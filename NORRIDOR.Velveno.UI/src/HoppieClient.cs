using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NORRIDOR.Velveno.Core;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// The Hoppie ACARS network client. Every exchange is one POST to the connect endpoint (the
    /// HoppieUrl setting) with the form fields logon, from, to, type and packet; the network
    /// answers "ok {...}" or "error {...}". The network keeps no session: "connected" means the
    /// last ping was accepted and the client may send and poll.
    /// </summary>
    internal sealed class HoppieClient
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        private static readonly Regex polled = new Regex(@"\{(\S+)\s+(\S+)\s+\{(.*?)\}\}(?=\s*(?:\{|$))", RegexOptions.Singleline);

        public string Logon { get; set; } = "";
        public string Callsign { get; set; } = "";
        public bool Connected { get; private set; }
        /// <summary>The last refusal or transport failure; null after a successful exchange.</summary>
        public string LastError { get; private set; }
        public List<AcarsMessages> Messages { get; } = new List<AcarsMessages>();

        /// <summary>
        /// Pings the network with the logon code and callsign; connected when it answers ok.
        /// </summary>
        public async Task<bool> ConnectAsync()
        {
            if (Callsign.Length == 0) { LastError = "no callsign"; return Connected = false; }
            return Connected = (await PostAsync("ping", "SERVER", "")).Ok;
        }

        public void Disconnect()
        {
            Connected = false;
            LastError = null;
        }

        /// <summary>
        /// Sends one message (telex, cpdlc, progress...) while connected.
        /// </summary>
        public Task<HoppieReply> SendAsync(string type, string to, string packet)
        {
            if (Connected && Callsign.Length > 0) return PostAsync(type, to, packet);
            return Task.FromResult(new HoppieReply(false, LastError = Connected ? "no callsign" : "not connected"));
        }

        /// <summary>
        /// Fetches and removes the messages waiting for the callsign ("{FROM type {packet}}"
        /// each) and keeps them as new messages, paged ones merged.
        /// </summary>
        public async Task PollAsync()
        {
            var reply = await SendAsync("poll", "SERVER", "");
            if (!reply.Ok) return;
            foreach (Match m in polled.Matches(reply.Text))
                Messages.Add(new AcarsMessages { From = m.Groups[1].Value, ReadState = "NEW", MessageContent = m.Groups[3].Value });
            AcarsHelper.MergePagedMessagesInPlace(Messages);
        }

        /// <summary>
        /// Starts a new flight's exchanges: stored messages and the last error go; logon, callsign
        /// and connection stay.
        /// </summary>
        public void Reset()
        {
            ClearStoredMessages();
            LastError = null;
        }

        public void ClearStoredMessages() => Messages.Clear();

        private async Task<HoppieReply> PostAsync(string type, string to, string packet)
        {
            HoppieReply reply;
            try
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["logon"] = Logon, ["from"] = Callsign, ["to"] = to, ["type"] = type, ["packet"] = packet });
                using (var response = await http.PostAsync(ConfigurationManager.AppSettings["HoppieUrl"], form))
                {
                    string body = (await response.Content.ReadAsStringAsync()).Trim();
                    var error = Regex.Match(body, @"^error\s*\{(.*)\}$", RegexOptions.Singleline);
                    if (body == "ok" || body.StartsWith("ok ", StringComparison.Ordinal)) reply = new HoppieReply(true, body.Substring(2).Trim());
                    else reply = new HoppieReply(false, error.Success ? error.Groups[1].Value : "HTTP " + (int)response.StatusCode + " " + body);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is InvalidOperationException || ex is UriFormatException || ex is ArgumentException)
            {
                UiDiagnosticsLog.Write("Hoppie " + type, ex.GetBaseException().Message);
                reply = new HoppieReply(false, "server unreachable");
            }
            LastError = reply.Ok ? null : reply.Text;
            return reply;
        }
    }

    /// <summary>
    /// The network's answer: ok with the text after it, or the error's reason.
    /// </summary>
    internal sealed class HoppieReply
    {
        public HoppieReply(bool ok, string text) { Ok = ok; Text = text; }
        public bool Ok { get; }
        public string Text { get; }
    }
}
