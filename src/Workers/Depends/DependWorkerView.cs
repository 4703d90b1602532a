/*
 * Tells the calc-object base that a view, for any object passed, has columns but no parameters.
 */
using Quest.Schema.Common.Interfaces.Model.Pair;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    internal class DependWorkerView : DependWorkerCalcObject
    {
        public override bool HasParameters(ISyncPairObject obj)
        {
            return false;
        }

        public override bool HasColumns(ISyncPairObject obj)
        {
            return true;
        }
    }
}
