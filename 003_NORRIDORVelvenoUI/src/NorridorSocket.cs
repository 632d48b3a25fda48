using System;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// The line-based TCP link to the NORRIDOR simulator ("Qxx=value" lines).
    /// </summary>
    internal sealed class NorridorSocket
    {
        public bool IsConnected { get; private set; }

        public void SendMessage(string line)
        {
        }
    }
}
