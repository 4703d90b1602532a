/*
 * Holds a serializable snapshot of one sync item: the search path that locates it in a model, its
 * compare status, how it is selected, and flags for whether it has been processed or synced by
 * hand. The path is fixed at construction, and FindObject passes it to SyncHelper to look the item
 * up again in any pair model.
 */
using System;
using System.Diagnostics;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Tree.Search;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
    [Serializable]
    public class SyncObject : IModelCommonObject
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_processed;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CompareStatuses m_status;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SearchLevels<string> m_searchLevels;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SelectTypes m_selectType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_manualSync = false;

        /// <summary>
        /// Takes the pair object's search levels and its current status, so obj must be non-null
        /// because both values are read from it.
        /// </summary>
        public SyncObject(ISyncPairObject obj, SelectTypes selectType) : this(obj.GetSearchLevels(), obj.Status, selectType) { }

        public SyncObject(SearchLevels<string> levels, CompareStatuses status, SelectTypes selectType)
        {
            m_status = status;
            m_searchLevels = levels;
            m_selectType = selectType;
        }

        public bool Processed { [DebuggerStepThrough] get { return m_processed; } [DebuggerStepThrough] set { m_processed = value; } }

        public bool ManualSync { [DebuggerStepThrough] get { return m_manualSync; } [DebuggerStepThrough] set { m_manualSync = value; } }

        /// <summary>
        /// Only code inside this assembly can change the status; everything else can only read it.
        /// </summary>
        public CompareStatuses Status { [DebuggerStepThrough] get { return m_status; } [DebuggerStepThrough] internal set { m_status = value; } }
        public SelectTypes SelectType { [DebuggerStepThrough] get { return m_selectType; } [DebuggerStepThrough] set { m_selectType = value; } }
        public SearchLevels<string> SearchLevels { [DebuggerStepThrough] get { return m_searchLevels; } }

        public SearchLevels<string> GetSearchLevels()
        {
            return m_searchLevels;
        }

        /// <summary>
        /// Returns the result of ToStrongTyped on the stored levels, while GetSearchLevels and
        /// SearchLevels return the stored instance itself.
        /// </summary>
        public SearchLevels<string> GetStrongSearchLevels()
        {
            return m_searchLevels.ToStrongTyped();
        }

        public ISyncPairObject FindObject(ISyncPairModel model)
        {
            return SyncHelper.FindObject(model, m_searchLevels);
        }

        public override string ToString()
        {
            return string.Format("{0} Status:{1} SelectType:{2} Processed:{3}", m_searchLevels, Status, SelectType, Processed);
        }
    }
}
