using TabCommon.API;
using TabCommon.Helper;
using Newtonsoft.Json;
using System.Diagnostics;

namespace TabCommon.Types;

/// <summary>
/// Enthält Informationen über die Verbindung der Bereiche auf der Karte mit den Meldepunkten.
/// Zusätzlich Informationen zur Darstellung des Bereichs (Texte, Bilder, Taster)
/// Bereiche können nur eine bestimmte Darstellung haben
/// </summary>
[DebuggerDisplay("{DebugDisplay}")]
public class Connection
{
    /// <summary>
    /// Id des MGruppe Bereichs auf der Karte
    /// </summary>
    public int IDKey { get; set; }

    /// <summary>
    /// Written out together with the other settings inside the Detectors JSON.
    /// </summary>
    public string AnsichtLink { get; set; } = "";

    /// <summary>
    /// -1 means no custom button is linked.
    /// </summary>
    public int CustomButtonID { get; set; } = -1;

    public string CustomButtonState { get; set; } = "";

    /// <summary>
    /// Der Name der im MGruppen Element steht und genutzt wird um den Melder zu finden
    /// </summary>
    public string SectionName { get; set; }

    public int PointConfID { get; set; }

    public bool SmartMapGenerated { get; set; }

    public int? SmartMapSourceId { get; set; }

    public int? SmartMapGroupNr { get; set; }

    public string SmartMapImportedAtUtc { get; set; } = "";

    public int SmartMapSchemaVersion { get; set; }

    /// <summary>
    /// Eine Liste von Meldepunkten, die zu diesem MGruppe gehören.
    /// </summary>
    public List<Ereignis> Events { get; set; } = new List<Ereignis>();

    /// <summary>
    /// Ereignisse mit diesem Tag außerhalb des DView nicht signalisieren (z.B. buildingalarm im Globalalarmtool nicht anzeigen)
    /// </summary>
    public List<string> Tags { get; set; } = new List<string>();

    /// <summary>
    /// Ereignisse mit diesem Keys außerhalb des DView nicht signalisieren (z.B. buildingalarm und buildinglinks übersteuern)
    /// </summary>
    public List<string> NotTags { get; set; } = new List<string>();

    /// <summary>
    /// Eine Liste von Meldepunkten, die zu diesem MGruppe gehören.
    /// Diese liste kann dynamisch sein, wenn Wildcard in der Config verwendet werden
    /// </summary>
    public List<string> MapKeys
    {
        get { return m_mapkeys; }
        set { m_mapkeys = value; }
    }

    private List<string> m_mapkeys = new List<string>();

    /// <summary>
    /// Eine Liste von Meldepunkten, die zu diesem MGruppe gehören.
    /// Wenn einer hiervon im darstellungstexte vorhanden ist dann nix weitersagen, weil hat einspezialfall zb wo BMZ2 und 3 zusammen sind
    /// Wenn der Meldepunkt an BMZ2 Störung ist will man keine Aufmerksamkeit...
    /// </summary>
    public List<Ereignis> NotEvents { get; set; } = new List<Ereignis>();

    /// <summary>
    /// Eine Liste von Meldepunkten, die zu diesem MGruppe gehören.
    /// Diese liste kann dynamisch sein, wenn Wildcard in der Config verwendet werden
    /// </summary>
    public List<string> NotMapKeys
    {
        get { return m_notmapkeys; }
        set { m_notmapkeys = value; }
    }

    private List<string> m_notmapkeys = new List<string>();

    /// <summary>
    /// Eine Konfiguration welche aussage trift der Wizart und was soll DVIEW damit machen
    /// </summary>
    public ConnectionAction_e Action { get; set; }
    
    /// <summary>
    /// Eine Konfiguration welche aussage trift der Wizart und was soll DVIEW damit machen
    /// </summary>
    public PrintAction_e PrintAction { get; set; }
    
    /// <summary>
    /// Whether to preactivate the section (Default), deactivate it, or no effect
    /// </summary>
    public PrimarySectionAction_e PrimarySectionAction { get; set; }

    /// <summary>
    /// Wie werten die MeldePunkte aus (und/oder)
    /// </summary>
    public ConnectionLogic_e MeldepunkteLogic { get; set; } = ConnectionLogic_e.OR;

    /// <summary>
    /// Wie werten die MeldePunkte of notmeldepunkte array aus (und/oder)
    /// </summary>
    public ConnectionLogic_e NotMeldepunkteLogic { get; set; }

    /// <summary>
    /// The getter builds JSON. Empty Tags or NotTags are written as null, which keeps them out of
    /// the output.
    /// </summary>
    public string Detectors
    {
        get
        {
            //Map Keys persisted using JSON syntax since DM version 1.3.5
            return JsonConvert.SerializeObject(new JsonConnection
            {
                MeldepunkteLogic = MeldepunkteLogic,
                NotMeldepunkteLogic = NotMeldepunkteLogic,
                Meldepunkte = MapKeys,
                NotMeldepunkte = NotMapKeys,
                AnsichtLink = this.AnsichtLink,
                Action = this.Action,
                PrintAction = this.PrintAction,
                PrimarySectionAction = this.PrimarySectionAction,
                CustomButtonID = this.CustomButtonID,
                CustomButtonState = this.CustomButtonState,
                SmartMapGenerated = this.SmartMapGenerated,
                SmartMapSourceId = this.SmartMapSourceId,
                SmartMapGroupNr = this.SmartMapGroupNr,
                SmartMapImportedAtUtc = this.SmartMapImportedAtUtc,
                SmartMapSchemaVersion = this.SmartMapSchemaVersion,
                Tags = this.Tags is { Count: > 0 } ? this.Tags : null,
                NotTags = this.NotTags is { Count: > 0 } ? this.NotTags : null

            });
        }
        // JSON fills every setting. Older plain text fills only MapKeys and leaves NotMapKeys and
        // the other settings as they were.
        set
        {
            var jsonConnection = JsonHelper.ConvertAndValidate<JsonConnection>(value, out bool success);
            if (success)
            {
                // Missing lists become empty, so the lists are never null after a JSON read.
                this.MapKeys = jsonConnection.Meldepunkte ?? new List<string>();
                this.NotMapKeys = jsonConnection.NotMeldepunkte ?? new List<string>();
                this.MeldepunkteLogic = jsonConnection.MeldepunkteLogic;
                this.NotMeldepunkteLogic = jsonConnection.NotMeldepunkteLogic;
                // AnsichtLink and CustomButtonState are taken as read, so a JSON null in them
                // makes the property null.
                this.AnsichtLink = jsonConnection.AnsichtLink;
                this.Action = jsonConnection.Action;
                this.PrintAction = jsonConnection.PrintAction;
                this.PrimarySectionAction = jsonConnection.PrimarySectionAction;
                this.CustomButtonID = jsonConnection.CustomButtonID;
                this.CustomButtonState = jsonConnection.CustomButtonState;
                this.SmartMapGenerated = jsonConnection.SmartMapGenerated;
                this.SmartMapSourceId = jsonConnection.SmartMapSourceId;
                this.SmartMapGroupNr = jsonConnection.SmartMapGroupNr;
                this.SmartMapImportedAtUtc = jsonConnection.SmartMapImportedAtUtc ?? "";
                this.SmartMapSchemaVersion = jsonConnection.SmartMapSchemaVersion;
                this.Tags = jsonConnection.Tags ?? new List<string>();
                this.NotTags = jsonConnection.NotTags ?? new List<string>();
                // Returns early so the legacy branch never runs after a valid JSON read.
                return;
            }
            else if (value != null)
            {
                //alte Anzeigen ohne JSON Obj
                var x = value.Split('#').ToList();
                // Like SectionConnection, this removes only the first empty entry from the split.
                x.Remove("");
                this.m_mapkeys = x;
            }
        }
    }

    public Darstellung Darstellung { get; set; }

    /// <summary>
    /// Die Flags, welche zu einem dargestellten Bereich gehören (Integer Bitmask mit 32 Bits)
    /// </summary>
    public ConnectionFlags MeldepunktFlags { get; set; }

    /// <summary>
    /// Die Flags, welche zu einem dargestellten Bereich gehören (Integer Bitmask mit 32 Bits) die NotMapKeys
    /// </summary>
    public ConnectionFlags NotMeldepunktFlags { get; set; }

    /// <summary>
    /// Updaten der Flags bei änderung der Msldepunkte
    /// </summary>
    public void UpdateFlags(List<MeldePunkt> _allMp)
    {
        // Both flag sets are built from the same list of all points. Initialized becomes true only
        // after both exist.
        MeldepunktFlags = new ConnectionFlags(_allMp);
        MeldepunktFlags.SetFlags(Events);

        NotMeldepunktFlags = new ConnectionFlags(_allMp);
        NotMeldepunktFlags.SetFlags(NotEvents);

        Initialized = true;
    }

    /// <summary>
    /// Muss vor verwendung aufgerufen werden (rekreiert die Mapkeys
    /// Falls aktulisiert werden müssten)
    /// </summary>
    public void Recreate()
    {
        // Overwrites MapKeys and NotMapKeys with values built from Events and NotEvents,
        // discarding whatever Detectors loaded.
        RecreateMapkeys();
    }

    private void RecreateMapkeys()
    {
        this.m_mapkeys = new List<string>();
        foreach (var _item in this.Events)
        {
            // A suffix is added with '.'. Example: key "2-1A3" with suffix "0.7" gives
            // "2-1A3.0.7".
            if (_item.EbenenSuffix == "")
            {
                this.m_mapkeys.Add(_item.MeldePunkt.mapKey);
            }
            else
            {
                this.m_mapkeys.Add(_item.MeldePunkt.mapKey + "." + _item.EbenenSuffix);
            }

        }

        this.m_notmapkeys = new List<string>();
        foreach (var _item in this.NotEvents)
        {
            if (_item.EbenenSuffix == "")
            {
                this.m_notmapkeys.Add(_item.MeldePunkt.mapKey);
            }
            else
            {
                this.m_notmapkeys.Add(_item.MeldePunkt.mapKey + "." + _item.EbenenSuffix);
            }
        }
    }
    /// <summary>
    /// Entscheidet ob diese `Connection` gespeichert werden soll
    /// </summary>
    /// <returns>bool</returns>
    public bool ShouldBeSaved()
    {
        // ALLWAYS logic is kept even without any events.
        if ((Events.Count > 0) || (NotEvents.Count > 0) || (MeldepunkteLogic == ConnectionLogic_e.ALLWAYS))
            return true;
        // Tag-only connections (e.g. terminal identification) must be persisted too
        if ((Tags.Count > 0) || (NotTags.Count > 0))
            return true;

        return false;
    }

    public override string ToString()
    {
        // Without a Darstellung the text is empty, not null.
        if (Darstellung == null)
            return "";

        return Darstellung.Alias;
    }

    /// <summary>
    /// Wird auf `true` gesetzt, sobald die Flags per <see cref="UpdateFlags"/> erstellt wurden
    /// </summary>
    public bool Initialized { get; private set; }

    public string DebugDisplay => SectionName + " " + this.ToString();
}

/// <summary>
/// Convert from JSON to <see cref="Connection"/> as simple dump of the class
/// </summary>
public class JsonConnection
{
    /// <summary>
    /// Meldepunkte (Analog zu Connection.MapKeys)
    /// </summary>
    public List<string> Meldepunkte { get; set; }

    /// <summary>
    /// May be null in the JSON; the reader turns it into an empty list.
    /// </summary>
    public List<string> NotMeldepunkte { get; set; }

    /// <summary>
    /// Set, if Action is ConnectionAction_e.LINK (used for Smartmap connectionVIew)
    /// </summary>
    public string AnsichtLink { get; set; } = "";

    /// <summary>
    /// Wie werten die MeldePunkte aus (und/oder)
    /// </summary>
    public ConnectionLogic_e MeldepunkteLogic { get; set; }

    /// <summary>
    /// Wie werten die MeldePunkte of notmeldepunkte array aus (und/oder)
    /// </summary>
    public ConnectionLogic_e NotMeldepunkteLogic { get; set; }

    public ConnectionAction_e Action { get; set; }

    public PrintAction_e PrintAction { get; set; }

    public PrimarySectionAction_e PrimarySectionAction { get; set; }

    /// <summary>
    /// Wenn eine BMZ-Übergreifende gruppe betrachtet werden soll (Karte im LVM, daten im Meldebereich d2400), Button-ID
    /// </summary>
    public int CustomButtonID { get; set; } = -1;

    /// <summary>
    /// Wenn CustomButtonID gesetzt ist kann ein Button immer nur einen bestimmten Fill bzw. border haben.
    /// Sonst (z.B. im Grid) würden mehrere der gleichen Anzeigen unterschielcihe States anzeigen,
    /// abhängig vom Layout sogar überlappen (Blau und Rot) 
    /// </summary>
    public string CustomButtonState { get; set; } = "";

    /// <summary>
    /// Ob eine connection von der Smart Map generiert worden ist oder nicht
    /// </summary>
    public bool SmartMapGenerated { get; set; }

    public int? SmartMapSourceId { get; set; }

    public int? SmartMapGroupNr { get; set; }

    /// <summary>
    /// Zeitpunkt des Smart Map Imports (UTC)
    /// </summary>
    public string SmartMapImportedAtUtc { get; set; } = "";

    public int SmartMapSchemaVersion { get; set; }

    /// <summary>
    /// Tags (analog zu Connection.Tags)
    /// </summary>
    public List<string> Tags { get; set; }

    /// <summary>
    /// Tag-based exclusion (like NotMeldepunkte but by tag)
    /// </summary>
    public List<string> NotTags { get; set; }
}
