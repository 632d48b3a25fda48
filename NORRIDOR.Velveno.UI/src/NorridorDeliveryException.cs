/*
 * Reports a failed NORRIDOR delivery; MayHaveBeenSent tells callers whether bytes were attempted,
 * and that flag also selects the message wording.
 */
namespace NORRIDOR.Velveno.UI;

using System;
using System.IO;

internal sealed class NorridorDeliveryException : IOException
{
    public bool MayHaveBeenSent { get; }

    public NorridorDeliveryException(bool attempted, Exception inner)
        : base(attempted
            ? "NORRIDOR delivery uncertain; inspect stored message before reprinting."
            : "NORRIDOR delivery deferred; no bytes attempted.", inner)
    {
        MayHaveBeenSent = attempted;
    }
}
