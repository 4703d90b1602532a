/*
 * Decides how a compared table pair is synchronized and produces the ordered action ids that
 * create, drop, rename or alter a table. GetSyncMethod starts from the base verdict and turns an
 * Alter into DropCreate when any of a long series of checks finds a change that is not made in
 * place. GenerateActionsAlter calls it again to choose a path. The in-place path queues children
 * to drop in a ProcessedObjects set, then runs the SyncColumnsWorker column scenario grouped by
 * action kind, recreates dropped and new children, and handles dataspace and partition compression
 * changes. The recreate path either renames or drops the target, creates the source table with its
 * children, re-binds rules and defaults, copies rows with an INSERT ... SELECT and drops the
 * temporary table. Child actions are attached by setting context.ActionParent between SaveContext
 * and a RestoreContext in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.Enums;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Schema.MSSQL.Sync.Workers.Sync.SyncTable;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces.Actions.SetSessionOption;
using Quest.Schema.MSSQL.Interfaces.Actions.SetSessionOption.Values;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Shared.MSSQL.Types;
using Quest.Shared.MSSQL.Helper;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces;
using SystemItem = Quest.Schema.MSSQL.Interfaces.SystemTypes.SystemTypes;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.MSSQL.Interfaces.SystemTypes;
using Quest.Schema.MSSQL.Interfaces.Divisors;
using Quest.Schema.MSSQL.ActionGen;
using Quest.Schema.MSSQL.ActionGen.Declarations;
using ObjectType = Quest.Schema.MSSQL.Interfaces.ObjType;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    /// <summary>
    /// Worker for table objects. It refines the base SyncWorker choice between Alter and
    /// DropCreate, and generates the table's create, drop, rename and alter actions. Single
    /// children are handed to SyncManager, and column-level planning goes to SyncColumnsWorker.
    /// </summary>
    internal class SyncWorkerTable : SyncWorker
    {

        #region Inner Types
        #region Inner Types - ProcessedObjects
        /// <summary>
        /// Ordered collection of pair objects with set-like adds. Add ignores an item that is
        /// already present, so an object queued for drop by several rules is handled once.
        /// Enumeration and FindAll follow insertion order, which fixes the order in which the alter
        /// path emits drops and creates.
        /// </summary>
        private sealed class ProcessedObjects : IEnumerable<ISyncPairObject>
        {
            /// <summary>
            /// Backing store. Contains and Remove use the default equality of ISyncPairObject, so
            /// duplicates are judged by that equality, and every membership test is a linear scan.
            /// </summary>
            private readonly List<ISyncPairObject> _list;

            public ProcessedObjects()
            {
                _list = new List<ISyncPairObject>();
            }

            public int Count
            {
                [DebuggerStepThrough]
                get
                {
                    return _list.Count;
                }
            }

            /// <summary>
            /// Appends only when the item is absent, so it keeps its first position: adding A, B, A
            /// leaves [A, B].
            /// </summary>
            public void Add(ISyncPairObject item)
            {
                if(!_list.Contains(item))
                    _list.Add(item);
            }

            /// <summary>
            /// Returns false when the item is absent. The AddData branch uses it to take a reused
            /// default back out of the drop queue.
            /// </summary>
            public bool Remove(ISyncPairObject item)
            {
                return _list.Remove(item);
            }

            public void Clear()
            {
                _list.Clear();
            }

            /// <summary>
            /// Returns a new list of matches in insertion order, so changing that list does not
            /// change this collection.
            /// </summary>
            public List<ISyncPairObject> FindAll(Predicate<ISyncPairObject> match)
            {
                return _list.FindAll(match);
            }

            #region IEnumerable<ISyncPairObject> Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public IEnumerator<ISyncPairObject> GetEnumerator()
            {
                return _list.GetEnumerator();
            }

            #endregion
        }
        #endregion
        #endregion

        #region Public Methods
        /// <summary>
        /// Copies each message carried by a column operation into the context through
        /// SyncManager.AddActionMessage, in the operation's order. The alter branches call it just
        /// before they generate that operation's actions.
        /// </summary>
        public static void AddOperationMessages(SyncContext context, SyncColumnOperation operation)
        {
            foreach (var m in operation.Messages)
            {
                SyncManager.AddActionMessage(context, m);
            }
        }

        /// <summary>
        /// Returns the base verdict unchanged unless it is Alter. An Alter then goes through a
        /// fixed sequence of checks: the first check that fires returns DropCreate, and only a pair
        /// that passes all of them stays Alter. Several checks call SyncManager.GetSyncMethod on
        /// child columns, so the result also depends on the column workers' verdicts.
        /// </summary>
        public override SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject pairObj)
        {
            SyncMethods result = base.GetSyncMethod(context, pairObj);
            if (result != SyncMethods.Alter)
            {
                return result;
            }

            // Only the low five bits of the two type indexes are compared, since & 31 keeps values
            // 0 to 31. Source 37 and target 69 both give 5 and pass on. Source 37 against target
            // 38 gives 5 and 6 and forces DropCreate.
            if ((pairObj.Source.TypeIndex & 31) != (pairObj.Target.TypeIndex & 31))
            {
                return SyncMethods.DropCreate;
            }

            // The checks in this block run only for a source whose TypeIndex contains the 3 mask.
            // The check on the 5 mask near the end runs either way.
            if (BitWorker.ContainsBitMask(pairObj.Source.TypeIndex, 3))
            {
                // A difference in AnsiNulls or QuotedIdentifier alone is enough to recreate the
                // table.
                if (SyncHelper.IsObjectDifferentByProperties(pairObj, ObjProperty.Infos.AnsiNulls,
                    ObjProperty.Infos.QuotedIdentifier))
                {
                    return SyncMethods.DropCreate;
                }

                PairModelPropertyRecord LOBDataspaceProp;
                // Skipped when the IgnoreDataspaces option is on or the pair has no LOBDataspace
                // record, so in those cases LOB dataspace changes never force a recreate.
                if (!context.Options.Get<bool>(Options.Model.Compare.IgnoreDataspaces) &&
                    pairObj.Properties.TryGetValue(ObjProperty.Infos.LOBDataspace, out LOBDataspaceProp))
                {
                    var lobState = LOBDataspaceProp.Status;
                    // Only a LOB dataspace that exists just in the source, or that differs, is
                    // examined. Equal and Target statuses fall through to the next check.
                    if (lobState == CompareStatuses.Source ||
                        lobState == CompareStatuses.NotEqual)
                    {
                        // Resolves the source table's DataspaceIndex reference to full search
                        // levels and finds the matching pair object in the model. That object
                        // holds the table's dataspace and is called the head below.
                        SearchLevels<string> sourceLevels = pairObj.Source.ResolveLevels(pairObj.Source.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.DataspaceIndex).Value);
                        ISyncPairObject obj = SyncHelper.FindObject(context.Model, sourceLevels);

                        // When the head's source type contains the 3 mask, any LOB dataspace
                        // change forces DropCreate without comparing levels.
                        if (BitWorker.ContainsBitMask(obj.Source.TypeIndex, 3))
                        {
                            return SyncMethods.DropCreate;
                        }
					
                        #region Rule
                        // _target is the LOB dataspace the table should end on. It is the mapped
                        // target object when the pair has a property mapping for LOBDataspace,
                        // otherwise the source's own value resolved against the source table.
                        SearchLevels<string> _target;
                        IPropertyValue<SearchLevels> targetDefaultLOB;
                        if (pairObj.TryGetPropertyMapping(ObjProperty.Infos.LOBDataspace, out targetDefaultLOB))
                        {
                            _target = context.Model.Target.GetObject(targetDefaultLOB.Value).GetSearchLevels();
                        }
                        else
                        {
                            targetDefaultLOB = pairObj.Source.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.LOBDataspace);
                            _target = pairObj.Source.ResolveLevels(targetDefaultLOB.Value);
                        }

                        // _src is the head's dataspace, found the same way: the mapping first,
                        // then a non-null source Dataspace value. It stays null when neither
                        // exists; then no comparison is made and this check passes.
                        SearchLevels<string> _src = null;
                        IPropertyValue<SearchLevels> dataspace;
                        if (obj.TryGetPropertyMapping(ObjProperty.Infos.Dataspace, out dataspace))
                        {
                            _src = context.Model.Target.GetObject(dataspace.Value).GetSearchLevels();
                        }
                        else if (obj.Source.Properties.TryGetNotNullProperty(ObjProperty.Infos.Dataspace, out dataspace))
                        {
                            _src = pairObj.Source.ResolveLevels(dataspace.Value);
                        }

                        if (!ReferenceEquals(_src, null))
                        {
                            var state = obj.Properties[ObjProperty.Infos.Dataspace].Status;
                            // Compares the head's dataspace with the intended LOB dataspace under
                            // the model's compare context, so name matching follows that context's
                            // rules.
                            var lobCompare = PropertyCompareStrategies<Quest.Schema.MSSQL.Compare.CompareContext>.CompareLevels(
                                new PropertyValue<SearchLevels<string>>(_src),
                                new PropertyValue<SearchLevels<string>>(_target),
                                context.Model.CompareContext); 

                            // Alter survives only when the two levels compare equal and the head's
                            // own Dataspace status is not Equal. A LOB dataspace that moves
                            // together with a changed head dataspace onto the same levels stays
                            // Alter. A LOB change on a head whose dataspace is unchanged recreates
                            // the table.
                            if (lobCompare == CompareStatuses.NotEqual ||
                                state == CompareStatuses.Equal)
                            {
                                return SyncMethods.DropCreate;
                            }
                        }
                        #endregion
                    }
                }

                #region FilestreamDataspace
                {
                    PairModelPropertyRecord fDataspaceProp;

                    // FilestreamDataspace differences force a recreate only for target divisors
                    // matching ExceptAzure.More10; on other targets this difference does not
                    // decide the method. The enclosing braces keep fDataspaceProp local to this
                    // check.
                    if (Divisors.Conditions.ExceptAzure.More10.IsTrue(context.TargetDivisor) &&
                        pairObj.Properties.TryGetValue(ObjProperty.Infos.FilestreamDataspace, out fDataspaceProp) &&
                        fDataspaceProp.Status == CompareStatuses.NotEqual)
                    {
                        return SyncMethods.DropCreate;
                    }
                }
                #endregion

                // A column on both sides forces DropCreate only when all three hold: it differs in
                // schema apart from Default, Rule and OrderIndex, its source type contains the 6
                // mask, and its own worker returns DropCreate.
                foreach (ISyncPairObject column in pairObj.GetChildren(ObjTypes.Column))
                {
                    // Columns present on one side only are added or dropped by the column scenario
                    // and play no part in this check.
                    if (ReferenceEquals(column.Source, null) || ReferenceEquals(column.Target, null))
                        continue;
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(column,
                                                                     ObjProperty.Infos.Default,
                                                                     ObjProperty.Infos.Rule, 
                                                                     ObjProperty.Infos.OrderIndex) && 
                        BitWorker.ContainsBitMask(column.Source.TypeIndex, 6) &&
                        SyncManager.GetSyncMethod(context, column) == SyncMethods.DropCreate)
                    {
                        return SyncMethods.DropCreate;
                    }
                }

                #region Drop clustered if columns was changed

                // Runs only when the table itself is NotEqual and the target divisor matches
                // AllAzure.More11.
                if (pairObj.Status == CompareStatuses.NotEqual &&
                    Divisors.Conditions.AllAzure.More11.IsTrue(context.TargetDivisor))
                {
                    // Head object on each side as chosen by GetClusteredIndexOrHEAP. The target
                    // head is located in the model through its strong search levels.
                    var headObject = GetClusteredIndexOrHEAP(pairObj.Source);
                    IModelObject headTarget = GetClusteredIndexOrHEAP(pairObj.Target);

                    ISyncPairObject headSyncObject =
                        context.Model.FindObject(headTarget.GetStrongSearchLevels());
                    // Any schema difference on the head itself forces a recreate before the
                    // columns are looked at.
                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(headSyncObject))
                    {
                        return SyncMethods.DropCreate;
                    }

                    // When the source head contains the 3 mask, any changed column that passes the
                    // filter below is enough for DropCreate. Otherwise only changed columns that
                    // appear among the head's key or included columns count.
                    var isNotHeap = BitWorker.ContainsBitMask(headObject.TypeIndex, 3);

                    // Holds the links of the source head's indexed columns, followed by its
                    // included columns. Missing, null or empty lists add nothing, so with an empty
                    // list no column can match the link test.
                    var keyColumns = new List<SearchLink>();

                    IPropertyValue<List<IndexColumn>> indexedColumns;
                    if (headObject.Properties.TryGetNotNullProperty(ObjProperty.Infos.IndexedColumns, out indexedColumns) &&
                        indexedColumns.Value.Count != 0)
                    {
                        keyColumns.AddRange(indexedColumns.Value.Select(column => (SearchLink)column.Column));
                    }

                    IPropertyValue<List<SearchLevels>> includedColumns;
                    if (headObject.Properties.TryGetNotNullProperty(ObjProperty.Infos.IncludedColumns, out includedColumns) &&
                        includedColumns.Value.Count != 0)
                    {
                        keyColumns.AddRange(includedColumns.Value.Select(levels => (SearchLink)levels));
                    }

                    foreach (ISyncPairObject Column in pairObj.GetChildren(ObjTypes.Column))
                    {
                        if (Column.Status != CompareStatuses.NotEqual)
                            continue;

                        // Skips a column when IsObjectDifferentByProperties with an empty property
                        // list reports no difference while its schema-object children differ. Such
                        // a change does not count toward the recreate.
                        if (!SyncHelper.IsObjectDifferentByProperties(Column, new PropertyInfo[0]) &&
                            SyncHelper.IsObjectDifferentByChildren(Column, ObjectType.SchemaObjects))
                            continue;

                        if (isNotHeap)
                        {
                            return SyncMethods.DropCreate;
                        }
                        // Matches by link value: a changed column whose source link equals the
                        // link of any key or included column forces DropCreate.
                        var __columnLink = Column.Source.GetSearchLink();
                        if (!ReferenceEquals(keyColumns.Find(obj => obj.Link == __columnLink.Link), null))
                        {
                            return SyncMethods.DropCreate;
                        }
                    }
                }

                #endregion

                #region CheckColumnOrder

                // Unless IgnoreColumnOrder is on, the column order that an in-place alter would
                // produce, as emulated by SyncColumnsWorker.EmulateAlter, must match the source
                // order name for name.
                if (!context.Options.Get<bool>(Options.Model.Compare.IgnoreColumnOrder))
                {
                    var source = new List<IModelObject>();
                    source.AddRange(pairObj.Source.GetChildren(ObjTypes.Column));
                    List<IModelObject> columns = SyncColumnsWorker.EmulateAlter(context, pairObj);
                    // A different count means the emulated alter does not reach the source column
                    // set.
                    if (source.Count != columns.Count)
                    {
                        return SyncMethods.DropCreate;
                    }
                    // Names are compared position by position with the target's equality comparer.
                    // Source [Id, Name, Price] against emulated [Id, Price, Name] fails at
                    // position 1 and returns DropCreate.
                    for (int i = 0; i < source.Count; i++)
                    {
                        if (!pairObj.Target.Comparer.EqualityComparer.Equals(source[i].Name, columns[i].Name))
                        {
                            return SyncMethods.DropCreate;
                        }
                    }
                }

                #endregion

                #region ComputeColumn

                foreach (ISyncPairObject columnPair in pairObj.GetChildren(ObjTypes.Column))
                {
                    // A new or changed column whose source type contains the 12 mask forces
                    // DropCreate. Equal and target-only columns are skipped.
                    if (columnPair.Status != CompareStatuses.Source &&
                        columnPair.Status != CompareStatuses.NotEqual)
                        continue;
                    if (BitWorker.ContainsBitMask(columnPair.Source.TypeIndex, 12))
                    {
                        return SyncMethods.DropCreate;
                    }
                }

                bool hasComputedColumns = false;

                // The flag records whether any source column contains the 12 mask. The loop does
                // not stop at the first hit; the flag ends the same either way.
                foreach (var child in pairObj.Source.GetChildren(ObjTypes.Column))
                {
                    if (BitWorker.ContainsBitMask(child.TypeIndex, 12))
                    {
                        hasComputedColumns = true;
                    }
                }

                // When computed columns exist, any changed key also forces a
                // recreate.
                if (hasComputedColumns)
                {
                    // Any key that differs in schema then returns DropCreate, whatever kind of
                    // change it has.
                    foreach (ISyncPairObject item in pairObj.GetChildren(ObjTypes.Key))
                    {
                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(item))
                        {
                            return SyncMethods.DropCreate;
                        }
                    }
                }

                #endregion

                #region Partition column

                // Runs only for target divisors matching ExceptAzure.More9, and only when the
                // target head exists and has a non-null PartitionColumn.
                if (Divisors.Conditions.ExceptAzure.More9.IsTrue(context.TargetDivisor))
                {
                    IModelObject clusteredIndex = GetClusteredIndexOrHEAP(pairObj.Target);
                    IPropertyValue<SearchLevels> partitionColumn;
                    if (!ReferenceEquals(clusteredIndex, null) &&
                        clusteredIndex.Properties.TryGetNotNullProperty(ObjProperty.Infos.PartitionColumn, out partitionColumn))
                    {
                        // Resolves the partition column reference against the target table, turns
                        // it into strongly typed levels and finds that column's pair. A schema
                        // difference on it, other than Default or Rule, forces DropCreate.
                        var partitionColumnLevels = pairObj.Target.ResolveLevels(partitionColumn.Value).ToStrongTyped();

                        ISyncPairObject columnSync = context.Model.FindObject(partitionColumnLevels);
                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(
                            columnSync,
                            ObjProperty.Infos.Default, ObjProperty.Infos.Rule))
                        {
                            return SyncMethods.DropCreate;
                        }
                    }
                }

                #endregion

                // For target divisors matching All.More10: if the target has any child of type
                // index 8912905, the first source child of type index 8912906 is looked up.
                // DropCreate follows when that child is new or changed; a source with no such
                // child passes.
                if (Divisors.Conditions.All.More10.IsTrue(context.TargetDivisor))
                {
                    bool hasTargetColumns = pairObj.Target.GetChildren(8912905).Any();
                    if (hasTargetColumns)
                    {
                        IModelObject sourceColumn = pairObj.Source.GetChildren(8912906).FirstOrDefault();
                        if (!ReferenceEquals(sourceColumn, null))
                        {
                            ISyncPairObject columnPair = pairObj.FindObject(sourceColumn.GetStrongSearchLevels());
                            var columnStatus = columnPair.Status;
                            if (columnStatus == CompareStatuses.Source ||
                                columnStatus == CompareStatuses.NotEqual)
                            {
                                return SyncMethods.DropCreate;
                            }
                        }
                    }
                }

                // Stays true unless some column is Equal, or is NotEqual and its own worker
                // returns Alter. If every column is new, target-only or needs DropCreate, or the
                // table has no columns at all, it stays true and forces a recreate.
                bool noColumnKept = true;
                foreach (ISyncPairObject column in pairObj.GetChildren(ObjTypes.Column))
                {
                    SyncMethods columnMethod = SyncManager.GetSyncMethod(context, column);
                    if ((columnMethod == SyncMethods.Alter && column.Status == CompareStatuses.NotEqual) ||
                        column.Status == CompareStatuses.Equal)
                    {
                        noColumnKept = false;
                        break;
                    }
                }
                if (noColumnKept)
                {
                    return SyncMethods.DropCreate;
                }

                // When the target has any child of the five listed type indexes, a NotEqual target
                // head forces DropCreate.
                if (pairObj.Target.GetChildren(12582922, 12582924, 12582930, 12582929, 12582932).Any())
                {
                    IModelObject targetHead = GetClusteredIndexOrHEAP(pairObj.Target);
                    ISyncPairObject headPair = pairObj.FindObject(targetHead.GetSearchLevels());
                    if (headPair.Status == CompareStatuses.NotEqual)
                    {
                        return SyncMethods.DropCreate;
                    }
                }
            }

            // For a source containing the 5 mask, a change in the file name collation or in any of
            // the three system constraint names is treated as requiring a recreate. This check
            // runs whether or not the 3 mask block ran.
            if (BitWorker.ContainsBitMask(pairObj.Source.TypeIndex, 5))
            {
                if (SyncHelper.IsObjectDifferentByProperties(pairObj,
                    ObjProperty.Infos.FileTableCollateFilename,
                    ObjProperty.Infos.FileTablePrimaryKeyConstraintName,
                    ObjProperty.Infos.FileTableStreamidUniqueConstraintName,
                    ObjProperty.Infos.FileTableFullpathUniqueConstraintName))
                {
                    return SyncMethods.DropCreate;
                }
            }

            // Every applicable check passed, so the table is altered in place.
            return SyncMethods.Alter;  
        }

        /// <summary>
        /// Scans the index children in their listed order. It returns the first one that contains
        /// the 3 mask, or that passes ContainsBitMask with 6, 9 and 5 and has IsClustered true.
        /// Returns null when no index child qualifies.
        /// </summary>
        private static IModelObject GetClusteredIndexOrHEAP(IModelObject parent)
        {
            foreach (var _index in parent.GetChildren(ObjTypes.Index))
            {
                if (BitWorker.ContainsBitMask(_index.TypeIndex, 3))
                {
                    return _index;
                }
                if (BitWorker.ContainsBitMask(_index.TypeIndex, 6, 9, 5) &&
                    _index.Properties.GetProperty<bool>(ObjProperty.Infos.IsClustered).Value)
                {
                    return _index;
                }
            }
            return null;
        }

        /// <summary>
        /// The table is created first. With CreateChilds set, its children are created in a fixed
        /// order: constraint-like kinds first, then the listed index kinds, and the statistics last.
        /// This way each object is created after the objects it may depend on.
        /// </summary>
        public override IEnumerable<int> GenerateActionsCreate(SyncContext context, IModelObject syncObject)
        {
            // The body is an iterator, so nothing runs until the caller enumerates it. The
            // CreateChilds flag is read only after all base actions have been yielded, so its
            // value at that moment is what decides.
            foreach (int _id in this.baseGenerateActionsCreate(context, syncObject))
            {
                yield return _id;
            }
            if (context.TestFlag(SyncContextFlags.CreateChilds))
            {
                // Each per-kind sequence is itself lazy; GetCreateActionForChildren checks create
                // support for each child only when it is enumerated.
                foreach (int _id in Quest.Shared.Collections.Enumerable.Combine(
                    GetCreateActionForChildren(context, syncObject, 12582917),
                    GetCreateActionForChildren(context, syncObject, 12582922),
                    GetCreateActionForChildren(context, syncObject, 12582924),
                    GetCreateActionForChildren(context, syncObject, 12582929),
                    GetCreateActionForChildren(context, syncObject, 12582930), 
                    GetCreateActionForChildren(context, syncObject, 12582932),
                    GetCreateActionForChildren(context, syncObject, ObjTypes.Statistic)))
                {
                    yield return _id;
                }
            }
        }

        /// <summary>
        /// Creates every child that GetChildren returns for filterTypeIndex. Children whose type
        /// the action generator does not support for Create are skipped, and the ids SyncManager
        /// returns for each remaining child are yielded in turn.
        /// </summary>
        private static IEnumerable<int> GetCreateActionForChildren(
            SyncContext context, IModelObject syncObject, int filterTypeIndex)
        {
            foreach (IModelObject _child in syncObject.GetChildren(filterTypeIndex))
            {
                if (!context.ActionGenerator.IsSupportType(ScriptActions.Infos.Create, _child.TypeIndex))
                {
                    continue;
                }
                foreach (int _id in SyncManager.GenerateActionsCreate(context, _child))
                    yield return _id;
            }
        }

        /// <summary>
        /// Forwards to the base create generator. GenerateActionsCreate enumerates it from inside
        /// its iterator body.
        /// </summary>
        private IEnumerable<int> baseGenerateActionsCreate(SyncContext context, IModelObject syncObject)
        {
            return base.GenerateActionsCreate(context, syncObject);
        }

        /// <summary>
        /// After the base properties, a table containing the 5 mask gets nothing more. Otherwise,
        /// when the head found by GetClusteredIndexOrHEAP contains the 3 mask, the head's own
        /// worker writes the head's Dataspace (when present) and PartitionCompression onto the
        /// table's create editor, so the table create carries the head's storage settings.
        /// </summary>
        internal override void InitializeCreateProperties(
            SyncContext context, IModelObject syncObject, DDLPropActionEdit editor)
        {
            base.InitializeCreateProperties(context, syncObject, editor);
            if (BitWorker.ContainsBitMask(syncObject.TypeIndex, 5))
                return;
            IModelObject head = GetClusteredIndexOrHEAP(syncObject);
            if (BitWorker.ContainsBitMask(head.TypeIndex, 3))
            {
                SyncWorker worker = SyncManager.GetSyncWorker(head.TypeIndex);
                worker.SetPropertyIfExists(context, editor, head, ObjProperty.Infos.Dataspace);
                worker.SetProperty(context, editor, head, ObjProperty.Infos.PartitionCompression, null);
            }
        }

        /// <summary>
        /// Columns come first, in OrderIndex order, and only for a table containing the 3 mask.
        /// With CreateChilds set, keys and checks follow. One whose IsFileTableConstraint is
        /// missing, null or false is created; one with true is left out.
        /// </summary>
        internal override void InitializeCreateChilds(SyncContext context, IModelObject syncObject)
        {
            if (BitWorker.ContainsBitMask(syncObject.TypeIndex, 3))
            {
                foreach (
                    IModelObject child in syncObject.GetChildren(ObjTypes.Column)
                                                    .OrderByOrderIndex())
                {
                    this.AddChildActions(SyncManager.GenerateActionsCreate(context, child));
                }
            }
            if (context.TestFlag(SyncContextFlags.CreateChilds))
            {
                IPropertyValue<bool> property;
                foreach (IModelObject child in
                    syncObject
                    .GetChildren(
                        ObjTypes.Key,
                        ObjTypes.Check))
                {
                    if (!child.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsFileTableConstraint, out property) ||
                        !property.Value)
                        AddChildActions(SyncManager.GenerateActionsCreate(context, child));
                }
            }
        }

        /// <summary>
        /// Filters which table properties go into a CREATE TABLE. Properties 71, 102,
        /// PartitionCompression, 111 and 178 appear only when they are not at their default.
        /// FileTableDirectory appears only when it differs from the table name. The FileTable
        /// constraint names appear only when they are not null or empty.
        /// </summary>
        protected override bool FilterCreateProperty(
            SyncContext context, IModelObject syncObject, PropertyRecord prop)
        {
            // A property the base filter rejects stays rejected; the cases below only narrow the
            // set further.
            if (!base.FilterCreateProperty(context, syncObject, prop))
                return false;

            IPropertyValue<string> property;
            switch (prop.Info.Index)
            {
                // IsReplicated never goes into the create.
                case ObjProperty.Infos.Indices.IsReplicated:
                    return false;

                case 71:
                case 102:
                case ObjProperty.Infos.Indices.PartitionCompression:
                case 111:
                case 178:
                    // A listed property at its default value is left out. A non-default one breaks
                    // out to the final return true.
                    if (syncObject.Properties.IsPropertyDefault(prop.Info))
                        return false;
                    break;

                case ObjProperty.Infos.Indices.FileTableDirectory:
                    // Compared with the string != operator, which is ordinal and case-sensitive:
                    // directory "Docs" on table "docs" is written, while "docs" on "docs" is not.
                    property = syncObject.Properties.GetProperty<string>(ObjProperty.Infos.FileTableDirectory);
                    return property.Value != syncObject.Name;

                case ObjProperty.Infos.Indices.FileTablePrimaryKeyConstraintName:
                case ObjProperty.Infos.Indices.FileTableStreamidUniqueConstraintName:
                case ObjProperty.Infos.Indices.FileTableFullpathUniqueConstraintName:
                    // GetProperty is untyped here, so the value is cast to IPropertyValue<string>
                    // before the null and empty test.
                    property = (IPropertyValue<string>)syncObject.Properties.GetProperty(prop.Info);
                    return !ReferenceEquals(property, null) && !string.IsNullOrEmpty(property.Value);
            }

            return true;
        }

        /// <summary>
        /// LOBDataspace and FilestreamDataspace are dataspace references and are mapped to target
        /// objects. With IgnoreDataspaces set, an existing table keeps its target dataspace. A new
        /// table falls back to the default, with a message, when the mapped object is missing or
        /// a partition scheme.
        /// </summary>
        internal override void SetProperty(
            SyncContext context, DDLPropActionEdit editor, IModelObject obj, PropertyInfo property, object value)
        {
            switch (property.Index)
            {
                case ObjProperty.Infos.Indices.LOBDataspace:
                    {
                        // resultLevels stays null when no dataspace should be written; the final
                        // check then leaves the property unset.
                        SearchLevels resultLevels = null;

                        // The pair for the object being created tells whether it already exists in
                        // the target.
                        ISyncPairObject pairObject = SyncHelper.FindObject(context.Model, obj.GetSearchLevels());

                        if (context.Options.Get<bool>(Options.Model.Compare.IgnoreDataspaces))
                        {
                            // An existing table keeps its target LOB dataspace. When the target
                            // has none and the property is valid for this type, only a message is
                            // added and nothing is set.
                            if (pairObject.HasTarget)
                            {
                                IPropertyValue<SearchLevels> targetDefaultLOBProp;
                                if (pairObject.Target.Properties.TryGetNotNullProperty(ObjProperty.Infos.LOBDataspace,
                                    out targetDefaultLOBProp))
                                {
                                    resultLevels = context.Model.Target.GetObject(targetDefaultLOBProp.Value).GetSearchLevels();
                                }
                                else if (IsPropertyValid(context, obj.TypeIndex, ObjProperty.Infos.LOBDataspace))
                                {
                                    var message = new Message(Messages.Synchronizer.IgnoreDataspaces_UseDefaultForLOBDataspace);
                                    message.Add(CommonMsgArguments.Obj, pairObject.GetSearchLevels());
                                    SyncManager.AddActionMessage(context, message);
                                }
                            }
                            else
                            {
                                // A new table looks the requested value up in the target model.
                                var resultObj = context.Model.Target.GetObject((SearchLevels)value);

                                // A missing object or a partition scheme adds the use-default
                                // message. The break then leaves the switch, so base.SetProperty
                                // is never reached and the property is not written.
                                if (ReferenceEquals(resultObj, null) ||
                                    BitWorker.ContainsBitMask(resultObj.TypeIndex, ObjTypes.PartitionScheme))
                                {
                                    var message = new Message(Messages.Synchronizer.IgnoreDataspaces_UseDefaultForLOBDataspace);
                                    message.Add(CommonMsgArguments.Obj, editor.Obj);
                                    SyncManager.AddActionMessage(context, message);
                                    break;
                                }
                                else
                                {
                                    resultLevels = resultObj.GetSearchLevels();
                                }
                            }
                        }
                        else
                        {
                            // Without IgnoreDataspaces, a property mapping on the pair wins and
                            // names a target object. Otherwise the source value is resolved
                            // against the object itself.
                            IPropertyValue<SearchLevels> LOBDataspaceProp;
                            resultLevels = pairObject.TryGetPropertyMapping(ObjProperty.Infos.LOBDataspace, out LOBDataspaceProp) 
                                ? context.Model.Target.GetObject(LOBDataspaceProp.Value).GetSearchLevels() 
                                : obj.ResolveLevels((SearchLevels)value);
                        
                        }

                        // The LOB dataspace is set only when its last level is a filegroup.
                        // Otherwise the property is left out, and the server default applies.
                        if (!ReferenceEquals(resultLevels, null) &&
                            BitWorker.ContainsBitMask(resultLevels.LastLevelTypeIndex, ObjTypes.Filegroup))
                        {
                            base.SetProperty(context, editor, obj, property, resultLevels);
                        }
                    }
                    break;

                case ObjProperty.Infos.Indices.FilestreamDataspace:
                    {
                        // Same decision flow as the LOB case, using the FilestreamDataspace
                        // property and its own use-default message.
                        SearchLevels resultLevels = null;

                        ISyncPairObject pairObject = SyncHelper.FindObject(context.Model, obj.GetSearchLevels());

                        if (context.Options.Get<bool>(Options.Model.Compare.IgnoreDataspaces))
                        {
                            if (pairObject.HasTarget)
                            {
                                IPropertyValue<SearchLevels> FilestreamDataspaceProp;
                                if (pairObject.Target.Properties.TryGetNotNullProperty(ObjProperty.Infos.FilestreamDataspace, out FilestreamDataspaceProp))
                                {
                                    resultLevels = context.Model.Target.GetObject(FilestreamDataspaceProp.Value).GetSearchLevels();
                                }
                                else if (IsPropertyValid(context, obj.TypeIndex, ObjProperty.Infos.FilestreamDataspace))
                                {
                                    var message = new Message(Messages.Synchronizer.IgnoreDataspaces_UseDefaultForFilestreamDataspace);
                                    message.Add(CommonMsgArguments.Obj, pairObject.GetSearchLevels());
                                    SyncManager.AddActionMessage(context, message);
                                }
                            }
                            else
                            {
                                var resultObj = context.Model.Target.GetObject((SearchLevels)value);

                                if (ReferenceEquals(resultObj, null) ||
                                    BitWorker.ContainsBitMask(resultObj.TypeIndex, ObjTypes.PartitionScheme))
                                {
                                    var message = new Message(Messages.Synchronizer.IgnoreDataspaces_UseDefaultForFilestreamDataspace);
                                    message.Add(CommonMsgArguments.Obj, editor.Obj);
                                    SyncManager.AddActionMessage(context, message);
                                    break;
                                }
                                else
                                {
                                    resultLevels = resultObj.GetSearchLevels();
                                }
                            }
                        }
                        else
                        {
                            IPropertyValue<SearchLevels> FilestreamDataspaceProp;
                            resultLevels = pairObject.TryGetPropertyMapping(ObjProperty.Infos.FilestreamDataspace, out FilestreamDataspaceProp) 
                                ? context.Model.Target.GetObject(FilestreamDataspaceProp.Value).GetSearchLevels() 
                                : obj.ResolveLevels((SearchLevels)value);

                        }

                        // Unlike the LOB case, any resolved levels are written, with no filegroup
                        // test on the last level.
                        if (!ReferenceEquals(resultLevels, null))
                        {
                            base.SetProperty(context, editor, obj, property, resultLevels);
                        }
                    }
                    break;

                default:
                    // All other properties go to the base unchanged.
                    base.SetProperty(context, editor, obj, property, value);
                    break;
            }
        }

        /// <summary>
        /// Not an iterator, so the TableDrop message and the state changes happen when the method
        /// is called, before the base sequence is enumerated.
        /// </summary>
        public override IEnumerable<int> GenerateActionsDrop(SyncContext context, IModelObject syncObject)
        {
            var message = new Message(CommonMessages.Synchronizer.TableDrop);
            message.Add(CommonMsgArguments.Obj, syncObject.GetSearchLevels());
            SyncManager.AddActionMessage(context, message);

            // Columns, keys, checks, DRI defaults and indexes are marked Dropped, since dropping
            // the table removes them with it. The IsDropped tests in this class's alter and drop
            // helpers then skip them instead of emitting separate drops.
            foreach (IModelObject child in
                syncObject.GetChildren(
                    ObjTypes.Column,
                    ObjTypes.Key,
                    ObjTypes.Check,
                    ObjTypes.DefaultDRI,
                    ObjTypes.Index))
            {
                SearchLevels<string> levels = child.GetSearchLevels();
                context.ChangeState(levels, ObjectSyncState.Dropped);
            }

            return base.GenerateActionsDrop(context, syncObject);
        }

        /// <summary>
        /// All actions are collected eagerly into resultActions and returned at the end, so context
        /// messages, flags and states change when the method is called.
        /// </summary>
        public override IEnumerable<int> GenerateActionsAlter(SyncContext context, ISyncPairObject pairObj)
        {
            var resultActions = new List<int>();

            // The same decision as GetSyncMethod selects the branch: Alter takes the in-place path
            // below, and anything else recreates the table.
            if (GetSyncMethod(context, pairObj) == SyncMethods.Alter)
            {
                // Children queued for drop. Items here that still exist in the source are created
                // again once the column changes are done.
                ProcessedObjects droppedObjects = new ProcessedObjects();
                foreach (ISyncPairObject _child in pairObj.GetChildren(ObjTypes.Check, ObjTypes.DefaultDRI, ObjTypes.Statistic))
                {
                    // Constraints, defaults and statistics that differ in schema are
                    // dropped. New (source-only) objects have nothing to drop, and file-table
                    // system constraints are kept.
                    if (_child.Status != CompareStatuses.Source &&
                        SyncHelper.IsObjectDifferentExcludeNonSchema(_child) &&
                        !IsFileTableConstraint(_child.Target))
                    {
                        droppedObjects.Add(_child);
                    }
                }
                // Keys are dropped only when they cannot be altered in place.
                // A change of referenced objects also counts as a change.
                foreach (ISyncPairObject _child in pairObj.GetChildren(ObjTypes.Key))
                {
                    // A new key has nothing to drop.
                    if (_child.Status == CompareStatuses.Source)
                        continue;
                    if (!SyncHelper.IsObjectDifferentExcludeNonSchema(_child) &&
                        !SyncManager.TestReferencesChanged(context, _child))
                    {
                        continue;
                    }
                    // A changed key that its own worker can alter is left for the in-place key
                    // alter further down. Only keys that need another method are dropped, and
                    // FileTable constraints are kept in every case.
                    if (SyncManager.GetSyncMethod(context, _child) != SyncMethods.Alter &&
                        !IsFileTableConstraint(_child.Target))
                    {
                        droppedObjects.Add(_child);
                    }
                }
                // An index is dropped when it exists in the target, differs in schema, cannot be
                // altered, and ContainsBitMask holds for its target type with masks 5, 10, 12, 18,
                // 17 and 20. Changed indexes that can be altered are altered later.
                foreach (ISyncPairObject _child in pairObj.GetChildren(ObjTypes.Index))
                {
                    if (_child.Status == CompareStatuses.Source) continue;
                    if (!SyncHelper.IsObjectDifferentExcludeNonSchema(_child)) continue;
                    if (SyncManager.GetSyncMethod(context, _child) == SyncMethods.Alter) continue;

                    int _targetType = _child.Target.TypeIndex;
                    if (BitWorker.ContainsBitMask(_targetType, 5, 10, 12, 18, 17, 20))
                    {
                        droppedObjects.Add(_child);
                    }
                }

                // Children to create after the column changes. It is filled only inside the block
                // for a source containing the 3 mask.
                ProcessedObjects createdObjects = new ProcessedObjects();
                if (BitWorker.ContainsBitMask(pairObj.Source.TypeIndex, 3))
                {
                    // The column scenario is an ordered list of operations. GetRenameList derives
                    // the renames from it, and the MoveData branch passes that list to
                    // ConvertColumnData.
                    var columnsAlter =
                        SyncColumnsWorker.GenerateAlterScenario(context, pairObj);
                    var renameList = SyncColumnsWorker.GetRenameList(columnsAlter);

                    // Default constraints reused for added columns; they are excluded from
                    // recreation later.
                    List<ISyncPairObject> skippedDefaults = new List<ISyncPairObject>();
                    // Set once the temporary clustered index of a dataspace move carries
                    // PartitionCompression. It stops the separate partition compression alter from
                    // being emitted as well.
                    bool partitionCompressionSet = false;
                    foreach (SyncColumnOperation op in columnsAlter)
                    {
                        switch (op.Action)
                        {
                            case SyncAction.PreparingDrop:
                            case SyncAction.DropData:
                            case SyncAction.AlterData:
                                // Before a column is dropped or changed, each object that depends
                                // on the old column is looked up in the target model through its
                                // dependency link. SQL Server refuses to drop or alter a column
                                // still used by an index or constraint, so these are queued for
                                // drop and recreated afterwards.
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(op.OldColumn))
                                {
                                    IModelObject modelObject = context.Model.Target.GetObjectByLink(depend.Link.LinkId);
                                    // An index dependency is turned into its index object with
                                    // ResolveIndexObject. A dependency containing the 167772160
                                    // mask is replaced by its parent, so the queued item is the
                                    // object that actually gets dropped.
                                    if (BitWorker.ContainsBitMask(modelObject.TypeIndex, ObjTypes.Index))
                                    {
                                        modelObject = SyncHelper.ResolveIndexObject(modelObject);
                                    }
                                    else if (BitWorker.ContainsBitMask(modelObject.TypeIndex, 167772160))
                                    {
                                        modelObject = modelObject.Parent;
                                    }

                                    ISyncPairObject obj =
                                        pairObj.FindObject(modelObject.GetSearchLevels());
                                    // Objects with no pair under this table, and objects that
                                    // exist only in the source, are skipped.
                                    if (ReferenceEquals(obj, null) || obj.Status == CompareStatuses.Source)
                                        continue;

                                    // Only constraints, indexes and statistics are queued; other
                                    // dependents are not queued here.
                                    if (!BitWorker.ContainsBitMask(obj.Target.TypeIndex, ObjectType.NamedArrays.CONSTRAINT) &&
                                        !BitWorker.ContainsBitMask(obj.Target.TypeIndex, ObjTypes.Index, ObjTypes.Statistic))
                                    {
                                        continue;
                                    }
                                    droppedObjects.Add(obj);
                                }
                                // A default constraint on an old column is
                                // dropped with it, unless the default only exists in the source.
                                IModelObject defaultObj = SyncHelper.GetRefObjectIfExists(op.OldColumn, ObjProperty.Infos.Default);
                                if (!ReferenceEquals(defaultObj, null) &&
                                    BitWorker.ContainsBitMask(defaultObj.TypeIndex, ObjTypes.DefaultDRI))
                                {
                                    ISyncPairObject defaultPair =
                                        pairObj.FindObject(defaultObj.GetSearchLevels());
                                    if (defaultPair.Status != CompareStatuses.Source)
                                    {
                                        droppedObjects.Add(defaultPair);
                                    }
                                }
                                break;
                            // Renames need no drops.
                            case SyncAction.RenameData:
                                break;
                        }
                    }

                    // Queued drops are emitted before any column action, so the column changes
                    // below follow them.
                    GenerateAlter_DropChildObjects(context, pairObj, droppedObjects, resultActions);

                    #region changes

                    // Consecutive operations with the same action form one group, and groups keep
                    // the scenario order. The same action appearing again later starts a new
                    // group: [AddData a, AddData b, AlterData c, AddData d] gives AddData[a, b],
                    // AlterData[c], AddData[d].
                    var columnsMap = new List<KeyValuePair<SyncAction, List<SyncColumnOperation>>>();
                    // mapEnum holds the current group. KeyValuePair is a struct, but the list it
                    // carries is the same list instance stored in columnsMap, so adding through
                    // mapEnum.Value.Value fills that group.
                    KeyValuePair<SyncAction, List<SyncColumnOperation>>? mapEnum = null;
                    // sorting in groups
                    foreach (SyncColumnOperation _colOper in columnsAlter)
                    {
                        if (!mapEnum.HasValue || mapEnum.Value.Key != _colOper.Action)
                        {
                            mapEnum = new KeyValuePair<SyncAction, List<SyncColumnOperation>>(_colOper.Action,
                                                                                              new List<SyncColumnOperation>());
                            columnsMap.Add(mapEnum.Value);
                        }
                        mapEnum.Value.Value.Add(_colOper);
                    }

                    foreach (KeyValuePair<SyncAction, List<SyncColumnOperation>> _iter in columnsMap)
                    {
                        switch (_iter.Key)
                        {
                            // Each SetProperty operation gets its own ALTER container on the
                            // table. It holds one column alter editor with the single boolean
                            // property taken from the operation.
                            case (SyncAction.SetProperty):
                                foreach (SyncColumnOperation _colOper in _iter.Value)
                                {
                                    DDLPropActionEdit editorSetProperty = SyncWorker.CreateDDLActionEditor(
                                        context, pairObj.GetSearchLevels(), ScriptActions.Infos.Alter);
                                    // SaveContext and the RestoreContext in finally bound the time
                                    // when ActionParent points at the table editor. The table
                                    // editor itself is saved only after the restore, under the
                                    // outer parent.
                                    context.SaveContext();
                                    try
                                    {
                                        context.ActionParent = editorSetProperty;
                                        AddOperationMessages(context, _colOper);
                                        DDLPropActionEdit columnEditor = SyncWorker.CreateDDLActionEditor(
                                            context, _colOper.NewColumn.GetSearchLevels(), ScriptActions.Infos.Alter);

                                        columnEditor.Properties.SetProperty(
                                            _colOper.Property, new PropertyValue<bool>(_colOper.PropertyValue));

                                        // The column editor is saved while ActionParent is the
                                        // table editor, so its ids become child actions, not
                                        // result ids.
                                        AddChildActions(SyncManager.SaveInContainer(context, columnEditor));
                                    }
                                    finally
                                    {
                                        context.RestoreContext();
                                    }
                                    resultActions.AddRange(SyncManager.SaveInContainer(context, editorSetProperty));
                                }
                                break;
                            // All AddComputed operations of one group share one ALTER container,
                            // and each new column's create actions become its children.
                            case (SyncAction.AddComputed):
                                DDLPropActionEdit editorAddComputed = SyncWorker.CreateDDLActionEditor(
                                    context, pairObj.GetSearchLevels(), ScriptActions.Infos.Alter);
                                context.SaveContext();
                                try
                                {
                                    context.ActionParent = editorAddComputed;
                                    foreach (SyncColumnOperation _colOper in _iter.Value)
                                    {
                                        AddOperationMessages(context, _colOper);
                                        AddChildActions(
                                            SyncManager.GenerateActionsCreate(context, _colOper.NewColumn));
                                    }
                                }
                                finally
                                {
                                    context.RestoreContext();
                                }
                                resultActions.AddRange(SyncManager.SaveInContainer(context, editorAddComputed));
                                break;
                            // All AddData operations of one group share one ALTER container.
                            // CreateChilds is set so that each column's create also emits its
                            // children, and RestoreContext clears the flag again.
                            case (SyncAction.AddData):

                                // Levels of the temporary defaults made for this group. They are
                                // dropped in a second container once the columns exist.
                                List<SearchLevels<string>> temporaryDefaults = new List<SearchLevels<string>>();

                                DDLPropActionEdit editorAddData = SyncWorker.CreateDDLActionEditor(
                                    context, pairObj.GetSearchLevels(), ScriptActions.Infos.Alter);
                                context.SaveContext();
                                try
                                {
                                    context.ActionParent = editorAddData;
                                    context.Flags |= SyncContextFlags.CreateChilds;
                                    foreach (SyncColumnOperation _colOper in _iter.Value)
                                    {
                                        bool _addTempDefault = false;
                                        bool _skipBindingDefault = false;
                                        string _tempDefaultBody = string.Empty;
                                        // Fresh for each operation: "tmp_" followed by the 32 hex
                                        // digits of a new Guid in N format, which makes a clash
                                        // with an existing name unlikely.
                                        string _tempDefaultName = "tmp_" + Guid.NewGuid().ToString("N");

                                        // The code looks for a default or constant only when
                                        // SyncColumnsWorker.TestAllowDefaultOrConstant allows it.
                                        // Otherwise the column is added with no temporary default.
                                        if (SyncColumnsWorker.TestAllowDefaultOrConstant(_colOper.Original))
                                        {
                                            // redirect not null to null
                                            if (ReferenceEquals(_colOper.Original.Target, null))
                                            {
                                                // Only a new column, one whose Original.Target is
                                                // null, looks for the source column's own default
                                                // reference.
                                                IModelObject refDefault = SyncHelper.GetRefObjectIfExists(_colOper.NewColumn,
                                                    ObjProperty.Infos.Default);
                                                if (!ReferenceEquals(refDefault, null))
                                                {
                                                    // A bound default object's body is copied
                                                    // into a temporary default constraint. Other defaults
                                                    // are default constraints.
                                                    // They are kept (taken out of droppedObjects) and
                                                    // remembered in skippedDefaults, so they are not
                                                    // recreated later.
                                                    if (BitWorker.ContainsBitMask(refDefault.TypeIndex, ObjTypes.Default))
                                                    {
                                                        _addTempDefault = true;
                                                        _tempDefaultBody =
                                                            ActionGenerationHelper.Column.GetDefaultValue(refDefault);
                                                    }
                                                    else
                                                    {
                                                        _skipBindingDefault = true;
                                                        ISyncPairObject obj = _colOper.Original.FindObject(
                                                            refDefault.GetSearchLevels());
                                                        droppedObjects.Remove(obj);
                                                        skippedDefaults.Add(obj);
                                                    }
                                                }
                                            }

                                            // Falls back to GetDefaultOrConstant only when no
                                            // source default was picked and the new column is NOT
                                            // NULL. Nullable columns get no temporary default.
                                            if (!_skipBindingDefault && !_addTempDefault && 
                                                !SyncColumnsWorker.TestColumnNullable(_colOper.NewColumn))
                                            {
                                                IModelObject _newColumn = _colOper.NewColumn;

                                                DefaultOrConstant code =
                                                    SyncColumnsWorker.GetDefaultOrConstant(
                                                        _newColumn, out _tempDefaultBody);

                                                // Constant and Default both fill the temporary
                                                // default body, and Default also reports which type
                                                // default was used. Insert adds no default and warns
                                                // that existing null data causes an error. Any other
                                                // code throws.
                                                switch (code)
                                                {
                                                    case DefaultOrConstant.Constant:
                                                        // add temporary default for newColumns
                                                        _addTempDefault = true;
                                                        break;
                                                    case DefaultOrConstant.Default:
                                                        {
                                                            // add temporary default for newColumns
                                                            _addTempDefault = true;
                                                            var message = new Message(Messages.Synchronizer.UsageTypeDefault);
                                                            message.Add(CommonMsgArguments.Obj, _newColumn.GetSearchLevels());
                                                            message.Add(MsgArguments.Type,
                                                                _newColumn.ResolveLevels(
                                                                    _newColumn.Properties.GetProperty<SearchLevels>(
                                                                        ObjProperty.Infos.Type).Value));
                                                            SyncManager.AddActionMessage(context, message);
                                                        }
                                                        break;
                                                    case DefaultOrConstant.Insert:
                                                        {
                                                            var message = new Message(Messages.Synchronizer.ErrorOccuredIfColumnDataContainsNullValues);
                                                            message.Add(CommonMsgArguments.Obj, _newColumn.GetSearchLevels());
                                                            message.Add(MsgArguments.Type,
                                                                _newColumn.ResolveLevels(
                                                                    _newColumn.Properties.GetProperty<SearchLevels>(
                                                                        ObjProperty.Infos.Type).Value));
                                                            SyncManager.AddActionMessage(context, message);
                                                        }
                                                        break;
                                                    default:
                                                        throw new ApplicationException("Wrong logical branch.");
                                                }
                                            }
                                        }
                                        // Handles ActionCreated events raised while this column's
                                        // create actions are generated. Only the first event with
                                        // a pending temporary default acts, because
                                        // _addTempDefault is cleared at once. It creates the
                                        // temporary default as a child of the editor that raised
                                        // the event.
                                        EventHandler<ActionCreatedEventArgs> onActionCreated =
                                            delegate(object source, ActionCreatedEventArgs args)
                                                {
                                                    if (_addTempDefault)
                                                    {
                                                        _addTempDefault = false;
                                                        var parentEditor = (DDLPropActionEdit)args.Editor;
                                                        context.SaveContext();
                                                        try
                                                        {
                                                            context.ActionParent = parentEditor;
                                                            // The temporary default is named under the source
                                                            // table's levels as a DefaultDRI. Its levels are
                                                            // kept so it can be dropped after the group.
                                                            SearchLevels<string> tmpLevels =
                                                                pairObj.Source.GetSearchLevels();
                                                            tmpLevels.Add(_tempDefaultName, ObjTypes.DefaultDRI);
                                                            temporaryDefaults.Add(tmpLevels);
                                                            DDLPropActionEdit tmpDefaultInfo =
                                                                SyncWorker.CreateDDLActionEditor(
                                                                    context, tmpLevels, ScriptActions.Infos.Create);

                                                            tmpDefaultInfo.Properties.SetProperty(
                                                                ObjProperty.Infos.Body,
                                                                _tempDefaultBody);
                                                            AddChildActions(
                                                                SyncManager.SaveInContainer(
                                                                    context, tmpDefaultInfo));
                                                        }
                                                        finally
                                                        {
                                                            context.RestoreContext();
                                                        }
                                                    }
                                                };
                                        // Subscribed only around this column's create. The finally
                                        // block removes it, so the handler never runs for another
                                        // column, even when generation throws.
                                        context.ActionCreated += onActionCreated;

                                        AddOperationMessages(context, _colOper);
                                        try
                                        {
                                            AddChildActions(SyncManager.GenerateActionsCreate(context, _colOper.NewColumn));
                                        }
                                        finally
                                        {
                                            context.ActionCreated -= onActionCreated;
                                        }
                                    }
                                }
                                finally
                                {
                                    context.RestoreContext();
                                }
                                resultActions.AddRange(SyncManager.SaveInContainer(context, editorAddData));

                                // After the ADD container, a second ALTER container drops each
                                // temporary default by its levels. Adding a NOT NULL column with a
                                // default fills existing rows with that value, so the rows keep
                                // the value after the constraint is gone.
                                if (temporaryDefaults.Count > 0)
                                {
                                    editorAddData = SyncWorker.CreateDDLActionEditor(
                                        context, pairObj.GetSearchLevels(), ScriptActions.Infos.Alter);
                                    context.SaveContext();
                                    try
                                    {
                                        context.ActionParent = editorAddData;

                                        foreach (SearchLevels<string> levels in temporaryDefaults)
                                        {
                                            AddChildActions(SyncManager.GenerateActionsDropEmpty(context, levels));
                                        }
                                    }
                                    finally
                                    {
                                        context.RestoreContext();
                                    }
                                    resultActions.AddRange(SyncManager.SaveInContainer(context, editorAddData));
                                }
                                break;
                            // Each AlterData operation gets its own ALTER container, wrapped in
                            // session option actions when needed.
                            case (SyncAction.AlterData):
                                foreach (SyncColumnOperation _colOper in _iter.Value)
                                {
                                    // For an ImplicitTruncate conversion, ANSI_WARNINGS is
                                    // switched off before the container and back on after it, so
                                    // the truncating change is not rejected. Other conversion
                                    // kinds emit no session options.
                                    bool convertTypeTruncate =
                                        SyncColumnsWorker.GetColumnConvertType(context, _colOper.Original) ==
                                        SqlTypeConvert.ConvertType.ImplicitTruncate;
                                    if (convertTypeTruncate)
                                    {
                                        resultActions.AddRange(SyncManager.SetSessionOptions(context, false,
                                                                                             SessionOptions.Infos.
                                                                                                 AnsiWarnings));
                                    }
                                    // Conversion messages are checked for every AlterData
                                    // operation, whatever the conversion kind.
                                    AddConvertTruncateMessages(context, _colOper.Original);
                                    DDLPropActionEdit editorAlterData = SyncWorker.CreateDDLActionEditor(
                                        context, pairObj.GetSearchLevels(), ScriptActions.Infos.Alter);
                                    context.SaveContext();
                                    try
                                    {
                                        context.ActionParent = editorAlterData;
                                        AddOperationMessages(context, _colOper);
                                        // The column's own alter actions become children of the
                                        // table's ALTER container.
                                        AddChildActions(SyncManager.GenerateActionsAlter(context, _colOper.Original, true));
                                    } 
                                    finally
                                    {
                                        context.RestoreContext();
                                    }
                                    resultActions.AddRange(SyncManager.SaveInContainer(context, editorAlterData));
                                    if (convertTypeTruncate)
                                    {
                                        resultActions.AddRange(SyncManager.SetSessionOptions(context, true,
                                                                                             SessionOptions.Infos.
                                                                                                 AnsiWarnings));
                                    }
                                }
                                break;
                            case (SyncAction.PreparingDrop):
                            case (SyncAction.DropData):
                                // Operations whose old column is already marked dropped, for
                                // example by a table drop, are filtered out. An empty result emits
                                // no container at all.
                                List<SyncColumnOperation> dropOperations = _iter.Value.FindAll(
                                    item => !context.IsDropped(item.OldColumn.GetSearchLevels()));

                                if (dropOperations.Count > 0)
                                {
                                    DDLPropActionEdit editorDropData = SyncWorker.CreateDDLActionEditor(
                                        context, pairObj.GetSearchLevels(), ScriptActions.Infos.Alter);
                                    context.SaveContext();
                                    try
                                    {
                                        context.ActionParent = editorDropData;
                                        foreach (SyncColumnOperation _colOper in dropOperations)
                                        {
                                            AddOperationMessages(context, _colOper);
                                            // A column that exists only in the target, and whose
                                            // target type lacks the 5 mask, gets a ColumnDrop
                                            // message because its data is removed.
                                            if (
                                                ReferenceEquals(_colOper.Original.Source, null) &&
                                                !BitWorker.ContainsBitMask(
                                                    _colOper.Original.Target.TypeIndex, 5))
                                            {
                                                var message = new Message(CommonMessages.Synchronizer.ColumnDrop);
                                                message.Add(CommonMsgArguments.Obj, _colOper.Original.Target.GetSearchLevels());
                                                SyncManager.AddActionMessage(context, message);
                                            }
                                            // The drop is addressed by the old name under the old
                                            // column's parent levels, which is the name the column
                                            // has in the database at this point.
                                            SearchLevels<string> columnLevels =
                                                _colOper.OldColumn.GetSearchLevels().GetParentLevels();
                                            columnLevels.Add(_colOper.OldName, _colOper.OldColumn.TypeIndex);
                                            AddChildActions(SyncManager.GenerateActionsDropEmpty(context, columnLevels));
                                        }
                                    }
                                    finally
                                    {
                                        context.RestoreContext();
                                    }
                                    resultActions.AddRange(SyncManager.SaveInContainer(context, editorDropData));
                                }
                                break;
                            // Renames go straight into resultActions, without a table container.
                            case (SyncAction.RenameData):
                                foreach (SyncColumnOperation _colOper in _iter.Value)
                                {
                                    AddOperationMessages(context, _colOper);
                                    resultActions.AddRange(
                                        SyncManager.GenerateActionsRename(
                                            context, _colOper.OldColumn, _colOper.OldName, _colOper.NewName));
                                }
                                break;
                            // All MoveData operations of a group become one UPDATE script on the
                            // table. Each new column is assigned from ConvertColumnData, which
                            // receives renameList. Two operations give the line "UPDATE name SET",
                            // then a tab, the first assignment and a comma, then a tab and the
                            // second assignment.
                            case (SyncAction.MoveData):
                                StringBuilder convertScript = new StringBuilder();
                                string escapeName =
                                        Quest.Shared.MSSQL.Helper.SQLServerHelper.BrackedName.GetMultiName(
                                            pairObj.Source.Parent.Name, pairObj.Source.Name);
                                convertScript.AppendFormat("UPDATE {0} SET", escapeName);
                                int index = 0;
                                foreach (SyncColumnOperation _colOper in _iter.Value)
                                {
                                    AddOperationMessages(context, _colOper);
                                    AddConvertTruncateMessages(context, _colOper.Original);
                                
                                    if (index > 0)
                                        convertScript.Append(",");
                                    convertScript.AppendLine();
                                    convertScript.AppendFormat("\t{0} = {1}",
                                                               SQLServerHelper.BrackedName.GetName(_colOper.NewName),
                                                               SyncColumnsWorker.ConvertColumnData(
                                                                   context, _colOper.Original, renameList));
                                    index++;
                                }
                                resultActions.AddRange(SyncManager.GenerateActionsScript(
                                    context, convertScript.ToString(), true));
                                break;
                            default:
                                throw new ApplicationException("Wrong logical branch.");
                        }
                    }

                    #endregion

                    // Every queued drop whose object is not target-only is created again from the
                    // source. Target-only objects stay dropped.
                    foreach (ISyncPairObject _child in droppedObjects)
                    {
                        if (_child.Status != CompareStatuses.Target)
                        {
                            createdObjects.Add(_child);
                        }
                    }

                    // New keys, checks, indexes and statistics are created too, except FileTable
                    // constraints in the source.
                    foreach (ISyncPairObject _child in pairObj.GetChildren(ObjTypes.Key, ObjTypes.Check, ObjTypes.Index, ObjTypes.Statistic))
                    {
                        if (_child.Status == CompareStatuses.Source && !IsFileTableConstraint(_child.Source))
                        {
                            createdObjects.Add(_child);
                        }
                    }

                    // New DRI defaults are created unless the AddData branch reused them or they
                    // are already queued.
                    foreach (ISyncPairObject _child in pairObj.GetChildren(ObjTypes.DefaultDRI))
                    {
                        if (_child.Status == CompareStatuses.Source &&
                            !skippedDefaults.Contains(_child) &&
                            !createdObjects.Contains(_child))
                        {
                            createdObjects.Add(_child);
                        }
                    }

                    // Queued constraints are created together in one ALTER container on the table.
                    // The other kinds then follow through CreateObjectsByFilter, in the same type
                    // order that GenerateActionsCreate uses.
                    List<ISyncPairObject> constraints = createdObjects.FindAll(item =>
                        BitWorker.ContainsBitMask(item.Type.Index, ObjectType.NamedArrays.CONSTRAINT));
                    if(constraints.Count>0)
                    {
                        DDLPropActionEdit editorCreateConstraints = SyncWorker.CreateDDLActionEditor(
                                    context, pairObj.GetSearchLevels(), ScriptActions.Infos.Alter);
                        context.SaveContext();
                        try
                        {
                            context.ActionParent = editorCreateConstraints;
                            foreach (ISyncPairObject constr in constraints)
                            {
                                AddChildActions(
                                    SyncManager.GenerateActionsCreate(context, constr.Source));
                            }
                        }
                        finally
                        {
                            context.RestoreContext();
                        }
                        resultActions.AddRange(SyncManager.SaveInContainer(context, editorCreateConstraints));
                    }
                    CreateObjectsByFilter(context, resultActions, createdObjects, 12582917);
                    CreateObjectsByFilter(context, resultActions, createdObjects, 12582922);
                    CreateObjectsByFilter(context, resultActions, createdObjects, 12582924);
                    CreateObjectsByFilter(context, resultActions, createdObjects, 12582929);
                    CreateObjectsByFilter(context, resultActions, createdObjects, 12582930);
                    CreateObjectsByFilter(context, resultActions, createdObjects, 12582932);
                    CreateObjectsByFilter(context, resultActions, createdObjects, ObjTypes.Statistic);

                    // Existing keys that changed in schema or in their references, and were not
                    // recreated above, are altered in place.
                    foreach (ISyncPairObject _child in pairObj.GetChildren(ObjTypes.Key))
                    {
                        if (_child.Status != CompareStatuses.Source &&
                            _child.Status != CompareStatuses.Target)
                        {
                            if (SyncHelper.IsObjectDifferentExcludeNonSchema(_child) ||
                                SyncManager.TestReferencesChanged(context, _child))
                            {
                                if (!createdObjects.Contains(_child))
                                {
                                    resultActions.AddRange(SyncManager.GenerateActionsAlter(context, _child, true));
                                }
                            }
                        }
                    }

                    // A changed index that was not recreated is altered when ContainsBitMask holds
                    // for its source type with masks 5, 10, 12, 17, 18 and 20.
                    foreach (ISyncPairObject _child in pairObj.GetChildren(ObjTypes.Index))
                    {
                        if (_child.Status == CompareStatuses.NotEqual &&
                            SyncHelper.IsObjectDifferentExcludeNonSchema(_child) &&
                            !createdObjects.Contains(_child))
                        {
                            if (BitWorker.ContainsBitMask(_child.Source.TypeIndex, 5, 10, 12, 17, 18, 20))
                            {
                                resultActions.AddRange(SyncManager.GenerateActionsAlter(context, _child, true));
                            }
                        }
                    }

                    #region Dataspace

                    // Skipped for target divisors matching AllAzure.More10 and when
                    // IgnoreDataspaces is on. Otherwise the head's dataspace is compared on both
                    // sides, and the table is moved when they differ.
                    if (!Divisors.Conditions.AllAzure.More10.IsTrue(context.TargetDivisor) &&
                        !context.Options.Get<bool>(Options.Model.Compare.IgnoreDataspaces))
                    {
                        IModelObject sourceHead = pairObj.Source.FindObject(
                            pairObj.Source.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.DataspaceIndex).Value);
                        // Only a source head containing the 3 mask is compared; otherwise no move
                        // is generated.
                        if (BitWorker.ContainsBitMask(sourceHead.TypeIndex, 3))
                        {
                            string sourcePartitionColumn = string.Empty;
                            SearchLevels<string> sourceDataspace;
                            ISyncPairObject headPair = SyncHelper.FindObject(context.Model, sourceHead.GetSearchLevels());
                            IPropertyValue<SearchLevels> dataspaceMapping;
                            // A property mapping on the head names the target dataspace directly,
                            // and then sourcePartitionColumn stays empty.
                            if (headPair.TryGetPropertyMapping(ObjProperty.Infos.Dataspace, out dataspaceMapping))
                            {
                                sourceDataspace = context.Model.Target.GetObject(dataspaceMapping.Value).GetSearchLevels();
                            }
                            else
                            {
                                sourceDataspace = pairObj.Source.ResolveLevels(
                                    sourceHead.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.Dataspace).Value);
                                // When the source dataspace is a partition scheme, the
                                // partition column name takes part in the comparison, so a change
                                // of partition column alone also triggers the move.
                                if (sourceDataspace.LastLevelStrongTypeIndex == ObjTypes.PartitionScheme)
                                {
                                    sourcePartitionColumn = pairObj.Source.ResolveLevels(
                                        sourceHead.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.PartitionColumn).Value)
                                        .LastLevel.Index;
                                }
                            }

                            string targetPartitionColumn = string.Empty;
                            SearchLevels<string> targetDataspace;
                            // A reference the context holds for the target table's Dataspace wins.
                            // Otherwise the target head's Dataspace is resolved, together with its
                            // partition column when it is a partition scheme.
                            SearchLevels targetReference = context.GetReference(pairObj.Target, ObjProperty.Infos.Dataspace);
                            if (ReferenceEquals(targetReference, null))
                            {
                                IModelObject targetHead = pairObj.Target.FindObject(
                                    pairObj.Target.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.DataspaceIndex).Value);
                                targetDataspace = pairObj.Target.ResolveLevels(
                                    targetHead.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.Dataspace).Value);
                                if (targetDataspace.LastLevelStrongTypeIndex == ObjTypes.PartitionScheme)
                                {
                                    targetPartitionColumn = pairObj.Target.ResolveLevels(
                                        targetHead.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.PartitionColumn).Value)
                                        .LastLevel.Index;
                                }
                            }
                            else
                            {
                                targetDataspace = pairObj.Target.ResolveLevels(targetReference);
                            }

                            // Any of three differences triggers the move: the full dataspace name
                            // under the parent comparer, the type of its last level, or the
                            // partition column name. An unpartitioned table moving from filegroup
                            // A to filegroup B differs only by name and is moved.
                            if (!pairObj.ParentComparer.EqualityComparer.Equals(sourceDataspace.FullName, targetDataspace.FullName) ||
                                sourceDataspace.LastLevelTypeIndex != targetDataspace.LastLevelTypeIndex ||
                                !pairObj.ParentComparer.EqualityComparer.Equals(sourcePartitionColumn, targetPartitionColumn))
                            {
                                // Two separate temporary names: one for a column and one for the
                                // clustered index that carries the move.
                                string tempIndexName = "tmp_" + Guid.NewGuid().ToString("N");
                                string tempColumnName = "tmp_" + Guid.NewGuid().ToString("N");
                                SearchLevels<string> tableLevels = pairObj.Target.GetSearchLevels();
                                SearchLevels<string> tempColumnLevels = tableLevels.Clone();
                                tempColumnLevels.Add(tempColumnName, ObjTypes.TempColumn);
                                SearchLevels<string> tempIndexLevels = tableLevels.Clone();
                                tempIndexLevels.Add(tempIndexName, ObjTypes.DataOrderedIDXColumns);

                                // The first ALTER container adds the temporary column as a
                                // nullable VARCHAR of length 1. It serves as the index key when
                                // the table is not partitioned.
                                DDLPropActionEdit editorAddColumn = SyncWorker.CreateDDLActionEditor(
                                    context, tableLevels, ScriptActions.Infos.Alter);
                                context.SaveContext();
                                try
                                {
                                    context.ActionParent = editorAddColumn;
                                    DDLPropActionEdit columnEditor = SyncWorker.CreateDDLActionEditor(
                                        context, tempColumnLevels, ScriptActions.Infos.Create);
                                    columnEditor.Properties.SetProperty<SearchLevels>(ObjProperty.Infos.Type,
                                        SystemItem.GetHelper(context.TargetDivisor)
                                            .GetDescriptor(NativeTypes.VARCHAR).Content.SearchLevelsString);
                                    columnEditor.Properties.SetProperty<short>(ObjProperty.Infos.Length, 1);
                                    columnEditor.Properties.SetProperty(ObjProperty.Infos.IsNullable, true);
                                    AddChildActions(SyncManager.SaveInContainer(context, columnEditor));
                                }
                                finally
                                {
                                    context.RestoreContext();
                                }
                                resultActions.AddRange(SyncManager.SaveInContainer(context, editorAddColumn));

                                // A non-unique clustered index is created on the new dataspace;
                                // building a clustered index places the table's rows on that
                                // dataspace. Its key is the partition column when the source is
                                // partitioned, otherwise the temporary column.
                                DDLPropActionEdit indexEditor = SyncWorker.CreateDDLActionEditor(
                                    context, tempIndexLevels, ScriptActions.Infos.Create);
                                indexEditor.Properties.SetProperty(ObjProperty.Infos.IsUnique, false);
                                indexEditor.Properties.SetProperty(ObjProperty.Infos.IsClustered, true);
                                indexEditor.Properties.SetProperty<SearchLevels>(ObjProperty.Infos.Dataspace, sourceDataspace);
                                if (!string.IsNullOrEmpty(sourcePartitionColumn))
                                {
                                    SearchLevels<string> partitionColumnLevels = tableLevels.Clone();
                                    partitionColumnLevels.Add(sourcePartitionColumn, ObjTypes.Column);
                                    indexEditor.Properties.SetProperty<SearchLevels>(ObjProperty.Infos.PartitionColumn, partitionColumnLevels);
                                    indexEditor.Properties.SetProperty(ObjProperty.Infos.IndexedColumns,
                                        new List<IndexColumn>
                                            {
                                                new IndexColumn
                                                    {
                                                        Column = partitionColumnLevels,
                                                        SortDirection = SortDirectionTypes.Ascending
                                                    }
                                            });
                                }
                                else
                                {
                                    indexEditor.Properties.SetProperty(ObjProperty.Infos.IndexedColumns, new List<IndexColumn>
                                        { new IndexColumn { Column = tempColumnLevels, SortDirection = SortDirectionTypes.Ascending } });
                                }
                                // When partitions are compared and both divisors match
                                // ExceptAzure.More10, the source head's PartitionCompression is
                                // set on this index, and the later separate alter is skipped.
                                if (!context.Options.Get<bool>(Options.Model.Compare.IgnorePartitions) &&
                                    Divisors.Conditions.ExceptAzure.More10.IsTrue(context.SourceDivisor) &&
                                    Divisors.Conditions.ExceptAzure.More10.IsTrue(context.TargetDivisor))
                                {
                                    indexEditor.Properties.SetProperty(ObjProperty.Infos.PartitionCompression,
                                        MoveProperty.PublicStrategies.PartitionCompression(sourceHead, true));
                                    partitionCompressionSet = true;
                                }
                                resultActions.AddRange(SyncManager.SaveInContainer(context, indexEditor));

                                // The temporary index is dropped right after its creation, and
                                // then the temporary column is dropped in its own ALTER container.
                                DDLPropActionEdit dropIndexEditor = SyncWorker.CreateDDLActionEditor(
                                    context, tempIndexLevels, ScriptActions.Infos.Drop);
                                resultActions.AddRange(SyncManager.SaveInContainer(context, dropIndexEditor));

                                DDLPropActionEdit editorDropColumn = SyncWorker.CreateDDLActionEditor(
                                    context, tableLevels, ScriptActions.Infos.Alter);
                                context.SaveContext();
                                try
                                {
                                    context.ActionParent = editorDropColumn;
                                    DDLPropActionEdit dropColumnEditor = SyncWorker.CreateDDLActionEditor(
                                        context, tempColumnLevels, ScriptActions.Infos.Drop);
                                    AddChildActions(SyncManager.SaveInContainer(context, dropColumnEditor));
                                }
                                finally
                                {
                                    context.RestoreContext();
                                }
                                resultActions.AddRange(SyncManager.SaveInContainer(context, editorDropColumn));
                            }
                        }
                    }

                    // When no move carried PartitionCompression, the table's partition compression
                    // is altered on its own, provided the source head contains the 3 mask and is
                    // new or has changed Partitions.
                    if (!partitionCompressionSet &&
                        !context.Options.Get<bool>(Options.Model.Compare.IgnorePartitions) &&
                        Divisors.Conditions.ExceptAzure.More10.IsTrue(context.SourceDivisor) &&
                        Divisors.Conditions.ExceptAzure.More10.IsTrue(context.TargetDivisor))
                    {
                        IModelObject dataspaceHead = context.Model.Source.GetObject(
                            pairObj.Source.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.DataspaceIndex).Value);
                        if (BitWorker.ContainsBitMask(dataspaceHead.TypeIndex, 3))
                        {
                            ISyncPairObject dataspacePair = context.Model.FindObject(dataspaceHead.GetStrongSearchLevels());
                            if (dataspacePair.Status == CompareStatuses.Source ||
                                (dataspacePair.Status == CompareStatuses.NotEqual &&
                                 SyncHelper.IsObjectDifferentByProperties(dataspacePair, ObjProperty.Infos.Partitions)))
                            {
                                resultActions.AddRange(GenerateAlterAllPartitionActions(pairObj, dataspaceHead, context));
                            }
                        }
                    }

                    #endregion
                }

                // For a source containing the 5 mask, the queued drops are emitted here, followed
                // by the same create and in-place alter steps as above and a FileTableDirectory
                // change.
                if (BitWorker.ContainsBitMask(pairObj.Source.TypeIndex, 5))
                {
                    GenerateAlter_DropChildObjects(context, pairObj, droppedObjects, resultActions);

                    List<ISyncPairObject> constraints = createdObjects.FindAll(item =>
                        BitWorker.ContainsBitMask(item.Type.Index, ObjectType.NamedArrays.CONSTRAINT));
                    if (constraints.Count > 0)
                    {
                        DDLPropActionEdit editorCreateConstraints = SyncWorker.CreateDDLActionEditor(
                                    context, pairObj.GetSearchLevels(), ScriptActions.Infos.Alter);
                        context.SaveContext();
                        try
                        {
                            context.ActionParent = editorCreateConstraints;
                            foreach (ISyncPairObject constr in constraints)
                            {
                                AddChildActions(
                                    SyncManager.GenerateActionsCreate(context, constr.Source));
                            }
                        }
                        finally
                        {
                            context.RestoreContext();
                        }
                        resultActions.AddRange(SyncManager.SaveInContainer(context, editorCreateConstraints));
                    }
                    CreateObjectsByFilter(context, resultActions, createdObjects, 12582917);
                    CreateObjectsByFilter(context, resultActions, createdObjects, 12582922);
                    CreateObjectsByFilter(context, resultActions, createdObjects, 12582924);
                    CreateObjectsByFilter(context, resultActions, createdObjects, 12582929);
                    CreateObjectsByFilter(context, resultActions, createdObjects, 12582930);
                    CreateObjectsByFilter(context, resultActions, createdObjects, 12582932);
                    CreateObjectsByFilter(context, resultActions, createdObjects, ObjTypes.Statistic);

                    foreach (ISyncPairObject _child in pairObj.GetChildren(ObjTypes.Key))
                    {
                        if (_child.Status != CompareStatuses.Source &&
                            _child.Status != CompareStatuses.Target)
                        {
                            if (SyncHelper.IsObjectDifferentExcludeNonSchema(_child) ||
                                SyncManager.TestReferencesChanged(context, _child))
                            {
                                if (!createdObjects.Contains(_child))
                                {
                                    resultActions.AddRange(SyncManager.GenerateActionsAlter(context, _child, true));
                                }
                            }
                        }
                    }

                    foreach (ISyncPairObject _child in pairObj.GetChildren(ObjTypes.Index))
                    {
                        if (_child.Status == CompareStatuses.NotEqual &&
                            SyncHelper.IsObjectDifferentExcludeNonSchema(_child) &&
                            !createdObjects.Contains(_child))
                        {
                            if (BitWorker.ContainsBitMask(_child.Source.TypeIndex, 5, 10, 12, 17, 18, 20))
                            {
                                resultActions.AddRange(SyncManager.GenerateActionsAlter(context, _child, true));
                            }
                        }
                    }

                    // The FileTableDirectory alter is saved only when the directory differs, so an
                    // editor with no properties yields no action.
                    DDLPropActionEdit editorAlter = SyncWorker.CreateDDLActionEditor(
                        context, pairObj.Source.GetSearchLevels(), ScriptActions.Infos.Alter);
                    if (SyncHelper.IsObjectDifferentByProperties(pairObj, ObjProperty.Infos.FileTableDirectory))
                    {
                        editorAlter.Properties.SetProperty(ObjProperty.Infos.FileTableDirectory,
                            pairObj.Source.Properties.GetProperty<string>(ObjProperty.Infos.FileTableDirectory));
                    }
                    if (editorAlter.Properties.Count != 0)
                    {
                        resultActions.AddRange(SyncManager.SaveInContainer(context, editorAlter));
                    }
                }
            }
            else
            {
                // These stay null unless the renaming branch below runs.
                string tempTableName = null;
                string tempTableEscapedName = null;
                SearchLevels<string> tempTableLevels = null;

                // Data is kept by renaming only when IgnoreLosingData is off and neither side's
                // type contains the 5 mask. Otherwise the target table is dropped and its rows are
                // lost.
                if (!context.Options.Get<bool>(Options.Model.Sync.IgnoreLosingData) &&
                    !BitWorker.ContainsBitMask(pairObj.Source.TypeIndex, 5) &&
                    !BitWorker.ContainsBitMask(pairObj.Target.TypeIndex, 5))
                {
                    // The old table's constraints are renamed to temporary names first. SQL Server
                    // needs constraint names to be unique within a schema, so the new table can
                    // then be created with the original names.
                    resultActions.AddRange(GenerateActionsRenameAllConstaraints(context, pairObj));
                    // Children are dropped in the reverse of the creation order used in
                    // GenerateActionsCreate (index kinds 12582932 down to 12582917 first, and the
                    // statistics last). This way nothing is dropped while something created later still
                    // depends on it.
                    resultActions.AddRange(GenerateDropActionsForChildren(context, pairObj, 12582932));
                    resultActions.AddRange(GenerateDropActionsForChildren(context, pairObj, 12582930));
                    resultActions.AddRange(GenerateDropActionsForChildren(context, pairObj, 12582929));
                    resultActions.AddRange(GenerateDropActionsForChildren(context, pairObj, 12582924));
                    resultActions.AddRange(GenerateDropActionsForChildren(context, pairObj, 12582922));
                    resultActions.AddRange(GenerateDropActionsForChildren(context, pairObj, 12582917));
                    resultActions.AddRange(GenerateDropActionsForChildren(context, pairObj, ObjTypes.Statistic));

                    // The temporary table sits in the source schema under a fresh tmp_ name. Its
                    // levels are the pair's parent levels plus that name as a Table.
                    tempTableName = "tmp_" + Guid.NewGuid().ToString("N");
                    tempTableEscapedName = SQLServerHelper.BrackedName.GetMultiName(
                        pairObj.Source.Parent.Name, tempTableName);
                    tempTableLevels = pairObj.GetSearchLevels().GetParentLevels();
                    tempTableLevels.Add(new SearchLevel<string>(tempTableName, ObjTypes.Table));

                    var recreateMessage = new Message(CommonMessages.Synchronizer.TableRecreate);
                    recreateMessage.Add(CommonMsgArguments.Obj, pairObj.Target.GetSearchLevels());
                    SyncManager.AddActionMessage(context, recreateMessage);

                    // Renaming instead of dropping keeps the old rows in the temporary table for
                    // the INSERT ... SELECT below.
                    resultActions.AddRange(
                        SyncManager.GenerateActionsRename(
                            context, pairObj.Target, pairObj.Target.Name, tempTableName));

                    // Target-only columns without the 5 mask are reported, since their data is not
                    // copied into the new table.
                    foreach (ISyncPairObject column in pairObj.GetChildren(ObjTypes.Column))
                    {
                        if (ReferenceEquals(column.Source, null) &&
                            !BitWorker.ContainsBitMask(column.Target.TypeIndex, 5))
                        {
                            var message = new Message(CommonMessages.Synchronizer.ColumnDrop);
                            message.Add(CommonMsgArguments.Obj, column.Target.GetSearchLevels());
                            SyncManager.AddActionMessage(context, message);
                        }
                    }
                }
                else
                {
                    var losingDataMessage = new Message(CommonMessages.Synchronizer.LosingData);
                    losingDataMessage.Add(CommonMsgArguments.Obj, pairObj.Target.GetSearchLevels());
                    SyncManager.AddActionMessage(context, losingDataMessage);
                    // The &= can only clear AddTransaction: a target containing the 5 mask turns
                    // it off, and a value that is already false stays false.
                    context.AddTransaction &=
                        !BitWorker.ContainsBitMask(pairObj.Target.TypeIndex, 5);

                    // The target table is dropped by its levels; on this branch tempTableLevels
                    // stays null.
                    resultActions.AddRange(this.GenerateActionsDropEmpty(
                        context, pairObj.Target.GetSearchLevels()));
                }

                // The source table is created with CreateChilds set, so its children are created
                // with it. MarkCreated is called with the pair's levels, and RestoreContext clears
                // the flag.
                context.SaveContext();
                try
                {
                    context.Flags |= SyncContextFlags.CreateChilds;
                    resultActions.AddRange(this.GenerateActionsCreate(context, pairObj.Source));
                    context.MarkCreated(pairObj.GetSearchLevels());
                }
                finally
                {
                    context.RestoreContext();
                }

                // Bound rules and bound defaults are separate objects, so they are re-bound after
                // the create. Only defaults whose resolved type is a default object are bound. Other
                // defaults are created as part of the column definition.
                foreach (IModelObject _child in pairObj.Source.GetChildren(ObjTypes.Column))
                {
                    IPropertyValue<SearchLevels> levels;
                    if (_child.Properties.TryGetNotNullProperty(
                        ObjProperty.Infos.Rule, out levels))
                    {
                        SearchLevels<string> resolvedLevels = context.Model.Source.ResolveLevels(levels.Value, false);
                        resultActions.AddRange(SyncManager.GenerateActionsBind(context, _child, resolvedLevels));
                    }

                    if (_child.Properties.TryGetNotNullProperty(
                        ObjProperty.Infos.Default, out levels))
                    {
                        SearchLevels<string> resolvedLevels = context.Model.Source.ResolveLevels(levels.Value, true);
                        if (BitWorker.ContainsBitMask(resolvedLevels.LastLevelTypeIndex, ObjTypes.Default))
                        {
                            resultActions.AddRange(SyncManager.GenerateActionsBind(context, _child, resolvedLevels));
                        }
                    }
                }

                // Same condition as the rename above, so tempTableEscapedName and tempTableLevels
                // are always set when this block runs.
                if (!context.Options.Get<bool>(Options.Model.Sync.IgnoreLosingData) &&
                    !BitWorker.ContainsBitMask(pairObj.Source.TypeIndex, 5) &&
                    !BitWorker.ContainsBitMask(pairObj.Target.TypeIndex, 5))
                {
                    // Conversion messages are reported for columns on both sides whose data
                    // changes, except columns whose source type contains the 5 mask.
                    foreach (ISyncPairObject column in pairObj.GetChildren(ObjTypes.Column))
                    {
                        if (!ReferenceEquals(column.Source, null) &&
                            !ReferenceEquals(column.Target, null) &&
                            SyncColumnsWorker.TestColumnDataChanged(context, column) &&
                            !BitWorker.ContainsBitMask(column.Source.TypeIndex, 5))
                        {
                            AddConvertTruncateMessages(context, column);
                        }
                    }

                    #region Disable indexes

                    // Index disabling applies only for target divisors matching All.More9.
                    // disableAllIndexes selects one disable-all action, enableAllIndexes selects
                    // one enable-all action later, and disabledIndexes holds the per-index
                    // alternative.
                    bool enableAllIndexes = true;
                    bool disableAllIndexes = true;
                    bool hasDisabledIndexes = false;
                    var disabledIndexes = new List<SearchLevels<string>>();
                    if (Divisors.Conditions.All.More9.IsTrue(context.TargetDivisor))
                    {
                        // Source indexes with the 3 mask are skipped. A clustered one clears
                        // disableAllIndexes and is never disabled. An index that is already
                        // disabled clears enableAllIndexes and ends the scan, so indexes after it
                        // are not collected.
                        foreach (IModelObject indexObject in pairObj.Source.GetChildren(ObjTypes.Index))
                        {
                            if (BitWorker.ContainsBitMask(indexObject.TypeIndex, 3))
                                continue;

                            IPropertyValue<bool> isClustered;
                            if (indexObject.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsClustered, out isClustered) &&
                                isClustered.Value)
                            {
                                disableAllIndexes = false;
                                continue;
                            }

                            IPropertyValue<bool> isDisabled;
                            if (indexObject.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsDisabled, out isDisabled) &&
                                isDisabled.Value)
                            {
                                enableAllIndexes = false;
                                break;
                            }

                            // Unless IgnoreSystemConstraintNames is on, an index with masks 6 or 9
                            // whose referenced key is system-named clears both flags and ends the
                            // scan.
                            if (!context.Options.Get<bool>(Options.Model.Compare.IgnoreSystemConstraintNames))
                            {
                                IPropertyValue<bool> isSystemNamed;
                                if (BitWorker.ContainsBitMask(indexObject.TypeIndex, 6, 9) &&
                                    FindStrategies.Index.ReferencedKey(indexObject).Properties
                                        .TryGetNotNullProperty(ObjProperty.Infos.IsSystemNamed, out isSystemNamed) &&
                                    isSystemNamed.Value)
                                {
                                    disableAllIndexes = false;
                                    enableAllIndexes = false;
                                    break;
                                }
                            }

                            hasDisabledIndexes = true;
                            disabledIndexes.Add(indexObject.GetSearchLevels());
                        }

                        // Example: clustered C, then N1 and N2, none disabled or system-named. C
                        // clears disableAllIndexes, N1 and N2 are disabled one by one, and
                        // enableAllIndexes stays true, so a single enable-all action follows the
                        // copy. With N1 alone and no clustered index, one disable-all action is
                        // emitted.
                        if (hasDisabledIndexes)
                        {
                            if (disableAllIndexes)
                            {
                                resultActions.AddRange(SyncWorkerIndex.GenerateDisableAction(GetAllIndexesLevels(pairObj), context));
                            }
                            else
                            {
                                foreach (SearchLevels<string> levels in disabledIndexes)
                                {
                                    resultActions.AddRange(SyncWorkerIndex.GenerateDisableAction(levels, context));
                                }
                            }
                        }

                        // The collected list is replaced by the all-indexes levels, so the enable
                        // after the copy is a single action.
                        if (enableAllIndexes)
                        {
                            disabledIndexes.Clear();
                            disabledIndexes.Add(GetAllIndexesLevels(pairObj));
                        }
                    }

                    #endregion

                    #region Copy data

                    // hasIdentity becomes true for a copied column whose source type contains the
                    // 6 mask. It switches IdentityInsert on around the INSERT.
                    bool hasIdentity = false;
                    string tableEscapedName = SQLServerHelper.BrackedName.GetName(pairObj.Source.Parent.Name) + "." +
                                              SQLServerHelper.BrackedName.GetName(pairObj.Source.Name);
                    var insertColumns = new List<ISyncPairObject>();
                    // Columns are left out of the copy when they have no source, when they carry
                    // the 5 or 10 mask, or when they carry the 6 mask and have no target. A
                    // source-only column with a default is left out as well, so the default fills
                    // it.
                    foreach (ISyncPairObject column in pairObj.GetChildren(ObjTypes.Column))
                    {
                        if (ReferenceEquals(column.Source, null))
                            continue;
                        if (BitWorker.ContainsBitMask(column.Source.TypeIndex, 5, 10))
                            continue;
                        if (BitWorker.ContainsBitMask(column.Source.TypeIndex, 6))
                        {
                            if (ReferenceEquals(column.Target, null))
                                continue;
                            hasIdentity = true;
                        }

                        IPropertyValue<SearchLevels> defaultProperty;
                        if (ReferenceEquals(column.Target, null) &&
                            column.Source.Properties.TryGetNotNullProperty(ObjProperty.Infos.Default, out defaultProperty) &&
                            !ReferenceEquals(defaultProperty, null))
                            continue;

                        IPropertyValue<NativeTypes> nativeType;
                        IPropertyValue<bool> sourceNullable;
                        IPropertyValue<bool> targetNullable;
                        string defaultBody;
                        // A NOT NULL uniqueidentifier column whose target is nullable, and whose
                        // constant default contains NEWSEQUENTIALID(), is not copied; a LosingData
                        // message is raised instead. Columns that fail TestAllowInsertData are not
                        // copied either.
                        if (!ReferenceEquals(column.Target, null) &&
                            column.Source.Properties.TryGetNotNullProperty(ObjProperty.Infos.NativeType, out nativeType) &&
                            !ReferenceEquals(nativeType, null) &&
                            nativeType.Value == NativeTypes.UNIQUEIDENTIFIER &&
                            column.Source.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsNullable, out sourceNullable) &&
                            !sourceNullable.Value &&
                            column.Target.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsNullable, out targetNullable) &&
                            targetNullable.Value &&
                            SyncColumnsWorker.GetDefaultOrConstant(column.Source, out defaultBody) == DefaultOrConstant.Constant &&
                            defaultBody.IndexOf("NEWSEQUENTIALID()", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            var message = new Message(CommonMessages.Synchronizer.LosingData);
                            message.Add(CommonMsgArguments.Obj, column.GetSearchLevels());
                            SyncManager.AddActionMessage(context, message);
                        }
                        else if (SyncColumnsWorker.TestAllowInsertData(column))
                        {
                            insertColumns.Add(column);
                        }
                    }

                    // Builds one INSERT INTO ... SELECT ... FROM statement with one column per
                    // line. For columns A and B, the target list holds A and B, and the SELECT
                    // list holds their two ConvertColumnData expressions in the same order, read
                    // from the temporary table.
                    if (insertColumns.Count != 0)
                    {
                        StringBuilder insertScript = new StringBuilder();
                        insertScript.AppendLine("INSERT INTO " + tableEscapedName + " (");
                        int index = 0;
                        foreach (ISyncPairObject column in insertColumns)
                        {
                            if (index != 0)
                                insertScript.AppendLine(",");
                            insertScript.Append("\t" + SQLServerHelper.BrackedName.GetName(column.Source.Name));
                            index++;
                        }
                        insertScript.AppendLine(")");
                        insertScript.AppendLine("SELECT");
                        index = 0;
                        foreach (ISyncPairObject column in insertColumns)
                        {
                            if (index != 0)
                                insertScript.AppendLine(",");
                            insertScript.Append("\t" + SyncColumnsWorker.ConvertColumnData(context, column, null));
                            index++;
                        }
                        insertScript.AppendLine();
                        insertScript.AppendLine("FROM " + tempTableEscapedName);
                        string script = insertScript.ToString();

                        // IDENTITY_INSERT is turned on for the new table before the copy and off
                        // after it, so the copied values of those columns are inserted as they
                        // are.
                        if (hasIdentity)
                        {
                            resultActions.AddRange(SyncManager.SetSessionOptions(context,
                                new ValueWithObject<bool>(pairObj.Source.GetStrongSearchLevels(), true),
                                SessionOptions.Infos.IdentityInsert));
                        }

                        // On target divisors matching AllAzure.More11, a table whose only index
                        // child is a heap cannot receive rows. The INSERT is
                        // emitted as a comment with a warning instead of a runnable script.
                        if (Divisors.Conditions.AllAzure.More11.IsTrue(context.TargetDivisor) &&
                            pairObj.Source.GetChildren(ObjTypes.Heap).Count() == 1)
                        {
                            var message = new Message(Messages.Synchronizer.CannotMoveDataToTableWithoutClusteredIndex);
                            message.Add(CommonMsgArguments.Obj, pairObj.GetSearchLevels());
                            resultActions.AddRange(SyncManager.GenerateActionsComment(context,
                                "Tables without a clustered index cannot contain data in this version of SQL Server.",
                                new[] { message }));
                            resultActions.AddRange(SyncManager.GenerateActionsComment(context, "\n" + script, new Message[0]));
                        }
                        else
                        {
                            resultActions.AddRange(SyncManager.GenerateActionsScript(context, script, true));
                        }

                        if (hasIdentity)
                        {
                            resultActions.AddRange(SyncManager.SetSessionOptions(context,
                                new ValueWithObject<bool>(pairObj.Source.GetStrongSearchLevels(), false),
                                SessionOptions.Infos.IdentityInsert));
                        }
                    }

                    #endregion

                    // Enable actions run after the copy, either for the collected indexes or, when
                    // enableAllIndexes held, for all indexes at once.
                    if (Divisors.Conditions.All.More9.IsTrue(context.TargetDivisor) && hasDisabledIndexes)
                    {
                        foreach (SearchLevels<string> levels in disabledIndexes)
                        {
                            resultActions.AddRange(SyncWorkerIndex.GenerateEnableAction(levels, context));
                        }
                    }

                    // The temporary table holding the old rows is dropped last.
                    resultActions.AddRange(GenerateActionsDropEmpty(context, tempTableLevels));
                }
            }

            return resultActions;
        }

        /// <summary>
        /// Returns the table levels plus an Index level with a null name. The disable and enable
        /// generators receive it in place of a single index's levels.
        /// </summary>
        private static SearchLevels<string> GetAllIndexesLevels(ISyncPairObject pairObj)
        {
            SearchLevels<string> levels = pairObj.GetSearchLevels();
            levels.Add(new SearchLevel<string>(null, ObjTypes.Index));
            return levels;
        }

        /// <summary>
        /// Children of the table are marked ParentRenamed before the base rename. The method is not
        /// an iterator, so the marking happens when it is called.
        /// </summary>
        public override IEnumerable<int> GenerateActionsRename(SyncContext context, IModelObject syncObject, string oldName, string newName)
        {
            foreach (IModelObject child in
                syncObject.GetChildren(
                    ObjTypes.Column,
                    ObjTypes.Key,
                    ObjTypes.Check,
                    ObjTypes.DefaultDRI,
                    ObjTypes.Index))
            {
                SearchLevels<string> levels = child.GetSearchLevels();
                context.ChangeState(levels, ObjectSyncState.ParentRenamed);
            }
            return base.GenerateActionsRename(context, syncObject, oldName, newName);
        }
        #endregion
        
        #region GenerateAlter_DropChildObjects

        /// <summary>
        /// Generates DropActions for DroppedChildren
        /// </summary>
        private void GenerateAlter_DropChildObjects(
            SyncContext context, ISyncPairObject pairObj, ProcessedObjects droppedObjects, List<int> actions)
        {
            // Droping constraints
            List<ISyncPairObject> childObjects = droppedObjects.FindAll(delegate(ISyncPairObject item)
                                                                      {
                                                                          return BitWorker.ContainsBitMask(item.Type.Index,
                                                                                                 ObjectType.NamedArrays.
                                                                                                     CONSTRAINT) &&
                                                                                 !context
                                                                                      .IsDropped(
                                                                                           item.Target.GetSearchLevels());
                                                                      });

            // Queued constraints not yet dropped are dropped together in one ALTER container on
            // the table.
            if (childObjects.Count > 0)
            {
                DDLPropActionEdit editorDropChecks = SyncWorker.CreateDDLActionEditor(
                    context, pairObj.GetSearchLevels(), ScriptActions.Infos.Alter);
                context.SaveContext();
                try
                {
                    context.ActionParent = editorDropChecks;
                    foreach (ISyncPairObject _child in childObjects)
                    {
                        AddChildActions(SyncManager.GenerateActionsDrop(context, _child.Target));
                    }
                }
                finally
                {
                    context.RestoreContext();
                }
                actions.AddRange(SyncManager.SaveInContainer(context, editorDropChecks));
            }

            // Droping Indexes
            List<ISyncPairObject> containerChilds = droppedObjects.FindAll(delegate(ISyncPairObject item)
                                                                         {
                                                                             return
                                                                                 BitWorker.ContainsBitMask(
                                                                                     item.Type.Index,
                                                                                     ObjTypes.Index) &&
                                                                                 !context
                                                                                      .IsDropped(
                                                                                           item.Target
                                                                                               .GetSearchLevels());
                                                                         });

            // Sorts in ascending order, so the type with order 1 goes first: low bits 20 are
            // dropped before low bits 5. List.Sort is unstable, so indexes with the same order may
            // not keep their queue order.
            containerChilds.Sort(
                (one, other) => this.GetDropIndexOrder(one.Target.TypeIndex) - this.GetDropIndexOrder(other.Target.TypeIndex));

            // Each queued index not yet dropped is dropped on its own, outside any table
            // container, in sorted order.
            foreach (var _child in containerChilds)
            {
                actions.AddRange(SyncManager.GenerateActionsDrop(context, _child.Target));
            }

            // Droping Others
            foreach (
                var _child in droppedObjects.FindAll(delegate(ISyncPairObject item)
                                                  {
                                                      // Statistics not yet dropped are dropped last.
                                                      return
                                                          BitWorker.ContainsBitMask(
                                                              item.Type.Index,
                                                              ObjTypes.Statistic) &&
                                                          !context
                                                               .IsDropped(item.Target.GetSearchLevels());
                                                  }))
            {
                actions.AddRange(SyncManager.GenerateActionsDrop(context, _child.Target));
            }
        }

        /// <summary>
        /// Maps the low five bits of an index type to its drop position: 20, 18, 17, 12, 10 and 5
        /// give 1 to 6. Any other value throws, so only those kinds may reach the sort.
        /// </summary>
        private int GetDropIndexOrder(int typeIndex)
        {
            switch (typeIndex & 31)
            {
                case 20:
                    return 1;
                case 18:
                    return 2;
                case 17:
                    return 3;
                case 12:
                    return 4;
                case 10:
                    return 5;
                case 5:
                    return 6;
            }
            throw new ApplicationException("Wrong logical branch.");
        }

        #endregion

        /// <summary>
        /// A single ALTER editor on the table carries the index's PartitionCompression and is saved
        /// in its own container.
        /// </summary>
        private IEnumerable<int> GenerateAlterAllPartitionActions(
            ISyncPairObject syncObject, IModelObject index, SyncContext context)
        {
            DDLPropActionEdit editor = SyncWorker.CreateDDLActionEditor(context, syncObject.GetSearchLevels(), ScriptActions.Infos.Alter);

            editor.Properties.SetProperty(ObjProperty.Infos.PartitionCompression,
                MoveProperty.PublicStrategies.PartitionCompression(index, true));

            return SyncManager.SaveInContainer(context, editor);
        }

        /// <summary>
        /// Creates each queued object whose source type contains every bit of filterTypeIndex,
        /// tested as (type &amp; filter) == filter. With filter 12 (binary 1100), type 14 (1110)
        /// matches and type 4 (0100) does not. Types the action generator cannot create are
        /// skipped.
        /// </summary>
        private static void CreateObjectsByFilter(
            SyncContext context, List<int> actions, ProcessedObjects createdObjects, int filterTypeIndex)
        {
            foreach (var _child in createdObjects.FindAll(
                item => ((item.Source.TypeIndex & filterTypeIndex) == filterTypeIndex)))
            {

                if (!context.ActionGenerator.IsSupportType(
                    ScriptActions.Infos.Create, _child.TypeIndex))
                {
                    continue;
                }
                
                actions.AddRange(SyncManager.GenerateActionsCreate(context, _child.Source));
            }
        }

        /// <summary>
        /// Target-only columns have no conversion, so nothing is reported for them. NotAllowed
        /// raises a cannot-convert message, and ImplicitTruncate raises a truncation message. Other
        /// conversion kinds raise nothing.
        /// </summary>
        private static void AddConvertTruncateMessages(SyncContext context, ISyncPairObject column)
        {
            if (ReferenceEquals(column.Target, null))
                return;
            SqlTypeConvert.ConvertType convertType = SyncColumnsWorker.GetColumnConvertType(context, column);
            switch (convertType)
            {
                case SqlTypeConvert.ConvertType.NotAllowed:
                    {
                        var message = new Message(Messages.Synchronizer.ColumnCannotConvert);
                        message.Add(CommonMsgArguments.Obj, column.Target.GetSearchLevels());
                        // The old type name comes from the target column and the new one from the
                        // source column.
                        message.Add(MsgArguments.DataTypeOld, ActionGenerationHelper.Column.GetRealTypeName(column.Target));
                        message.Add(MsgArguments.DataTypeNew, ActionGenerationHelper.Column.GetRealTypeName(column.Source));
                        SyncManager.AddActionMessage(context, message);
                    }
                    break;
                case SqlTypeConvert.ConvertType.ImplicitTruncate:
                    {
                        var message = new Message(Messages.Synchronizer.ColumnTruncate);
                        message.Add(CommonMsgArguments.Obj, column.Target.GetSearchLevels());
                        SyncManager.AddActionMessage(context, message);
                    }
                    break;
            }
        }

        /// <summary>
        /// Generates Rename actions for all constraint to keep constraint names unique
        /// </summary>
        private IEnumerable<int> GenerateActionsRenameAllConstaraints(SyncContext context, ISyncPairObject syncObject)
        {
            // Targets are collected first and the renames are generated in a second pass. The
            // method is an iterator, so none of this runs until it is enumerated.
            List<int> actions = new List<int>();
            List<ISyncPairObject> constraintsToRename = new List<ISyncPairObject>();
            foreach (ISyncPairObject item in syncObject.GetChildren(
                ObjTypes.Key,
                ObjTypes.Check, 
                ObjTypes.DefaultDRI))
            {
                // Source-only constraints have nothing to rename, and constraints already marked
                // dropped are skipped.
                if (item.Status == CompareStatuses.Source || 
                    context.IsDropped(item.Target.GetSearchLevels()))
                {
                    continue;
                }

                switch (item.Status)
	            {
		            // A target-only constraint is renamed unless it is system-named or a FileTable
		            // constraint.
		            case CompareStatuses.Target:
                        if (IsSystemNamed(item.Target))
                        {
                            continue;
                        }

                        if (IsFileTableConstraint(item.Target))
                        {
                            continue;
                        }

                        break;
                    case CompareStatuses.Equal:
                    case CompareStatuses.NotEqual:

                    // && binds before ||, so a constraint on both sides is skipped when both sides
                    // are system-named, or when the target is a FileTable constraint. A user-given
                    // name on either side leads to a rename.
                    if (IsSystemNamed(item.Target) && IsSystemNamed(item.Source) ||
                        IsFileTableConstraint(item.Target))
                        {
                            continue;
                        }
                        break;
                }

                constraintsToRename.Add(item);
            }

            if (constraintsToRename.Count == 0)
            {
                yield break;
            }

            foreach (ISyncPairObject _child in constraintsToRename)
            {
                // Each constraint gets its own fresh tmp_ name.
                string tempRenameName = "tmp_" + Guid.NewGuid().ToString("N");

                actions.AddRange(SyncManager.GenerateActionsRename(
                                    context, _child.Target, _child.Target.Name, tempRenameName));
            }

            foreach (int _id in actions)
            {
                yield return _id;
            }
        }

        /// <summary>
        /// A missing or null IsFileTableConstraint counts as false.
        /// </summary>
        private static bool IsFileTableConstraint(IModelObject constraint)
        {
            IPropertyValue<bool> bFileTableConstraint;
            return 
                constraint.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsFileTableConstraint, out bFileTableConstraint) && 
                bFileTableConstraint.Value;
        }

        /// <summary>
        /// A missing or null IsSystemNamed counts as false.
        /// </summary>
        private static bool IsSystemNamed(IModelObject constraint)
        {
            IPropertyValue<bool> bIsSystemNamed;
            return constraint.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsSystemNamed, out bIsSystemNamed) &&
                   bIsSystemNamed.Value;
        }

        /// <summary>
        /// Drops existing children whose type carries every bit of filterTypeIndex. As an iterator
        /// it checks IsDropped only when enumerated. In the recreate path AddRange enumerates each
        /// call before the next one starts, so later calls see any drop state recorded by earlier
        /// ones.
        /// </summary>
        private static IEnumerable<int> GenerateDropActionsForChildren(
            SyncContext context, ISyncPairObject syncObject, int filterTypeIndex)
        {
            // GetChildren receives only the type part of the filter (filterTypeIndex &
            // ObjType.Masks.Type). The bit test below then keeps only children that carry the full
            // filter.
            foreach (ISyncPairObject _child in syncObject.GetChildren(filterTypeIndex & ObjType.Masks.Type))
            {
                // Source-only children have no target to drop.
                if (_child.Status == CompareStatuses.Source ||
                    (_child.Type.Index & filterTypeIndex) != filterTypeIndex)
                {
                    continue;
                }
                if (context.IsDropped(_child.Target.GetSearchLevels()))
                {
                    continue;
                }

                foreach (int _id in SyncManager.GenerateActionsDrop(context, _child.Target))
                    yield return _id;
            }
        }
    }
}
