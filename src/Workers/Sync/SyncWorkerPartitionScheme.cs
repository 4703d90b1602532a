/*
 * Synchronizes partition schemes. Any Alter verdict becomes a drop and create, and the FileGroups
 * property has its file-group references rewritten to the target model's objects before it is set.
 */
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.ObjProperty;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using System;
using System.Collections.Generic;
using ISyncPairObject = Quest.Schema.Common.Interfaces.Model.Pair.ISyncPairObject;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    using Quest.Schema.Common.Interfaces.ObjectProperties;

    class SyncWorkerPartitionScheme : SyncWorker
    {
        public override SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject pairObj)
        {
            var method = base.GetSyncMethod(context, pairObj);
            if (method != SyncMethods.Alter)
                return method;
            // Partition schemes are never altered in place. If the base says Alter, the result is
            // DropCreate.
            return SyncMethods.DropCreate;
        }

        internal override void SetProperty(SyncContext context, DDLPropActionEdit editor, IModelObject obj, PropertyInfo property, object value)
        {
            if (property.Index == ObjProperty.Infos.FileGroups.Index)
            {
                // The pair for this object supplies the source-side FileGroups list. Each entry is
                // looked up in the target model, and its search levels replace the original ones,
                // in the same order. If no mapping exists, the value passes through unchanged.
                var pairObject = SyncHelper.FindObject(context.Model, obj.GetSearchLevels());
                Common.Interfaces.ObjectProperties.PropertyValues.IPropertyValue<List<Common.Interfaces.Tree.Search.SearchLevels>> sourceProperty;
                if (pairObject.TryGetPropertyMapping(ObjProperty.Infos.FileGroups, out sourceProperty))
                {
                    var newList = new List<Common.Interfaces.Tree.Search.SearchLevels>(sourceProperty.Value.Count);
                    foreach (var fg in sourceProperty.Value)
                        newList.Add(context.Model.Target.GetObject(fg).GetSearchLevels());
                    value = newList;
                }
            }
            base.SetProperty(context, editor, obj, property, value);
        }
    }
}
