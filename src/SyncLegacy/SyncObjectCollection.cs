/*
 * Holds sync steps tied to one pair model, resolving stored entries back to the model's pair
 * objects and matching pair objects to entries, both by search levels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Tree.Search;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{

    public sealed class SyncObjectCollection : SyncStepCollection<SyncObject>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISyncPairModel m_model;

        public SyncObjectCollection(ISyncPairModel model)
        {
            this.m_model = model;
        }

        public ISyncPairModel Model
        {
            [DebuggerStepThrough]
            get { return this.m_model; }
        }

        /// <summary>
        /// Lazily looks each entry up in the model by its search levels and skips entries with no
        /// match, so it may yield fewer items than Count.
        /// </summary>
        public IEnumerable<ISyncPairObject> Objects
        {
            get
            {
                foreach (SyncObject _obj in this)
                {
                    ISyncPairObject _pairObject = SyncHelper.FindObject(this.Model, _obj.GetSearchLevels());
                    if (!ReferenceEquals(_pairObject, null))
                        yield return _pairObject;
                }
            }
        }

        /// <summary>
        /// Matches on the pair object's search levels via the levels-based overload, as IndexOf
        /// below does too.
        /// </summary>
        public bool Contains(ISyncPairObject value)
        {
            return Contains(value.GetSearchLevels());
        }

        public int IndexOf(ISyncPairObject value)
        {
            return IndexOf(value.GetSearchLevels());
        }

        public override string ToString()
        {
            return string.Format("Count = {0}", this.Count);
        }
    }
}
