/*
 * Holds a named section's mapKey strings together with SmartMap import data, and persists both
 * through the Detectors string. Reading Detectors serializes MapKeys and the SmartMap fields into
 * a JsonSectionConnection object. Setting it parses the text with JsonHelper.ConvertAndValidate,
 * and if that fails on a non-null value, reads it as a '#'-separated list of keys. Meldepunkte is
 * a separate list of MeldePunkt objects; RecreateMapkeys replaces MapKeys with their mapKey
 * values, so Meldepunkte must be filled before that call.
 */
using Newtonsoft.Json;
using TabCommon.Helper;

namespace TabCommon
{
    public class SectionConnection
    {
        public int IDKey { get; set; }
        public string SectionName { get; set; }
        /// <summary>
        /// Ob das Element durch den Wizard generiert worden ist
        /// </summary>
        public bool SmartMapGenerated { get; set; }

        public int? SmartMapSourceId { get; set; }

        public int? SmartMapGroupNr { get; set; }

        /// <summary>
        /// Starts as an empty string, and the Detectors setter maps a JSON null back to "", so this
        /// is not left null by either path.
        /// </summary>
        public string SmartMapImportedAtUtc { get; set; } = "";

        public int SmartMapSchemaVersion { get; set; }

        public string Detectors
        {
            get
            {
                return JsonConvert.SerializeObject(new JsonSectionConnection
                {
                    Meldepunkte = MapKeys,
                    SmartMapGenerated = SmartMapGenerated,
                    SmartMapSourceId = SmartMapSourceId,
                    SmartMapGroupNr = SmartMapGroupNr,
                    SmartMapImportedAtUtc = SmartMapImportedAtUtc,
                    SmartMapSchemaVersion = SmartMapSchemaVersion
                });
            }
            // A null value fails the JSON check and also skips the fallback, so every field keeps
            // its previous value.
            set
            {
                var jsonSectionConnection = JsonHelper.ConvertAndValidate<JsonSectionConnection>(value, out bool success);
                if (success)
                {
                    // A JSON object without a Meldepunkte array gives an empty list, not null.
                    this.MapKeys = jsonSectionConnection.Meldepunkte ?? new List<string>();
                    this.SmartMapGenerated = jsonSectionConnection.SmartMapGenerated;
                    this.SmartMapSourceId = jsonSectionConnection.SmartMapSourceId;
                    this.SmartMapGroupNr = jsonSectionConnection.SmartMapGroupNr;
                    this.SmartMapImportedAtUtc = jsonSectionConnection.SmartMapImportedAtUtc ?? "";
                    this.SmartMapSchemaVersion = jsonSectionConnection.SmartMapSchemaVersion;
                }
                else if (value != null)
                {
                    //alte Anzeigen ohne JSON Obj
                    var x = value.Split('#').ToList();
                    // Remove drops only the first empty entry; for "2-1M3#2-1M4#" the split ends
                    // in one trailing "", so the result is ["2-1M3", "2-1M4"]. This path sets only
                    // the keys; the SmartMap fields keep their values.
                    x.Remove("");
                    this.m_mapkeys = x;
                }
            }
        }

        public List<MeldePunkt> Meldepunkte { get; set; } = new List<MeldePunkt>();

        private List<string> m_mapkeys = new List<string>();

        /// <summary>
        /// Eine Liste von Meldepunkten, die zu diesem MGruppe gehören.
        /// Diese liste kann dynamisch sein, wenn Wildcard in der Config verwendet werden
        /// </summary>
        public List<string> MapKeys
        {
            get { return m_mapkeys; }
            set { m_mapkeys = value; }
        }

        public void RecreateMapkeys()
        {
            // Assigns a new list instead of clearing the old one, so a list handed out earlier
            // through MapKeys is not changed.
            m_mapkeys = new List<string>();

            foreach (var _item in this.Meldepunkte)
            {
                m_mapkeys.Add(_item.mapKey);
            }
        }

        public override string ToString()
        {
            return SectionName;
        }


    }


    
    /// <summary>
    /// Gives the shape of the JSON stored in Detectors. Meldepunkte is nullable because the stored
    /// JSON may leave it out.
    /// </summary>
    public class JsonSectionConnection
    {
        public List<string>? Meldepunkte { get; set; }
        public bool SmartMapGenerated { get; set; }
        public int? SmartMapSourceId { get; set; }
        public int? SmartMapGroupNr { get; set; }
        public string SmartMapImportedAtUtc { get; set; } = "";
        public int SmartMapSchemaVersion { get; set; }
    }
}
