/*
 * Collects the objects that must be synchronized alongside the ones already queued, reading the
 * paired source and target model in m_model and the shared context m_context. FillChildsAndBinds
 * walks the Types, Tables and Views step lists in that order. For each entry it queues default and
 * rule unbind and bind entries into m_arrStepsForTreeNode, and adds constraints, foreign keys and
 * triggers through AddObjectToSync. It then marks the entry Processed, which TestAllProcessed
 * checks across every step. FillDependsAbove and FillDependsUnder follow dependency links
 * recursively down the child tree and route each found pair to a step by its type mask. The
 * remaining helpers queue owners, principals, permission children and authorization-dependent
 * objects, mostly only when the pair's compare status says it exists only in the source.
 */
using System;
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.ActionGen;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Shared;
using Quest.Shared.Dictionary;
using Quest.Shared.Processing;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
    public partial class Sync
    {
        /// <summary>
        /// Work is done only for entries whose Processed flag is still false, so a repeated call
        /// handles only entries appended since the last one. If the callback reports an abort, the
        /// method returns right after marking the current entry, leaving later entries unprocessed
        /// and TestAllProcessed false.
        /// </summary>
        private void FillChildsAndBinds(ICallBack callback)
        {
            // Count is read on every pass, so entries appended to this list while the loop runs
            // are also visited.
            for (int i = 0; i < m_arrSteps[Steps.Types].Count; i++)
            {
                SyncObject syncObject = m_arrSteps[Steps.Types][i];
                if (!syncObject.Processed)
                {
                    var pairObject = syncObject.FindObject(m_model);
                    // Objects that match apart from non-schema properties need no binding work,
                    // but they are still marked Processed below.
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                    {
                        // A changed default on a user type is handled in two steps. The default
                        // bound in the target is queued for unbinding, and the default referenced
                        // by the source is queued for binding. Either side is skipped when it has
                        // no referenced default, for example a type that gains a default only gets
                        // a bind entry.
                        if (SyncHelper.IsObjectDifferentByProperties(pairObject, ObjProperty.Infos.Default))
                        {
                            IModelObject refObject;
                            refObject = SyncHelper.GetRefObjectIfExists(pairObject.Target, ObjProperty.Infos.Default);
                            if (!ReferenceEquals(refObject, null))
                                m_arrStepsForTreeNode[StepsForTreeNode.UnbindDefaults].AddWithCheck(pairObject.Target, refObject);
                            refObject = SyncHelper.GetRefObjectIfExists(pairObject.Source, ObjProperty.Infos.Default);
                            if (!ReferenceEquals(refObject, null))
                                m_arrStepsForTreeNode[StepsForTreeNode.BindDefaults].AddWithCheck(pairObject.Source, refObject);
                        }
                        // Rules are handled the same way as defaults, into the separate
                        // UnbindRules and BindRules lists.
                        if (SyncHelper.IsObjectDifferentByProperties(pairObject, ObjProperty.Infos.Rule))
                        {
                            IModelObject refObject;
                            refObject = SyncHelper.GetRefObjectIfExists(pairObject.Target, ObjProperty.Infos.Rule);
                            if (!ReferenceEquals(refObject, null))
                                m_arrStepsForTreeNode[StepsForTreeNode.UnbindRules].AddWithCheck(pairObject.Target, refObject);
                            refObject = SyncHelper.GetRefObjectIfExists(pairObject.Source, ObjProperty.Infos.Rule);
                            if (!ReferenceEquals(refObject, null))
                                m_arrStepsForTreeNode[StepsForTreeNode.BindRules].AddWithCheck(pairObject.Source, refObject);
                        }
                    }
                    // The flag is set whether or not the object differed, so unchanged entries are
                    // not looked at again.
                    syncObject.Processed = true;
                    if (callback.IsAborted)
                        return;
                }
            }

            for (int i = 0; i < m_arrSteps[Steps.Tables].Count; i++)
            {
                SyncObject syncObject = m_arrSteps[Steps.Tables][i];
                if (!syncObject.Processed)
                {
                    var pairObject = syncObject.FindObject(m_model);
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                    {
                        // Column bindings matter only when the table is not target-only. A table
                        // that exists only in the target has nothing to bind, and its drop is
                        // handled elsewhere.
                        if (syncObject.Status != CompareStatuses.Target)
                        {
                            var method = Workers.Sync.SyncManager.GetSyncMethod(m_context, pairObject);
                            // Unbinding target column defaults and rules is needed only when the
                            // table is altered in place, since its existing columns keep their
                            // bindings.
                            if (method == SyncMethods.Alter)
                            {
                                foreach (var columnPairObject in pairObject.GetChildren(ObjType.Infos.Column))
                                {
                                    // Only columns present in the target can carry a binding that
                                    // must be removed.
                                    if (!ReferenceEquals(columnPairObject.Target, null))
                                    {
                                        SyncMethods colMethod = Workers.Sync.SyncManager.GetSyncMethod(m_context,
                                            columnPairObject);
                                        bool colDataChanged =
                                            Workers.Sync.SyncTable.SyncColumnsWorker.TestColumnDataChanged(
                                                m_context,
                                                columnPairObject);
                                        // A target default is unbound in two cases. One is when
                                        // the column's data changes and the column itself is
                                        // altered. The other is when the default property differs
                                        // between source and target.
                                        if ((colDataChanged && colMethod == SyncMethods.Alter) ||
                                            SyncHelper.IsObjectDifferentByProperties(columnPairObject,
                                                ObjProperty.Infos.Default))
                                        {
                                            IModelObject refObject;
                                            refObject = SyncHelper.GetRefObjectIfExists(
                                                columnPairObject.Target,
                                                ObjProperty.Infos.Default);
                                            // The unbind entry is queued only when the referenced
                                            // object passes the ContainsBitMask test for the
                                            // Default and Rule type flags.
                                            if (!ReferenceEquals(refObject, null) && refObject.TypeIndex.ContainsBitMask(
                                                ObjTypeIndex.Default | ObjTypeIndex.Rule))
                                            {
                                                m_arrStepsForTreeNode[StepsForTreeNode.UnbindDefaults].AddWithCheck(
                                                    new CommonObjectWithDepend(
                                                        columnPairObject.Target, refObject));
                                            }
                                        }
                                        // && binds before || here, so this condition groups the
                                        // same way as the Default check above.
                                        if (colDataChanged && colMethod == SyncMethods.Alter ||
                                            SyncHelper.IsObjectDifferentByProperties(columnPairObject,
                                                ObjProperty.Infos.Rule))
                                        {
                                            IModelObject refObject;
                                            refObject = SyncHelper.GetRefObjectIfExists(
                                                columnPairObject.Target,
                                                ObjProperty.Infos.Rule);
                                            if (!ReferenceEquals(refObject, null))
                                            {
                                                m_arrStepsForTreeNode[StepsForTreeNode.UnbindRules].AddWithCheck(
                                                    new CommonObjectWithDepend(
                                                        columnPairObject.Target, refObject));
                                            }
                                        }
                                    }
                                }
                            }
                            // Binds are queued for any sync method but Drop, because both an
                            // altered and a recreated table need source bindings applied to
                            // columns that exist in the source.
                            if (method != SyncMethods.Drop)
                            {
                                foreach (var columnPairObject in pairObject.GetChildren(ObjType.Infos.Column))
                                {
                                    // Only columns present in the source can receive a source
                                    // binding.
                                    if (!ReferenceEquals(columnPairObject.Source, null))
                                    {
                                        bool colDataChanged =
                                            Workers.Sync.SyncTable.SyncColumnsWorker.TestColumnDataChanged(
                                                m_context,
                                                columnPairObject);

                                        // Unlike the unbind path, any data change alone triggers a
                                        // rebind, whatever the column's own sync method is.
                                        if (colDataChanged || SyncHelper.IsObjectDifferentByProperties(columnPairObject,
                                                ObjProperty.Infos.Default))
                                        {
                                            IModelObject refObject;
                                            refObject = SyncHelper.GetRefObjectIfExists(
                                                columnPairObject.Source,
                                                ObjProperty.Infos.Default);
                                            if (!ReferenceEquals(refObject, null) && refObject.TypeIndex.ContainsBitMask(
                                                ObjTypeIndex.Default | ObjTypeIndex.Rule))
                                            {
                                                m_arrStepsForTreeNode[StepsForTreeNode.BindDefaults].AddWithCheck(
                                                    new CommonObjectWithDepend(
                                                        columnPairObject.Source, refObject));
                                            }
                                        }

                                        if (colDataChanged || SyncHelper.IsObjectDifferentByProperties(columnPairObject,
                                                ObjProperty.Infos.Rule))
                                        {
                                            IModelObject refObject;
                                            refObject = SyncHelper.GetRefObjectIfExists(
                                                columnPairObject.Source,
                                                ObjProperty.Infos.Rule);
                                            if (!ReferenceEquals(refObject, null))
                                            {
                                                m_arrStepsForTreeNode[StepsForTreeNode.BindRules].AddWithCheck(
                                                    new CommonObjectWithDepend(
                                                        columnPairObject.Source, refObject));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Dependency links under the source table are followed so that constraints
                        // and foreign keys tied to the table are queued as well. Pairs whose
                        // status is Source, meaning source-only, are left out here.
                        if (!ReferenceEquals(pairObject.Source, null))
                        {
                            SearchLevels<string> dependTarget;
                            foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Source))
                            {
                                // Links are resolved in the source model because the dependencies
                                // were read from the source object.
                                dependTarget = m_model.Source.ResolveLink(depend.Link.LinkId);
                                int typeIndex = dependTarget.LastLevel.TypeIndex;
                                if (typeIndex.ContainsBitMask(ObjTypeIndex.Constraint | ObjTypeIndex.ForeignKey))
                                {
                                    ISyncPairObject pair = SyncHelper.FindObject(m_model, dependTarget);
                                    if (pair.Status != CompareStatuses.Source)
                                        AddObjectToSync(Steps.FKeys, pair);
                                }
                            }
                        }
                        // The same scan runs over the target object, resolving its links in the
                        // target model.
                        if (!ReferenceEquals(pairObject.Target, null))
                        {
                            SearchLevels<string> dependTarget;
                            foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
                            {
                                dependTarget = m_model.Target.ResolveLink(depend.Link.LinkId);
                                int typeIndex = dependTarget.LastLevel.TypeIndex;
                                if (typeIndex.ContainsBitMask(ObjTypeIndex.Constraint | ObjTypeIndex.ForeignKey))
                                {
                                    ISyncPairObject pair = SyncHelper.FindObject(m_model, dependTarget);
                                    if (pair.Status != CompareStatuses.Source)
                                        AddObjectToSync(Steps.FKeys, pair);
                                }
                            }
                        }
                        // The table's own constraint and foreign key children are queued when they
                        // differ or their references changed. When the table is dropped and
                        // created, even unchanged ones are queued. GetSyncMethod is evaluated
                        // again for each unchanged constraint rather than once per table.
                        foreach (ISyncPairObject constraintPair in pairObject.GetChildren(ObjTypeIndex.Constraint |
                                                                                          ObjTypeIndex.ForeignKey))
                        {
                            if (constraintPair.Status != CompareStatuses.Same || Workers.Sync.SyncManager
                                    .TestReferencesChanged(
                                        m_context,
                                        constraintPair))
                            {
                                AddObjectToSync(Steps.FKeys, constraintPair);
                            }
                            else if (Workers.Sync.SyncManager.GetSyncMethod(m_context, pairObject) ==
                                     SyncMethods.DropCreate)
                            {
                                AddObjectToSync(Steps.FKeys, constraintPair);
                            }
                        }

                        // Every trigger child of a differing table is queued, whatever its own
                        // compare status is.
                        foreach (var triggerPair in pairObject.GetChildren(ObjType.Infos.Trigger))
                        {
                            AddObjectToSync(Steps.Triggers, triggerPair);
                        }
                    }
                    syncObject.Processed = true;
                    if (callback.IsAborted)
                        return;
                }
            }

            // Views contribute only their triggers; they have no column bindings or constraints to
            // collect here.
            for (int i = 0; i < m_arrSteps[Steps.Views].Count; i++)
            {
                SyncObject syncObject = m_arrSteps[Steps.Views][i];
                if (!syncObject.Processed)
                {
                    var pairObject = syncObject.FindObject(m_model);
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                    {
                        foreach (var triggerPair in pairObject.GetChildren(ObjType.Infos.Trigger))
                        {
                            AddObjectToSync(Steps.Triggers, triggerPair);
                        }
                    }
                    syncObject.Processed = true;
                    if (callback.IsAborted)
                        return;
                }
            }
        }

        /// <summary>
        /// Returns false at the first entry whose Processed flag is unset in any step list, and
        /// true when every list is empty or fully processed.
        /// </summary>
        private bool TestAllProcessed()
        {
            foreach (var step in m_arrSteps)
            {
                foreach (var syncObject in step.Value)
                {
                    if (!syncObject.Processed)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Queues the objects that the source side of this pair depends on, so they are synced
        /// first. Pairs without a source object stop here, including their children.
        /// </summary>
        private void FillDependsAbove(ISyncPairObject pairObject)
        {
            if (ReferenceEquals(pairObject.Source, null))
                return;

            foreach (Depend depend in SyncHelper.GetDependsAboveSafe(pairObject.Source))
            {
                // Each dependency link is resolved in the source model to a search path that the
                // loop below can rewrite.
                var dependTarget = m_model.Source.ResolveLink(depend.Link.LinkId);
                bool processed = false;
                // The loop runs more than once only through the default branch, which swaps the
                // path for its database-level owner and retries.
                while (!processed)
                {
                    var pair = SyncHelper.FindObjectIfExists(m_model, dependTarget);
                    // A link with no pair in the compared model is ignored.
                    if (ReferenceEquals(pair, null))
                        break;
                    // Dependencies that are unchanged need no sync and are skipped.
                    if (SyncHelper.IsDifferent(pair.Status))
                    {
                        int syncType = dependTarget.LastLevel.TypeIndex;
                        // The type mask strips modifier bits so the switch sees only the base
                        // object type.
                        switch (syncType & ObjType.Masks.Type)
                        {
                            case ObjTypeIndex.Table:
                                AddObjectToSync(Steps.Tables, pair);
                                break;
                            case ObjTypeIndex.Sequence:
                                AddObjectToSync(Steps.Sequences, pair);
                                break;
                            case ObjTypeIndex.Aggregate:
                                AddObjectToSync(Steps.Aggregates, pair);
                                break;
                            case ObjTypeIndex.Function:
                                AddObjectToSync(Steps.Functions, pair);
                                break;
                            case ObjTypeIndex.Procedure:
                                AddObjectToSync(Steps.Procedures, pair);
                                break;
                            case ObjTypeIndex.View:
                                AddObjectToSync(Steps.Views, pair);
                                break;
                            case ObjTypeIndex.SimpleType:
                                // Only user-defined simple types are queued. Built-in types have
                                // nothing to create.
                                if (syncType.ContainsBitMask(ObjTypeIndex.UserDefined))
                                    AddObjectToSync(Steps.Types, pair);
                                break;
                            case ObjTypeIndex.Assembly:
                                AddObjectToSync(Steps.Assemblies, pair);
                                break;
                            case ObjTypeIndex.Synonym:
                                AddObjectToSync(Steps.Synonyms, pair);
                                break;
                            default:
                                // Sub-objects such as columns are resolved to the database object
                                // that holds them. For example, a dependency on a table column
                                // becomes a dependency on that table, and the loop then retries
                                // with the table's path. When resolving leaves the object level
                                // unchanged, the loop stops without queuing anything.
                                SearchLevels<string> resolvedLevels =
                                    SyncHelper.ResolveDatabaseObject(m_model, dependTarget);
                                if (resolvedLevels.ObjectLevel != dependTarget.ObjectLevel)
                                {
                                    // continue skips the processed = true line, so the next pass
                                    // looks up the pair for the new path.
                                    dependTarget = resolvedLevels; // not processed yet
                                    continue;
                                }
                                break;
                        }
                    }
                    processed = true;
                }
            }

            // The walk recurses into every child with a filter of 0, so dependencies of nested
            // objects are gathered too.
            foreach (var childPair in pairObject.GetChildren(0))
            {
                FillDependsAbove(childPair);
            }
        }

        /// <summary>
        /// Mirrors FillDependsAbove for the target side, queuing objects in the target that depend
        /// on this one so they are handled when it changes. Pairs without a target object stop
        /// here, including their children.
        /// </summary>
        private void FillDependsUnder(ISyncPairObject pairObject)
        {
            if (ReferenceEquals(pairObject.Target, null))
                return;

            // The caller's own base type is taken once here, because the Assembly branch needs to
            // know whether the object being walked is itself an assembly.
            int type = pairObject.Type.Index & ObjType.Masks.Type;
            foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
            {
                var dependTarget = m_model.Target.ResolveLink(depend.Link.LinkId);
                bool processed = false;
                while (!processed)
                {
                    var pair = SyncHelper.FindObjectIfExists(m_model, dependTarget);
                    if (ReferenceEquals(pair, null))
                        break;
                    // The path is replaced by the pair's own search levels before its type is
                    // read. That way the switch works on the paired object, not on the raw link
                    // path.
                    dependTarget = pair.GetSearchLevels();
                    int syncType = dependTarget.LastLevel.TypeIndex;
                    switch (syncType & ObjType.Masks.Type)
                    {
                        case ObjTypeIndex.Assembly:
                            // The third argument is true only when an assembly depends on another
                            // assembly.
                            AddObjectToSync(Steps.Assemblies, pair, type == ObjTypeIndex.Assembly);
                            break;
                        case ObjTypeIndex.Function:
                            AddObjectToSync(Steps.Functions, pair);
                            break;
                        case ObjTypeIndex.Procedure:
                            AddObjectToSync(Steps.Procedures, pair);
                            break;
                        case ObjTypeIndex.View:
                            AddObjectToSync(Steps.Views, pair);
                            break;
                        case ObjTypeIndex.Table:
                            AddObjectToSync(Steps.Tables, pair);
                            break;
                        case ObjTypeIndex.Trigger:
                            AddObjectToSync(Steps.Triggers, pair);
                            break;
                        case ObjTypeIndex.DDLTrigger:
                            AddObjectToSync(Steps.DDLTriggers, pair);
                            break;
                        // Unlike FillDependsAbove, simple types are queued here with no
                        // user-defined check, and triggers and DDL triggers have their own steps.
                        case ObjTypeIndex.SimpleType:
                            AddObjectToSync(Steps.Types, pair);
                            break;
                        case ObjTypeIndex.Aggregate:
                            AddObjectToSync(Steps.Aggregates, pair);
                            break;
                        case ObjTypeIndex.Synonym:
                            AddObjectToSync(Steps.Synonyms, pair);
                            break;
                        default:
                            // As above, a sub-object is resolved to its containing database object
                            // and retried. An unchanged object level ends the loop with nothing
                            // queued.
                            SearchLevels<string> resolvedLevels =
                                SyncHelper.ResolveDatabaseObject(m_model, dependTarget);
                            if (resolvedLevels.ObjectLevel != dependTarget.ObjectLevel)
                            {
                                dependTarget = resolvedLevels; // not processed yet
                                continue;
                            }
                            break;
                    }
                    processed = true;
                }
            }

            foreach (var childPair in pairObject.GetChildren(0))
            {
                FillDependsUnder(childPair);
            }
        }

        /// <summary>
        /// Queues the object that contains underObject, found in the target model, for sync with
        /// the flag set to true. Views, functions and procedures are queued directly, while columns
        /// and permission columns are first resolved to their owner. Objects missing from the
        /// compared model are ignored.
        /// </summary>
        private void AnalyzeAndFillDepends(IModelObject underObject, ISyncPairObject masterObject)
        {
            SearchLevels<string> underObjectLevels = underObject.GetSearchLevels();
            var underPair = SyncHelper.FindObjectIfExists(m_model, underObjectLevels);
            if (ReferenceEquals(underPair, null))
                return;
            int underTypeIndex = underObjectLevels.LastLevel.TypeIndex;
            switch (underTypeIndex & ObjType.Masks.Type)
            {
                // A column cannot be synced on its own, so its owning object is resolved in the
                // target model and that object is queued instead.
                case ObjTypeIndex.Column:
                    SearchLevels<string> ownerLevels =
                        SyncHelper.ResolveDatabaseObject(m_model.Target, underObjectLevels);
                    var ownerPair = SyncHelper.FindObjectIfExists(m_model, ownerLevels);
                    // The owner's path is read back from the pair so the type check below uses the
                    // paired object's levels.
                    ownerLevels = ownerPair.GetSearchLevels();
                    int ownerType = ownerLevels.LastLevel.TypeIndex;
                    switch (ownerType & ObjType.Masks.Type)
                    {
                        case ObjTypeIndex.Table:
                            // When the owning table is not target-only, the column's dependency on
                            // masterObject's target is recorded in DependsDrop before the table is
                            // queued.
                            if (ownerPair.Status != CompareStatuses.Target)
                                m_arrStepsForTreeNode[StepsForTreeNode.DependsDrop].AddWithCheck(underObject, masterObject.Target);
                            AddObjectToSync(ownerPair, true);
                            break;
                        case ObjTypeIndex.View:
                            AddObjectToSync(ownerPair, true);
                            break;
                        case ObjTypeIndex.Function:
                            AddObjectToSync(ownerPair, true);
                            break;
                        case ObjTypeIndex.Procedure:
                            AddObjectToSync(ownerPair, true);
                            break;
                        default:
                            break;
                    }
                    break;
                // A permission column is mapped to its owner, and only function or procedure
                // owners are queued; other owners are left alone.
                case ObjTypeIndex.PermissionColumn:
                    SearchLevels<string> columnOwnerLevels =
                        SyncHelper.ResolveDatabaseObject(m_model.Target, underObjectLevels);
                    var columnOwnerPair = SyncHelper.FindObject(m_model, columnOwnerLevels);
                    columnOwnerLevels = columnOwnerPair.GetSearchLevels();
                    int columnOwnerType = columnOwnerLevels.LastLevel.TypeIndex;
                    switch (columnOwnerType & ObjType.Masks.Type)
                    {
                        case ObjTypeIndex.Function:
                            AddObjectToSync(columnOwnerPair, true);
                            break;
                        case ObjTypeIndex.Procedure:
                            AddObjectToSync(columnOwnerPair, true);
                            break;
                        default:
                            break;
                    }
                    break;
                case ObjTypeIndex.View:
                    AddObjectToSync(underPair, true);
                    break;
                case ObjTypeIndex.Function:
                    AddObjectToSync(underPair, true);
                    break;
                case ObjTypeIndex.Procedure:
                    AddObjectToSync(underPair, true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Queues the owner of an object that is not target-only, but only when that owner exists
        /// solely in the source and therefore must be created first.
        /// </summary>
        private void AddNodeOwner(SyncObject syncObject)
        {
            if (syncObject.Status != CompareStatuses.Target)
            {
                var nodeOwner = SyncHelper.GetObjectOwner(syncObject.GetSearchLevels());
                if (!ReferenceEquals(nodeOwner, null))
                {
                    var ownerPair = SyncHelper.FindObject(m_model, nodeOwner);
                    if (ownerPair.Status == CompareStatuses.Source)
                    {
                        AddObjectToSync(Steps.Owners, ownerPair);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the source-side authorization principal of an object that is not target-only. When
        /// the stored value is a search path, that principal is queued through AddPrincipal.
        /// </summary>
        private void AddAuthorizationPrincipal(SyncObject syncObject)
        {
            if (syncObject.Status != CompareStatuses.Target)
            {
                var pairObject = syncObject.FindObject(m_model);
                PairModelPropertyRecord record;
                // Objects without this property, or whose source value is absent or not a search
                // path, add nothing.
                if (pairObject.Properties.TryGetValue(ObjProperty.Infos.AuthorizationPrincipal, out record))
                {
                    if (!ReferenceEquals(record.SourceValue, null) &&
                        record.SourceValue.Value is SearchLevels)
                    {
                        AddPrincipal(m_model.Source, record.SourceValue.Value as SearchLevels);
                    }
                }
            }
        }

        /// <summary>
        /// Same as AddAuthorizationPrincipal but for the execute principal. It applies only to
        /// objects that exist solely in the source.
        /// </summary>
        private void AddExecutionPrincipal(SyncObject syncObject)
        {
            if (syncObject.Status == CompareStatuses.Source)
            {
                var pairObject = syncObject.FindObject(m_model);
                PairModelPropertyRecord record;
                if (pairObject.Properties.TryGetValue(ObjProperty.Infos.ExecutePrincipal, out record))
                {
                    if (!ReferenceEquals(record.SourceValue, null) &&
                        record.SourceValue.Value is SearchLevels)
                    {
                        AddPrincipal(m_model.Source, record.SourceValue.Value as SearchLevels);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the principal path against the given model and queues the matching pair only
        /// when it is source-only. A principal that already exists in the target needs no sync.
        /// </summary>
        private void AddPrincipal(IModel model, SearchLevels principal)
        {
            SearchLevels<string> resolvedLevels = SyncHelper.ResolveLevels(model, principal);
            var pair = SyncHelper.FindObjectIfExists(m_model, resolvedLevels);
            if (!ReferenceEquals(pair, null) && pair.Status == CompareStatuses.Source)
            {
                AddObjectToSync(pair);
            }
        }

        /// <summary>
        /// Looks up a principal by name with a one-level search path typed as a database principal.
        /// The path is built with capacity 4 and holds a single level. The model object found is
        /// turned back into a search path so its pair can be found and queued when it is
        /// source-only.
        /// </summary>
        private void AddPrincipal(IModel model, string principalName)
        {
            SearchLevels<string> principalLevels = new SearchLevels<string>(4)
            {
                {principalName, ObjTypeIndex.Database | ObjTypeIndex.Principal}
            };
            IModelObject principal = model.GetObject(principalLevels);
            var pair = SyncHelper.FindObjectIfExists(m_model, principal.GetSearchLevels());
            if (!ReferenceEquals(pair, null) && pair.Status == CompareStatuses.Source)
            {
                AddObjectToSync(pair);
            }
        }

        /// <summary>
        /// Queues every permission child of the owner. For an object that is not itself a
        /// permission group, the group is found as a sibling path. It keeps the parent levels and
        /// adds one level with the same index but the permission group type. For example, a path of
        /// database then schema S becomes database then S with the permission type.
        /// </summary>
        private void AddOwnedObjects(SyncObject ownerObject)
        {
            ISyncPairObject pairObject;
            SearchLevels<string> syncLevels = ownerObject.GetSearchLevels();
            if (!syncLevels.LastLevel.TypeIndex.ContainsBitMask(ObjTypeGroup.Infos.Permission))
            {
                SearchLevels<string> permissionLevels = syncLevels.GetParentLevels();
                permissionLevels.Add(syncLevels.LastLevel.Index, ObjTypeGroup.Infos.Permission);
                pairObject = SyncHelper.FindObject(m_model, permissionLevels);
            }
            else
            {
                // When the object already is a permission group, its own pair is used directly.
                pairObject = ownerObject.FindObject(m_model);
            }
            // Each child of the permission group is queued with the default AddObjectToSync
            // overload.
            foreach (var permissionPair in pairObject.GetChildren(0))
            {
                AddObjectToSync(permissionPair);
            }
        }

        /// <summary>
        /// Queues into AuthorizationObjects every target object whose dependency on this one comes
        /// from its AuthorizationPrincipal property. The typical case is objects authorized by the
        /// principal being changed. Pairs with no target object add nothing.
        /// </summary>
        private void AddAuthorizedObjects(SyncObject ownerObject)
        {
            var pairObject = ownerObject.FindObject(m_model);
            if (ReferenceEquals(pairObject.Target, null))
                return;
            foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
            {
                // Only property-based dependencies are kept, and only those whose property index
                // is the AuthorizationPrincipal one; other kinds of link are skipped.
                if (depend.Type.FromProperty && depend.Type.PropertyIndex == ObjProperty.Infos.AuthorizationPrincipal.Index)
                {
                    var dependTarget = m_model.Target.ResolveLink(depend.Link.LinkId);
                    AddObjectToSync(Steps.AuthorizationObjects, SyncHelper.FindObjectIfExists(m_model, dependTarget));
                }
            }
        }

        /// <summary>
        /// Lazily yields every column or parameter below obj, at any depth. It recurses through
        /// other children but does not descend into a column or parameter once found. Because it is
        /// an iterator, the tree is walked only as the result is enumerated.
        /// </summary>
        private static IEnumerable<IModelObject> GetAllPermissionHolders(IModelObject obj)
        {
            foreach (var child in obj.GetChildren(0))
            {
                if (child.TypeIndex.ContainsBitMask(ObjTypeIndex.Column | ObjTypeIndex.Parameter))
                {
                    yield return child;
                }
                else
                {
                    foreach (var holder in GetAllPermissionHolders(child))
                    {
                        yield return holder;
                    }
                }
            }
        }
    }
}
