namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// A published VELVENO release and the package that installs it.
    /// </summary>
    internal sealed class VelvenoRelease
    {
        public long Id { get; set; }
        public long PackageId { get; set; }
        public string Version { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
        public string Notes { get; set; }
        public string Warning { get; set; }
    }
}
