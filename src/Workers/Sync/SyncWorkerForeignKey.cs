/*
 * Foreign key sync worker that widens the base test for changed references. It reports a change
 * when the base test does, when the Columns or RefColumns property itself differs, or when any
 * column listed in a source value differs in schema terms. That column comparison ignores order
 * index, default and rule.
 */
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    // object foreign key
    internal class SyncWorkerForeignKey : SyncWorkerConstraint
    {
        public override bool TestReferencesChanged(SyncContext context, ISyncPairObject syncObject)
        {
            if (base.TestReferencesChanged(context, syncObject)) return true;

            PairModelPropertyRecord prop;
            // Each listed column is resolved against the source model and found through the pair.
            // Columns are checked before referenced columns, and the first difference found
            // returns true.
            if (syncObject.Properties.TryGetValue(ObjProperty.Infos.Columns, out prop))
            {
                if (SyncHelper.IsDifferent(prop.Status)) return true;
                foreach (var l in prop.SourceValue.Value)
                {
                    var columnLevels = SyncHelper.ResolveLevels(context.Model.Source, l);
                    var obj = syncObject.FindObject(columnLevels);

                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(obj, ObjProperty.Infos.OrderIndex, ObjProperty.Infos.Default, ObjProperty.Infos.Rule)) return true;
                }
            }
            if (syncObject.Properties.TryGetValue(ObjProperty.Infos.RefColumns, out prop))
            {
                if (SyncHelper.IsDifferent(prop.Status)) return true;
                foreach (var l in prop.SourceValue.Value)
                {
                    var columnLevels = SyncHelper.ResolveLevels(context.Model.Source, l);
                    var obj = syncObject.FindObject(columnLevels);
                    // A referenced column missing from the pair ends the test with false, so later
                    // referenced columns are not compared.
                    if (obj == null) return false;
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(obj, ObjProperty.Infos.OrderIndex, ObjProperty.Infos.Default, ObjProperty.Infos.Rule)) return true;
                }
            }

            return false;
        }
    }
}
