namespace NORRIDOR.Velveno.Core
{
    /// <summary>
    /// One received ACARS message: its sender, its read state ("NEW" until read) and its text.
    /// </summary>
    public class AcarsMessages
    {
        public string From { get; set; }
        public string ReadState { get; set; }
        public string MessageContent { get; set; }
    }
}
