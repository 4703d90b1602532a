/*
 * Adjusts body-object syncing for DML triggers in three places. Property 199 is filtered by stub
 * mode or a version bit, and every other property falls back to the base filter. After base
 * initialization, the parent's search levels are written as the ParentObject property. Body
 * validation receives a two-entry name list taken from the parent.
 */
using System;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    internal class SyncWorkerDMLTrigger : SyncWorkerBodyObject
    {
        protected override bool FilterCreateProperty(SyncContext context, IModelObject syncObject, PropertyRecord prop)
        {
            switch (prop.Info.Index)
            {
                case 199:
                    // Returns true for property 199 only when the context is in stub mode or the
                    // type index carries the SQL2008 bit.
                    return context.TestFlag(SyncContextFlags.StubMode) || syncObject.TypeIndex.ContainsBitMask(DBVersionBits.SQL2008);
                default:
                    return base.FilterCreateProperty(context, syncObject, prop);
            }
        }

        internal override void InitializeCreateProperties(SyncContext context, IModelObject syncObject, DDLPropActionEdit editor)
        {
            base.InitializeCreateProperties(context, syncObject, editor);

            // Writes the parent's search levels through the same editor that the base call has
            // just filled.
            SetProperty(context, editor, syncObject, ObjProperty.Infos.ParentObject, syncObject.Parent.GetSearchLevels());
        }

        protected override System.Collections.Generic.IList<SearchLevels<string>> GetNamesForValidateBody(SyncContext context, IModelObject syncObject)
        {
            // The first slot is left null, and the second holds levels 4 and 5 of the parent's
            // search levels.
            return new System.Collections.Generic.List<SearchLevels<string>>
                          {
                              null,
                              syncObject.Parent.GetSearchLevels().GetLevels(4, 5),
                          };
        }
    }
}
