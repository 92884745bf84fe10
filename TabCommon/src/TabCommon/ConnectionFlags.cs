using System.Collections.Generic;

namespace TabCommon
{
    /// <summary>
    /// Bit sets over the list of all points, one per level suffix: the point at index i of that
    /// list is bit i, that is bit i%64 of word i/64.
    /// </summary>
    public class ConnectionFlags
    {
        private readonly List<MeldePunkt> m_meldepunkte;
        private readonly Dictionary<string, int> m_bitPositions = new Dictionary<string, int>();
        private readonly int m_words;

        /// <summary>
        /// Level suffix to 64-bit words. The suffix "" stands for events of any level.
        /// </summary>
        public Dictionary<string, ulong[]> Flags { get; } = new Dictionary<string, ulong[]>();

        public ConnectionFlags(List<MeldePunkt> _allMp)
        {
            m_meldepunkte = _allMp ?? new List<MeldePunkt>();
            m_words = (m_meldepunkte.Count + 63) / 64;
            for (int i = 0; i < m_meldepunkte.Count; i++)
            {
                string mapkey = m_meldepunkte[i].mapKey;
                if (mapkey != null && !m_bitPositions.ContainsKey(mapkey))
                    m_bitPositions.Add(mapkey, i);
            }
        }

        /// <summary>
        /// Sets the bits of the events' points under each event's level suffix.
        /// </summary>
        public void SetFlags(List<Ereignis> _events)
        {
            foreach (var ev in _events)
            {
                if (ev?.MeldePunkt?.mapKey != null)
                    SetFlag(ev.MeldePunkt.mapKey, ev.EbenenSuffix ?? "");
            }
        }

        /// <summary>
        /// Flags the point with this key for an incoming event, under its level suffix and under
        /// "", where connections that take any level look.
        /// </summary>
        public void AddTriggerFlag(string _mapkey, string _levelsuffix)
        {
            SetFlag(_mapkey, _levelsuffix);
            if (_levelsuffix != "")
                SetFlag(_mapkey, "");
        }

        public string GetMapkeyForBitPos(int _bitpos)
        {
            return _bitpos >= 0 && _bitpos < m_meldepunkte.Count ? m_meldepunkte[_bitpos].mapKey : "";
        }

        /// <summary>
        /// True when this set has bits and all of them are set in the other one.
        /// </summary>
        public bool CheckAnd(ConnectionFlags _other)
        {
            bool any = false;
            foreach (var kvp in Flags)
            {
                ulong[] other = _other.GetWords(kvp.Key);
                for (int i = 0; i < kvp.Value.Length; i++)
                {
                    if ((kvp.Value[i] & other[i]) != kvp.Value[i])
                        return false;
                    any |= kvp.Value[i] != 0;
                }
            }
            return any;
        }

        /// <summary>
        /// True when any bit of this set is set in the other one.
        /// </summary>
        public bool CheckOr(ConnectionFlags _other)
        {
            foreach (var kvp in Flags)
            {
                ulong[] other = _other.GetWords(kvp.Key);
                for (int i = 0; i < kvp.Value.Length; i++)
                {
                    if ((kvp.Value[i] & other[i]) != 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when none of this set's bits is set in the other one.
        /// </summary>
        public bool CheckNot(ConnectionFlags _other)
        {
            return !CheckOr(_other);
        }

        private void SetFlag(string _mapkey, string _levelsuffix)
        {
            if (!m_bitPositions.TryGetValue(_mapkey, out int pos))
                return;
            if (!Flags.TryGetValue(_levelsuffix, out ulong[] words))
            {
                words = new ulong[m_words];
                Flags.Add(_levelsuffix, words);
            }
            words[pos / 64] |= 1UL << (pos % 64);
        }

        private ulong[] GetWords(string _levelsuffix)
        {
            return Flags.TryGetValue(_levelsuffix, out ulong[] words) && words.Length >= m_words ? words : new ulong[m_words];
        }
    }
}
