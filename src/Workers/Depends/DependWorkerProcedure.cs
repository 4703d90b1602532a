/*
 * Dependency worker for procedures that reports any object passed to it as having both columns and
 * parameters.
 */
using Quest.Schema.Common.Interfaces.Model.Pair;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    // procedure
    internal class DependWorkerProcedure : DependWorkerCalcObject
    {
        public override bool HasColumns(ISyncPairObject obj)
        {
            return true;
        }

        public override bool HasParameters(ISyncPairObject obj)
        {
            return true;
        }
    }
}
