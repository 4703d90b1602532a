/*
 * Records a sync state for each object, keyed by its strong-typed search levels and grouped by the
 * index of its last level's type. Add merges a new state into an existing one with a bitwise OR,
 * so flags build up across calls and are never cleared. GetState returns None for an unknown type
 * group or object. The GetObjects overloads enumerate lazily and filter by a single type group, or
 * by a type predicate and a state predicate together.
 */
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using System;
using System.Collections.Generic;
using Quest.Shared.Memorizing;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync.Context
{
    public sealed class ObjectSyncStateCollection
    {
        readonly ObjectCache<int, Dictionary<SearchLevels<string>, ObjectSyncState>> m_dict;
        public ObjectSyncStateCollection()
        {
            // The factory supplies an empty dictionary for each new type index requested through
            // GetValue, which Add relies on.
            m_dict = new ObjectCache<int, Dictionary<SearchLevels<string>, ObjectSyncState>>(
                type => new Dictionary<SearchLevels<string>, ObjectSyncState>());
        }
        public void Add(SearchLevels<string> levels, ObjectSyncState state)
        {
            // The levels are normalised to strong-typed form before use as a key, so levels of
            // differing typing for the same object meet at one entry.
            var _levels =levels.ToStrongTyped();

            var dict = m_dict.GetValue(_levels.LastLevelTypeIndex);
            // add or update if exist
            if (dict.ContainsKey(_levels))
            {
                var _dict = m_dict.GetValue(_levels.LastLevelTypeIndex);
                // The flags are combined bitwise; for example, a stored 1 with an added 2 gives 3.
                // The casts through byte mean the flags must fit in eight bits.
                _dict[_levels] = (ObjectSyncState)( (byte)_dict[_levels] | (byte)state);
            }
            else
                m_dict.GetValue(_levels.LastLevelTypeIndex)[_levels] = state;
        }
        public ObjectSyncState GetState(SearchLevels<string> levels)
        {
            Dictionary<SearchLevels<string>, ObjectSyncState> d;
            ObjectSyncState result = ObjectSyncState.None;
            // If either the group or the entry is missing, result stays None.
            if (m_dict.TryGetValue(levels.LastLevelStrongTypeIndex, out d))
            {
                var _levels = levels.ToStrongTyped();
                d.TryGetValue(_levels, out result);
            }

            return result;
        }
        public IEnumerable<SearchLevels<string>> GetObjects(int type, Func<ObjectSyncState, bool> predicateState)
        {
            // Because this is an iterator, this check runs only when enumeration starts, not when
            // the method is called.
            if(predicateState == null) throw new ArgumentNullException("predicateState");

            Dictionary<SearchLevels<string>, ObjectSyncState> _dict;

            if (m_dict.TryGetValue(type, out _dict))
            {
                foreach (var _state in _dict)
                {
                    if (predicateState(_state.Value))
                        yield return _state.Key;
                }
            }
        }
        /// <summary>
        /// Returns the objects whose type (the strong type index their group is keyed by) and state
        /// both match.
        /// </summary>
        public IEnumerable<SearchLevels<string>> GetObjects(Func<int, bool> predicateType, Func<ObjectSyncState, bool> predicateState)
        {
            if(predicateType == null)throw new ArgumentNullException("predicateType");
            if(predicateState == null) throw new ArgumentNullException("predicateState");

            // Every type group is scanned, and the type predicate is tested on each key's own
            // LastLevelTypeIndex.
            foreach (var _dict in m_dict)
            {
                foreach (var _state in _dict)
                {
                    if (predicateType(_state.Key.LastLevelTypeIndex) && predicateState(_state.Value))
                        yield return _state.Key;
                }
            }
        }
    }
}
