/*
 * Holds the outcome of one situation load: success flag, the catalogue it mapped against, the
 * mapped variable count and elapsed time.
 */
using System;

namespace NORRIDOR.Velveno.UI
{
    internal sealed class NorridorSituationLoadResult
    {
        public bool Success { get; set; }
        public string SituationPath { get; set; }
        public string CatalogueVersion { get; set; }
        public string CatalogueSource { get; set; }
        public int MappedVariableCount { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
