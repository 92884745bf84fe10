/*
 * Matches incoming events against configured connections. Eventtrigger indexes each EventDataSmall
 * under its exact map key and under variants with bmzNr and/or melder set to 0. For each key it
 * sets a bit in ConnectionFlags under the level suffix of the event's code.
 * ConnectionExtension.IsTriggered tests a connection's required flags and exclusion flags against
 * those bits, and GetTriggerList maps the shared set bits back to the events that set them.
 * EventData is the per-section record, compared by SectionName, Configuration and Alias so it can
 * act as a dictionary key or be deduplicated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TabCommon
{
    public class BoxEvents
    {
        public int HistoryID { get; set; }
        public List<EventDataSmall> Events { get; set; }
    }

    [System.Diagnostics.DebuggerDisplay("{DebugDisplay}")]
    public class EventDataSmall
    {
        public long id { get; set; }
        public int eventCode { get; set; }
        public int bmzNr { get; set; }
        public int melder { get; set; }
        public int typ { get; set; }
        public string text { get; set; }
        public int outGoing { get; set; }
        public int gruppe { get; set; }
        /// <summary>
        /// For example, bmzNr 1, gruppe 12 and melder 3 give "1-12", then the type char, then "3 "
        /// and the text.
        /// </summary>
        public string DebugDisplay { get { return bmzNr.ToString() + "-" + gruppe.ToString() + MeldePunkt.GetTypeChar(typ) + melder.ToString() + " " + text; } }
    }

    [System.Diagnostics.DebuggerDisplay("{DebugDisplay}")]
    public class EventData
    {
        public EventData()
        {
            SectionName = "";
            Configuration = "";
            Alias = "";
            BaseEvents = new List<EventDataSmall>();
        }
        /// <summary>
        /// Die Konfiguration, die für diesen Event-Satz verwendet werden soll.
        /// </summary>
        public string Configuration { get; set; }

        /// <summary>
        /// Alias/Name der Sektion
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Darstellung
        /// </summary>
        public Darstellung Darstellung { get; set; }

        /// <summary>
        /// Einschlägige Verbindung
        /// </summary>
        public TabCommon.Types.Connection Connection { get; set; }
        /// <summary>
        /// Die internen "Basis"-Events, die zum Triggern der Verbindung geführt haben
        /// </summary>
        public List<EventDataSmall> BaseEvents { get; set; }

        /// <summary>
        /// Caches the result of Cache.getDisplayConfig, which is filled on the first read of
        /// Config.
        /// </summary>
        private DisplayConfig? m_config;
        public DisplayConfig? Config
        {
            get
            {
                // Only a non-null result is cached, so the lookup repeats on every read for as
                // long as it returns null.
                if (m_config == null && Configuration != null)
                {
                    m_config = Cache.getDisplayConfig(Configuration);
                }
                return m_config;
            }
        }

        /// <summary>
        /// Eindeutiger Name der Chain (SectionName in SectionChain-Konfiguration)
        /// </summary>
        public string SectionName { get; set; }

        public string DebugDisplay { get { return SectionName + "/" + Alias; } }

        // needed to make Dictionary<> and Distinct() work
        public override bool Equals(object? obj)
        {
            // Equality uses only SectionName, Configuration and Alias. Darstellung, Connection and
            // BaseEvents are ignored, so records with different base events but the same section
            // and alias are equal.
            var en = obj as EventData;
            return en != null &&
                   SectionName == en.SectionName &&
                   Configuration == en.Configuration &&
                   Alias == en.Alias;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields as Equals, so equal objects get equal hashes.
            // Multiplications wrap in the default unchecked context. These properties are
            // settable, so they must not change while the object is a key in a Dictionary or
            // HashSet.
            int hashCode = -527656496;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SectionName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Configuration);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Alias);
            return hashCode;
        }

        public static bool operator ==(EventData? left, EventData? right)
        {
            // EqualityComparer.Default handles nulls before calling Equals: two nulls are equal,
            // and null against an object is not.
            return EqualityComparer<EventData>.Default.Equals(left, right);
        }

        public static bool operator !=(EventData? left, EventData? right)
        {
            return !(left == right);
        }
    }

    public static class ConnectionExtension
    {
        public static bool IsTriggered(this TabCommon.Types.Connection _con, Eventtrigger _events)
        {
            // A connection without MeldepunktFlags never triggers.
            if (_con.MeldepunktFlags == null)
            {
                return false;
            }
            // Each logic value picks the matching Check method on the connection's flags, and a
            // false result rejects the connection. A logic value other than AND, OR or NOT skips
            // this positive test entirely.
            if (_con.MeldepunkteLogic == TabCommon.Types.ConnectionLogic_e.AND)
            {
                if (!_con.MeldepunktFlags.CheckAnd(_events.ConnectionFlags))
                {
                    return false;
                }
            }
            else if (_con.MeldepunkteLogic == TabCommon.Types.ConnectionLogic_e.OR)
            {
                if (!_con.MeldepunktFlags.CheckOr(_events.ConnectionFlags))
                {
                    return false;
                }
            }
            else if (_con.MeldepunkteLogic == TabCommon.Types.ConnectionLogic_e.NOT)
            {
                if (!_con.MeldepunktFlags.CheckNot(_events.ConnectionFlags))
                {
                    return false;
                }
            }

            // Test NOT-Flags
            if (_con.NotEvents.Count > 0 || _con.NotTags.Count > 0)
            {
                // Exclusion runs only when NotEvents or NotTags are present. Here a true result
                // rejects the connection, the reverse of the positive test. With logic other than
                // AND or OR, no exclusion is applied.
                if (_con.NotMeldepunkteLogic == TabCommon.Types.ConnectionLogic_e.AND)
                {
                    if (_con.NotMeldepunktFlags.CheckAnd(_events.ConnectionFlags))
                    {
                        return false;
                    }
                }
                else if (_con.NotMeldepunkteLogic == TabCommon.Types.ConnectionLogic_e.OR)
                {
                    if (_con.NotMeldepunktFlags.CheckOr(_events.ConnectionFlags))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static List<EventDataSmall> GetMatchingEds(Eventtrigger _events, MeldePunkt _mp)
        {
            // An unknown map key yields an empty list rather than null.
            return _events.IsTriggeredBy(_mp.mapKey);
        }
    }

    public class Eventtrigger
    {
        public Eventtrigger(List<EventDataSmall> _events, List<MeldePunkt> _mps, Dictionary<int, TabConnection.API.LevelInfo> _levels)
        {
            Levels = _levels;
            // ConnectionFlags is built from the point list before any event is added, because
            // AddToMapkeyList sets flags on it.
            ConnectionFlags = new ConnectionFlags(_mps);
            foreach (var ed in _events)
            {
                string levelsuffix = GetLevelSuffix(ed.eventCode);
                // Example: bmzNr 2, gruppe 5, melder 7 is registered under (2,5,7), (0,5,7),
                // (0,5,0) and (2,5,0). With bmzNr 0 it is registered only under (0,5,7) and
                // (0,5,0), and with both set to 0 only under (0,5,0).
                string mapkey = MeldePunkt.GetMapKey(ed.typ, ed.bmzNr, ed.gruppe, ed.melder);
                AddToMapkeyList(mapkey, ed, levelsuffix);

                if (ed.bmzNr != 0)
                {
                    mapkey = MeldePunkt.GetMapKey(ed.typ, 0, ed.gruppe, ed.melder);
                    AddToMapkeyList(mapkey, ed, levelsuffix);

                    if (ed.melder != 0)
                    {
                        mapkey = MeldePunkt.GetMapKey(ed.typ, 0, ed.gruppe, 0);
                        AddToMapkeyList(mapkey, ed, levelsuffix);
                    }
                }
                if (ed.melder != 0)
                {
                    mapkey = MeldePunkt.GetMapKey(ed.typ, ed.bmzNr, ed.gruppe, 0);
                    AddToMapkeyList(mapkey, ed, levelsuffix);
                }
            }
        }


        /// <summary>
        /// Returns the key of the first level, in dictionary order, whose Codes contain the code.
        /// When no level matches, FirstOrDefault gives a default pair, so the suffix is "0".
        /// </summary>
        private string GetLevelSuffix(int _code)
        {
            // get the corresponding level name
            return Levels.FirstOrDefault(x => x.Value.Codes.ContainsKey(_code)).Key.ToString();
        }
        private void AddToMapkeyList(string _mapkey, EventDataSmall _eds, string _levelsuffix)
        {
            if (m_mapkeylist.ContainsKey(_mapkey) == false) // list with that mapkey does not exist
            {
                m_mapkeylist.Add(_mapkey, new List<EventDataSmall>());
            }
            m_mapkeylist[_mapkey].Add(_eds); // add EventData to list

            // The key's bit is set under this event's level suffix, so one key can be flagged
            // under several suffixes.
            ConnectionFlags.AddTriggerFlag(_mapkey, _levelsuffix);
        }


        /// <summary>
        /// Mapkeys that trigger the connection
        /// </summary>
        public ConnectionFlags ConnectionFlags { get; set; }

        private Dictionary<int, TabConnection.API.LevelInfo> Levels { get; }
        private Dictionary<string, List<EventDataSmall>> m_mapkeylist = new Dictionary<string, List<EventDataSmall>>(); // List of events with a certain mapkey

        /// <summary>
        /// Never returns null. A known key returns the stored list itself, so a caller that changes
        /// it changes the index.
        /// </summary>
        public List<EventDataSmall> IsTriggeredBy(string _mapkey) // get all EventData lists that have a certain mapkey
        {
            if (m_mapkeylist.ContainsKey(_mapkey)) // list with that mapkey does exist
            {
                return m_mapkeylist[_mapkey];
            }
            return new List<EventDataSmall>();
        }
        public List<EventDataSmall> GetTriggerList(TabCommon.Types.Connection _con)  // get the list of EventDatas that contain mapkeys que connection
        {
            // Needed for mapping EventDatas to baseEvents (especially required for iReceiveCmd), so iReceiveCmd can get TMB/TMK information for status bar
            var triggerList = new List<EventDataSmall>();
            // Set of all mapkeys that are linked the the connection
            foreach (var kvp in _con.MeldepunktFlags.Flags)
            {
                // Restarts at 0 for each suffix and counts every bit of every ulong word, so word
                // ui bit b is position ui*64+b; for example, word 1 bit 3 is position 67.
                // GetMapkeyForBitPos turns the position back into a key.
                int bitPosGlobal = 0;
                string levelSuffix = kvp.Key;
                // Suffixes that are absent from the event flags are skipped.
                if (ConnectionFlags.Flags.ContainsKey(levelSuffix) == true)
                {
                    for (int ui = 0; ui < ConnectionFlags.Flags[levelSuffix].Length; ++ui)
                    {
                        ulong bitVal = 0x01;
                        // Only bits set in both the connection's flags and the event flags are
                        // candidates. The connection's array for this suffix must be at least as
                        // long as the event array.
                        ulong LocalMask = _con.MeldepunktFlags.Flags[levelSuffix][ui] & ConnectionFlags.Flags[levelSuffix][ui];
                        // Possible candidates found, analyze all list of candidates for matching EventDatas with the response
                        for (int bitPosLocal = 0; bitPosLocal < 64; ++bitPosLocal)
                        {
                            if ((LocalMask & bitVal) != 0)
                            {
                                // typ:(gruppe:melder) nach aktuellem Mapkey suchen und eintragen
                                var searchKey = ConnectionFlags.GetMapkeyForBitPos(bitPosGlobal);
                                if (m_mapkeylist.TryGetValue(searchKey, out List<EventDataSmall>? eList))
                                {
                                    foreach (var entry in eList)
                                    {
                                        // A key's list holds events of every level. An event is
                                        // therefore added once, and only when the suffix is empty
                                        // or the event's code maps to this same level.
                                        if (!triggerList.Contains(entry) && (levelSuffix == "" || GetLevelSuffix(entry.eventCode) == levelSuffix))
                                        {
                                            triggerList.Add(entry);
                                        }
                                    }
                                }

                            }
                            // The mask bit and the position advance for every bit, set or not,
                            // which keeps bitPosGlobal aligned with the word.
                            bitVal = (bitVal << 1);
                            ++bitPosGlobal;
                        }
                    }
                }
            }
            // The result is ordered by suffix, then by bit position, then by insertion order
            // within each key's list.
            return triggerList;
        }
    }
}
