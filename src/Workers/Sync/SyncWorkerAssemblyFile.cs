/*
 * Generates sync actions for assembly file objects, replacing Alter with drop-and-create. When the
 * context's action parent is a container, create and drop actions are not yielded directly: the
 * base actions are added as children of a new alter editor built from the parent search levels,
 * with the context's action parent pointing at that editor meanwhile, and the IDs returned when
 * the sync manager saves the editor into the container are yielded instead. Outside a container,
 * the base action IDs pass straight through.
 */
using System.Collections.Generic;

using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    /// <summary>
    /// Sync logic for sql assembly file objects
    /// </summary>
    internal class SyncWorkerAssemblyFile : SyncWorker
    {
        #region Синхронизация

        /// <summary>
        /// Keeps the base choice except that Alter becomes DropCreate; any other method, DropCreate
        /// included, is returned unchanged.
        /// </summary>
        public override SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject pairObj)
        {
            SyncMethods result = base.GetSyncMethod(context, pairObj);

            result = result == SyncMethods.Alter ? SyncMethods.DropCreate : result;

            return result;
        }

        /// <summary>
        /// As an iterator this does nothing until enumerated, so the editor is created and the
        /// context switched only when the caller starts reading IDs.
        /// </summary>
        public override IEnumerable<int> GenerateActionsCreate(SyncContext context, IModelObject syncObject)
        {
            if (context.ActionParent.IsContainer)
            {
                DDLPropActionEdit pactionEdit = CreateDDLActionEditor(
                  context,
                  syncObject.GetSearchLevels().GetParentLevels(),
                  ScriptActions.Infos.Alter);

                // Saving before the swap and restoring in finally puts back the caller's action
                // parent even if child generation throws; SaveInContainer then runs with the
                // restored context.
                context.SaveContext();

                try
                {
                    context.ActionParent = pactionEdit;
                    AddChildActions(baseGenerateActionsCreate(context, syncObject));
                }
                finally
                {
                    context.RestoreContext();
                }

                foreach (int _actionID in SyncManager.SaveInContainer(context, pactionEdit))
                {
                    yield return _actionID;
                }
            }
            else
            {
                foreach (int _actionID in baseGenerateActionsCreate(context, syncObject))
                {
                    yield return _actionID;
                }
            }
        }



        /// <summary>
        /// Same container wrapping as GenerateActionsCreate, applied to the base drop actions.
        /// </summary>
        public override IEnumerable<int> GenerateActionsDrop(SyncContext context, IModelObject syncObject)
        {
            if (context.ActionParent.IsContainer)
            {
                DDLPropActionEdit pactionEdit = CreateDDLActionEditor(
                  context,
                  syncObject.GetSearchLevels().GetParentLevels(),
                  ScriptActions.Infos.Alter);

                context.SaveContext();

                try

                {
                    context.ActionParent = pactionEdit;
                    AddChildActions(baseGenerateActionsDrop(context, syncObject));
                }
                finally
                {
                    context.RestoreContext();
                }

                foreach (int _actionID in SyncManager.SaveInContainer(context, pactionEdit))
                {
                    yield return _actionID;
                }
            }
            else
            {
                foreach (int _actionID in baseGenerateActionsDrop(context, syncObject))
                {
                    yield return _actionID;
                }
            }
        }

        /// <summary>
        /// Lets the overrides reach the inherited implementation; calling GenerateActionsCreate
        /// itself here would dispatch back to the override and recurse.
        /// </summary>
        private IEnumerable<int> baseGenerateActionsCreate(SyncContext context, IModelObject syncObject)
        {
            return base.GenerateActionsCreate(context, syncObject);
        }

        /// <summary>
        /// Same wrapping for a drop given only by search levels; the editor uses those levels'
        /// parent levels.
        /// </summary>
        public override IEnumerable<int> GenerateActionsDropEmpty(SyncContext context, SearchLevels<string> levels)
        {
            if (context.ActionParent.IsContainer)
            {
                DDLPropActionEdit pactionEdit = CreateDDLActionEditor(
                  context,
                  levels.GetParentLevels(),
                  ScriptActions.Infos.Alter);
                
                context.SaveContext();

                try
                {
                    context.ActionParent = pactionEdit;
                    AddChildActions(baseGenerateActionsDropEmpty(context, levels));
                }
                finally
                {
                    context.RestoreContext();
                }

                foreach (int _actionID in SyncManager.SaveInContainer(context, pactionEdit))
                {
                    yield return _actionID;
                }
            }
            else
            {
                foreach (int _actionID in baseGenerateActionsDropEmpty(context, levels))
                {
                    yield return _actionID;
                }
            }
        }

        /// <summary>
        /// Like baseGenerateActionsCreate, these give the drop overrides access to the inherited
        /// drop logic.
        /// </summary>
        private IEnumerable<int> baseGenerateActionsDrop(SyncContext context, IModelObject syncObject)
        {
            return base.GenerateActionsDrop(context, syncObject);
        }

        private IEnumerable<int> baseGenerateActionsDropEmpty(SyncContext context, SearchLevels<string> levels)
        {
            return base.GenerateActionsDropEmpty(context, levels);
        }

        #endregion
    }
}
