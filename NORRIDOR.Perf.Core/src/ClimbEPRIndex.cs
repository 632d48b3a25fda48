/// <summary>
/// Declared outside the NORRIDOR.Perf.Core namespace, unlike the other index holders.
/// </summary>
public class ClimbEPRIndex
{
    public int ClimbPress;

    public float ClimbTemp;
    public float ClimbEPR;

    public ClimbEPRIndex()
    {
    }
}
