/*
 * Adjusts body-object sync for DDL triggers: it decides when property index 199 is written on
 * create, records the parent object's path as a create property, and gives body validation a
 * single entry with no name.
 */
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Schema.Common.Interfaces;
using System.Collections.Generic;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.ObjProperty;
using System;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    internal class SyncWorkerDDLTrigger : SyncWorkerBodyObject
    {
        protected override bool FilterCreateProperty(SyncContext context, IModelObject syncObject, PropertyRecord prop)
        {
            var infoIndex = prop.Info.Index;

            // Index 199 is kept in stub mode, or when the object's type index carries TypeFlags.Named.
            if (infoIndex == 199)
            {
                return context.TestFlag(SyncContextFlags.StubMode) ||
                    BitWorker.ContainsBitMask(syncObject.TypeIndex, TypeFlags.Named);
            }
            return base.FilterCreateProperty(context, syncObject, prop);
        }

        internal override void InitializeCreateProperties(SyncContext context, IModelObject syncObject, Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit editor)
        {
            base.InitializeCreateProperties(context, syncObject, editor);
            // Runs after the base properties are set and reads syncObject.Parent, so the trigger
            // must have a parent or this throws.
            SetProperty(context, editor, syncObject, Quest.Schema.MSSQL.Interfaces.ObjProperty.Infos.ParentObject,
                syncObject.Parent.GetSearchLevels());
        }

        protected override IList<SearchLevels<string>> GetNamesForValidateBody(SyncContext context, IModelObject syncObject)
        {
            // A one-element list holding null, not an empty list, so the result has exactly one
            // entry and that entry is null.
            return new System.Collections.Generic.List<SearchLevels<string>>() { null };
        }
    }
}
