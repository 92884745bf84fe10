using Newtonsoft.Json;
using TabCommon.Helper;

namespace TabCommon;

public class Ereignis : IEquatable<Ereignis>
{
    /// <summary>
    /// Meldepunkt des Eriegnis
    /// </summary>
    public MeldePunkt MeldePunkt { get; set; }

    /// <summary>
    /// Alarm/Störung/Abschaltung der gesuchte Meldepunkt
    /// </summary>
    public string EbenenSuffix { get; set; } = string.Empty;

    /// <summary>
    /// Ebenen name of eriegnis (kann "" sein, z.B. <seealso cref="ConnectionLogic_e.ALLWAYS"/>)
    /// </summary>
    public string EbenenName { get; set; } = string.Empty;

    /// <summary>
    /// EbenenName is ignored, so two events with the same point and suffix but different display
    /// names are equal.
    /// </summary>
    public bool Equals(Ereignis? other)
    {
        if (other is null)
            return false;
        return this.MeldePunkt == other.MeldePunkt && this.EbenenSuffix == other.EbenenSuffix;
    }

    public override int GetHashCode()
    {
        // Uses MeldePunkt's own hash, which leaves bmz out, since MeldePunkt.Equals takes bmz 0 as any.
        return unchecked(1597567004 * -1521134295 + this.MeldePunkt.GetHashCode()) * -1521134295 + this.EbenenSuffix.GetHashCode();
    }

    public override string ToString()
    {
        // An empty EbenenName, for example with ALLWAYS logic, shows only the point.
        if (EbenenName != "")
            return this.MeldePunkt.ToString() + " " + EbenenName;
        return this.MeldePunkt.ToString();
    }
}
