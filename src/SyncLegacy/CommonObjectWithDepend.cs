/*
 * Pairs a main object with an object linked to it, both identified by search levels, so that
 * dependencies can be queued as sync steps. The pair presents itself as its main object: both its
 * plain and strong-typed search levels come from the main object, and the linked object is
 * reachable only through LinkedObject. The extension methods build a pair from either search
 * levels or model objects and return the result of the collection's AddWithCheck.
 */
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Shared.Dictionary;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
    public class CommonObjectWithDepend : IModelCommonObject
    {
        readonly SearchLevels<string> m_mainObject;
        readonly SearchLevels<string> m_linkedObject;
        public CommonObjectWithDepend(SearchLevels<string> mainObject, SearchLevels<string> linkedObject)
        {
            m_mainObject = mainObject;
            m_linkedObject = linkedObject;
        }
        /// <summary>
        /// Both model objects are turned into search levels up front, so a null argument fails
        /// here, before any pair exists.
        /// </summary>
        public CommonObjectWithDepend(IModelCommonObject mainCommonObject, IModelCommonObject linkedCommonObject):
            this(mainCommonObject.GetSearchLevels(), linkedCommonObject.GetSearchLevels())
        {
        }
        public SearchLevels<string> MainObject { get { return m_mainObject; } }
        public SearchLevels<string> LinkedObject { get { return m_linkedObject; } }

        /// <summary>
        /// The linked object plays no part in the levels the pair reports.
        /// </summary>
        public SearchLevels<string> GetSearchLevels()
        {
            return m_mainObject;
        }

        public SearchLevels<string> GetStrongSearchLevels()
        {
            return m_mainObject.ToStrongTyped();
        }
    }

    static class SyncStepCollectionExtensions
    {
        public static bool AddWithCheck(
                this SyncStepCollection<CommonObjectWithDepend> collection, SearchLevels<string> mainObject, SearchLevels<string> linkedObject)
        {
            return collection.AddWithCheck(new CommonObjectWithDepend(mainObject, linkedObject));
        }

        public static bool AddWithCheck(
            this SyncStepCollection<CommonObjectWithDepend> collection, IModelCommonObject mainCommonObject, IModelCommonObject linkedCommonObject)
        {
            return collection.AddWithCheck(new CommonObjectWithDepend(mainCommonObject, linkedCommonObject));
        }
    }
}
