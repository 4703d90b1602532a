/*
 * Builds the whole synchronization script for one compare result. Each object category is walked
 * in a fixed sequence, and SyncManager is asked for action ids to drop, create, alter, bind or
 * authorize objects; the ids are collected into many per-category lists. Some passes change pair
 * compare statuses, add entries to later steps or edit source model objects, so the order of the
 * passes matters as well as the order of the lists. At the end the lists are joined into
 * validation, commit and DDL phases, optionally wrapped with error checks and a transaction, and
 * passed to the action manager's Reorder. A finally block restores compare statuses on every exit.
 */
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.Actions.SetSessionOption;
using Quest.Schema.MSSQL.Interfaces.Divisors;
using Quest.Schema.MSSQL.Sync.Workers.Sync;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Shared.MSSQL;
using Quest.Shared.Processing;
using System;
using System.Collections.Generic;
using MSSQLOptions = Quest.Schema.MSSQL.Interfaces.Options;

#pragma warning disable 618

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
    public partial class Sync
    {
        /// <summary>
        /// Most passes call NextObject after each item and return at once when it yields false, so
        /// Reorder at the end runs only after every pass has finished. The id lists are local to
        /// this call. Changes made to m_context, m_arrSteps and source model objects do outlive it.
        /// </summary>
        private void GenerateScript(ICallBack callBack)
        {
            var m = new CallBackHelper(callBack, m_arrSteps);

            // m_savedStatuses is created fresh for each call and set to null in the finally block,
            // so it exists only while the SetCompareStatus calls below run.
            m_savedStatuses = new Dictionary<SearchLevels<string>, CompareStatuses>();

            // Maps the source search levels of a view or function to its actions.
            // ReorderObjectsForCreate later turns the map into one run placed after the table
            // alters and creates. Dictionary.Add throws on a repeated key, so each object may add
            // to this map only once per call.
            var parentActions = new Dictionary<SearchLevels<string>, List<int>>();

            // Collects altered tables whose sync method is DropCreate. After the table pass, their
            // triggers and foreign keys that no other pass handled get create actions.
            var lstRecreatedTables = new List<ISyncPairObject>();
            // Authorization actions for roles left in an ownership cycle. They go at the very end
            // of the DDL phase, after every role has been created.
            var lstRolesAuthorizationActions = new List<int>();

            try
            {
                // Only triggers that differ get actions. A NotDefined_In_Source trigger gets only
                // a create from the source, a NotDefined_In_Target trigger only a drop from the
                // target, and a pair on both sides gets both. The drops sit early in the commit
                // phase and the creates near its end, after the tables, so the trigger is absent
                // while its table is changed.
                List<int> arrtmpDropTmpTriggers = new List<int>();
                List<int> arrtmpCreateTmpTriggers = new List<int>();
                foreach (SyncObject curObj in m_arrSteps[Steps.Triggers])
                {
                    ISyncPairObject po = curObj.FindObject(m_model);
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(po))
                    {
                        if (curObj.Status != CompareStatuses.NotDefined_In_Source)
                        {
                            arrtmpDropTmpTriggers.AddRange(SyncManager.GenerateActionsDrop(m_context, curObj.FindObject(m_model).Target));
                        }
                        if (curObj.Status != CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpCreateTmpTriggers.AddRange(SyncManager.GenerateActionsCreate(m_context, curObj.FindObject(m_model).Source));
                        }
                    }
                    // A false NextObject ends the whole method here and in every loop of this
                    // shape. The finally block still runs, and no actions reach Reorder.
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Foreign keys
                List<int> arrtmpDropForeignKey = new List<int>();
                List<int> arrtmpCreateForeignKey = new List<int>();

                // Every foreign key in the step except NotDefined_In_Source ones has its target
                // definition dropped. Recreation depends on the parent table. If the table pair is
                // NotDefined_In_Target, nothing is created. If the table is in the Tables step,
                // the source key is created. Otherwise the target key is recreated as it was.
                // Example: a differing key on a table that is not being synced is dropped and then
                // restored from Target, so it ends up unchanged.
                foreach (SyncObject curObj in m_arrSteps[Steps.FKeys])
                {
                    if (curObj.Status != CompareStatuses.NotDefined_In_Source)
                    {
                        arrtmpDropForeignKey.AddRange(SyncManager.GenerateActionsDrop(m_context, curObj.FindObject(m_model).Target));
                    }
                    // The table pair is found from the key's parent search levels, so the status
                    // tested next is the table's own and not the key's.
                    ISyncPairObject curPairTable = SyncHelper.FindObject(m_model, curObj.GetSearchLevels().GetParentLevels());
                    SearchLevels<string> tableSearchLevels = curPairTable.GetSearchLevels();
                    if (curPairTable.Status != CompareStatuses.NotDefined_In_Target)
                    {
                        if (m_arrSteps[Steps.Tables].Contains(tableSearchLevels))
                        {
                            if (curObj.Status != CompareStatuses.NotDefined_In_Target)
                            {
                                arrtmpCreateForeignKey.AddRange(SyncManager.GenerateActionsCreate(m_context, curObj.FindObject(m_model).Source));
                            }
                        }
                        else if (curObj.Status != CompareStatuses.NotDefined_In_Source)
                        {
                            arrtmpCreateForeignKey.AddRange(SyncManager.GenerateActionsCreate(m_context, curObj.FindObject(m_model).Target));
                        }
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Unbind Defaults, Rules
                List<int> arrtmpUnbindDefaults = new List<int>();
                List<int> arrtmpBindDefaults = new List<int>();

                // Unbinds use target-side objects for both ends. The binds below use the source
                // model, with the linked levels resolved through ResolveLevels with true. Unbinds
                // sit early in the commit phase and binds late, after tables and routines.
                foreach (CommonObjectWithDepend dependObject in m_arrStepsForTreeNode[StepsForTreeNode.UnbindDefaults])
                {
                    arrtmpUnbindDefaults.AddRange(SyncManager.GenerateActionsUnbind(m_context, m_model.Target.GetObject(dependObject.MainObject), m_model.Target.GetObject(dependObject.LinkedObject)));
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                foreach (CommonObjectWithDepend dependObject in m_arrStepsForTreeNode[StepsForTreeNode.BindDefaults])
                {
                    arrtmpBindDefaults.AddRange(SyncManager.GenerateActionsBind(
                        m_context,
                        m_model.Source.GetObject(dependObject.MainObject),
                        m_model.Source.ResolveLevels(dependObject.LinkedObject, true)));
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Rules follow the same unbind-then-bind pattern as defaults, in separate lists
                // that sit right after the default lists in both places of the commit phase.
                List<int> arrtmpUnbindRules = new List<int>();
                List<int> arrtmpBindRules = new List<int>();

                foreach (CommonObjectWithDepend dependObject in m_arrStepsForTreeNode[StepsForTreeNode.UnbindRules])
                {
                    arrtmpUnbindRules.AddRange(SyncManager.GenerateActionsUnbind(m_context, m_model.Target.GetObject(dependObject.MainObject), m_model.Target.GetObject(dependObject.LinkedObject)));
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                foreach (CommonObjectWithDepend dependObject in m_arrStepsForTreeNode[StepsForTreeNode.BindRules])
                {
                    arrtmpBindRules.AddRange(SyncManager.GenerateActionsBind(
                        m_context,
                        m_model.Source.GetObject(dependObject.MainObject),
                        m_model.Source.ResolveLevels(dependObject.LinkedObject, true)));
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                List<int> arrtmpDropDepends = new List<int>();

                // Each dependency names a target object and the object it depends on. The object's
                // own type chooses the branch. Each branch adds drop or unbind actions and may
                // change pair statuses. This pass runs before the passes that branch on pair
                // Status, such as the table pass, so the statuses set here are in place when those
                // passes read them.
                foreach (CommonObjectWithDepend dependObject in m_arrStepsForTreeNode[StepsForTreeNode.DependsDrop])
                {
                    IModelObject mo = m_model.Target.GetObject(dependObject.MainObject);
                    IModelObject moDpnd = m_model.Target.GetObject(dependObject.LinkedObject);

                    var curObjectPair = SyncHelper.FindObject(m_model, dependObject.MainObject);

                    var curTypeIndex = mo.TypeIndex;
                    // A column whose parent lacks the Table mask is replaced by that parent, and
                    // the switch then runs on the parent's type. A parent type with no case below
                    // gets no action from this pass.
                    if (BitWorker.ContainsBitMask(curTypeIndex, ObjTypes.Column)
                        && !BitWorker.ContainsBitMask(mo.Parent.TypeIndex, ObjTypes.Table))
                    {
                        mo = mo.Parent;
                        curObjectPair = SyncHelper.FindObject(m_model, mo.GetSearchLevels());
                        curTypeIndex = mo.TypeIndex;
                    }
                    switch (curTypeIndex & ObjType.Masks.Type)
                    {
                        case ObjTypes.Column:
                            // A column with bit 5 in its TypeIndex has its own dependencies
                            // unbound and is then dropped. Its pair becomes NotDefined_In_Source
                            // unless it is NotDefined_In_Target. Other columns get actions only
                            // when the object they depend on is a Type or an XmlCollection. Any
                            // other dependency adds nothing, but the parent table is still marked
                            // below.
                            if (BitWorker.ContainsBitMask(curTypeIndex, 5))
                            {
                                arrtmpDropDepends.AddRange(UnbindColumnDepends(mo));
                                arrtmpDropDepends.AddRange(SyncManager.GenerateActionsDrop(m_context, mo));
                                if (curObjectPair.Status != CompareStatuses.NotDefined_In_Target)
                                {
                                    SetCompareStatus(curObjectPair, CompareStatuses.NotDefined_In_Source);
                                }
                            }
                            else
                            {
                                switch (moDpnd.TypeIndex & ObjType.Masks.Type)
                                {
                                    case ObjTypes.Type:
                                    case ObjTypes.XmlCollection:
                                        arrtmpDropDepends.AddRange(UnbindColumnDepends(mo));
                                        // While the column pair is expected in the target, the
                                        // column is unbound from the type or collection, and a
                                        // pair that was equal becomes ExistingBoth_But_Different.
                                        // A NotDefined_In_Target column is dropped instead of
                                        // unbound.
                                        if (curObjectPair.Status != CompareStatuses.NotDefined_In_Target)
                                        {
                                            arrtmpDropDepends.AddRange(SyncManager.GenerateActionsUnbind(m_context, mo, m_model.Target.GetObject(dependObject.LinkedObject)));
                                            if (curObjectPair.Status == CompareStatuses.ExistingBoth_In_SourceTarget)
                                            {
                                                SetCompareStatus(curObjectPair, CompareStatuses.ExistingBoth_But_Different);
                                            }
                                        }
                                        else
                                        {
                                            arrtmpDropDepends.AddRange(SyncManager.GenerateActionsDrop(m_context, mo));
                                        }
                                        break;
                                }
                            }
                            // In every column case, a parent pair that was
                            // ExistingBoth_In_SourceTarget becomes ExistingBoth_But_Different.
                            // Parents with any other status keep it.
                            var spoParent = SyncHelper.FindObject(m_model, mo.Parent.GetSearchLevels());
                            if (spoParent.Status == CompareStatuses.ExistingBoth_In_SourceTarget)
                            {
                                SetCompareStatus(spoParent, CompareStatuses.ExistingBoth_But_Different);
                            }
                            break;
                        case ObjTypes.Index:
                            // The index is always unbound from its dependency. Unless its
                            // TypeIndex has bit 3, a drop is also recorded. With bit 6 or 9, the
                            // recorded drop is the pair found through the DependedKey property;
                            // otherwise it is the index's own pair. MarkDropped uses the target
                            // side's search levels in both cases.
                            arrtmpDropDepends.AddRange(SyncManager.GenerateActionsUnbind(m_context, mo, moDpnd));
                            if (!BitWorker.ContainsBitMask(mo.TypeIndex, 3))
                            {
                                if (BitWorker.ContainsBitMask(mo.TypeIndex, new[] { 6, 9 }))
                                {
                                    var tableSpo = SyncHelper.FindObject(m_model, mo.ResolveLevels(mo.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.DependedKey).Value));
                                    if (tableSpo.Status != CompareStatuses.NotDefined_In_Target)
                                    {
                                        SetCompareStatus(tableSpo, CompareStatuses.NotDefined_In_Source);
                                    }
                                    m_context.MarkDropped(tableSpo.Target.GetSearchLevels());
                                }
                                else
                                {
                                    if (curObjectPair.Status != CompareStatuses.NotDefined_In_Target)
                                    {
                                        SetCompareStatus(curObjectPair, CompareStatuses.NotDefined_In_Source);
                                    }
                                    m_context.MarkDropped(curObjectPair.Target.GetSearchLevels());
                                }
                            }
                            var spoParent1 = SyncHelper.FindObject(m_model, mo.Parent.GetSearchLevels());
                            if (spoParent1.Status == CompareStatuses.ExistingBoth_In_SourceTarget)
                            {
                                SetCompareStatus(spoParent1, CompareStatuses.ExistingBoth_But_Different);
                            }
                            break;
                        case ObjTypes.Check:
                            // A check is dropped rather than unbound. It then follows the index
                            // pattern: its own pair moves to NotDefined_In_Source, it is marked
                            // dropped in the context, and an equal parent is marked different.
                            arrtmpDropDepends.AddRange(SyncManager.GenerateActionsDrop(m_context, mo));
                            if (curObjectPair.Status != CompareStatuses.NotDefined_In_Target)
                            {
                                SetCompareStatus(curObjectPair, CompareStatuses.NotDefined_In_Source);
                            }
                            m_context.MarkDropped(curObjectPair.Target.GetSearchLevels());

                            var spoParent2 = SyncHelper.FindObject(m_model, mo.Parent.GetSearchLevels());
                            if (spoParent2.Status == CompareStatuses.ExistingBoth_In_SourceTarget)
                            {
                                SetCompareStatus(spoParent2, CompareStatuses.ExistingBoth_But_Different);
                            }
                            break;
                        case ObjTypes.DefaultDRI:
                            // The constraint is unbound from the object named by its
                            // ReferencedColumn property. The argument order puts that object first
                            // and the constraint second, which is the reverse of the index case.
                            var curRefObject = SyncHelper.GetRefObjectIfExists(mo, ObjProperty.Infos.ReferencedColumn);
                            arrtmpDropDepends.AddRange(SyncManager.GenerateActionsUnbind(m_context,
                                curRefObject,
                                mo));

                            if (curObjectPair.Status != CompareStatuses.NotDefined_In_Target)
                            {
                                SetCompareStatus(curObjectPair, CompareStatuses.NotDefined_In_Source);
                            }
                            m_context.MarkDropped(curObjectPair.Target.GetSearchLevels());

                            var spoParent3 = SyncHelper.FindObject(m_model, mo.Parent.GetSearchLevels());
                            if (spoParent3.Status == CompareStatuses.ExistingBoth_In_SourceTarget)
                            {
                                SetCompareStatus(spoParent3, CompareStatuses.ExistingBoth_But_Different);
                            }
                            break;
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Defaults and rules
                List<int> arrtmpAlterDefaults = new List<int>();
                // Defaults and rules share one list, placed after the dependency drops in the
                // commit phase. Only differing objects get actions: NotDefined_In_Source creates,
                // NotDefined_In_Target drops, and a pair on both sides is dropped and then
                // created, with the drop first in the list.
                foreach (SyncObject curObj in m_arrSteps[Steps.Defaults])
                {
                    var po = curObj.FindObject(m_model);
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(po))
                    {
                        if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                        {
                            arrtmpAlterDefaults.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                        else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpAlterDefaults.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                        }
                        else
                        {
                            arrtmpAlterDefaults.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                            arrtmpAlterDefaults.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                    }

                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Rules use the same three-way choice as defaults, and their actions are appended
                // after all default actions.
                foreach (SyncObject curObj in m_arrSteps[Steps.Rules])
                {
                    var po = curObj.FindObject(m_model);
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(po))
                    {
                        if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                        {
                            arrtmpAlterDefaults.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                        else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpAlterDefaults.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                        }
                        else
                        {
                            arrtmpAlterDefaults.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                            arrtmpAlterDefaults.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Views
                List<int> arrtmpDropViews = new List<int>();
                List<int> arrtmpCreateStubViews = new List<int>();
                List<int> arrtmpAlterStubViews = new List<int>();
                // Views take one of two paths. When ManualSync is off and only the authorization
                // principal differs, the view gets at most an authorization action, and only when
                // it is not NotDefined_In_Target. Otherwise it goes through the stub path below.
                // That path is skipped entirely for a view encrypted on either side, unless
                // AllowStubEncryptedObjects is on.
                foreach (SyncObject curObj in m_arrSteps[Steps.Views])
                {
                    var po = curObj.FindObject(m_model);

                    if (!curObj.ManualSync && !SyncHelper.IsObjectDifferentExcludeNonSchema(po, ObjProperty.Infos.AuthorizationPrincipal))
                    {
                        if (SyncHelper.IsObjectDifferentByProperties(po, ObjProperty.Infos.AuthorizationPrincipal)
                            && po.Status != CompareStatuses.NotDefined_In_Target)
                        {
                            var actionObjs = new List<int>();
                            actionObjs.AddRange(SyncManager.GenerateActionsCreateAuthorization(m_context, po.Source));
                            parentActions.Add(po.Source.GetSearchLevels(), actionObjs);
                        }
                    }
                    else
                    {
                        // Each side is checked only when present. A missing side counts as not
                        // encrypted, so a view that exists on one side only is judged by that
                        // side.
                        bool isSourceObjectEncrypted = false;
                        if (!ReferenceEquals(po.Source, null))
                        {
                            isSourceObjectEncrypted = SyncHelper.IsEncrypted(po.Source);
                        }

                        bool isTargetObjectEncrypted = false;
                        if (!ReferenceEquals(po.Target, null))
                        {
                            isTargetObjectEncrypted = SyncHelper.IsEncrypted(po.Target);
                        }

                        if (m_context.Options.Get<bool>(MSSQLOptions.Model.Sync.AllowStubEncryptedObjects) || !(isSourceObjectEncrypted || isTargetObjectEncrypted))
                        {
                            // First-stage actions go into the commit phase before the function and
                            // procedure drops. A new view gets a stub, a view only in the target
                            // is dropped, and a changed or manually synced view gets its stub
                            // altered.
                            if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                            {
                                arrtmpCreateStubViews.AddRange(SyncManager.GenerateActionsCreateStub(m_context, po.Source));
                            }
                            else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                            {
                                arrtmpDropViews.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                            }
                            else if (curObj.ManualSync || SyncHelper.IsObjectDifferentByProperties(po))
                            {
                                arrtmpAlterStubViews.AddRange(SyncManager.GenerateActionsAlterStub(m_context, po.Source));
                            }

                            // Second-stage actions go into parentActions, which are emitted after
                            // the table creates. A new view gets its full alter with true, then
                            // creates for all its source indexes, then for all its statistics.
                            // NotDefined_In_Target views get nothing here beyond their drop.
                            if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                            {
                                var actions = new List<int>();
                                actions.AddRange(SyncManager.GenerateActionsAlter(m_context, po, true));

                                foreach (IModelObject item in po.Source.GetChildren(new[] { ObjTypes.Index }))
                                {
                                    actions.AddRange(SyncManager.GenerateActionsCreate(m_context, item));
                                }

                                foreach (IModelObject item in po.Source.GetChildren(new[] { ObjTypes.Statistic }))
                                {
                                    actions.AddRange(SyncManager.GenerateActionsCreate(m_context, item));
                                }

                                parentActions.Add(po.Source.GetSearchLevels(), actions);
                            }
                            else if (curObj.Status != CompareStatuses.NotDefined_In_Target)
                            {
                                var actionObjs = new List<int>();
                                // A changed or manually synced view gets the full alter followed
                                // by creates for every source index and statistic, not only those
                                // that differ.
                                if (curObj.ManualSync || SyncHelper.IsObjectDifferentByProperties(po))
                                {
                                    actionObjs.AddRange(SyncManager.GenerateActionsAlter(m_context, po, true));

                                    foreach (IModelObject item in po.Source.GetChildren(new[] { ObjTypes.Index }))
                                    {
                                        actionObjs.AddRange(SyncManager.GenerateActionsCreate(m_context, item));
                                    }

                                    foreach (IModelObject item in po.Source.GetChildren(new[] { ObjTypes.Statistic }))
                                    {
                                        actionObjs.AddRange(SyncManager.GenerateActionsCreate(m_context, item));
                                    }
                                }
                                else
                                {
                                    // When the view body is unchanged, only the child indexes and
                                    // statistics are synced. An index that is NotDefined_In_Target
                                    // or different is dropped from the target. An index that is
                                    // NotDefined_In_Source or different is created, so a different
                                    // index gets both, drop first. Dropping a target index whose
                                    // IsClustered value is true sets recompileNeeded.
                                    bool recompileNeeded = false;

                                    foreach (ISyncPairObject con in po.GetChildren(ObjTypes.Index))
                                    {
                                        if (con.Status == CompareStatuses.NotDefined_In_Target || con.Status == CompareStatuses.ExistingBoth_But_Different)
                                        {
                                            actionObjs.AddRange(SyncManager.GenerateActionsDrop(m_context, con.Target));

                                            if (con.Target.Properties.TryGetNotNullProperty<bool>(ObjProperty.Infos.IsClustered, out IPropertyValue<bool> propValue)
                                                && propValue.Value)
                                            {
                                                recompileNeeded = true;
                                            }
                                        }
                                        if (con.Status == CompareStatuses.NotDefined_In_Source || con.Status == CompareStatuses.ExistingBoth_But_Different)
                                        {
                                            actionObjs.AddRange(SyncManager.GenerateActionsCreate(m_context, con.Source));
                                        }
                                    }

                                    var checkAlterConstraints = recompileNeeded;
                                    // The recompile flag is kept only when the target passes the
                                    // More10 condition. When it is kept, the indexes of this mask
                                    // that still exist in the target are recreated, not just the
                                    // ones that differ, and none is dropped: the drop of the
                                    // clustered index took them.
                                    checkAlterConstraints &= Divisors.Conditions.All.More10.IsTrue(m_context.TargetDivisor);

                                    // Example: a clustered index was dropped and the target passes
                                    // More10, so checkAlterConstraints is true. A statistic that
                                    // is ExistingBoth_In_SourceTarget then gets a create and no
                                    // drop, and one that is NotDefined_In_Target gets neither.
                                    // With the flag false, statistics follow the same drop and
                                    // create rule as indexes.
                                    foreach (ISyncPairObject idx in po.GetChildren(ObjTypes.Statistic))
                                    {
                                        if (!checkAlterConstraints && (idx.Status == CompareStatuses.NotDefined_In_Target || idx.Status == CompareStatuses.ExistingBoth_But_Different))
                                        {
                                            actionObjs.AddRange(SyncManager.GenerateActionsDrop(m_context, idx.Target));
                                        }
                                        if (idx.Status == CompareStatuses.NotDefined_In_Source
                                            || idx.Status == CompareStatuses.ExistingBoth_But_Different
                                            || checkAlterConstraints && idx.Status != CompareStatuses.NotDefined_In_Target
                                            )
                                        {
                                            actionObjs.AddRange(SyncManager.GenerateActionsCreate(m_context, idx.Source));
                                        }
                                    }

                                    actionObjs.AddRange(SyncManager.GenerateActionsRecompile(m_context, po.Source)); // Recompile it always
                                }

                                parentActions.Add(po.Source.GetSearchLevels(), actionObjs);
                            }
                        }
                    }

                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Types
                List<int> arrtmpTypesCreate = new List<int>();
                List<int> arrtmpTypesDrop = new List<int>();
                // Types are reordered before processing. Each entry that is not
                // NotDefined_In_Target and whose source TypeIndex has bit 6 moves after the rest,
                // and both groups keep their relative order. Example: [A with bit 6, B, C] becomes
                // [B, C, A]. The status test comes first, so Source is not read for
                // NotDefined_In_Target entries.
                var move = new List<SyncObject>(m_arrSteps[Steps.Types].Count);
                List<SyncObject> postUdts = new List<SyncObject>();
                foreach (SyncObject curObj in m_arrSteps[Steps.Types])
                {
                    if (curObj.Status != CompareStatuses.NotDefined_In_Target && BitWorker.ContainsBitMask(curObj.FindObject(m_model).Source.TypeIndex, 6))
                    {
                        postUdts.Add(curObj);
                    }
                    else
                    {
                        move.Add(curObj);
                    }
                }
                move.AddRange(postUdts);
                foreach (SyncObject curObj in move)
                {
                    var po = curObj.FindObject(m_model);
                    // Differences in the Default and Rule properties alone do not rebuild a type,
                    // because bindings are handled by the bind and unbind steps; an owner change
                    // alone gets an authorization alter.
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(po, ObjProperty.Infos.Default, ObjProperty.Infos.Rule, ObjProperty.Infos.AuthorizationPrincipal))
                    {
                        // Type drops sit late in the commit phase, after the drops of tables,
                        // sequences, partitions and aggregates. Type creates come right after the
                        // assembly creates. A changed type is dropped and then created, and the
                        // drop runs much earlier in the script.
                        if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                        {
                            arrtmpTypesCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                        else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpTypesDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                        }
                        else
                        {
                            arrtmpTypesDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                            arrtmpTypesCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                    }
                    else if (SyncHelper.IsObjectDifferentByProperties(po, ObjProperty.Infos.AuthorizationPrincipal)
                        && po.Status != CompareStatuses.NotDefined_In_Target)
                    {
                        arrtmpTypesCreate.AddRange(SyncManager.GenerateActionsCreateAuthorization(m_context, po.Source));
                    }

                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // XML schema collections
                List<int> arrtmpXMLSchemasCreate = new List<int>();
                // Every XML collection action, drops included, goes into one list placed after the
                // type creates. A changed collection's drop and create therefore run back to back
                // in the commit phase.
                foreach (SyncObject curObj in m_arrSteps[Steps.XMLCollections])
                {
                    var po = curObj.FindObject(m_model);

                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(po, ObjProperty.Infos.AuthorizationPrincipal))
                    {
                        if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                        {
                            arrtmpXMLSchemasCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                        else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpXMLSchemasCreate.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                        }
                        else
                        {
                            arrtmpXMLSchemasCreate.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                            arrtmpXMLSchemasCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                    }
                    else if (SyncHelper.IsObjectDifferentByProperties(po, ObjProperty.Infos.AuthorizationPrincipal)
                        && po.Status != CompareStatuses.NotDefined_In_Target)
                    {
                        arrtmpXMLSchemasCreate.AddRange(SyncManager.GenerateActionsCreateAuthorization(m_context, po.Source));
                    }

                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // DDL triggers
                List<int> arrtmpCreateDDLTriggers = new List<int>();
                List<int> arrtmpDropDDLTriggers = new List<int>();

                // A DDL trigger on both sides is altered rather than recreated, and the alter
                // shares the create list. Drops run early in the commit phase, and creates and
                // alters run near its very end.
                foreach (SyncObject curObj in m_arrSteps[Steps.DDLTriggers])
                {
                    var po = curObj.FindObject(m_model);

                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(po))
                    {
                        if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                        {
                            arrtmpCreateDDLTriggers.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                        else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpDropDDLTriggers.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                        }
                        else
                        {
                            arrtmpCreateDDLTriggers.AddRange(SyncManager.GenerateActionsAlter(m_context, po, false));
                        }
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Tables
                List<int> arrtmpTablesDrop = new List<int>();
                List<int> arrtmpTablesAlter = new List<int>();
                List<int> arrtmpTablesCreate = new List<int>();
                List<int> arrtmpDropFulltext = new List<int>();

                // A table gets only an authorization action in the alter list when ManualSync is
                // off and nothing but its principal differs. Otherwise NotDefined_In_Target tables
                // are dropped, NotDefined_In_Source tables are created, and all others are
                // altered.
                foreach (SyncObject curObj in m_arrSteps[Steps.Tables])
                {
                    ISyncPairObject curPairTable = curObj.FindObject(m_model);

                    if (!curObj.ManualSync && !SyncHelper.IsObjectDifferentExcludeNonSchema(curPairTable, ObjProperty.Infos.AuthorizationPrincipal))
                    {
                        if (SyncHelper.IsObjectDifferentByProperties(curPairTable, ObjProperty.Infos.AuthorizationPrincipal)
                            && curPairTable.Status != CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpTablesAlter.AddRange(SyncManager.GenerateActionsCreateAuthorization(m_context, curPairTable.Source));
                        }
                    }
                    else if (curPairTable.Status == CompareStatuses.NotDefined_In_Target)
                    {
                        arrtmpTablesDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, curPairTable.Target));
                    }
                    else if (curPairTable.Status == CompareStatuses.NotDefined_In_Source)
                    {
                        // The create runs with CreateChilds as the only context flag. SaveContext
                        // and RestoreContext bracket it so that later passes see the previous
                        // flags; any call placed between the two would inherit CreateChilds.
                        m_context.SaveContext();
                        m_context.Flags = SyncContextFlags.CreateChilds;
                        arrtmpTablesCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, curPairTable.Source));
                        m_context.RestoreContext();
                    }
                    else
                    {
                        // An alter is always generated for these tables. GetSyncMethod is then
                        // asked separately, and each table it reports as DropCreate is remembered
                        // once for the pass that follows the table loop.
                        arrtmpTablesAlter.AddRange(SyncManager.GenerateActionsAlter(m_context, curPairTable, true));
                        if (SyncManager.GetSyncMethod(m_context, curPairTable) == SyncMethods.DropCreate && !lstRecreatedTables.Contains(curPairTable))
                        {
                            lstRecreatedTables.Add(curPairTable);
                        }
                    }

                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Fulltext drops are derived from the dependency drops and the table alters
                // together. They land in the validation phase, which runs before the commit phase.
                arrtmpDropFulltext.AddRange(GenerateActionsDropFulltext(new IEnumerable<int>[] { arrtmpDropDepends, arrtmpTablesAlter }));

                // This pass does not call NextObject. A recreated table's triggers are created
                // again unless the trigger pass already did so, that is, unless the trigger is in
                // the Triggers step and differs. NotDefined_In_Target triggers are skipped.
                // Foreign keys outside the FKeys step are created the same way. Both kinds join
                // the lists of their own passes, so they run after the tables.
                foreach (ISyncPairObject curTable in lstRecreatedTables)
                {
                    foreach (ISyncPairObject curDepend in curTable.GetChildren(ObjTypes.DMLTrigger))
                    {
                        if (!m_arrSteps[Steps.Triggers].Contains(curDepend) || !SyncHelper.IsObjectDifferentExcludeNonSchema(curDepend))
                        {
                            if (curDepend.Status != CompareStatuses.NotDefined_In_Target)
                            {
                                arrtmpCreateTmpTriggers.AddRange(SyncManager.GenerateActionsCreate(m_context, curDepend.Source));
                            }
                        }
                    }
                    foreach (ISyncPairObject curDepend in curTable.GetChildren(ObjTypes.ForeignKey))
                    {
                        if (!m_arrSteps[Steps.FKeys].Contains(curDepend) && curDepend.Status != CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpCreateForeignKey.AddRange(SyncManager.GenerateActionsCreate(m_context, curDepend.Source));
                        }
                    }
                }

                // User defined functions
                List<int> arrtmpDropUDF = new List<int>();
                List<int> arrtmpDropUDFBeforeCreate = new List<int>();
                List<int> arrtmpCreateUDF = new List<int>();
                List<int> arrtmpAlterUDF = new List<int>();
                List<int> arrtmpRecreateUDF = new List<int>();

                // Functions are read from m_lstUpdateUDFsInRightSequence, not from m_arrSteps. Bit
                // 5 of the source TypeIndex splits every case. With the bit, actions go to lists
                // that run before the table alters in the commit phase. Without it, they go into
                // parentActions and run after the tables, ordered together with the views. A
                // function with no source side never has the bit set.
                foreach (SyncObject curObj in m_lstUpdateUDFsInRightSequence)
                {
                    ISyncPairObject curPairUDF = curObj.FindObject(m_model);

                    bool isUDFHasEncryptedDependency = false;

                    if (!ReferenceEquals(curPairUDF.Source, null))
                    {
                        isUDFHasEncryptedDependency = BitWorker.ContainsBitMask(curPairUDF.Source.TypeIndex, 5);
                    }

                    if (!curObj.ManualSync && !SyncHelper.IsObjectDifferentExcludeNonSchema(curPairUDF, ObjProperty.Infos.AuthorizationPrincipal))
                    {
                        if (SyncHelper.IsObjectDifferentByProperties(curPairUDF, ObjProperty.Infos.AuthorizationPrincipal)
                            && curPairUDF.Status != CompareStatuses.NotDefined_In_Target)
                        {
                            if (isUDFHasEncryptedDependency)
                            {
                                arrtmpCreateUDF.AddRange(SyncManager.GenerateActionsCreateAuthorization(m_context, curPairUDF.Source));
                            }
                            else
                            {
                                var actions = new List<int>();
                                actions.AddRange(SyncManager.GenerateActionsCreateAuthorization(m_context, curPairUDF.Source));
                                parentActions.Add(curPairUDF.Source.GetSearchLevels(), actions);
                            }
                        }
                    }
                    else if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                    {
                        if (isUDFHasEncryptedDependency)
                        {
                            arrtmpCreateUDF.AddRange(SyncManager.GenerateActionsCreate(m_context, curPairUDF.Source));
                        }
                        else
                        {
                            var actions = new List<int>();
                            actions.AddRange(SyncManager.GenerateActionsCreate(m_context, curPairUDF.Source));
                            parentActions.Add(curPairUDF.Source.GetSearchLevels(), actions);
                        }
                    }
                    else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                    {
                        arrtmpDropUDF.AddRange(SyncManager.GenerateActionsDrop(m_context, curPairUDF.Target));
                    }
                    else if (curObj.ManualSync || IsDropNeedToAlter(curPairUDF))
                    {
                        arrtmpDropUDFBeforeCreate.AddRange(SyncManager.GenerateActionsDrop(m_context, curPairUDF.Target));
                        if (isUDFHasEncryptedDependency)
                        {
                            arrtmpRecreateUDF.AddRange(SyncManager.GenerateActionsCreate(m_context, curPairUDF.Source));
                        }
                        else
                        {
                            var actions = new List<int>();
                            actions.AddRange(SyncManager.GenerateActionsCreate(m_context, curPairUDF.Source));
                            parentActions.Add(curPairUDF.Source.GetSearchLevels(), actions);
                        }
                    }
                    else if (isUDFHasEncryptedDependency)
                    {
                        arrtmpAlterUDF.AddRange(SyncManager.GenerateActionsAlter(m_context, curPairUDF, false));
                    }
                    else
                    {
                        var actions = new List<int>();
                        actions.AddRange(SyncManager.GenerateActionsAlter(m_context, curPairUDF, false));
                        parentActions.Add(curPairUDF.Source.GetSearchLevels(), actions);
                    }

                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Stored procedures
                List<int> arrtmpDropProcedures = new List<int>();
                List<int> arrtmpCreateProcedures = new List<int>();
                List<int> arrtmpAlterProcedures = new List<int>();
                List<int> arrtmpDropProceduresBeforeCreate = new List<int>();
                List<int> arrtmpRecreateProcedures = new List<int>();

                // Procedures make the same choices as functions but never use parentActions. Their
                // creates, recreates and alters are placed after the parentActions run, so they
                // follow views and functions. Authorization-only changes share the alter list.
                foreach (SyncObject curObj in m_lstUpdateSPsInRightSequence)
                {
                    ISyncPairObject curPairSP = curObj.FindObject(m_model);

                    if (!curObj.ManualSync && !SyncHelper.IsObjectDifferentExcludeNonSchema(curPairSP, ObjProperty.Infos.AuthorizationPrincipal))
                    {
                        if (SyncHelper.IsObjectDifferentByProperties(curPairSP, ObjProperty.Infos.AuthorizationPrincipal)
                            && curPairSP.Status != CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpAlterProcedures.AddRange(SyncManager.GenerateActionsCreateAuthorization(m_context, curPairSP.Source));
                        }
                    }
                    else if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                    {
                        arrtmpCreateProcedures.AddRange(SyncManager.GenerateActionsCreate(m_context, curPairSP.Source));
                    }
                    else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                    {
                        arrtmpDropProcedures.AddRange(SyncManager.GenerateActionsDrop(m_context, curPairSP.Target));
                    }
                    else if (curObj.ManualSync || IsDropNeedToAlter(curPairSP))
                    {
                        arrtmpDropProceduresBeforeCreate.AddRange(SyncManager.GenerateActionsDrop(m_context, curPairSP.Target));
                        arrtmpRecreateProcedures.AddRange(SyncManager.GenerateActionsCreate(m_context, curPairSP.Source));
                    }
                    else
                    {
                        arrtmpAlterProcedures.AddRange(SyncManager.GenerateActionsAlter(m_context, curPairSP, false));
                    }

                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Owners
                bool synchronizeOwners =
                    Divisors.Conditions.All.More9.IsTrue(m_context.TargetDivisor) && Divisors.Conditions.All.Only8.IsTrue(m_context.SourceDivisor)
                    || Divisors.Conditions.All.Only8.IsTrue(m_context.TargetDivisor) && Divisors.Conditions.All.More9.IsTrue(m_context.SourceDivisor);

                // Owners are handled only when one side meets More9 and the other meets Only8, in
                // either direction; && binds tighter than ||, so the expression is two paired
                // tests. For each NotDefined_In_Source owner, an entry is added to the Schemas
                // step when the target meets More9, and to the Users step when it meets Only8. The
                // schema and user passes run after this one and pick up those entries.
                if (synchronizeOwners)
                {
                    foreach (SyncObject curObj in m_arrSteps[Steps.Owners])
                    {
                        var po = curObj.FindObject(m_model);

                        if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                        {
                            if (Divisors.Conditions.All.More9.IsTrue(m_context.TargetDivisor))
                            {
                                // The search levels are built from the owner's source name and
                                // fixed numbers. The new SyncObject is NotDefined_In_Source and
                                // Selectable, so the schema or user pass below creates it.
                                var schemaSearchLevels = new SearchLevels<string>(4, new SearchLevel<string>[0]);
                                schemaSearchLevels.Add(po.Source.Name, 2621952);
                                m_arrSteps[Steps.Schemas].AddWithCheck(new SyncObject(schemaSearchLevels, CompareStatuses.NotDefined_In_Source, SelectTypes.Selectable));
                            }

                            if (Divisors.Conditions.All.Only8.IsTrue(m_context.TargetDivisor))
                            {
                                var userSearchLevels = new SearchLevels<string>(4, new SearchLevel<string>[0]);
                                userSearchLevels.Add(po.Source.Name, 17039365);
                                m_arrSteps[Steps.Users].AddWithCheck(new SyncObject(userSearchLevels, CompareStatuses.NotDefined_In_Source, SelectTypes.Selectable));
                            }
                        }
                        if (!m.NextObject())
                        {
                            return;
                        }
                    }
                }

                // Synchronize Schemata
                List<int> arrtmpSchemasDrop = new List<int>();
                List<int> arrtmpSchemasCreate = new List<int>();
                List<int> arrtmpSchemasAlter = new List<int>();
                // A NotDefined_In_Source schema is created from the source model when an object
                // exists there. Entries added by the owner pass may have none, and CreateEmpty
                // then builds the schema from the search levels alone. In the commit phase schema
                // alters come first, then schema creates; schema drops come late, after the
                // procedures.
                foreach (SyncObject curObj in m_arrSteps[Steps.Schemas])
                {
                    if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                    {
                        var modelObject = m_model.Source.GetObject(curObj.GetSearchLevels());
                        if (!ReferenceEquals(modelObject, null))
                        {
                            arrtmpSchemasCreate.AddRange(
                                SyncManager.GenerateActionsCreate(m_context, modelObject));
                        }
                        else
                        {
                            arrtmpSchemasCreate.AddRange(SyncManager.GenerateActionsCreateEmpty(m_context,
                                curObj.GetSearchLevels()));
                        }
                    }
                    else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                    {
                        var pair = curObj.FindObject(m_model);
                        arrtmpSchemasDrop.AddRange(
                            SyncManager.GenerateActionsDrop(m_context, pair.Target));
                    }
                    else
                    {
                        var pair = curObj.FindObject(m_model);
                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pair, ObjProperty.Infos.AuthorizationPrincipal))
                        {
                            arrtmpSchemasAlter.AddRange(
                                SyncManager.GenerateActionsAlter(m_context, pair, false));
                        }
                        else if (SyncHelper.IsObjectDifferentByProperties(pair, ObjProperty.Infos.AuthorizationPrincipal))
                        {
                            arrtmpSchemasAlter.AddRange(
                                SyncManager.GenerateActionsCreateAuthorization(m_context, pair.Source));
                        }
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Synchronize Users
                List<int> arrtmpUsersCreate = new List<int>();
                List<int> arrtmpUsersDrop = new List<int>();
                List<int> arrtmpUsersRecreateDrop = new List<int>();
                // User actions are spread over the phases. Creates and recreate drops go in the
                // validation phase, before the commit phase. Plain drops and alters go in the DDL
                // phase, after it; alter results are added to arrtmpUsersDrop.
                foreach (SyncObject curObj in m_arrSteps[Steps.Users])
                {
                    if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                    {
                        var searchLevelsUser = curObj.GetSearchLevels();
                        var modelObject = m_model.Source.GetObject(searchLevelsUser);
                        if (ReferenceEquals(modelObject, null))
                        {
                            arrtmpUsersCreate.AddRange(SyncManager.GenerateActionsCreateEmpty(m_context,
                                searchLevelsUser));
                        }
                        else
                        {
                            arrtmpUsersCreate.AddRange(
                                SyncManager.GenerateActionsCreate(m_context, modelObject));
                        }
                    }
                    else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                    {
                        arrtmpUsersDrop.AddRange(
                            SyncManager.GenerateActionsDrop(m_context, curObj.FindObject(m_model).Target));
                    }
                    else
                    {
                        var pair = curObj.FindObject(m_model);
                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pair))
                        {
                            var defMethod = SyncManager.GetSyncMethod(m_context, pair);
                            if (defMethod == SyncMethods.Alter)
                            {
                                arrtmpUsersDrop.AddRange(
                                    SyncManager.GenerateActionsAlter(m_context, curObj.FindObject(m_model), false));
                            }
                            else if (defMethod == SyncMethods.DropCreate)
                            {
                                // With DropCreate, bits 6 and 17 are tested on each side
                                // separately. The source flags skip the create and the target
                                // flags skip the drop, so a pair can end up with only one of the
                                // two.
                                if (!BitWorker.ContainsBitMask(pair.Source.TypeIndex, new[] { 6, 17 }))
                                {
                                    arrtmpUsersCreate.AddRange(
                                        SyncManager.GenerateActionsCreate(m_context, pair.Source));
                                }

                                // The drop goes with the creates, before them, so the user is
                                // dropped before it is created again.
                                if (!BitWorker.ContainsBitMask(pair.Target.TypeIndex, new[] { 6, 17 }))
                                {
                                    arrtmpUsersRecreateDrop.AddRange(
                                        SyncManager.GenerateActionsDrop(m_context, pair.Target));
                                }
                            }
                        }
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Assemblies
                List<int> arrtmpAssembliesDrop = new List<int>();
                List<int> arrtmpAssembliesCreate = new List<int>();

                // The drop pass walks the assembly list from last to first, and the create pass
                // below walks it from first to last, so drops come out in the reverse of the
                // create order. An assembly is skipped when ManualSync is off and nothing but its
                // principal differs. This pass does not call NextObject.
                for (int index = m_lstUpdateAsmbsInRightSequence.Count - 1; index >= 0; index--)
                {
                    SyncObject curObj = m_lstUpdateAsmbsInRightSequence[index];
                    var assemblyPair = curObj.FindObject(m_model);
                    if (!curObj.ManualSync
                        && !SyncHelper.IsObjectDifferentByPropertiesExclude(assemblyPair, ObjProperty.Infos.AuthorizationPrincipal)
                    )
                    {
                        continue;
                    }
                    if (curObj.Status != CompareStatuses.NotDefined_In_Source)
                    {
                        arrtmpAssembliesDrop.AddRange(
                            SyncManager.GenerateActionsDrop(m_context, assemblyPair.Target));
                        // After an assembly is dropped it counts as missing in the target, so the
                        // create pass recreates it along with its assembly files.
                        if (assemblyPair.Status != CompareStatuses.NotDefined_In_Target)
                        {
                            SetCompareStatus(assemblyPair, CompareStatuses.NotDefined_In_Source);
                        }
                        foreach (ISyncPairObject exFileComp in assemblyPair.GetChildren(ObjTypes.AssemblyFile))
                        {
                            if (exFileComp.Status != CompareStatuses.NotDefined_In_Target)
                            {
                                SetCompareStatus(exFileComp, CompareStatuses.NotDefined_In_Source);
                            }
                        }
                    }
                }

                // The create pass tests curObj.Status, the SyncObject's own value, not the pair
                // status changed above. A changed assembly on both sides is therefore created
                // again because it is not NotDefined_In_Target. Assembly drops and creates sit
                // next to each other in the commit phase, between the type drops and the type
                // creates.
                for (int index = 0; index < m_lstUpdateAsmbsInRightSequence.Count; index++)
                {
                    SyncObject curObj = m_lstUpdateAsmbsInRightSequence[index];
                    var assemblyPair = curObj.FindObject(m_model);
                    if (!curObj.ManualSync && !SyncHelper.IsObjectDifferentByPropertiesExclude(assemblyPair, ObjProperty.Infos.AuthorizationPrincipal))
                    {
                        if (SyncHelper.IsObjectDifferentByProperties(assemblyPair, ObjProperty.Infos.AuthorizationPrincipal)
                            && assemblyPair.Status != CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpAssembliesCreate.AddRange(
                                SyncManager.GenerateActionsCreateAuthorization(m_context, assemblyPair.Source));
                        }
                    }
                    else if (curObj.Status != CompareStatuses.NotDefined_In_Target)
                    {
                        arrtmpAssembliesCreate.AddRange(
                            SyncManager.GenerateActionsCreate(m_context, assemblyPair.Source));
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Assembly files that are flagged with bit 5 are synchronized on their
                // own: they are created from the source or dropped from the target.
                for (int index = 0; index < m_lstUpdateAsmbsInRightSequence.Count; index++)
                {
                    SyncObject curObj = m_lstUpdateAsmbsInRightSequence[index];
                    var assemblyPair = curObj.FindObject(m_model);

                    // Files are checked for every assembly that is not NotDefined_In_Target, even
                    // one the earlier passes skipped. A differing file gets a source create if it
                    // is not NotDefined_In_Target, and a target drop if it is not
                    // NotDefined_In_Source, each only when that side's TypeIndex has bit 5. A file
                    // present on both sides can get both.
                    if (assemblyPair.Status != CompareStatuses.NotDefined_In_Target)
                    {
                        foreach (ISyncPairObject ep in assemblyPair.GetChildren(ObjTypes.AssemblyFile))
                        {
                            if (SyncHelper.IsDifferent(ep.Status))
                            {
                                if (ep.Status != CompareStatuses.NotDefined_In_Target
                                    && BitWorker.ContainsBitMask(ep.Source.TypeIndex, 5))
                                {
                                    arrtmpAssembliesCreate.AddRange(
                                        SyncManager.GenerateActionsCreate(m_context, ep.Source));
                                }

                                if (ep.Status != CompareStatuses.NotDefined_In_Source
                                    && BitWorker.ContainsBitMask(ep.Target.TypeIndex, 5))
                                {
                                    arrtmpAssembliesDrop.AddRange(
                                        SyncManager.GenerateActionsDrop(m_context, ep.Target));
                                }
                            }
                        }
                    }
                }

                // Drop Authorization
                List<int> arrtmpAuthorizationDrop = new List<int>();
                // Authorization drops come from their own ordered list and open the commit phase,
                // ahead of every other change.
                foreach (SyncObject curObj in m_lstDropAuthorizationRightSequence)
                {
                    var po = curObj.FindObject(m_model);
                    arrtmpAuthorizationDrop.AddRange(SyncManager.GenerateActionsDropAuthorization(m_context, po.Target));
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Roles
                List<int> arrtmpRoleMembersAdd = new List<int>();
                List<int> arrtmpRolesCreate = new List<int>();
                List<int> arrtmpRoleMembersDrop = new List<int>();
                List<int> arrtmpRolesDrop = new List<int>();
                List<int> arrtmpRolesAuthorization = new List<int>();
                List<SearchLevels<string>> rolesToCreate = new List<SearchLevels<string>>();
                // Roles are read in m_lstDropRolesInRightSequence order. New roles are not created
                // in this loop; their levels are collected in rolesToCreate so the loop below can
                // order them by owner. Role drops go to the DDL phase.
                foreach (SyncObject curObj in m_lstDropRolesInRightSequence)
                {
                    var po = curObj.FindObject(m_model);

                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(po, ObjProperty.Infos.AuthorizationPrincipal))
                    {
                        if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                        {
                            rolesToCreate.Add(curObj.GetSearchLevels().ToStrongTyped());
                        }
                        else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpRolesDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                        }
                        // Members are compared when the role is new or the target role has bit 6.
                        // The status test comes first, so Target is not read for a new role.
                        // Members that are NotDefined_In_Source are added from the source, members
                        // that are NotDefined_In_Target are removed using target objects, and
                        // members on both sides are left alone.
                        if (po.Status == CompareStatuses.NotDefined_In_Source || BitWorker.ContainsBitMask(po.Target.TypeIndex, 6))
                        {
                            foreach (ISyncPairObject roleMember in po.GetChildren(41943040))
                            {
                                if (roleMember.Status == CompareStatuses.NotDefined_In_Source)
                                {
                                    arrtmpRoleMembersAdd.AddRange(
                                        SyncManager.GenerateActionsBind(m_context,
                                            po.Source,
                                            roleMember.Source.GetSearchLevels()));
                                }
                                else if (roleMember.Status == CompareStatuses.NotDefined_In_Target)
                                {
                                    arrtmpRoleMembersDrop.AddRange(
                                        SyncManager.GenerateActionsUnbind(m_context,
                                            po.Target,
                                            roleMember.Target));
                                }
                            }
                        }
                    }
                    // An owner change on an existing, different role gets an authorization action
                    // only when the target meets More9. These actions run second in the commit
                    // phase, right after the authorization drops.
                    if (SyncHelper.IsObjectDifferentByProperties(po, ObjProperty.Infos.AuthorizationPrincipal)
                        && po.Status == CompareStatuses.ExistingBoth_But_Different)
                    {
                        if (Divisors.Conditions.All.More9.IsTrue(m_context.TargetDivisor))
                        {
                            arrtmpRolesAuthorization.AddRange(SyncManager.GenerateActionsCreateAuthorization(m_context, po.Source));
                        }
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Each round creates and removes every role whose owner is not itself waiting in
                // rolesToCreate. The index-- keeps the loop on the entry that moved into the freed
                // slot. Rounds repeat until one removes nothing. Example: [A owned by B, B, C
                // owned by A]. Round one skips A, creates B and skips C. Round two creates A and
                // then C. Round three removes nothing, so the order is B, A, C.
                int previousCount = 0;
                while (rolesToCreate.Count != previousCount)
                {
                    previousCount = rolesToCreate.Count;
                    for (int index = 0; index < rolesToCreate.Count; index++)
                    {
                        SearchLevels<string> key = rolesToCreate[index];
                        IModelObject objSource = m_model.Source.GetObject(key);
                        if (objSource.Properties.TryGetNotNullProperty<SearchLevels>(ObjProperty.Infos.AuthorizationPrincipal, out IPropertyValue<SearchLevels> otherMO)
                            && !ReferenceEquals(otherMO, null))
                        {
                            // The principal is resolved in the source model and turned into a
                            // strong-typed key, the same form as the entries added through
                            // ToStrongTyped, so Contains compares like with like.
                            var newOther = m_context.Model.Source.ResolveLevels(otherMO.Value, false).ToStrongTyped();
                            if (rolesToCreate.Contains(newOther))
                            {
                                continue;
                            }
                        }
                        arrtmpRolesCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, objSource));
                        rolesToCreate.RemoveAt(index--);
                    }
                }
                // Only when the target meets More9 do the leftover roles get authorization
                // actions. These run last in the DDL phase, after the role member changes, role
                // drops and user actions.
                if (Divisors.Conditions.All.More9.IsTrue(m_context.TargetDivisor))
                {
                    foreach (var key in rolesToCreate)
                    {
                        var objSource = m_model.Source.GetObject(key);
                        lstRolesAuthorizationActions.AddRange(SyncManager.GenerateActionsCreateAuthorization(m_context, objSource));
                    }
                }
                // The roles left here own each other in a cycle, so no order can satisfy them.
                // Their authorization principal is removed from the source model object so each
                // can be created under the default owner. Ownership is set again by the
                // authorization actions above, built while the principal is still there.
                foreach (var key in rolesToCreate)
                {
                    var objSource = m_model.Source.GetObject(key);
                    objSource.Properties.RemoveProperty(ObjProperty.Infos.AuthorizationPrincipal);
                    // RemoveProperty changes the source model object itself, so any later read of
                    // these roles in this call sees no principal.
                    arrtmpRolesCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, objSource));
                }

                // Partition functions
                List<int> arrtmpPartitionFunctionDrop = new List<int>();
                List<int> arrtmpPartitionFunctionCreate = new List<int>();
                List<int> arrtmpPartitionFunctionRecreateDrop = new List<int>();
                List<int> arrtmpPartitionFunctionRecreateCreate = new List<int>();
                // Partition functions and schemes each keep four lists. In the commit phase this
                // puts scheme drops before function drops, and function creates before scheme
                // creates.
                foreach (SyncObject curObj in m_arrSteps[Steps.PartitionFunctions])
                {
                    var po = curObj.FindObject(m_model);
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(po))
                    {
                        if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                        {
                            arrtmpPartitionFunctionCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                        else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpPartitionFunctionDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                        }
                        else
                        {
                            arrtmpPartitionFunctionRecreateDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                            arrtmpPartitionFunctionRecreateCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Partition schemes
                List<int> arrtmpPartitionSchemeDrop = new List<int>();
                List<int> arrtmpPartitionSchemeCreate = new List<int>();
                List<int> arrtmpPartitionSchemeRecreateDrop = new List<int>();
                List<int> arrtmpPartitionSchemeRecreateCreate = new List<int>();
                foreach (SyncObject curObj in m_arrSteps[Steps.PartitionSchemes])
                {
                    var po = curObj.FindObject(m_model);
                    // Unlike partition functions, a scheme with ManualSync gets actions even when
                    // it does not differ.
                    if (curObj.ManualSync || SyncHelper.IsObjectDifferentExcludeNonSchema(po))
                    {
                        if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                        {
                            arrtmpPartitionSchemeCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                        else if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpPartitionSchemeDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                        }
                        else
                        {
                            arrtmpPartitionSchemeRecreateDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                            arrtmpPartitionSchemeRecreateCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Synonyms
                List<int> arrtmpSynonymsDrop = new List<int>();
                List<int> arrtmpSynonymsCreate = new List<int>();
                // Synonyms, aggregates and sequences share one pattern. When only the principal
                // differs and the object is not NotDefined_In_Target, an authorization action
                // joins the create list. Otherwise drops and creates are kept apart, and a pair on
                // both sides gets both.
                foreach (SyncObject curObj in m_arrSteps[Steps.Synonyms])
                {
                    var po = curObj.FindObject(m_model);
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(po, ObjProperty.Infos.AuthorizationPrincipal))
                    {
                        if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpSynonymsDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                        }
                        else if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                        {
                            arrtmpSynonymsCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                        else
                        {
                            arrtmpSynonymsDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                            arrtmpSynonymsCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                    }
                    else if (SyncHelper.IsObjectDifferentByProperties(po, ObjProperty.Infos.AuthorizationPrincipal)
                        && po.Status != CompareStatuses.NotDefined_In_Target)
                    {
                        arrtmpSynonymsCreate.AddRange(SyncManager.GenerateActionsCreateAuthorization(m_context, po.Source));
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Aggregates
                List<int> arrtmpAggregatesDrop = new List<int>();
                List<int> arrtmpAggregatesCreate = new List<int>();
                foreach (SyncObject curObj in m_arrSteps[Steps.Aggregates])
                {
                    var po = curObj.FindObject(m_model);
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(po, ObjProperty.Infos.AuthorizationPrincipal))
                    {
                        if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpAggregatesDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                        }
                        else if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                        {
                            arrtmpAggregatesCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                        else
                        {
                            arrtmpAggregatesDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                            arrtmpAggregatesCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                    }
                    else if (SyncHelper.IsObjectDifferentByProperties(po, ObjProperty.Infos.AuthorizationPrincipal)
                        && po.Status != CompareStatuses.NotDefined_In_Target)
                    {
                        arrtmpAggregatesCreate.AddRange(SyncManager.GenerateActionsCreateAuthorization(m_context, po.Source));
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Sequences
                List<int> arrtmpSequencesDrop = new List<int>();
                List<int> arrtmpSequencesCreate = new List<int>();
                foreach (SyncObject curObj in m_arrSteps[Steps.Sequences])
                {
                    var po = curObj.FindObject(m_model);
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(po, ObjProperty.Infos.AuthorizationPrincipal))
                    {
                        if (curObj.Status == CompareStatuses.NotDefined_In_Target)
                        {
                            arrtmpSequencesDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                        }
                        else if (curObj.Status == CompareStatuses.NotDefined_In_Source)
                        {
                            arrtmpSequencesCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                        }
                        else
                        {
                            // For a changed sequence, GetSyncMethod chooses between
                            // drop-and-create and an alter with true. Any other method reaches the
                            // default branch and throws ApplicationException, which leaves through
                            // the finally block without reaching Reorder.
                            switch (SyncManager.GetSyncMethod(m_context, po))
                            {
                                case SyncMethods.DropCreate:
                                    arrtmpSequencesDrop.AddRange(SyncManager.GenerateActionsDrop(m_context, po.Target));
                                    arrtmpSequencesCreate.AddRange(SyncManager.GenerateActionsCreate(m_context, po.Source));
                                    break;
                                case SyncMethods.Alter:
                                    arrtmpSequencesCreate.AddRange(SyncManager.GenerateActionsAlter(m_context, po, true));
                                    break;
                                default:
                                    throw new ApplicationException("Wrong logical branch.");
                            }
                        }
                    }
                    else if (SyncHelper.IsObjectDifferentByProperties(po, ObjProperty.Infos.AuthorizationPrincipal)
                        && po.Status != CompareStatuses.NotDefined_In_Target)
                    {
                        arrtmpSequencesCreate.AddRange(SyncManager.GenerateActionsCreateAuthorization(m_context, po.Source));
                    }
                    if (!m.NextObject())
                    {
                        return;
                    }
                }

                // Grants and extended properties are generated after all object passes and
                // appended last to the commit phase.
                List<int> listAndGrants = new List<int>(SynchronizeGrants());
                List<int> listAndProperties = new List<int>(SynchronizeExtendedProperties());

                // Scripts
                List<int> arrtmpAfter = new List<int>();

                // Add Setting database context instructions.
                if (m_context.Options.Get<bool>(CommonOptions.Model.Sync.PrintScriptHeader))
                {
                    // The header is a comment action with the creation time in the current
                    // culture's short general format and the names returned by GetObject(2) and
                    // GetObject(3) on each model. The product part is added only when its option
                    // is neither null nor empty.
                    string scriptProductName = string.Empty;
                    if (!string.IsNullOrEmpty(m_context.Options.Get<string>(CommonOptions.Model.Sync.ScriptHeaderProductName)))
                    {
                        scriptProductName = " by " + m_context.Options.Get<string>(CommonOptions.Model.Sync.ScriptHeaderProductName);
                    }

                    arrtmpAfter.AddRange(SyncManager.GenerateActionsComment(m_context,
                        "" + Environment.NewLine +
                        "  Script created" + scriptProductName + " at " + $"{DateTime.Now:g}" +
                        "." + Environment.NewLine +
                        "  Please back up your database before running this script." +
                        Environment.NewLine + Environment.NewLine +
                        "  Source server:   " + m_model.Source.GetObject(2).Name +
                        Environment.NewLine +
                        "  Source database: " + m_model.Source.GetObject(3).Name +
                        Environment.NewLine + Environment.NewLine +
                        "  Target server:   " + m_model.Target.GetObject(2).Name +
                        Environment.NewLine +
                        "  Target database: " + m_model.Target.GetObject(3).Name +
                        Environment.NewLine));
                }

                // When the target metadata holds a FederationMemberConnect, its use-federation
                // script joins the preamble after the header.
                var fedMembConnect =
                    m_model.Target.Metadata.Get<FederationMemberConnect>(MSSQLOptions.Snapshot.Header.FederationMemberConnect);
                if (fedMembConnect != null)
                {
                    arrtmpAfter.AddRange(SyncManager.GenerateActionsScript(m_context,
                        fedMembConnect.GetUseFederation(), false));
                }

                // The first call passes false for NumericRoundabort and ImplicitTransactions, and
                // the second passes true for the remaining options. All of these actions join the
                // preamble, ahead of every phase.
                if (m_context.Options.Get<bool>(MSSQLOptions.Model.Sync.AddSetSessionOptions))
                {
                    arrtmpAfter.AddRange(SyncManager.SetSessionOptions(m_context,
                        false,
                        SessionOptions.Infos.NumericRoundabort,
                        SessionOptions.Infos.ImplicitTransactions));
                    arrtmpAfter.AddRange(SyncManager.SetSessionOptions(m_context,
                        true,
                        SessionOptions.Infos.AnsiPadding,
                        SessionOptions.Infos.AnsiNulls,
                        SessionOptions.Infos.QuotedIdentifier,
                        SessionOptions.Infos.AnsiWarnings,
                        SessionOptions.Infos.ConcatNullYieldsNull,
                        SessionOptions.Infos.Arithabort,
                        SessionOptions.Infos.XactAbort));
                }

                List<int> listValidation = new List<int>();
                List<int> listCommit = new List<int>();
                List<int> listDdl = new List<int>();

                // The validation phase starts with the context's ValidateActions, then has user
                // recreate drops before user creates, then role creates, and last the fulltext
                // drops.
                listValidation.AddRange(m_context.ValidateActions);
                listValidation.AddRange(arrtmpUsersRecreateDrop);
                listValidation.AddRange(arrtmpUsersCreate);
                listValidation.AddRange(arrtmpRolesCreate);
                listValidation.AddRange(arrtmpDropFulltext);

                // The commit order runs authorization and schema changes first; then drops of
                // triggers, foreign keys, bindings and dependencies; then drops of routines,
                // tables, sequences, partitions, aggregates and types; then creates from
                // assemblies up to tables and parentActions; and last bindings, foreign keys,
                // triggers, grants and properties. Moving a list across this order can make a
                // statement refer to an object that does not yet exist.
                listCommit.AddRange(arrtmpAuthorizationDrop);
                listCommit.AddRange(arrtmpRolesAuthorization);
                listCommit.AddRange(arrtmpSchemasAlter);
                listCommit.AddRange(arrtmpSchemasCreate);
                listCommit.AddRange(arrtmpDropDDLTriggers);
                listCommit.AddRange(arrtmpDropTmpTriggers);
                listCommit.AddRange(arrtmpDropForeignKey);
                listCommit.AddRange(arrtmpUnbindDefaults);
                listCommit.AddRange(arrtmpUnbindRules);
                listCommit.AddRange(arrtmpDropDepends);
                // Named sub-object drops taken from the table alter actions are placed with the
                // dependency drops, well before the table alters, which come later in this list.
                listCommit.AddRange(ExtractDropNamedSubObjects(new List<int>[] { arrtmpTablesAlter }));
                listCommit.AddRange(arrtmpAlterDefaults);
                listCommit.AddRange(arrtmpSynonymsDrop);
                listCommit.AddRange(arrtmpDropViews);
                listCommit.AddRange(arrtmpCreateStubViews);
                listCommit.AddRange(arrtmpAlterStubViews);
                listCommit.AddRange(arrtmpDropUDF);
                listCommit.AddRange(arrtmpDropUDFBeforeCreate);
                listCommit.AddRange(arrtmpDropProcedures);
                listCommit.AddRange(arrtmpDropProceduresBeforeCreate);
                listCommit.AddRange(arrtmpTablesDrop);
                listCommit.AddRange(arrtmpSequencesDrop);
                listCommit.AddRange(arrtmpPartitionSchemeDrop);
                listCommit.AddRange(arrtmpPartitionSchemeRecreateDrop);
                listCommit.AddRange(arrtmpPartitionFunctionDrop);
                listCommit.AddRange(arrtmpPartitionFunctionRecreateDrop);
                listCommit.AddRange(arrtmpAggregatesDrop);
                listCommit.AddRange(arrtmpTypesDrop);
                listCommit.AddRange(arrtmpAssembliesDrop);
                listCommit.AddRange(arrtmpAssembliesCreate);
                listCommit.AddRange(arrtmpTypesCreate);
                listCommit.AddRange(arrtmpXMLSchemasCreate);
                listCommit.AddRange(arrtmpAggregatesCreate);
                listCommit.AddRange(arrtmpSequencesCreate);
                listCommit.AddRange(arrtmpPartitionFunctionCreate);
                listCommit.AddRange(arrtmpPartitionFunctionRecreateCreate);
                listCommit.AddRange(arrtmpPartitionSchemeCreate);
                listCommit.AddRange(arrtmpPartitionSchemeRecreateCreate);
                listCommit.AddRange(arrtmpSynonymsCreate);
                listCommit.AddRange(arrtmpCreateUDF);
                listCommit.AddRange(arrtmpRecreateUDF);
                listCommit.AddRange(arrtmpAlterUDF);
                listCommit.AddRange(arrtmpTablesAlter);
                listCommit.AddRange(arrtmpTablesCreate);
                listCommit.AddRange(ReorderObjectsForCreate(parentActions));
                listCommit.AddRange(arrtmpCreateProcedures);
                listCommit.AddRange(arrtmpRecreateProcedures);
                listCommit.AddRange(arrtmpAlterProcedures);
                listCommit.AddRange(arrtmpSchemasDrop);
                listCommit.AddRange(arrtmpBindDefaults);
                listCommit.AddRange(arrtmpBindRules);
                listCommit.AddRange(arrtmpCreateForeignKey);
                listCommit.AddRange(arrtmpCreateTmpTriggers);
                listCommit.AddRange(arrtmpCreateDDLTriggers);
                listCommit.AddRange(listAndGrants);
                listCommit.AddRange(listAndProperties);

                // The DDL phase starts with the actions ExtractNonTransactionActions picks from
                // the commit list. It then has role member changes, role drops, user drops and
                // alters, and the leftover role authorizations.
                listDdl.AddRange(ExtractNonTransactionActions(listCommit));
                listDdl.AddRange(arrtmpRoleMembersDrop);
                listDdl.AddRange(arrtmpRoleMembersAdd);
                listDdl.AddRange(arrtmpRolesDrop);
                listDdl.AddRange(arrtmpUsersDrop);
                listDdl.AddRange(lstRolesAuthorizationActions);

                // The capacity is only a hint: with checks on, each phase may double in size, plus
                // 10 spare. Example: 3 preamble, 4 validation, 10 commit and 2 DDL actions give 3
                // + 8 + 20 + 4 + 10 = 45.
                int checksFactor = m_context.Options.Get<bool>(MSSQLOptions.Model.Sync.AddTransactionAndErrorChecks) ? 2 : 1;
                List<int> allActions = new List<int>(arrtmpAfter.Count + listValidation.Count * checksFactor + listCommit.Count * checksFactor + listDdl.Count * checksFactor + 10);
                allActions.AddRange(arrtmpAfter);

                if (m_context.Options.Get<bool>(MSSQLOptions.Model.Sync.AddTransactionAndErrorChecks))
                {
                    // With checks on, each phase passes through ProcessErrorChecks, and only the
                    // commit phase gets true. The commit phase is wrapped in AddTransaction and
                    // EndTransaction when the context asks for a transaction. An empty commit list
                    // gets neither the transaction nor the checks. NoExec is set to false last.
                    allActions.AddRange(ProcessErrorChecks(listValidation, false));
                    if (listCommit.Count > 0)
                    {
                        if (m_context.AddTransaction)
                        {
                            allActions.AddRange(AddTransaction());
                        }
                        allActions.AddRange(ProcessErrorChecks(listCommit, true));

                        if (m_context.AddTransaction)
                        {
                            allActions.AddRange(EndTransaction());
                        }
                    }
                    allActions.AddRange(ProcessErrorChecks(listDdl, false));
                    allActions.AddRange(SyncManager.SetSessionOptions(m_context,
                        false, SessionOptions.Infos.NoExec));
                }
                else
                {
                    // Without checks, the three phases are joined as they are, with no transaction
                    // actions.
                    allActions.AddRange(listValidation);
                    allActions.AddRange(listCommit);
                    allActions.AddRange(listDdl);
                }

                // Reorder receives the final sequence. An early return or an exception skips this
                // call.
                m_context.ActionManager.NewActions.Reorder(allActions);
            }
            finally
            {
                // Runs on every exit, including the early returns and the exception from the
                // sequence pass. m_savedStatuses is cleared after the restore so it does not
                // outlive the call.
                RestoreCompareStatuses();
                m_savedStatuses = null;
            }
        }
    }
}
