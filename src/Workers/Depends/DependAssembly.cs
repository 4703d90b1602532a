/*
 * Decides when a change to an owned object is sync-critical: differing type bits, or any changed
 * parameter or column child where the subclass says the object has them; the synonym worker keeps
 * the base rule.
 */
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.MSSQL.Interfaces;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    internal abstract class DependWorkerCalcObject : DependWorkerOwnedObject
    {
        public abstract bool HasParameters(ISyncPairObject obj);

        public abstract bool HasColumns(ISyncPairObject obj);

        protected override bool IsSyncCriticalChange(ISyncPairModel model, ISyncPairObject obj)
        {
            // Only the low five bits (mask 31) are compared, so type indexes 33 and 1 count as
            // equal while 1 and 2 differ.
            if ((obj.Source.TypeIndex & 31) != (obj.Target.TypeIndex & 31))
            {
                return true;
            }

            // Children are only scanned when the subclass reports that the object has parameters,
            // and likewise for columns below; the first hit returns.
            if (HasParameters(obj) && TestParamsChanged(obj))
            {
                return true;
            }

            if (HasColumns(obj) && TestColumnsChanged(obj))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops at the first child SyncHelper reports as different; with no children the result is
        /// false.
        /// </summary>
        private static bool TestParamsChanged(ISyncPairObject obj)
        {
            foreach (ISyncPairObject param in
              obj.GetChildren(ObjTypeIndex.Parameter))
            {
                if (SyncHelper.IsObjectDifferentExcludeNonSchema(param))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool TestColumnsChanged(ISyncPairObject obj)
        {
            foreach (ISyncPairObject column in
              obj.GetChildren(ObjTypes.Column))
            {
                if (SyncHelper.IsObjectDifferentExcludeNonSchema(column))
                {
                    return true;
                }
            }

            return false;
        }
    }

    internal class DependWorkerSynonym : DependWorker
    {
        protected override bool IsSyncCriticalChange(ISyncPairModel model, ISyncPairObject obj)
        {
            return base.IsSyncCriticalChange(model, obj);
        }
    }
}
