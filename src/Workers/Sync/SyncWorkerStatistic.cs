namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    using System.Collections.Generic;
    using Quest.Schema.Common.Interfaces.Model.Pair;
    using Quest.Schema.Common.Interfaces.Tree.Search;
    using Quest.Schema.MSSQL.Interfaces;
    using Quest.Schema.MSSQL.Interfaces.ObjProperty;
    using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
    using Quest.Shared.Decorators.Values;

    /// <summary>
    /// Decides whether a statistics object must be rebuilt because the columns it covers changed,
    /// beyond the checks made by the base worker.
    /// </summary>
    internal class SyncWorkerStatistic : SyncWorker
    {
        /// <summary>
        /// Test of object references were changed.
        /// </summary>
        /// <param name="context">Context of syncronization.</param>
        /// <param name="syncObject">Checking syncObject</param>
        /// <returns></returns>
        public override bool TestReferencesChanged(SyncContext context, ISyncPairObject syncObject)
        {
            // Any reference change the base worker finds is enough, so the column checks below are
            // skipped.
            if (base.TestReferencesChanged(context, syncObject))
            {
                return true;
            }

            // Is there any statistics columns changes.
            // Check if any statistic column was created/dropped.
            if (syncObject.Properties.TryGetValue(Infos.Columns, out var columnsRecord))
            {
                // A changed status of the column list itself means columns were added to or
                // removed from the statistic.
                if (SyncHelper.IsDifferent(columnsRecord.Status))
                {
                    // any column was added or dropped
                    return true;
                }

                // Search statistic index columns
                foreach (var column in (List<SearchLevels>)((IValue)columnsRecord.SourceValue).Value)
                {
                    // find object collumn by name
                    var columnLevels = SyncHelper.ResolveLevels(context.Model.Source, column);

                    // Find statistic column
                    var statCol = FindIndexColumn(syncObject, columnLevels);

                    // column is different
                    // Exclude order index, default and rule.
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(statCol, Infos.OrderIndex, Infos.Default, Infos.Rule))
                    {
                        // The first differing column is enough to report a change; differences
                        // only in order index, default or rule are ignored.
                        return true;
                    }
                }
            }

            // Also reached when the object has no column list at all.
            return false;
        }

        /// <summary>
        /// Find statistic column.
        /// </summary>
        /// <param name="index">Statistic.</param>
        /// <param name="column">Column.</param>
        /// <returns>Statistic column.</returns>
        private static ISyncPairObject FindIndexColumn(ISyncPairObject index, SearchLevels<string> column) => index.FindObject(column);
    }
}
