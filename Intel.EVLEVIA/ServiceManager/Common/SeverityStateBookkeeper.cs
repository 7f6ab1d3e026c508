/*
 * Tracks one severity per condition key and gives an overall state: the highest severity among
 * keys not marked ignored. Set replaces an entry, Ignore flips the flag on an existing entry, and
 * the readers leave the dictionary unchanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// Keeps the severity of each of an application's conditions (by key), and gives the
    /// application's state: the worst severity among the conditions that are not ignored.
    /// </summary>
    public class SeverityStateBookkeeper<TKey>
    {
        private readonly Dictionary<TKey, SeverityStateData> _states = new Dictionary<TKey, SeverityStateData>();

        public void Set(TKey key, SeverityLevel severityLevel)
        {
            SeverityStateData state;
            // Carries the current ignore flag over, so setting a new severity does not un-ignore a
            // key. A key seen for the first time starts not ignored.
            Set(key, severityLevel, _states.TryGetValue(key, out state) && state.Ignore);
        }

        public void Set(TKey key, SeverityLevel severityLevel, bool ignore)
        {
            _states[key] = new SeverityStateData(severityLevel, ignore);
        }

        public SeverityLevel Get(TKey key)
        {
            SeverityStateData state;
            return _states.TryGetValue(key, out state) ? state.SeverityLevel : SeverityLevel.None;
        }

        public void Ignore(TKey key, bool ignore)
        {
            SeverityStateData state;
            // An unknown key is left alone, so a key must be Set before it can be ignored.
            if (_states.TryGetValue(key, out state))
                state.Ignore = ignore;
        }

        public bool Contains(TKey key)
        {
            return _states.ContainsKey(key);
        }

        public SeverityLevel State
        {
            get
            {
                // Max follows the ordering of SeverityLevel values. With no entries, or with every
                // entry ignored, the result is None.
                return _states.Values.Where(state => !state.Ignore)
                              .Select(state => state.SeverityLevel)
                              .DefaultIfEmpty(SeverityLevel.None)
                              .Max();
            }
        }

        public IEnumerable<KeyValuePair<TKey, SeverityStateData>> States
        {
            // Returns a list copied at call time. Set calls made later replace entries and leave
            // this list as it was.
            get { return _states.ToList(); }
        }
    }
}
