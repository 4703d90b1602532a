/*
 * Constraint sync worker for defaults that narrows which properties get created. On top of the
 * base filter, it drops the referenced-column property when the parent action is a property edit
 * whose content object is a column.
 */
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using System;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    // object default
    internal class SyncWorkerDefaultDRI : SyncWorkerConstraint
    {
        protected override bool FilterCreateProperty(SyncContext context, IModelObject syncObject, PropertyRecord prop)
        {
            if (!base.FilterCreateProperty(context, syncObject, prop)) return false;

            // do not create referenced columns on actions
            if (prop.Info.Index == ObjProperty.Infos.ReferencedColumn.Index && context.ActionParent is Common.Interfaces.Actions.DDLPropActionEdit)
            {
                var editAction = context.ActionParent as Common.Interfaces.Actions.DDLPropActionEdit;
                // Only edits of columns are excluded. Under an edit of any other object type, the
                // referenced-column property is still created.
                if (editAction.Content.Obj.LastLevelStrongTypeIndex == ObjTypes.Column)
                    return false;
            }

            return true;
        }
    }
}
