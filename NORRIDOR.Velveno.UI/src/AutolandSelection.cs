/*
 * Turns any text that contains <Y> or <SEL>, in any letter case, into _<Y>_; null, blank or other
 * text becomes _<N>_.
 */
namespace NORRIDOR.Velveno.UI
{
    internal static class AutolandSelection
    {
        internal static string Normalize(string value)
            => string.IsNullOrWhiteSpace(value) ||
               (value.IndexOf("<Y>", System.StringComparison.OrdinalIgnoreCase) < 0 &&
                value.IndexOf("<SEL>", System.StringComparison.OrdinalIgnoreCase) < 0)
                ? "_<N>_" : "_<Y>_";
    }
}
