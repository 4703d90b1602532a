using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.CommonOptions.Diagnostics;
using Quest.Schema.Common.Interfaces.CommonOptions.Model;
using Quest.Schema.Common.Interfaces.CommonOptions.Options;
using Quest.Schema.Common.Interfaces.CommonOptions.Parsers;
using Quest.Schema.Common.Interfaces.CommonOptions.ScriptGeneration;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.Common.Interfaces.Model.Objects;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Interfaces.Types;
using Quest.Schema.MSSQL.ActionConverter;
using Quest.Schema.MSSQL.Actions;
using Quest.Schema.MSSQL.Actions.Models;
using Quest.Schema.MSSQL.Compare;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.CommonOptions;
using Quest.Schema.MSSQL.Sync.Workers.Sync;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Shared.Processing;
using SyncOptions = Quest.Schema.Common.Interfaces.CommonOptions.Model.Sync;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
	public partial class Sync
	{
		/// <summary>
		/// One collection per Steps value. The constructor fills every key, so lookups such as
		/// m_arrSteps[Steps.Permissions] never miss.
		/// </summary>
		private readonly Dictionary<SyncLegacy.Steps, SyncObjectCollection> m_arrSteps;
		private readonly Dictionary<StepsForTreeNode, SyncStepCollection<CommonObjectWithDepend>> m_arrStepsForTreeNode;
		private readonly ISyncPairModel m_model;
		private readonly SyncContext m_context;
		private SyncObjectCollection m_lstUpdateUDFsInRightSequence;
		private SyncObjectCollection m_lstUpdateSPsInRightSequence;
		private SyncObjectCollection m_lstUpdateAsmbsInRightSequence;
		private SyncObjectCollection m_lstDropRolesInRightSequence;
		private SyncObjectCollection m_lstDropAuthorizationRightSequence;
		
		public Sync(ActionManager actionManager, ISyncPairModel model, OptionsStorage options) : this(new SyncContext(model, actionManager, null, options))
		{
		}

		/// <summary>
		/// Holds each object's first status before SetCompareStatus changes it. Only the first
		/// write per key is kept, so RestoreCompareStatuses returns the true original even after
		/// several changes.
		/// </summary>
		private readonly Dictionary<SearchLevels<string>, CompareStatuses> m_savedStatuses = new Dictionary<SearchLevels<string>, CompareStatuses>();

		/// <summary>
		/// All the step collections are created here, one per enum value, so later code can index
		/// them without checking whether the key exists.
		/// </summary>
		public Sync(SyncContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			m_context = context;
			m_model = m_context.Model;
			m_arrSteps = new Dictionary<SyncLegacy.Steps, SyncObjectCollection>();
			foreach (SyncLegacy.Steps step in Enum.GetValues(typeof(SyncLegacy.Steps)))
			{
				m_arrSteps.Add(step, new SyncObjectCollection(m_model));
			}
			m_arrStepsForTreeNode = new Dictionary<StepsForTreeNode, SyncStepCollection<CommonObjectWithDepend>>();
			foreach (StepsForTreeNode stepsForTreeNode in Enum.GetValues(typeof(StepsForTreeNode)))
			{
				m_arrStepsForTreeNode.Add(stepsForTreeNode, new SyncStepCollection<CommonObjectWithDepend>());
			}
		}

		/// <summary>
		/// The order matters. Selected objects are collected first, then dependents or only
		/// children and bindings (depending on IncludeDependentObjects), then preparation, then
		/// script generation. The abort flag is checked between phases so a cancel stops before the
		/// next phase starts. EndProcess is not called after an abort.
		/// </summary>
		public void Process(SelectedObjectCollection selectedObjects, ICallBack callback)
		{
			// InitCallBack takes the callback by ref, so a null callback can be replaced before
			// the ICanceling casts below.
			CallBack.InitCallBack(ref callback);
			FillCollection(selectedObjects);

			if (((ICanceling)callback).IsAborted) return;

			if (m_context.Options.Get<bool>(SyncOptions.IncludeDependentObjects))
			{
				FillDepends(callback);
			}
			else
			{
				FillChildsAndBinds(callback);
			}
			if (((ICanceling)callback).IsAborted) return;

			PrepareToSync();

			if (((ICanceling)callback).IsAborted) return;

			GenerateScript(callback);
			if (((ICanceling)callback).IsAborted) return;
			callback.EndProcess();
		}
		
		/// <summary>
		/// Runs only the collection phases and returns the resulting objects as a selection,
		/// without generating a script. Returns null if the operation was aborted.
		/// </summary>
		public SelectedObjectCollection ProcessObjects(SelectedObjectCollection selectedObjects, ICallBack callback)
		{
			CallBack.InitCallBack(ref callback);
			FillCollection(selectedObjects);
			if (m_context.Options.Get<bool>(SyncOptions.IncludeDependentObjects))
			{
				FillDepends(callback);
			}
			else
			{
				FillChildsAndBinds(callback);
			}
			if (((ICanceling)callback).IsAborted) return null;
			SelectedObjectCollection resultCollection = new SelectedObjectCollection();
			
			foreach (KeyValuePair<SyncLegacy.Steps, SyncObjectCollection> keyValuePair in m_arrSteps)
			{
				var currentStep = keyValuePair.Key;
				// These steps hold objects that were added as side effects of the chosen objects,
				// such as foreign keys, triggers, recreated tables, statistics, owners and
				// authorization objects. They are left out so the returned selection holds only
				// the objects gathered for selection.
				switch (currentStep)
				{
						case Steps.FKeys:
						case Steps.Triggers:
						case Steps.TablesRecreate:
						case Steps.Statistics:
						case Steps.Owners:
						case Steps.AuthorizationObjects:
							continue;
				}
				foreach (SyncObject so in keyValuePair.Value)
				{
					resultCollection.Add(new SelectedObject(so.GetSearchLevels(), so.SelectType));
				}
			}
			if (((ICanceling)callback).IsAborted) return null;
			return resultCollection;
		}

		/// <summary>
		/// Changes the status on the pair and on its matching sync entry, if there is one, so both
		/// agree. The status seen before the first change is saved once per search levels key.
		/// </summary>
		private void SetCompareStatus(ISyncPairObject obj, CompareStatuses status)
		{
			SearchLevels<string> uniqueIndex = obj.GetSearchLevels();
			if (!m_savedStatuses.ContainsKey(uniqueIndex))
			{
				m_savedStatuses.Add(uniqueIndex, obj.Status);
			}
			obj.SetStatus(status);
			SyncObject syncObject = FindInSync(uniqueIndex);
			if (!ReferenceEquals(syncObject, null))
			{
				syncObject.Status = status;
			}
		}

		/// <summary>
		/// Puts back the statuses saved by SetCompareStatus. Each saved key is expected to resolve
		/// through FindObject, because the result is used without a null check.
		/// </summary>
		private void RestoreCompareStatuses()
		{
			ISyncPairObject obj;
			foreach (KeyValuePair<SearchLevels<string>, CompareStatuses> savedStatuse in m_savedStatuses)
			{
				obj = SyncHelper.FindObject(m_model, savedStatuse.Key);
				obj.SetStatus(savedStatuse.Value);
			}
		}
		
		/// <summary>
		/// Lazily yields the action ids needed before a column can be changed. The passes run in
		/// this order: dependents matching the first mask (handled recursively, deepest first),
		/// then indexes and keys that use the column, then two further dependent masks, and finally
		/// default and rule unbindings. Each object that is dropped and existed before is marked
		/// Identical, so later steps do not drop or create it again. Because this is an iterator,
		/// nothing runs until it is enumerated.
		/// </summary>
		private IEnumerable<int> UnbindColumnDepends(IModelObject column)
		{
			IModelObject _table = column.Parent;
			var _columnPair = SyncHelper.FindObject(m_model, column.GetSearchLevels());

			foreach (Depend columnDepend in SyncHelper.GetDependsUnderSafe(column))
			{
				IModelObject columnDependObject = m_model.Target.GetObjectByLink(columnDepend.Link.LinkId);
				if (BitWorker.ContainsBitMask(columnDependObject.TypeIndex, 8912901))
				{
					ISyncPairObject columnDependPair = SyncHelper.FindObject(m_model, columnDependObject.GetSearchLevels());
					if (columnDependPair.Status != CompareStatuses.Identical)
					{
						// Recursion drops the dependent's own dependents before the dependent
						// itself.
						foreach (int id in UnbindColumnDepends(columnDependObject))
						{
							yield return id;
						}

						if (!m_context.IsDropped(columnDependObject.GetSearchLevels()))
						{
							foreach (int id in SyncManager.GenerateActionsDrop(m_context, columnDependObject))
							{
								yield return id;
							}

							// Added objects keep their status, so they are still created later.
							if (columnDependPair.Status != CompareStatuses.Added)
							{
								SetCompareStatus(columnDependPair, CompareStatuses.Identical);
							}
						}
					}
				}
			}

			foreach (IModelObject index in _table.GetChildren(12582912))
			{
				var indexPair = SyncHelper.FindObject(m_model, index.GetSearchLevels());
				if (indexPair.Status != CompareStatuses.Identical)
				{
					bool needToDrop = false;
					// An index is dropped if the column appears either among its key columns or
					// among its included columns.
					if (index.Properties.Contains(ObjProperty.Infos.IndexedColumns))
					{
						foreach (IndexColumn indexColumn in index.Properties.GetProperty<List<IndexColumn>>(ObjProperty.Infos.IndexedColumns).Value)
						{
							DirectLink link = indexColumn.Column.Link;
							if (link.LinkId == column.Link)
							{
								needToDrop = true;
								break;
							}
						}
					}

					if (index.Properties.Contains(ObjProperty.Infos.IncludedColumns))
					{
						foreach (SearchLevels includedColumn in index.Properties.GetProperty<List<SearchLevels>>(ObjProperty.Infos.IncludedColumns).Value)
						{
							var link = includedColumn.Link;
							if (link.LinkId == column.Link)
							{
								needToDrop = true;
								break;
							}
						}
					}

					if (needToDrop)
					{
						IModelObject _objectToDrop;
						// For these index kinds the object to drop is the referenced key, not the
						// index itself.
						if (BitWorker.ContainsBitMask(index.TypeIndex, 6, 9))
						{
							_objectToDrop = SyncHelper.GetRefObjectIfExists(index, ObjProperty.Infos.DependedKey);
						}
						else
						{
							_objectToDrop = index;
						}

						ISyncPairObject objectToDropPair = SyncHelper.FindObject(m_model, _objectToDrop.GetSearchLevels());
						if (objectToDropPair.Status != CompareStatuses.Identical && !m_context.IsDropped(_objectToDrop.GetSearchLevels()))
						{
							// For these index kinds, the secondary indexes that point to the index
							// are dropped before the index itself.
							if (BitWorker.ContainsBitMask(index.TypeIndex, 10))
							{
								foreach (int id in UnbindXmlSecondaryIndexes(index))
								{
									yield return id;
								}
							}

							foreach (int id in SyncManager.GenerateActionsDrop(m_context, _objectToDrop))
							{
								yield return id;
							}

							if (objectToDropPair.Status != CompareStatuses.Added)
							{
								SetCompareStatus(objectToDropPair, CompareStatuses.Identical);
							}
						}
					}
				}
			}
			foreach (Depend depend in SyncHelper.GetDependsUnderSafe(column))
			{
				IModelObject dependObject = m_model.Target.GetObjectByLink(depend.Link.LinkId);
				if (BitWorker.ContainsBitMask(dependObject.TypeIndex, 8650752))
				{
					var dependPair = SyncHelper.FindObject(m_model, dependObject.GetSearchLevels());
					if (dependPair.Status != CompareStatuses.Identical && !m_context.IsDropped(dependObject.GetSearchLevels()))
					{
						foreach (int id in SyncManager.GenerateActionsDrop(m_context, dependObject))
						{
							yield return id;
						}

						if (dependPair.Status != CompareStatuses.Added)
						{
							SetCompareStatus(dependPair, CompareStatuses.Identical);
						}
					}
				}
			}
			foreach (Depend depend in SyncHelper.GetDependsUnderSafe(column))
			{
				IModelObject dependObject = m_model.Target.GetObjectByLink(depend.Link.LinkId);
				if (BitWorker.ContainsBitMask(dependObject.TypeIndex, 50331648))
				{
					var dependPair = SyncHelper.FindObject(m_model, dependObject.GetSearchLevels());
					if (dependPair.Status != CompareStatuses.Identical && !m_context.IsDropped(dependObject.GetSearchLevels()))
					{
						foreach (int id in SyncManager.GenerateActionsDrop(m_context, dependObject))
						{
							yield return id;
						}

						if (dependPair.Status != CompareStatuses.Added)
						{
							SetCompareStatus(dependPair, CompareStatuses.Identical);
						}
					}
				}
			}

			// Column bindings come last, after everything that depends on the column has been
			// dropped. A default is unbound only if the bound object has a Default reference. A
			// Dropped column is turned into Recreated so it is rebuilt instead of being dropped.
			foreach (Depend depend in SyncHelper.GetDependsAboveSafe(column))
			{
				IModelObject dependObject = m_model.Target.GetObjectByLink(depend.Link.LinkId);
				if (BitWorker.ContainsBitMask(dependObject.TypeIndex, 4259840) && m_context.GetReference(dependObject, ObjProperty.Infos.Default) != null)
				{
					foreach (int id in SyncManager.GenerateActionsUnbind(m_context, column, dependObject))
					{
						yield return id;
					}

					if (_columnPair.Status == CompareStatuses.Dropped)
					{
						SetCompareStatus(_columnPair, CompareStatuses.Recreated);
					}
				}
			}

			foreach (Depend depend in SyncHelper.GetDependsAboveSafe(column))
			{
				IModelObject dependObject = m_model.Target.GetObjectByLink(depend.Link.LinkId);

				if (BitWorker.ContainsBitMask(dependObject.TypeIndex, 4718592) && m_context.GetReference(dependObject, ObjProperty.Infos.Rule) != null)
				{
					foreach (int id in SyncManager.GenerateActionsUnbind(m_context, column, dependObject))
					{
						yield return id;
					}

					if (_columnPair.Status == CompareStatuses.Dropped)
					{
						SetCompareStatus(_columnPair, CompareStatuses.Recreated);
					}
				}
			}
		}

		/// <summary>
		/// Drops every child index on the same table whose PrimaryXmlIndex reference matches the
		/// given index. The reference is assumed to be non-null.
		/// </summary>
		private IEnumerable<int> UnbindXmlSecondaryIndexes(IModelObject index)
		{
			IModelObject table = index.Parent;
			foreach (IModelObject childIndex in table.GetChildren(12582924))
			{
				IModelObject childPrimaryIndex = SyncHelper.GetRefObjectIfExists(childIndex, ObjProperty.Infos.PrimaryXmlIndex);
				if (!index.GetSearchLevels().Equals(childPrimaryIndex.GetSearchLevels()))
				{
					continue;
				}
				var childIndexPair = SyncHelper.FindObject(m_model, childIndex.GetSearchLevels());
				if (childIndexPair.Status != CompareStatuses.Identical && !m_context.IsDropped(childIndex.GetSearchLevels()))
				{
					foreach (int id in SyncManager.GenerateActionsDrop(m_context, childIndex))
					{
						yield return id;
					}
					if (childIndexPair.Status != CompareStatuses.Added)
					{
						SetCompareStatus(childIndexPair, CompareStatuses.Identical);
					}
				}
			}
		}

		/// <summary>
		/// Walks the grant nodes on the target. Pairs that are Dropped, or whose permission holder
		/// is Added, are skipped. A holder that is Dropped or Recreated is created first. For a
		/// Dropped holder the rename, parent-rename or recreate state is carried over and the walk
		/// continues. A Recreated holder ends the whole enumeration through break. Any other holder
		/// goes to the alter path.
		/// </summary>
		private IEnumerable<int> SynchronizeGrants()
		{
			foreach (IModelObject object2Sync in m_context.Model.Target.GetLocalRoot().GetChildren((int)PairTreeNode.SchemaGrants, (int)PairTreeNode.NativeClrAssemblyGrants, (int)PairTreeNode.RemoteServiceBindings))
			{
				ISyncPairObject objPair = SyncHelper.FindObject(m_context.Model, object2Sync.GetSearchLevels());
				if (objPair.Status == CompareStatuses.Dropped)
				{
					continue;
				}
				var searchLevels = object2Sync.GetPermissionHolder();
				ISyncPairObject permissionHolder = SyncHelper.FindObject(m_context.Model, searchLevels);
				CompareStatuses permissionHolderComparisonResult = permissionHolder.Status;
				if (permissionHolderComparisonResult == CompareStatuses.Added)
				{
					continue;
				}
				ObjectSyncState state = m_context.GetState(permissionHolder.Target);
				if ((permissionHolderComparisonResult == CompareStatuses.Dropped) || (permissionHolderComparisonResult == CompareStatuses.Recreated))
				{
					if (IsRecreated(state))
					{
						// The recreate state is cleared before creation so GenerateActionsCreate
						// treats the holder as a plain create.
						m_context.ClearState(permissionHolder.Target);
					}
					foreach (int id in SyncManager.GenerateActionsCreate(m_context, permissionHolder.Target))
					{
						yield return id;
					}
					if (permissionHolderComparisonResult != CompareStatuses.Recreated)
					{
						SetCompareStatus(permissionHolder, CompareStatuses.Identical);
						if (IsRenamed(state))
						{
							object newKey = state.GetSpecificity();
							m_context.AddState(permissionHolder.Target, ObjectSyncState.Renamed, newKey);
						}
						else if (IsParentRenamed(state))
						{
							SearchLevels searchLevels3 = permissionHolder.Target.GetSearchLevels();
							object newKey = state.GetSpecificity();
							m_context.AddState(object2Sync, ObjectSyncState.Parent, searchLevels3);
							m_context.AddState(object2Sync, ObjectSyncState.ParentRenamed, newKey);
						}
						if (IsRecreated(state))
						{
							m_context.ClearState(permissionHolder.Target);
							m_context.AddState(object2Sync, ObjectSyncState.Parent, m_context.Model.Source.GetObjectByLink(searchLevels.LinkId).GetSearchLevels());
						}
						continue;
					}
					break;
				}
				foreach (int id in SynchronizeGrantsAlter(objPair))
				{
					yield return id;
				}
			}

		}

		private bool HasPermissions(int type)
		{
			ITreeMainType treeMainType;
			return m_context.Model.Target.TryGetTreeMainType(type, out treeMainType)
			       && treeMainType.TreeGroups.Contains(ObjTreeGroups.PermissionHolders);
		}

		/// <summary>
		/// Ignores the Recreated and Parent flags. Returns true only when exactly one of Dropped,
		/// Renamed or ParentRenamed remains.
		/// </summary>
		private static bool IsDropped(ObjectSyncState state)
		{
			switch (state & ~ObjectSyncState.Recreated & ~ObjectSyncState.Parent)
			{
				case ObjectSyncState.Dropped:
				case ObjectSyncState.Renamed:
				case ObjectSyncState.ParentRenamed:
					return true;
			}
			return false;
		}

		/// <summary>
		/// True only when Created is combined with a drop or rename flag, after the Recreated and
		/// Parent flags are masked off, for example Created|Dropped.
		/// </summary>
		private static bool IsRecreated(ObjectSyncState state)
		{
			switch (state & ~ObjectSyncState.Recreated & ~ObjectSyncState.Parent)
				{
				case ObjectSyncState.Created | ObjectSyncState.Dropped:
				case ObjectSyncState.Created | ObjectSyncState.Renamed:
				case ObjectSyncState.Created | ObjectSyncState.Dropped | ObjectSyncState.Renamed:
				case ObjectSyncState.Created | ObjectSyncState.ParentRenamed:
				case ObjectSyncState.Created | ObjectSyncState.Dropped | ObjectSyncState.ParentRenamed:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Creates default permissions from the source tree. Permissions are skipped when their
		/// grantor, or the grantor's parent, is dropped or renamed. When the source and target
		/// holders have the same status, the sync entry is marked Identical and added to the
		/// Permissions step if the filter allows it. A null filter result counts as a pass.
		/// </summary>
		private IEnumerable<int> SynchronizeGrantsCreate(IModelObject syncObject)
		{
			PermissionTree permissions;
			if (m_context.Model.Source.TryGetObjectByLink(syncObject.Link.LinkId, out permissions))
			{
				IModelObject permissionHolder = m_context.Model.Target.GetObjectBySearchLevels(syncObject.GetPermissionHolder());
				foreach (Permission permission in permissions.Permissions)
				{
					Grantor grantor = permission.GetGrantor(m_context.Model);
					ISyncPairObject grantorPair = SyncHelper.FindObject(m_context.Model, grantor.GetSearchLevels());
					if (grantorPair.Status != CompareStatuses.Dropped)
					{
						var searchLevels1 = grantor.GetSearchLevels();
						ObjectSyncState grantorState = m_context.GetState(grantorPair.Target);
						if (!IsDropped(grantorState))
						{
							if (IsRecreated(grantorState))
							{
								m_context.ClearState(grantorPair.Target);
							}
							var searchLevels = grantor.Parent.GetSearchLevels();
							ObjectSyncState parentState = m_context.GetState(m_context.Model.Target.GetObjectBySearchLevels(searchLevels));
							if (!IsDropped(parentState))
							{
								foreach (int id in SyncManager.GenerateActionsCreateDefaultPermission(m_context, permissionHolder, permission))
								{
									yield return id;
								}
								var searchLevels2 = permissions.Parent.GetSearchLevels();
								ISyncPairObject srcPermissionHolder = SyncHelper.FindObject(m_context.Model, permissions.GetPermissionHolder());
								if (srcPermissionHolder.Status == permissionHolder.Status)
								{
									SyncObject defPermission = SyncHelper.FindInSync(m_context.Model, searchLevels1, searchLevels2);
									defPermission.Status = CompareStatuses.Identical;
									Steps step = Steps.Permissions;
									Steps obj = step;
									IModelObject model = permission;
									SyncLegacy.Steps syncLegacy;
									bool? passesFilter = this.Filter(obj, model, out syncLegacy);
									if (passesFilter.GetValueOrDefault(true))
									{
										step = Steps.Permissions;
										SyncObjectCollection index = m_arrSteps[step];
										searchLevels1 = defPermission.GetSearchLevels(m_context.Model);
										var legacy = index.Add(searchLevels1, SelectTypes.Exact, false);
									}
								}
							}
						}
					}
				}
				// A non-empty permission tree is also queued under DependedClrSignatures, with the
				// last Add argument set to true.
				if (permissions.Permissions.Count > 0)
				{
					SelectedObjectCollection selectObject = new SelectedObjectCollection();
					selectObject.Add(permissions.GetSearchLevels(), SelectTypes.OnlyObject);
					SyncObjectCollection values = m_arrSteps[Steps.DependedClrSignatures];
					foreach (SelectedObject th in selectObject)
					{
						values.Add(th.SearchLevels, th.Type, true);
					}
				}
			}
		}

		/// <summary>
		/// Matches source permissions to target permissions. The processed set of ordinals lets
		/// GetPermission skip target entries that were already paired, so duplicates pair
		/// one-to-one. A differing data source or permission set sends the work through the AlterEx
		/// path. An Added grantor whose SQL is not needed is removed from the target tree.
		/// </summary>
		private IEnumerable<int> SynchronizeGrantsAlter(ISyncPairObject syncPair)
		{
			IModelObject permissionHolder = syncPair.Target;
			PermissionTree permissions;
			if (!m_context.Model.Source.TryGetObjectByLink(permissionHolder.Link.LinkId, out permissions))
			{
				throw new QException("SynchronizeGrantsAlter", "Object '{0}' was not found.", new object[] { permissionHolder.GetSearchLevels() });
			}
			PermissionTree sourcePermissions = m_context.Model.Source.GetObjectByLink(permissions.Link.LinkId) as PermissionTree;
			if (null == sourcePermissions)
			{
				foreach (int id in SynchronizeGrantsCreate(permissions))
				{
					yield return id;
				}
			}
			else
			{
				ISet<int> processed = new HashSet<int>();
				foreach (Permission sourcePermission in sourcePermissions.Permissions)
				{
					Permission targetPermission = permissions.GetPermission(processed, sourcePermission.Link);
					if (targetPermission != null)
					{
						Grantor sourcePermissionRole = (m_context.Model.Source.GetObjectByLink(sourcePermission.Parent.Link.LinkId) as Grantor);
						Grantor targetPermissionRole = (m_context.Model.Target.GetObjectByLink(targetPermission.Parent.Link.LinkId) as Grantor);
						ObjectStates checkWith = SyncHelper.GetStates(sourcePermissionRole, targetPermissionRole);
						if (!checkWith.GetType(ObjectState.Status).MarkMatch(CompareStatuses.Added, CompareStatuses.Recreated))
						{
							continue;
						}
						// Null means the status is Recreated, which always generates SQL. Only
						// Added asks IsSqlGeneratingNeeded.
						bool? generateSql = (checkWith.GetType(ObjectState.Status) != CompareStatuses.Added) ? null : new bool?(SyncHelper.IsSqlGeneratingNeeded(m_context.Model, sourcePermissionRole));
						if (checkWith.Diff(ObjectState.DatasourceType, ObjectState.StatePermissions))
						{
							foreach (int id in SynchronizeGrantAlterEx(syncPair))
							{
								yield return id;
							}
						}
						else if (false != generateSql)
						{
							foreach (Data.Model.Permissions.ObjectPermission objectPermission in sourcePermission.Permissions)
							{
								if (objectPermission.IsNewState())
								{
									ObjectGrantMatrix state = checkWith.GetObject<ObjectGrantMatrix>(ObjectState.StatePermissions,
									                                                                 ObjectComponents.Grantee);
									foreach (int id in SyncManager.GenerateActionsGrant(m_context, targetPermission.Target,
									                                                    (from g in state.GetGrants()
									                                                     where objectPermission.Filter(g, false)
									                                                     select g), (from g in state.GetDenies()
									                                                                 where objectPermission.Filter(g, false)
									                                                                 select g)))
									{
										yield return id;
									}
								}
							}
						}
						else
						{
							permissions.RemovePermission(targetPermission);
						}
						processed.Add(sourcePermission.Ordinal);
					}
				}
			}
		}

		/// <summary>
		/// Queues the source holder's parent under Permissions, then runs the grant pass again.
		/// </summary>
		private IEnumerable<int> SynchronizeGrantAlterEx(ISyncPairObject permissionHolder)
		{
			PermissionTree permissions = m_context.Model.Target.GetObjectByLink(permissionHolder.Target.Link.LinkId) as PermissionTree;
			if (null == permissions)
			{
				throw new QException("SynchronizeGrantAlterEx", "Object '{0}' was not found.", new object[] { permissionHolder.Target.GetSearchLevels() });
			}
			var searchLevels = permissions.GetPermissionHolder();
			IModelObject object4Sync = m_context.Model.Source.GetObjectBySearchLevels(searchLevels).Parent;
			Steps step = Steps.Permissions;
			Steps obj = step;
			IModelObject target = object4Sync;
			SyncLegacy.Steps syncLegacy;
			bool? passesFilter = this.Filter(obj, target, out syncLegacy);
			if (passesFilter.GetValueOrDefault(true))
			{
				step = Steps.Permissions;
				SyncObjectCollection index = m_arrSteps[step];
				searchLevels = object4Sync.GetSearchLevels();
				var searchLevels1 = index.Add(searchLevels, SelectTypes.OnlyObject, false);
			}
			foreach (int id in SynchronizeGrants())
			{
				yield return id;
			}
		}

		/// <summary>
		/// The first pass creates or alters extended properties for entries that are not Identical.
		/// Entries with permission-holder types are handled only when the source has ErrorMode set.
		/// The second pass records those ErrorMode names. Other target objects are dropped only
		/// when at least one ErrorMode property was found and the search returns 0.
		/// </summary>
		private IEnumerable<int> SynchronizeExtendedProperties()
		{
			IModelObject object4Sync;
			IModelObject object2Sync = m_context.Model.Target.GetLocalRoot().GetChild((int)PairTreeNode.ExtendedProperties);
			IModelObject object2Sync1 = m_context.Model.Source.GetLocalRoot().GetChild((int)PairTreeNode.ExtendedProperties);
			List<string> lProps = new List<string>();
			if (object2Sync != null && object2Sync1 != null)
			{
				foreach (SyncObject Sync in this.SyncCollection)
				{
					if (Sync.Status == CompareStatuses.Identical)
					{
						continue;
					}
					ExtendedPropertyBase ExtProp = m_context.Model.Target.GetObjectBySearchLevels(Sync.GetSearchLevels()) as ExtendedPropertyBase;
					if (ExtProp != null && HasPermissions(ExtProp.TypeIndex))
					{
						ExtProp = (m_context.Model.Source.GetObjectBySearchLevels(Sync.GetSearchLevels()) as ExtendedPropertyBase);
						if (ExtProp != null)
						{
							bool errorMode = false;
							if (ExtProp.Properties.Contains(ObjProperty.Infos.ErrorMode))
							{
								errorMode = ExtProp.Properties.GetProperty<bool>(ObjProperty.Infos.ErrorMode).Value;
							}
							if (!errorMode)
							{
								continue;
							}
						}
						else
						{
							continue;
						}
					}
					if (Sync.Status != CompareStatuses.Dropped)
					{
						ISyncPairObject syncPair = SyncHelper.FindObject(m_model, Sync.GetSearchLevels());
						CompareStatuses compareResult = syncPair.Status;
						if (compareResult == CompareStatuses.Dropped)
						{
							continue;
						}
						ObjectSyncState state = m_context.GetState(syncPair.Target);
						if ((compareResult == CompareStatuses.Recreated) || ((compareResult == CompareStatuses.Added) && IsRecreated(state)))
						{
							if (IsRecreated(state))
							{
								m_context.ClearState(syncPair.Target);
								
							}
							bool errorMode = false;
							if (ExtProp != null)
							{
								errorMode = ExtProp.Properties.Contains(ObjProperty.Infos.ErrorMode) && ExtProp.Properties.GetProperty<bool>(ObjProperty.Infos.ErrorMode).Value;
							}
							// In ErrorMode the creates are placed between commit steps, so they
							// are committed apart from the steps around them.
							if (errorMode)
							{
								yield return GetCommitStep();
							}
							foreach (int id in SyncManager.GenerateActionsCreate(m_context, syncPair.Target))
							{
								yield return id;
							}
							if (errorMode)
							{
								yield return GetCommitStep();
							}
							if (compareResult != CompareStatuses.Recreated)
							{
								SetCompareStatus(syncPair, CompareStatuses.Identical);
								if (IsRenamed(state))
								{
									object newKey = state.GetSpecificity();
									m_context.AddState(syncPair.Target, ObjectSyncState.Renamed, newKey);
								}
								else if (IsParentRenamed(state))
								{
									SearchLevels parent = syncPair.Target.GetSearchLevels();
									object newKey = state.GetSpecificity();
									m_context.AddState(object2Sync, ObjectSyncState.Parent, parent);
									m_context.AddState(object2Sync, ObjectSyncState.ParentRenamed, newKey);
								}
								if (IsRecreated(state))
								{
									m_context.ClearState(syncPair.Target);
									m_context.AddState(Sync, ObjectSyncState.Parent, m_context.Model.Source.GetObjectByLink(syncPair.Target.Parent.Link.LinkId).GetSearchLevels());
								}
							}
						}
						else
						{
							foreach (int id in SynchronizeExtendedPropertiesAlter(syncPair))
							{
								yield return id;
							}
						}
					}
				}
				using (IEnumerator<SyncObject> enumerator = SyncCollection.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						SyncObject Sync = enumerator.Current;
						if (Sync.Status != CompareStatuses.Identical)
						{
							ExtendedPropertyBase ExtProp = m_context.Model.Target.GetObjectBySearchLevels(Sync.GetSearchLevels()) as ExtendedPropertyBase;
							if (ExtProp != null && HasPermissions(ExtProp.TypeIndex))
							{
								ExtProp = (m_context.Model.Source.GetObjectBySearchLevels(Sync.GetSearchLevels()) as ExtendedPropertyBase);
								if (ExtProp != null)
								{
									bool errorMode = false;
									if (ExtProp.Properties.Contains(ObjProperty.Infos.ErrorMode))
									{
										errorMode = ExtProp.Properties.GetProperty<bool>(ObjProperty.Infos.ErrorMode).Value;
									}
									if (errorMode)
									{
										lProps.Add(ExtProp.Name.Name);
									}
								}
								else
								{
									continue;
								}
							}
							else
							{
								object4Sync = m_context.Model.Target.GetObjectBySearchLevels(Sync.GetSearchLevels());
								if (object4Sync != null && SearchHelper.Find(object4Sync, false) == 0 && lProps.Count > 0)
								{
									foreach (int id in SyncManager.GenerateActionsDrop(m_context, object4Sync))
									{
										yield return id;
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Added properties are gathered by name, except metadata ones, and created after the loop.
		/// When errorMode is set, those creates are placed between commit steps.
		/// </summary>
		private IEnumerable<int> SynchronizeExtendedPropertiesCreate(IModelObject syncObject, bool errorMode)
		{
			ExtendedPropertyBase qxp;
			IModelObject qs;
			List<string> lProps = new List<string>();
			ISyncPairObject ps;
			if (m_context.Model.Source.TryGetObjectByLink(syncObject.Link.LinkId, out qxp))
			{
				qs = m_context.Model.Target.GetObjectBySearchLevels(syncObject.GetPermissionHolder());
				foreach (KeyValuePair<string, ExtendedProperty> extendedProperty in qxp.ExtendedProperies)
				{
					KeyValuePair<string, ExtendedProperty> k = extendedProperty;
					ps = SyncHelper.FindObject(m_context.Model, k.Value.GetSearchLevels());
					if (ps.Status != CompareStatuses.Dropped)
					{
						if (ps.Status == CompareStatuses.Added)
						{
							IModelObject Target = m_context.Model.Target.GetObjectByLink(ps.Target.Link.LinkId);
							if (Target != null && !qxp.Name.PartEquals(2, "tb_meta_extprops") && !qxp.Name.PartEquals(1, "QMS") && !k.Value.IsQsysdbExtProp)
							{
								string propName = k.Value.Name.Name;
								lProps.Add(propName);
							}
							continue;
						}
						else
						{
							ObjectSyncState state = m_context.GetState(ps.Target);
							if (IsRecreated(state))
							{
								m_context.ClearState(ps.Target);
							}
							foreach (int id in SyncManager.GenerateActionsCreateDefaultExtendedProperty(m_context, qs, k.Value))
							{
								yield return id;
							}
							ISyncPairObject srcPropHolder = SyncHelper.FindObject(m_context.Model, qxp.GetPermissionHolder());
							if (srcPropHolder.Status == ps.Source.Parent.Status)
							{
								SyncObject defProp = SyncHelper.FindInSync(m_context.Model, k.Value.GetSearchLevels(), syncObject.GetSearchLevels());
								defProp.Status = CompareStatuses.Identical;
								Steps step = Steps.ExtendedProperties;
								Steps obj = step;
								IModelObject model = k.Value;
								SyncLegacy.Steps syncLegacy;
								bool? passesFilter = this.Filter(obj, model, out syncLegacy);
								if (passesFilter.GetValueOrDefault(true))
								{
									step = Steps.ExtendedProperties;
									SyncObjectCollection index = m_arrSteps[step];
									var searchLevels = defProp.GetSearchLevels(m_context.Model);
									var legacy = index.Add(searchLevels, SelectTypes.OnlyObject, false);
								}
							}
						}
					}
				}
				if (errorMode)
				{
					yield return GetCommitStep();
				}
				foreach (string propName in lProps)
				{
					IModelObject @object = new ExtendedPropertyMS(syncObject.Parent, propName);
					foreach (int id in SyncManager.GenerateActionsCreate(m_context, @object))
					{
						yield return id;
					}
					SyncObject defProp = SyncHelper.FindInSync(m_context.Model, @object.GetSearchLevels(), syncObject.GetSearchLevels());
					defProp.Status = CompareStatuses.Identical;
					Steps step = Steps.ExtendedProperties;
					Steps obj = step;
					IModelObject model = @object;
					SyncLegacy.Steps syncLegacy;
					bool? passesFilter = this.Filter(obj, model, out syncLegacy);
					if (passesFilter.GetValueOrDefault(true))
					{
						step = Steps.ExtendedProperties;
						SyncObjectCollection index = m_arrSteps[step];
						var searchLevels = defProp.GetSearchLevels(m_context.Model);
						var legacy = index.Add(searchLevels, SelectTypes.OnlyObject, false);
					}
				}
				if (errorMode)
				{
					yield return GetCommitStep();
				}
			}
		}

		/// <summary>
		/// Same matching scheme as SynchronizeGrantsAlter, but keyed by the hash of the property
		/// key. A collision between two different keys would mark an unrelated target entry as
		/// processed. When SQL is needed, a changed property is removed and then created again.
		/// </summary>
		private IEnumerable<int> SynchronizeExtendedPropertiesAlter(ISyncPairObject syncPair)
		{
			IModelObject permissionHolder = syncPair.Target;
			ExtendedPropertyBase xprop;
			if (!m_context.Model.Source.TryGetObjectByLink(permissionHolder.Link.LinkId, out xprop))
			{
				throw new QException("SynchronizeExtendedPropertiesAlter", "Object '{0}' was not found.", new object[] { permissionHolder.GetSearchLevels() });
			}
			ExtendedPropertyBase sourceExtProp = (m_context.Model.Source.GetObjectByLink(xprop.Link.LinkId) as ExtendedPropertyBase);
			if (null == sourceExtProp)
			{
				foreach (int id in SynchronizeExtendedPropertiesCreate(xprop, false))
				{
					yield return id;
				}
			}
			else
			{
				ISet<int> processed = new HashSet<int>();
				foreach (ExtendedProperty sourceExtendedProperty in sourceExtProp.ExtendedProperies.Values)
				{
					ExtendedProperty targetExtendedProperty = xprop.GetExtendedProperty(processed, sourceExtendedProperty.Link);
					if (targetExtendedProperty != null)
					{
						ObjectStates checkWith = SyncHelper.GetStates(sourceExtendedProperty, targetExtendedProperty);
						if (!checkWith.GetType(ObjectState.Status).MarkMatch(CompareStatuses.Added, CompareStatuses.Recreated))
						{
							continue;
						}
						bool? generateSql = (checkWith.GetType(ObjectState.Status) != CompareStatuses.Added) ? null : new bool?(SyncHelper.IsSqlGeneratingNeeded(m_context.Model, sourceExtendedProperty));
						if (checkWith.Diff(ObjectState.DatasourceType, ObjectState.Value))
						{
							foreach (int id in SynchonizeExtendedPropertyAlterEx(syncPair))
							{
								yield return id;
							}
						}
						else if (false != generateSql)
						{
							IModelObject owner = targetExtendedProperty.DataSource;
							foreach (int id in SyncManager.GenerateActionsRemoveExtendedProperty(m_context, targetExtendedProperty))
							{
								yield return id;
							}
							foreach (int id in SyncManager.GenerateActionsCreate(m_context, targetExtendedProperty))
							{
								yield return id;
							}
							// If creating the property moved it to another data source, the tree
							// is updated to match: it is removed from the old owner and added to
							// the new one.
							if (null != owner && null != targetExtendedProperty.DataSource && !ReferenceEquals(owner, targetExtendedProperty.DataSource))
							{
								owner.RemoveChild(targetExtendedProperty);
								targetExtendedProperty.DataSource.IncludeChild(targetExtendedProperty);
							}
						}
						else
						{
							xprop.RemoveExtendedProperty(targetExtendedProperty);
						}
						string key = sourceExtendedProperty.Key;
						processed.Add(key.GetHashCode());
					}
				}
			}
		}
		/// <summary>
		/// Queues the source holder with Exact selection, then runs the alter again.
		/// </summary>
		private IEnumerable<int> SynchonizeExtendedPropertyAlterEx(ISyncPairObject extendedProperty)
		{
			IModelObject srcExtPropHolder = m_context.Model.Source.GetObjectByLink(extendedProperty.Source.Link.LinkId).Parent;
			SearchLevels keySrc = srcExtPropHolder.GetSearchLevels();
			IModelObject dds = srcExtPropHolder;
			Steps step = Steps.ExtendedProperties;
			Steps obj = step;
			IModelObject model = dds;
			SyncLegacy.Steps syncLegacy;
			bool? passesFilter = this.Filter(obj, model, out syncLegacy);
			if (passesFilter.GetValueOrDefault(true))
			{
				step = Steps.ExtendedProperties;
				SyncObjectCollection index = m_arrSteps[step];
				keySrc = srcExtPropHolder.GetSearchLevels();
				var searchLevels = index.Add(keySrc, SelectTypes.Exact, true);
			}
			foreach (int id in SynchronizeExtendedPropertiesAlter(extendedProperty))
			{
				yield return id;
			}
		}
	}
}
