using System.Text.RegularExpressions;
using TabCommon.Helper;
using Newtonsoft.Json;

namespace TabCommon
{
    public partial class MeldePunkt : IEquatable<MeldePunkt?>
    {
        public string mapKey { get; set; }
        public int bmz { get; set; }
        public int gruppe { get; set; }
        public int melder { get; set; }
        public string link { get; set; }
        /// <summary>
        /// Read-only, so only the copy constructor can set it; parameterless and JSON-built
        /// instances keep "".
        /// </summary>
        private string ebene { get; } = "";
        public int Nr { get; set; }
        public int typ { get; set; }
        public bool IsDynamic { get; set; }

        public MeldePunkt()
        {
        }

        /// <summary>
        /// Copies the point for one level. Nr and IsDynamic are not copied, and the key becomes
        /// "&lt;original&gt;#&lt;suffix&gt;".
        /// </summary>
        public MeldePunkt(MeldePunkt _mp, string _levelsuffix, string _ebene)
        {
            this.bmz = _mp.bmz;
            this.gruppe = _mp.gruppe;
            this.melder = _mp.melder;
            this.typ = _mp.typ;
            this.link = _mp.link;
            this.mapKey = _mp.mapKey + "#" + _levelsuffix;
            this.ebene = _ebene;
        }

        public override string ToString()
        {
            string _prefix = "";
            // bmz 0 leaves out the "bmz-" prefix, giving "Melder 5/3" instead of "Melder 2-5/3".
            if (bmz != 0)
                _prefix = bmz + "-";

            var _type = GetTypeString(); // enum in ConfigModul CTYP_*
            var _levelvar = ebene != "" ? " " : ""; // ebene = Szenario or Zone (e.g LASERDETECTION)
            // A melder of 0 stands for the whole group, so only the group number is shown.
            if (melder == 0)
            {
                //No Melder
                if (!string.IsNullOrEmpty(link))
                    return $"{ebene}{_levelvar}{_type} {_prefix}{gruppe} [{link}]";
                else
                    return $"{ebene}{_levelvar}{_type} {_prefix}{gruppe}";
            }
            else
            {
                //Show Melder
                if (!string.IsNullOrEmpty(link))
                    return $"{ebene}{_levelvar}{_type} {_prefix}{gruppe}/{melder} [{link}]";
                else
                    return $"{ebene}{_levelvar}{_type} {_prefix}{gruppe}/{melder}";
            }
        }
        /// <summary>
        /// Get the mapKey for the MeldePunkt
        /// </summary>
        /// <param name="_typ">The darstellung-id</param>
        /// <param name="_bmz">The BMZ number</param>
        /// <param name="_gruppe">The group</param>
        /// <param name="_melder">The single device</param>
        public static string GetMapKey(int _typ, int _bmz, int _gruppe, int _melder)
        {
            // Example: typ 199, bmz 2, gruppe 1, melder 3 gives "2-1M3".
            var _type = GetTypeChar(_typ);
            return $"{_bmz}-{_gruppe}{_type}{_melder}";
        }

        /// <summary>
        /// Erstellen der Meldepunkt-Elemente aus der String representation von <see cref="GetMapKey(int, int, int, int)"/> Value
        /// </summary>
        /// <param name="mapKey">mapKey</param>
        /// <returns><seealso cref="MeldePunkt"/></returns>
        public static MeldePunkt CreateFromMapKey(string mapKey)
        {
            // Null and empty keys give null, not an exception, so callers must check for null.
            if (string.IsNullOrEmpty(mapKey))
                return null;

            // Match the mapkey format: bmz-gruppeTYPmelder
            var match = Regex.Match(mapKey, @"^(\d+)-(\d+)([A-Z]+)(\d+)$");
            // Keys with a level suffix, such as "2-1A3#0.7", do not match the pattern and give
            // null.
            if (!match.Success)
                return null;

            // int.Parse throws OverflowException when a digit group is too large for int.
            return new MeldePunkt
            {
                bmz = int.Parse(match.Groups[1].Value),
                gruppe = int.Parse(match.Groups[2].Value),
                typ = GetTypeFromChar(match.Groups[3].Value),
                melder = int.Parse(match.Groups[4].Value),
                mapKey = mapKey,
                IsDynamic = true
            };
        }

        /// <summary>
        /// Reverse of GetTypeChar, but only for the listed letters. "A" always becomes 242, never
        /// 243. Letters from the "T…" fallback, and unknown letters, become 65535.
        /// </summary>
        public static int GetTypeFromChar(string typeChar)
        {
            return typeChar switch
            {
                "M" => 199,
                "A" => 242,
                "S" => 271,
                "I" => 267,
                "C" => 248,
                "B" => 268,
                "D" => 208,
                "G" => 266,
                "U" => 65535,
                "E" => 244,
                _ => 65535,
            };
        }
    }


    //Diese Funktionen sind von Reset Programm angepasst.
    public partial class MeldePunkt
    {
        /// <summary>
        /// Convert <see cref="int"/> of <see cref="DV_Const.DM_POINT_MELDER"/> to string 
        /// </summary>
        /// <param name="typ">DM_POINT_MELDER</param>
        /// <returns>string</returns>
        public static string GetTypeChar(int typ)
        {
            // Types that are not listed become "T" followed by the digits spelled as letters (0→J,
            // 1→A … 9→I). Example: 300 gives "TCJJ". A key made only of letters keeps the regex in
            // CreateFromMapKey matching.
            return typ switch
            {
                199 => "M",
                242 => "A",
                243 => "A",
                271 => "S",
                267 => "I",
                248 => "C",
                268 => "B",
                208 => "D",
                266 => "G",
                65535 => "U",
                244 => "E",
                _ => $"T{typ}".Replace("0", "J").Replace("1", "A").Replace("2", "B").Replace("3", "C").Replace("4", "D").Replace("5", "E").Replace("6", "F").Replace("7", "G").Replace("8", "H").Replace("9", "I"),
            };
        }

        /// <summary>
        /// Gets a <see cref="string"/> from the Type of the current <see cref="MeldePunkt"/>
        /// </summary>
        /// <returns>String representation of the Type</returns>
        private object GetTypeString()
        {
            switch (typ)
            {
                case 199:
                    if (melder == 0)
                        return "Gruppe";
                    else
                        return "Melder";
                case 242:
                    return "Ausgang";
                case 243:
                    return "Ausgang";
                case 271:
                    return "System";
                case 267:
                    return "Eingang";
                case 248:
                    return "COM";
                case 268:
                    return "Sensor";
                case 208:
                    return "Modul";
                case 266:
                    return "Taste";
                case 65535:
                    return " ";
                default:
                    // Cast to ushort because the DeviceType lookup uses that base type. Values
                    // outside its range wrap around before the check.
                    if (Enum.IsDefined(typeof(DeviceType), (ushort)typ))
                        return Enum.GetName(typeof(DeviceType), (DeviceType)(ushort)typ) ?? "";
                    else return $"Typ {typ}";
            }
        }


        /// <summary>
        /// return true if the current Meldepunkt is the parent element of another Meldepunkt
        /// </summary>
        /// <param name="other">Other Meldepunkt</param>
        /// <returns>true if parent</returns>
        public bool isParentElement(MeldePunkt other)
        {
            // bmz 0 on either side acts as a wildcard for the panel. Only a group entry (melder 0)
            // can be parent of a device entry.
            if (other != null && typ == other.typ)
                if (bmz == other.bmz || bmz == 0 || other.bmz == 0)
                    if (gruppe == other.gruppe)
                        return melder == 0 && other.melder != 0;
            return false;
        }

        /// <summary>
        /// mapKey comparer for both modes "2-1A3" (no darstellung, without level)
        /// and "2-1A3#0.7" (with darstellung and level)
        /// </summary>
        /// <param name="_mapkey1">mapKey 1</param>
        /// <param name="_mapkey2">mapKey 2</param>
        /// <returns>true if mapkeys are same</returns>
        public static bool MapKeyMatches(string _mapkey1, string _mapkey2)
        {
            //Exact match
            if (_mapkey1 == _mapkey2)
                return true;
            
            // A '#' marks a key that carries a level suffix.
            var _key1ContainsDarstellung = _mapkey1.Contains("#");
            var _key2ContainsDarstellung = _mapkey2.Contains("#");

            //GLW hat bug bei Darstellung, deshalb nur ohne Darstellung vergeleichen
            if ((!_key1ContainsDarstellung && _key2ContainsDarstellung) || (!_key2ContainsDarstellung && _key1ContainsDarstellung))
            {
                // When only one side has a suffix, just the part before '#' is compared. Two keys
                // that both have suffixes must match exactly.
                if (_mapkey1.Split('#')[0] == _mapkey2.Split('#')[0])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Vergleich: `this.Equals(that)` beziehungsweise `this == that`
        /// </summary>
        /// <param name="obj">Vergleichsobject</param>
        /// <returns>TRUE: Inhalt gleich, FALSE: Inhalt unterschiedlich oder falscher Typ</returns>
        public override bool Equals(object? obj)
        {
            return this.Equals(obj as MeldePunkt);
        }

        /// <summary>
        /// Interne implementierung des equals vergleich
        /// </summary>
        /// <param name="obj">The object to compare this object with</param>
        /// <returns>TRUE: Inhalt gleich, FALSE: Inhalt unterschiedlich oder falscher Typ</returns>
        public bool Equals(MeldePunkt? other)
        {
            // Same bmz wildcard as isParentElement. This equality is therefore not transitive:
            // 0-1M3 equals 2-1M3 and 5-1M3, but those two are not equal to each other.
            if (other != null && typ == other.typ)
            {
                if (bmz == other.bmz || bmz == 0 || other.bmz == 0)
                {
                    if (gruppe == other.gruppe)
                        return melder == other.melder;
                }
            }
            return false;
        }

        /// <summary>
        /// GetHashCode überschreiben (notwenig für Equals)
        /// </summary>
        /// <returns>Hash vom Inhalt des Objekts</returns>
        public override int GetHashCode()
        {
            // bmz stays out of the hash, so points that are equal through the bmz-0 wildcard get
            // the same hash and dictionaries and sets find them.
            var hashCode = 2022506028;
            hashCode = hashCode * -1521134295 + typ.GetHashCode();
            hashCode = hashCode * -1521134295 + gruppe.GetHashCode();
            hashCode = hashCode * -1521134295 + melder.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Zu <see cref="Equals(object)"/>
        /// </summary>
        /// <param name="left">Links</param>
        /// <param name="right">Rechts</param>
        /// <returns>TRUE: gleich FALSE: verschieden</returns>
        public static bool operator ==(MeldePunkt? left, MeldePunkt? right)
        {
            return EqualityComparer<MeldePunkt>.Default.Equals(left, right);
        }

        /// <summary>
        /// Zu <see cref="Equals(object)"/>
        /// </summary>
        /// <param name="left">Links</param>
        /// <param name="right">Rechts</param>
        /// <returns>FALSE: gleich TRUE: verschieden</returns>
        public static bool operator !=(MeldePunkt? left, MeldePunkt? right)
        {
            return !(left == right);
        }
    }
}
