/*
 * Decides how an index-like object (plain index, primary key or unique constraint, heap) is
 * brought from the source model to the target model, and emits the script actions that do it.
 * GetSyncMethod turns a base Alter decision into DropCreate when type bits, referenced columns or
 * properties that cannot be altered in place differ, using TestReferencesChanged for the column
 * part. For creation, InitializeCreateProperties, FilterCreateProperty and SetProperty decide
 * which properties reach the action editor and what values they get, with GetDefaultFilegroup as
 * the dataspace fallback. GenerateActionsAlter emits SET, REBUILD, disable or enable actions, and
 * GenerateActionsUnbind moves an object off a partition scheme onto a filegroup and records that
 * filegroup as the table's dataspace on the context. Every action generator is a C# iterator, so
 * nothing is saved until its result is enumerated.
 */
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.Divisors;
using Quest.Schema.MSSQL.Interfaces.Enums;
using Quest.Schema.MSSQL.Interfaces.Messages;
using Quest.Schema.MSSQL.ActionGen.Declarations;
using Quest.Schema.MSSQL.Interfaces.SystemTypes;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Shared;
using Quest.Shared.Decorators.Values;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    /// <summary>
    /// Index-specific synchronization rules layered on SyncWorker; every override calls the base
    /// first or falls back to it, so shared behaviour is kept unless a case here overrides it.
    /// </summary>
    class SyncWorkerIndex : SyncWorker
    {
        /// <summary>
        /// Keeps only the low five bits of a TypeIndex; GetSyncMethod compares source and target
        /// under this mask, and SetProperty tests sibling columns' bits under it.
        /// </summary>
        const int ObjTypeMask = 0x1F;
        /// <summary>
        /// Selects the bits of a reference object's TypeIndex that GenerateActionsUnbind switches
        /// on.
        /// </summary>
        const int ObjCollectionMask = ObjType.Masks.Type;

        /// <summary>
        /// Fallback dataspace returned by GetDefaultFilegroup when no target filegroup is flagged
        /// as default: the filegroup named PRIMARY under the databases level. One static instance
        /// is shared by every caller.
        /// </summary>
        static readonly SearchLevels<string> ms_primaryFilegroup = new SearchLevels<string>(ObjTypes.Databases, new SearchLevel<string>("PRIMARY", ObjTypes.Filegroup));
        public override SyncMethods GetSyncMethod(SyncContext context, Common.Interfaces.Model.Pair.ISyncPairObject pairObj)
        {
            // Any result other than Alter (for example a create or drop already chosen by the
            // base) passes through unchanged; only Alter is narrowed further.
            SyncMethods syncMethod = base.GetSyncMethod(context, pairObj);
            if (syncMethod != SyncMethods.Alter)
                return syncMethod;

            // Differing type bits under ObjTypeMask mean the object changed kind, which cannot be
            // altered in place.
            if ((pairObj.Source.TypeIndex & ObjTypeMask) != (pairObj.Target.TypeIndex & ObjTypeMask))
                return SyncMethods.DropCreate;

            // A change in indexed or included columns, or in the definition of any column they
            // point to, also forces a rebuild from scratch.
            if (TestReferencesChanged(context, pairObj))
                return SyncMethods.DropCreate;

            // This list mirrors the properties GenerateActionsAlter can script through SET,
            // REBUILD or disable and enable; it is passed to the comparison below so that a
            // difference outside it yields DropCreate.
            List<PropertyInfo> indexProps = new List<PropertyInfo>();
            indexProps.Add(ObjProperty.Infos.AllowRowLocks);
            indexProps.Add(ObjProperty.Infos.AllowPageLocks);
            // Targets that fail the More9 condition only get the two lock options, which matches
            // the Only8 branch of GenerateActionsAlter, where those are the only properties
            // scripted.
            if (Divisors.Conditions.All.More9.IsTrue(context.TargetDivisor))
            {
                indexProps.Add(ObjProperty.Infos.IsDisabled);
                indexProps.Add(ObjProperty.Infos.IsPadded);
                indexProps.Add(ObjProperty.Infos.FillFactor);
                indexProps.Add(ObjProperty.Infos.SortInTempDb);
                indexProps.Add(ObjProperty.Infos.NoStatsRecompute);
                indexProps.Add(ObjProperty.Infos.MaxDOP);
                // IgnoreDupKey is only counted for primary key or unique constraint targets, or
                // for indexes whose IsUnique is set and true, the same rule GenerateActionsAlter
                // uses when scripting it.
                if (pairObj.Target.TypeIndex.ContainsBitMask(ObjTypes.PKProperty, ObjTypes.UQProperty))
                    indexProps.Add(ObjProperty.Infos.IgnoreDupKey);
                else if (pairObj.Target.TypeIndex.ContainsBitMask(ObjTypes.Index) && pairObj.Target.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsUnique, out var isUnique) && isUnique.Value)
                    indexProps.Add(ObjProperty.Infos.IgnoreDupKey);
            }
            // With the alterable properties listed, any remaining schema difference means Alter
            // cannot express the change.
            if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObj, indexProps.ToArray()))
                return SyncMethods.DropCreate;

            // Only alterable properties differ, so GenerateActionsAlter handles the change.
            return SyncMethods.Alter;
        }

        /// <summary>
        /// Returns true when the index's column references changed. It checks the base references
        /// first, then the IndexedColumns and IncludedColumns lists, and for each column listed in
        /// the source also compares the referenced column's own definition.
        /// </summary>
        public override bool TestReferencesChanged(SyncContext context, Common.Interfaces.Model.Pair.ISyncPairObject syncObject)
        {
            if (base.TestReferencesChanged(context, syncObject))
                return true;

            // A missing IndexedColumns property skips this block rather than counting as a change.
            if (syncObject.Properties.TryGetValue(ObjProperty.Infos.IndexedColumns, out PairModelPropertyRecord prop))
            {
                // A status difference on the list itself (columns added, removed or reordered, as
                // judged by SyncHelper) is enough without checking each column.
                if (SyncHelper.IsDifferent(prop.Status))
                    return true;

                // SourceValue must be an IValue wrapping a List<IndexColumn>; any other shape
                // throws InvalidCastException here.
                foreach (var column in (List<IndexColumn>)((IValue)prop.SourceValue).Value)
                {
                    // Each column reference is resolved against the source model before being
                    // looked up under the paired index.
                    SearchLevels<string> column_levels = SyncHelper.ResolveLevels(context.Model.Source, column.Column);
                    Common.Interfaces.Model.Pair.ISyncPairObject column_syncObject = FindIndexColumn(syncObject, column_levels);

                    // A column whose definition differs, ignoring OrderIndex, Default and Rule,
                    // makes the index stale even though the list itself matches.
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(column_syncObject,
                        ObjProperty.Infos.OrderIndex,
                        ObjProperty.Infos.Default,
                        ObjProperty.Infos.Rule)
                    )
                        return true;
                }
            }

            // Included columns go through the same two checks, but their list holds bare
            // SearchLevels, not IndexColumn records.
            if (syncObject.Properties.TryGetValue(ObjProperty.Infos.IncludedColumns, out prop))
            {
                if (SyncHelper.IsDifferent(prop.Status))
                    return true;

                foreach (var column in (List<SearchLevels>)((IValue)prop.SourceValue).Value)
                {
                    SearchLevels<string> column_levels = SyncHelper.ResolveLevels(context.Model.Source, column);
                    Common.Interfaces.Model.Pair.ISyncPairObject column_syncObject = FindIndexColumn(syncObject, column_levels);

                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(column_syncObject,
                        ObjProperty.Infos.OrderIndex,
                        ObjProperty.Infos.Default,
                        ObjProperty.Infos.Rule)
                    )
                        return true;
                }
            }

            // No reference difference was found in either list.
            return false;
        }

        /// <summary>
        /// Looks a column up under the paired index by its resolved levels; both reference checks
        /// in TestReferencesChanged use it.
        /// </summary>
        static Common.Interfaces.Model.Pair.ISyncPairObject FindIndexColumn(Common.Interfaces.Model.Pair.ISyncPairObject index, SearchLevels<string> column)
        {
            return index.FindObject(column);
        }

        /// <summary>
        /// After the base fills the create properties, PartitionCompression is pushed through
        /// SetProperty with a null value, so that method derives it from the object unless an
        /// option or version check makes it skip.
        /// </summary>
        internal override void InitializeCreateProperties(SyncContext context, IModelObject syncObject, Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit editor)
        {
            base.InitializeCreateProperties(context, syncObject, editor);
            SetProperty(context, editor, syncObject, ObjProperty.Infos.PartitionCompression, null);
        }

        /// <summary>
        /// Returning false drops a property from a create script. The base filter is honoured
        /// first, then index-specific rules depend on the source and target divisors.
        /// </summary>
        protected override bool FilterCreateProperty(SyncContext context, IModelObject syncObject, PropertyRecord prop)
        {
            if (!base.FilterCreateProperty(context, syncObject, prop))
                return false;

            switch (prop.Info.Index)
            {
                // Row and page lock options are left out when the target fails ExceptAzure.More9
                // and the object holds the default value.
                case ObjProperty.idi_AllowRowLocks:
                case ObjProperty.idi_AllowPageLocks:
                    {
                        if (!Divisors.Conditions.ExceptAzure.More9.IsTrue(context.TargetDivisor) && syncObject.Properties.IsPropertyDefault(prop.Info))
                            return false;

                        break;
                    }
                // IgnoreDupKey is kept for primary key or unique constraint objects on Only8
                // targets. Otherwise it is kept only when IsUnique is present, non-null and true,
                // so a non-unique index never scripts it.
                case ObjProperty.idi_IgnoreDupKey:
                    {
                        if (Divisors.Conditions.All.Only8.IsTrue(context.TargetDivisor) && syncObject.TypeIndex.ContainsBitMask(ObjTypes.PKProperty, ObjTypes.UQProperty))
                        {
                            break;
                        }

                        if (!(syncObject.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsUnique, out IPropertyValue<bool> isUnique) && isUnique.Value))
                            return false;
                        break;
                    }
                // PartitionCompression is kept only when both source and target divisors pass
                // ExceptAzure.More10; the source is checked first, and a failing source returns
                // false without looking at the target.
                case ObjProperty.idi_PartitionCompression:
                    {
                        if (Divisors.Conditions.ExceptAzure.More10.IsTrue(context.SourceDivisor))
                            return Divisors.Conditions.ExceptAzure.More10.IsTrue(context.TargetDivisor);
                        return false;
                    }
            }

            // Properties with no case above are kept.
            return true;
        }

        /// <summary>
        /// Index-aware property writer. Some properties are recomputed, dropped or written together
        /// with another before the base writer stores them in the editor; anything not handled
        /// returns through the base call at the end.
        /// </summary>
        internal override void SetProperty(SyncContext context, Common.Interfaces.Actions.DDLPropActionEdit editor, IModelObject obj, PropertyInfo property, object value)
        {
            switch (property.Index)
            {
                // The dataspace is chosen from, in order: the default filegroup when the object
                // has no pair; the target's dataspace when dataspaces are ignored; the pair's
                // property mapping; and the object's own Dataspace resolved against the object.
                case ObjProperty.idi_Dataspace:
                    {
                        // The object's pair is looked up by its levels; null means the model has
                        // no pair for it.
                        Common.Interfaces.Model.Pair.ISyncPairObject dbObj = SyncHelper.FindObjectIfExists(context.Model, obj.GetSearchLevels());
                        SearchLevels<string> dataspace = null;
                        if (dbObj == null)
                            dataspace = GetDefaultFilegroup(context);
                        else if (context.Options.Get<bool>(Interfaces.Options.Model.Compare.IgnoreDataspaces))
                        {
                            // Ignoring dataspaces with an existing target keeps the target's
                            // current placement, resolved through the target model. A target with
                            // no Dataspace throws.
                            if (dbObj.HasTarget)
                            {
                                if (dbObj.Target.Properties.TryGetNotNullProperty(ObjProperty.Infos.Dataspace, out IPropertyValue<SearchLevels> dataspace_sl))
                                    dataspace = context.Model.Target.GetObject(dataspace_sl.Value).GetSearchLevels();
                                else
                                    throw new ApplicationException("Unknown case with clustered index without dataspace");
                            }
                            else
                            {
                                // With no target, the incoming value is used only if it resolves
                                // to a target object that is not a partition scheme. Otherwise a
                                // message is logged and dataspace stays null, so nothing is
                                // written.
                                IModelObject dataspaceObject = context.Model.Target.GetObject(obj.ResolveLevels((SearchLevels)value));
                                if (dataspaceObject == null || dataspaceObject.TypeIndex.ContainsBitMask(ObjTypes.PartitionScheme))
                                {
                                    Message message = new Message(Synchronizer.IgnoreDataspaces_UseDefaultForDataspace);
                                    message.Add(CommonMsgArguments.Obj, editor.Obj);
                                    SyncManager.AddActionMessage(context, message);
                                }
                                else
                                {
                                    dataspace = dataspaceObject.GetSearchLevels();
                                }
                            }
                        }
                        else if (dbObj.TryGetPropertyMapping(ObjProperty.Infos.Dataspace, out IPropertyValue<SearchLevels> dataspace_sl))
                            dataspace = context.Model.Target.GetObject(dataspace_sl.Value).GetSearchLevels();
                        else if (obj.Properties.TryGetNotNullProperty(ObjProperty.Infos.Dataspace, out dataspace_sl))
                            dataspace = obj.ResolveLevels(dataspace_sl.Value);

                        // The column doens't exist in source because of clustered index. MainDataSpace/PRIMARY is used.
                        if (dataspace == null)
                            return;

                        // The resolved dataspace is written through the base writer, so this case
                        // cannot run into itself again.
                        base.SetProperty(context, editor, obj, ObjProperty.Infos.Dataspace, dataspace);

                        // A partition scheme dataspace also needs its partition column, written
                        // here because direct PartitionColumn calls are ignored below.
                        if (dataspace.LastLevelStrongTypeIndex == ObjTypes.PartitionScheme)
                        {
                            if (context.Options.Get<bool>(Interfaces.Options.Model.Compare.IgnoreDataspaces) && dbObj != null && dbObj.HasTarget)
                            {
                                // When ignoring dataspaces with an existing target, the partition
                                // column is read from the target object and that target is passed
                                // as the object, keeping column and scheme from the same side.
                                base.SetProperty(context, editor, dbObj.Target, ObjProperty.Infos.PartitionColumn, dbObj.Target.Properties.GetProperty(ObjProperty.Infos.PartitionColumn).Value);
                            }
                            else
                                base.SetProperty(context, editor, obj, ObjProperty.Infos.PartitionColumn, obj.Properties.GetProperty(ObjProperty.Infos.PartitionColumn).Value);
                        }
                        return;
                    }
                // The incoming value is ignored; the indexed column list is rebuilt from the
                // object by ResolveIndexedColumns.
                case ObjProperty.idi_IndexedColumns:
                    {
                        base.SetProperty(context, editor, obj, ObjProperty.Infos.IndexedColumns, MoveProperty.PublicStrategies.ResolveIndexedColumns(obj));
                        return;
                    }
                // Direct PartitionColumn writes are dropped; the column is only written together
                // with a partition scheme dataspace in the case above.
                case ObjProperty.idi_PartitionColumn:
                    {
                        return;
                    }
                // The value must be a boxed byte or the cast throws. A FillFactor of 0 is written
                // as 100, while any other value, for example 80, falls through to the base writer
                // unchanged.
                case ObjProperty.idi_FillFactor:
                    {
                        if ((byte)value == 0)
                        {
                            base.SetProperty(context, editor, obj, property, (byte)100);
                            return;
                        }
                        break;
                    }
                // PartitionCompression is skipped when partitions are ignored or when either
                // divisor fails ExceptAzure.More10.
                case ObjProperty.idi_PartitionCompression:
                    {
                        if (context.Options.Get<bool>(Interfaces.Options.Model.Compare.IgnorePartitions))
                            return;

                        if (!Divisors.Conditions.ExceptAzure.More10.IsTrue(context.SourceDivisor) || !Divisors.Conditions.ExceptAzure.More10.IsTrue(context.TargetDivisor))
                            return;
                        // When dataspaces are ignored, compression follows the target counterpart,
                        // so it is skipped if the object has no pair or no target.
                        if (context.Options.Get<bool>(Interfaces.Options.Model.Compare.IgnoreDataspaces))
                        {
                            var idx_p = SyncHelper.FindObjectIfExists(context.Model, obj.GetSearchLevels());
                            if (idx_p == null || !idx_p.HasTarget)
                                return;

                            // A null value, as sent by InitializeCreateProperties, is replaced by
                            // the compression derived from the target object.
                            base.SetProperty(context, editor, obj, property, value ?? MoveProperty.PublicStrategies.PartitionCompression(idx_p.Target, true));
                            return;
                        }

                        // No compression is written when any sibling column's masked type carries
                        // the UQProperty or UQ bits.
                        var parentColumns = obj.Parent.GetChildren(ObjTypes.Column);
                        if (parentColumns.Any(holder => (holder.TypeIndex & ObjTypeMask).ContainsBitMask(ObjTypes.UQProperty, ObjTypes.UQ)))
                            return;

                        // Otherwise a null value is replaced by the compression derived from the
                        // object itself.
                        base.SetProperty(context, editor, obj, property, value ?? MoveProperty.PublicStrategies.PartitionCompression(obj, true));
                        return;
                    }
            }

            // Remaining properties, including non-zero FillFactor values, are stored as given.
            base.SetProperty(context, editor, obj, property, value);
        }

        /// <summary>
        /// Builds the in-place changes for an index already judged alterable by GetSyncMethod. It
        /// yields saved action ids for at most one SET or REBUILD, followed by at most one disable
        /// or enable.
        /// </summary>
        public override IEnumerable<int> GenerateActionsAlter(SyncContext context, Common.Interfaces.Model.Pair.ISyncPairObject syncObject)
        {
            Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit _propEdit = null;

            // Only8 targets get a single ALTER carrying the two lock options and nothing else;
            // disabled state is not handled on this path.
            if (Divisors.Conditions.All.Only8.IsTrue(context.TargetDivisor))
            {
                _propEdit = CreateDDLActionEditor(context, syncObject.Source.GetSearchLevels(), ScriptActions.Infos.Alter);
                SetProperties(context, _propEdit, syncObject.Source, ObjProperty.Infos.AllowRowLocks, ObjProperty.Infos.AllowPageLocks);

                foreach (int _id in SyncManager.SaveInContainer(context, _propEdit))
                    yield return _id;

                yield break;
            }

            // Primary keys and unique constraints are treated as enabled on both sides; IsDisabled
            // is read directly for other indexes, so it must exist on both source and target.
            bool isEnabledSource = true, isEnabledTarget = true;
            if (!syncObject.Source.TypeIndex.ContainsBitMask(ObjTypes.UQ, ObjTypes.PK))
            {
                isEnabledSource = !syncObject.Source.Properties.GetProperty(ObjProperty.Infos.IsDisabled).Value;
                isEnabledTarget = !syncObject.Target.Properties.GetProperty(ObjProperty.Infos.IsDisabled).Value;
            }

            // SET applies only when the target is enabled, no property outside the five listed
            // differs, and at least one of row locks, page locks, IgnoreDupKey or NoStatsRecompute
            // differs. For example, a change in AllowPageLocks alone takes this branch, while a
            // FillFactor change as well sends it to REBUILD.
            if (isEnabledTarget && !SyncHelper.IsObjectDifferentByPropertiesExclude(syncObject,
                    ObjProperty.Infos.AllowRowLocks,
                    ObjProperty.Infos.AllowPageLocks,
                    ObjProperty.Infos.IgnoreDupKey,
                    ObjProperty.Infos.NoStatsRecompute,
                    ObjProperty.Infos.IsDisabled) && SyncHelper.IsObjectDifferentByProperties(syncObject,
                        ObjProperty.Infos.AllowRowLocks,
                        ObjProperty.Infos.AllowPageLocks,
                        ObjProperty.Infos.IgnoreDupKey,
                        ObjProperty.Infos.NoStatsRecompute
                    )
                )
            {
                _propEdit = CreateDDLActionEditor(context, syncObject.Source.GetSearchLevels(), ScriptActions.Infos.Alter);
                // The AlterIndexType property picks the ALTER INDEX form; here it marks a SET of
                // options.
                _propEdit.Properties.SetProperty(ObjProperty.Infos.AlterIndexType, AlterIndexTypes.AlterIndexSet);
                SetProperties(context, _propEdit, syncObject.Source,
                    ObjProperty.Infos.AllowRowLocks,
                    ObjProperty.Infos.AllowPageLocks,
                    ObjProperty.Infos.NoStatsRecompute
                );

                // IgnoreDupKey is scripted only for primary key or unique constraint targets, or
                // for unique indexes, matching GetSyncMethod.
                if (syncObject.Target.TypeIndex.ContainsBitMask(ObjTypes.PKProperty, ObjTypes.UQProperty))
                {
                    SetPropertyIfExists(context, _propEdit, syncObject.Source, ObjProperty.Infos.IgnoreDupKey);
                }
                else if (syncObject.Target.TypeIndex.ContainsBitMask(ObjTypes.Index) && syncObject.Target.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsUnique, out IPropertyValue<bool> isUnique) && isUnique.Value)
                {
                    SetPropertyIfExists(context, _propEdit, syncObject.Source, ObjProperty.Infos.IgnoreDupKey);
                }

                foreach (int _id in SyncManager.SaveInContainer(context, _propEdit))
                    yield return _id;
            }
            else if (SyncHelper.IsObjectDifferentByProperties(syncObject,
                ObjProperty.Infos.IsPadded,
                ObjProperty.Infos.FillFactor,
                ObjProperty.Infos.SortInTempDb,
                ObjProperty.Infos.IgnoreDupKey,
                ObjProperty.Infos.NoStatsRecompute,
                ObjProperty.Infos.AllowRowLocks,
                ObjProperty.Infos.AllowPageLocks,
                ObjProperty.Infos.MaxDOP
            ))
            {
                // REBUILD carries every option that differs, including those SET cannot change,
                // such as FillFactor and MaxDOP.
                _propEdit = CreateDDLActionEditor(context, syncObject.Source.GetSearchLevels(), ScriptActions.Infos.Alter);
                _propEdit.Properties.SetProperty(ObjProperty.Infos.AlterIndexType, AlterIndexTypes.AlterIndexRebuild);
                SetProperties(context, _propEdit, syncObject.Source,
                    ObjProperty.Infos.IsPadded,
                    ObjProperty.Infos.FillFactor,
                    ObjProperty.Infos.SortInTempDb,
                    ObjProperty.Infos.NoStatsRecompute,
                    ObjProperty.Infos.AllowRowLocks,
                    ObjProperty.Infos.AllowPageLocks,
                    ObjProperty.Infos.MaxDOP
                );

                if (syncObject.Target.TypeIndex.ContainsBitMask(ObjTypes.PKProperty, ObjTypes.UQProperty))
                {
                    SetPropertyIfExists(context, _propEdit, syncObject.Source, ObjProperty.Infos.IgnoreDupKey);
                }
                else if (syncObject.Target.TypeIndex.ContainsBitMask(ObjTypes.Index) && syncObject.Target.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsUnique, out IPropertyValue<bool> isUnique) && isUnique.Value)
                {
                    SetPropertyIfExists(context, _propEdit, syncObject.Source, ObjProperty.Infos.IgnoreDupKey);
                }

                foreach (int _id in SyncManager.SaveInContainer(context, _propEdit))
                    yield return _id;

                // A rebuild leaves the index enabled, so the target is now treated as enabled; a
                // disabled source then gets a disable after the rebuild, and no separate enable is
                // emitted.
                isEnabledTarget = true;
            }

            // Disable runs after any SET or REBUILD, so the options are applied before the index
            // goes offline.
            if (!isEnabledSource && isEnabledTarget)
            {
                foreach (int _id in GenerateDisableAction(syncObject.Source.GetSearchLevels(), context))
                    yield return _id;
            }
            else if (isEnabledSource && !isEnabledTarget)
            {
                // An enable is emitted only when no rebuild already ran.
                foreach (int _id in GenerateEnableAction(syncObject.Source.GetSearchLevels(), context))
                    yield return _id;
            }
        }

        /// <summary>
        /// Enables an index by emitting an ALTER marked as REBUILD with no other properties; used
        /// by GenerateActionsAlter.
        /// </summary>
        public static IEnumerable<int> GenerateEnableAction(SearchLevels<string> levels, SyncContext context)
        {
            Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit _propEdit = CreateDDLActionEditor(context, levels, ScriptActions.Infos.Alter);
            _propEdit.Properties.SetProperty(ObjProperty.Infos.AlterIndexType, AlterIndexTypes.AlterIndexRebuild);

            foreach (int _id in SyncManager.SaveInContainer(context, _propEdit))
                yield return _id;
        }

        /// <summary>
        /// Emits an ALTER marked as DISABLE for the object at the given levels.
        /// </summary>
        public static IEnumerable<int> GenerateDisableAction(SearchLevels<string> levels, SyncContext context)
        {
            Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit _propEdit = CreateDDLActionEditor(context, levels, ScriptActions.Infos.Alter);
            _propEdit.Properties.SetProperty(ObjProperty.Infos.AlterIndexType, AlterIndexTypes.AlterIndexDisable);

            foreach (int _id in SyncManager.SaveInContainer(context, _propEdit))
                yield return _id;
        }

        /// <summary>
        /// Moves an object off a partition scheme so the scheme can be changed. Heaps are moved
        /// with a temporary clustered index, constraints are dropped under a table ALTER, and other
        /// indexes are dropped. Clustered and heap moves record the new filegroup as the table's
        /// dataspace; any other reference type throws NotSupportedException.
        /// </summary>
        public override IEnumerable<int> GenerateActionsUnbind(SyncContext context, IModelObject mainObject, IModelObject refObject)
        {
            switch (refObject.TypeIndex & ObjCollectionMask)
            {
                case ObjTypes.PartitionScheme:
                    // A heap has no index to rebuild, so it is moved by adding a temporary column,
                    // creating a clustered index on it placed on the chosen filegroup, then
                    // dropping both again.
                    if (mainObject.TypeIndex.ContainsBitMask(ObjTypes.Heap))
                    {
                        SearchLevels<string> filegroup = TakeMoveToFilegroup(context, mainObject.Parent);

                        // Two separate GUIDs with hyphens removed give the temporary column and
                        // index names that cannot clash with existing ones.
                        string tmpIndexColumnName = $"tmp_{Guid.NewGuid().ToString().Replace("-", "")}";
                        string tmpIndexName = $"tmp_{Guid.NewGuid().ToString().Replace("-", "")}";

                        SearchLevels<string> parentLevels = mainObject.GetSearchLevels().GetParentLevels();
                        SearchLevels<string> tmpColumnLevels = parentLevels.Clone();
                        tmpColumnLevels.Add(tmpIndexColumnName, ObjTypes.TempColumn);
                        SearchLevels<string> tmpIndexLevels = parentLevels.Clone();
                        // The column and index levels are siblings under the table, built from
                        // clones so the shared parent levels are not modified.
                        tmpIndexLevels.Add(tmpIndexName, ObjTypes.DataOrderedIDXColumns);

                        Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit _propEditTable = CreateDDLActionEditor(context, parentLevels, ScriptActions.Infos.Alter);

                        // ActionParent is switched so the column create becomes a child of the
                        // table ALTER; restoring it in finally resets the context even when saving
                        // throws.
                        context.SaveContext();
                        try
                        {
                            context.ActionParent = _propEditTable;

                            Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit _propEditCreateCol = CreateDDLActionEditor(context, tmpColumnLevels, ScriptActions.Infos.Create);
                            // The temporary column is a nullable VARCHAR of length 1, with the
                            // type looked up for the target divisor.
                            _propEditCreateCol.Properties.SetProperty(ObjProperty.Infos.Type, SystemTypes.GetHelper(context.TargetDivisor).GetDescriptor(Shared.MSSQL.Types.NativeTypes.VARCHAR).Content.SearchLevelsString);
                            _propEditCreateCol.Properties.SetProperty(ObjProperty.Infos.Length, (short)1);
                            _propEditCreateCol.Properties.SetProperty(ObjProperty.Infos.IsNullable, true);

                            AddChildActions(SyncManager.SaveInContainer(context, _propEditCreateCol));
                        }
                        finally
                        {
                            context.RestoreContext();
                        }

                        // The table ALTER, with its child column create, is saved before the
                        // index, so the column exists when the index is created.
                        foreach (int _id in SyncManager.SaveInContainer(context, _propEditTable))
                            yield return _id;

                        Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit _propEditCreateIndex = CreateDDLActionEditor(context, tmpIndexLevels, ScriptActions.Infos.Create);
                        _propEditCreateIndex.Properties.SetProperty(ObjProperty.Infos.IsUnique, false);
                        _propEditCreateIndex.Properties.SetProperty(ObjProperty.Infos.IsClustered, true);
                        // Creating the clustered index on the filegroup is what moves the heap's
                        // data there.
                        _propEditCreateIndex.Properties.SetProperty(ObjProperty.Infos.Dataspace, filegroup);
                        _propEditCreateIndex.Properties.SetProperty(ObjProperty.Infos.IndexedColumns, new List<IndexColumn>()
                            {
                                new IndexColumn()
                                    {
                                        // The indexed column is referenced relative to the table,
                                        // by Columns and Column levels only.
                                        Column = new SearchLevels<string>(ObjTypes.Columns, new SearchLevel<string>(tmpIndexColumnName, ObjTypes.Column)),
                                        SortDirection = SortDirectionTypes.DESC
                                    }
                            }
                        );

                        foreach (int _id in SyncManager.SaveInContainer(context, _propEditCreateIndex))
                            yield return _id;

                        // Dropping the clustered index turns the table back into a heap, which
                        // stays on the new filegroup.
                        Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit _propEditDropIndex = CreateDDLActionEditor(context, tmpIndexLevels, ScriptActions.Infos.Drop);
                        foreach (int _id in SyncManager.SaveInContainer(context, _propEditDropIndex))
                            yield return _id;

                        Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit _propEditAlterTable = CreateDDLActionEditor(context, parentLevels, ScriptActions.Infos.Alter);

                        // The column drop is likewise a child of its own table ALTER, saved after
                        // the index drop.
                        context.SaveContext();
                        try
                        {
                            context.ActionParent = _propEditAlterTable;

                            Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit _propEditDropCol = CreateDDLActionEditor(context, tmpColumnLevels, ScriptActions.Infos.Drop);

                            AddChildActions(SyncManager.SaveInContainer(context, _propEditDropCol));
                        }
                        finally
                        {
                            context.RestoreContext();
                        }

                        foreach (int _id in SyncManager.SaveInContainer(context, _propEditAlterTable))
                            yield return _id;

                        // The table's dataspace is recorded on the context as the filegroup it now
                        // lives on.
                        context.SetReference(mainObject.Parent, ObjProperty.Infos.Dataspace, filegroup);
                    }
                    else if (mainObject.TypeIndex.ContainsBitMask(ObjTypes.PKProperty, ObjTypes.UQProperty))
                    {
                        // A primary key or unique constraint is dropped as a child action of an
                        // ALTER on its parent table.
                        Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit _propEditTable = CreateDDLActionEditor(context, mainObject.Parent.GetSearchLevels(), ScriptActions.Infos.Alter);

                        context.SaveContext();
                        try
                        {
                            context.ActionParent = _propEditTable;

                            // The constraint object comes from the DependedKey reference and is
                            // used without a null check.
                            IModelObject constr = SyncHelper.GetRefObjectIfExists(mainObject, ObjProperty.Infos.DependedKey);
                            Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit _propEditDelConstr = CreateDDLActionEditor(context, constr.GetSearchLevels(), ScriptActions.Infos.Drop);
                            // Only a clustered constraint carries the table's data, so only then
                            // does the drop get a target filegroup and the table's dataspace get
                            // recorded.
                            if (mainObject.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsClustered, out IPropertyValue<bool> isClustered) && isClustered.Value)
                            {
                                SearchLevels<string> filegroup = TakeMoveToFilegroup(context, mainObject.Parent);

                                _propEditDelConstr.Properties.SetProperty(ObjProperty.Infos.Dataspace, filegroup);
                                context.SetReference(mainObject.Parent, ObjProperty.Infos.Dataspace, filegroup);
                            }

                            AddChildActions(SyncManager.SaveInContainer(context, _propEditDelConstr));
                        }
                        finally
                        {
                            context.RestoreContext();
                        }

                        foreach (int _id in SyncManager.SaveInContainer(context, _propEditTable))
                            yield return _id;
                    }
                    else
                    {
                        // Any other index is dropped directly.
                        Quest.Schema.Common.Interfaces.Actions.DDLPropActionEdit _propEditDelIndex = CreateDDLActionEditor(context, mainObject.GetSearchLevels(), ScriptActions.Infos.Drop);

                        // A clustered index on a user table or view holds the data, so its drop
                        // gets the target filegroup and the parent's dataspace is recorded.
                        if (mainObject.Parent.TypeIndex.ContainsBitMask(ObjTypes.UserTableProperty | ObjTypes.UserViewProperty) &&
                            mainObject.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsClustered, out IPropertyValue<bool> isClustered) && isClustered.Value)
                        {
                            SearchLevels<string> filegroup = TakeMoveToFilegroup(context, mainObject.Parent);
                            _propEditDelIndex.Properties.SetProperty(ObjProperty.Infos.Dataspace, filegroup);
                            context.SetReference(mainObject.Parent, ObjProperty.Infos.Dataspace, filegroup);
                        }

                        foreach (int _id in SyncManager.SaveInContainer(context, _propEditDelIndex))
                            yield return _id;
                    }
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Picks the filegroup a table's data should move to when leaving a partition scheme. It
        /// resolves the table source's DataspaceIndex to a pair object, prefers its Dataspace
        /// mapping, then its source Dataspace, and falls back to the default filegroup.
        /// </summary>
        static SearchLevels<string> TakeMoveToFilegroup(SyncContext context, IModelObject table)
        {
            SearchLevels<string> filegroup = null;

            // The table's pair is dereferenced without a null check; a table with no source goes
            // straight to the fallback.
            Common.Interfaces.Model.Pair.ISyncPairObject table_so = SyncHelper.FindObject(context.Model, table.GetSearchLevels());
            if (table_so.Source != null)
            {
                Common.Interfaces.Model.Pair.ISyncPairObject ds_so = SyncHelper.FindObject(context.Model, table_so.Source.ResolveLevels(table_so.Source.Properties.GetProperty(ObjProperty.Infos.DataspaceIndex).Value));
                if (ds_so.Source != null)
                {
                    // A mapped dataspace is resolved through the target model; otherwise the
                    // source dataspace is resolved relative to the table's source object.
                    if (ds_so.TryGetPropertyMapping(ObjProperty.Infos.Dataspace, out IPropertyValue<SearchLevels> dataspace_sl))
                        filegroup = context.Model.Target.GetObject(dataspace_sl.Value).GetSearchLevels();
                    else if (ds_so.Source.Properties.TryGetNotNullProperty(ObjProperty.Infos.Dataspace, out dataspace_sl))
                        filegroup = table_so.Source.ResolveLevels(dataspace_sl.Value);
                }
            }

            // Anything that is not a filegroup, such as a partition scheme or an unresolved value,
            // is replaced by the default filegroup.
            if (filegroup == null || filegroup.LastLevelStrongTypeIndex != ObjTypes.Filegroup)
                filegroup = GetDefaultFilegroup(context);

            return filegroup;
        }

        /// <summary>
        /// Returns the levels of the first target filegroup whose IsDefault is true, or the shared
        /// PRIMARY levels when none is flagged. IsDefault is read directly, so each filegroup must
        /// carry it.
        /// </summary>
        public static SearchLevels<string> GetDefaultFilegroup(SyncContext context)
        {
            IModelObject mainObj = context.Model.Target.GetObject(ObjTypes.Databases);
            foreach (IModelObject fg in mainObj.GetChildren(ObjTypes.Filegroup))
            {
                if (fg.Properties.GetProperty(ObjProperty.Infos.IsDefault).Value)
                    return fg.GetSearchLevels();
            }

            return ms_primaryFilegroup;
        }
    }
}
