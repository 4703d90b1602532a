/*
 * Decides how a key constraint is synchronized, and hands most of that work to the index named by
 * its ReferencedIndex property. GetSyncMethod, TestReferencesChanged and GenerateActionsAlter
 * resolve that index's levels on the pair's source side, find the matching pair and ask
 * SyncManager about it. The create-time setup methods pass work to the sync worker registered for
 * the index's TypeIndex. Unbinding is supported only against partition schemes, and it is
 * forwarded to the referenced index.
 */
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Actions.ActionEdits;
using Quest.Schema.MSSQL.Interfaces.ObjProperty;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using System;
using System.Collections.Generic;
using IPropertyHolder = Quest.Schema.Common.Interfaces.IPropertyHolder;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    using Quest.Schema.MSSQL.Interfaces;

    class SyncWorkerKey : SyncWorkerConstraint
    {
        public override SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject pairObj)
        {
            var method = base.GetSyncMethod(context, pairObj);
            // Any verdict other than Alter from the constraint base is returned unchanged. Only
            // Alter is refined below.
            if (method != SyncMethods.Alter)
                return method;
            if (!SyncHelper.IsObjectDifferentExcludeNonSchema(pairObj))
                return SyncMethods.DropCreate;
            // When the key itself differs, Alter is kept only if SyncManager would also alter the
            // referenced index. For example, an index that must be dropped and created forces
            // DropCreate on the key.
            var indexLevels = pairObj.Source.ResolveLevels(pairObj.Source.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.ReferencedIndex).Value);
            var indexPair = pairObj.FindObject(indexLevels);
            var actionsMethod = SyncManager.GetSyncMethod(context, indexPair);
            return actionsMethod == SyncMethods.Alter ? SyncMethods.Alter : SyncMethods.DropCreate;
        }

        public override bool TestReferencesChanged(SyncContext context, ISyncPairObject syncObject)
        {
            if (base.TestReferencesChanged(context, syncObject))
                return true;
            // The key also counts as changed when its referenced index differs in schema, or when
            // that index reports changed references itself.
            var fSyncObject = syncObject.FindObject(syncObject.Source.ResolveLevels(syncObject.Source.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.ReferencedIndex).Value));
            return SyncHelper.IsObjectDifferentExcludeNonSchema(fSyncObject) || SyncManager.TestReferencesChanged(context, fSyncObject);
        }
        internal override void InitializeCreateProperties(SyncContext context, IModelObject syncObject, DDLPropActionEdit editor)
        {
            base.InitializeCreateProperties(context, syncObject, editor);
            // The constraint base fills the editor first, and then the referenced index's worker
            // adds its own create properties to the same editor.
            var referencedIndex = syncObject.FindObject(syncObject.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.ReferencedIndex).Value);
            var fStrategy = SyncManager.GetSyncWorker(referencedIndex.TypeIndex);
            fStrategy.InitializeCreateProperties(context, referencedIndex, editor);

        }
        internal override void InitializeCreateChilds(SyncContext context, IModelObject syncObject)
        {
            // The base is not called here, so the key's children come only from the referenced
            // index's worker.
            var referencedIndex = syncObject.FindObject(syncObject.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.ReferencedIndex).Value);
            var fStrategy = SyncManager.GetSyncWorker(referencedIndex.TypeIndex);
            fStrategy.InitializeCreateChilds(context, referencedIndex);
        }

        public override IEnumerable<int> GenerateActionsAlter(SyncContext context, ISyncPairObject syncObject)
        {
            var fSyncObject = syncObject.FindObject(syncObject.Source.ResolveLevels(syncObject.Source.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.ReferencedIndex).Value));
            // Alter actions are produced for the referenced index's pair rather than for the key
            // itself.
            return SyncManager.GenerateActionsAlter(context, fSyncObject, true);
        }
        public override IEnumerable<int> GenerateActionsUnbind(SyncContext context, IModelObject mainObject, IModelObject refObject)
        {
            //All constraints must be dropped before appropriate tested referenced object (Part of Table)
            if ((refObject.TypeIndex & ObjType.Masks.Type) == ObjTypes.PartitionScheme)
            {
                // Any other type of referenced object throws NotSupportedException.
                var referencedIndex = SyncHelper.GetRefObjectIfExists(mainObject, ObjProperty.Infos.ReferencedIndex);
                return SyncManager.GenerateActionsUnbind(context, referencedIndex, refObject);
            }
            else
                throw new NotSupportedException();
        }
    }
}
