/*
 * Synchronizes types. It chooses between alter and drop-and-create, creates the child objects of
 * types that carry bit mask 6, and builds Bind actions for defaults and rules. GetSyncMethod
 * checks the source TypeIndex for bit mask 128 and sends the decision to either the SQL check or
 * the CLR check, each of which compares a fixed set of properties. Bind and unbind actions are
 * created on the context's ActionParent and stored through SyncManager.SaveInContainer.
 */
using System;
using Quest.Schema.Common.Interfaces;
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces.ObjProperty;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using IPropertyHolder = Quest.Schema.Common.Interfaces.IPropertyHolder;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    using Quest.Schema.MSSQL.Actions.ActionEdits;
    using Quest.Schema.MSSQL.Compare;
    using Quest.Schema.MSSQL.Interfaces;
    using Quest.Schema.MSSQL.Interfaces.Enums;

    class SyncWorkerType : SyncWorker
    {
        public override SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject pairObj)
        {
            var method = base.GetSyncMethod(context, pairObj);
            // Only an Alter verdict from the base is refined. Mask 128 in the source TypeIndex
            // selects GetAlterMethodSQL, and its absence selects GetAlterMethodCLR.
            if (method != SyncMethods.Alter)
                return method;
            //Type may be type of CLR Extension
            return BitWorker.ContainsBitMask(pairObj.Source.TypeIndex, 128) ? GetAlterMethodSQL(pairObj) : GetAlterMethodCLR(pairObj);
        }

        static SyncMethods GetAlterMethodSQL(ISyncPairObject syncObject)
        {
            // DropCreate results when mask 6 is set, or when any of NativeType, Length, Precision,
            // Scale or IsNullable differs between the two sides.
            return (BitWorker.ContainsBitMask(syncObject.Source.TypeIndex, 6) ||
                    syncObject.IsObjectDifferentByProperties(ObjProperty.Infos.NativeType, ObjProperty.Infos.Length, ObjProperty.Infos.Precision, ObjProperty.Infos.Scale, ObjProperty.Infos.IsNullable))
                ? SyncMethods.DropCreate
                : SyncMethods.Alter;
        }

        static SyncMethods GetAlterMethodCLR(ISyncPairObject syncObject)
        {
            // A different Assembly or Class forces DropCreate. Any other difference stays Alter.
            return syncObject.IsObjectDifferentByProperties(ObjProperty.Infos.Assembly, ObjProperty.Infos.Class) ? SyncMethods.DropCreate : SyncMethods.Alter;
        }

        internal override void InitializeCreateChilds(SyncContext context, IModelObject syncObject)
        {
            // Only types that carry mask 6 get child objects created. All other types create
            // nothing here.
            if (BitWorker.ContainsBitMask(syncObject.TypeIndex, 6))
            {
                // The context is saved and then restored in finally, so the CreateChilds flag
                // applies only while columns are generated and is cleared even if generation
                // throws.
                context.SaveContext();
                try
                {
                    context.Flags |= SyncContextFlags.CreateChilds;
                    // Columns are created in their order index, so the generated script keeps the
                    // column order.
                    foreach (var child in syncObject.GetChildren(ObjTypes.Column).OrderByOrderIndex())
                        AddChildActions(SyncManager.GenerateActionsCreate(context, child));
                }
                finally
                {
                    context.RestoreContext();
                }
                // Keys and checks are created after the restore, so they are generated without the
                // CreateChilds flag.
                foreach (var child in syncObject.GetChildren(ObjTypes.Key, ObjTypes.Check))
                    AddChildActions(SyncManager.GenerateActionsCreate(context, child));
            }
        }

        public override IEnumerable<int> GenerateActionsUnbind(SyncContext context, IModelObject mainObject, IModelObject refObject)
        {
            // Masking with ObjType.Masks.Type reduces TypeIndex to its base type before it is
            // compared.
            var baseType = refObject.TypeIndex & ObjType.Masks.Type;
            if (baseType == ObjTypes.Default || baseType == ObjTypes.Rule)
            {
                // Because this method is an iterator, nothing runs until the result is enumerated.
                // That includes the NotSupportedException, which is thrown only on enumeration,
                // for types other than Default and Rule.
                var action = context.ActionParent.CreateAction(ScriptActions.Infos.Bind);
                var actionEdit = (BindActionEdit)action;
                actionEdit.Object = mainObject.GetSearchLevels();
                actionEdit.BindObject = refObject.GetSearchLevels();
                actionEdit.BindType = BindTypes.Unbind;
                // The unbind action is marked FutureOnly. Its action ids are yielded as
                // SaveInContainer returns them.
                actionEdit.FutureOnly = true;
                foreach (var actionId in SyncManager.SaveInContainer(context, actionEdit))
                    yield return actionId;
            }
            else
                throw new NotSupportedException();
        }
        public override IEnumerable<int> GenerateActionsBind(SyncContext context, IModelObject mainObject, SearchLevels<string> refObject)
        {
            // The type is read from the last level of the referenced search levels, because this
            // overload receives levels rather than a model object.
            var baseType = refObject.LastLevelTypeIndex & ObjType.Masks.Type;
            if (baseType == ObjTypes.Default || baseType == ObjTypes.Rule)
            {
                var action = context.ActionParent.CreateAction(ScriptActions.Infos.Bind);
                var actionEdit = (BindActionEdit)action;
                actionEdit.Object = mainObject.GetSearchLevels();
                actionEdit.BindObject = refObject;
                actionEdit.BindType = BindTypes.Bind;
                actionEdit.FutureOnly = true;
                foreach (var actionId in SyncManager.SaveInContainer(context, actionEdit))
                    yield return actionId;
            }
            else
                throw new NotSupportedException();
        }
    }
}
