/*
 * Builds a legacy synchronization plan and turns it into ordered action ids. Process and
 * ProcessObjects first call FillCollection, then FillDepends or FillChildsAndBinds depending on
 * the IncludeDependentObjects option; Process then goes on to PrepareToSync and GenerateScript.
 * The per-step collections in m_arrSteps are the shared state that these phases fill and read. The
 * unbind iterators drop or unbind objects that stand in the way of a column change. As they go,
 * they change pair statuses through SetCompareStatus, which keeps each first-seen status in
 * m_savedStatuses so RestoreCompareStatuses can put it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Interfaces.Types;
using Quest.Schema.MSSQL.ActionConverter;
using Quest.Schema.MSSQL.Actions;
using Quest.Schema.MSSQL.Compare;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Shared.Processing;
using SyncOptions = Quest.Schema.Common.Interfaces.CommonOptions.Model.Sync;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
	public partial class Sync
	{
		/// <summary>
		/// Holds one collection for every Steps value, filled in the constructor, so indexing by
		/// any step never misses.
		/// </summary>
		private readonly Dictionary<SyncLegacy.Steps, SyncObjectCollection> m_arrSteps;
		/// <summary>
		/// Holds one collection per StepsForTreeNode value, created up front in the same way as
		/// m_arrSteps.
		/// </summary>
		private readonly Dictionary<StepsForTreeNode, SyncStepCollection<CommonObjectWithDepend>> m_arrStepsForTreeNode;
		private readonly ISyncPairModel m_model;
		private readonly SyncContext m_context;
		private SyncObjectCollection m_lstUpdateUDFsInRightSequence;
		private SyncObjectCollection m_lstUpdateSPsInRightSequence;
		private SyncObjectCollection m_lstUpdateAsmbsInRightSequence;
		private SyncObjectCollection m_lstDropRolesInRightSequence;
		private SyncObjectCollection m_lstDropAuthorizationRightSequence;

		private ISyncPairModel Model
		{
			get { return m_model; }
		}
		
		public Sync(ActionManager actionManager, ISyncPairModel model, OptionsStorage options) : this(new SyncContext(model, actionManager, null, options))
		{
		}

		/// <summary>
		/// Keeps the status each pair had before its first SetCompareStatus call, keyed by search
		/// levels; RestoreCompareStatuses reads it back.
		/// </summary>
		private Dictionary<SearchLevels<string>, CompareStatuses> m_savedStatuses = new Dictionary<SearchLevels<string>, CompareStatuses>();

		public Sync(SyncContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			m_context = context;
			m_model = m_context.Model;
			m_arrSteps = new Dictionary<SyncLegacy.Steps, SyncObjectCollection>();
			// Pre-creating every step's collection means the later phases can add to a step
			// without first checking that its key exists.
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

		public void Process(SelectedObjectCollection selectedObjects, ICallBack callback)
		{
			// The callback passed to the later phases is whatever InitCallBack leaves in the
			// variable, which may differ from the argument.
			CallBack.InitCallBack(ref callback);
			FillCollection(selectedObjects);

			// Abort is checked between phases. An aborted run returns early and never reaches
			// EndProcess.
			if (callback.IsAborted) return;

			// With the option on, dependents are gathered; with it off, only children and binds
			// are gathered.
			if (m_context.Options.Get<bool>(SyncOptions.IncludeDependentObjects))
			{
				FillDepends(callback);
			}
			else
			{
				FillChildsAndBinds(callback);
			}
			if (callback.IsAborted) return;

			PrepareToSync();

			if (callback.IsAborted) return;

			GenerateScript(callback);
			if (callback.IsAborted) return;
			callback.EndProcess();
		}
		
		public SelectedObjectCollection ProcessObjects(SelectedObjectCollection selectedObjects, ICallBack callback)
		{
			CallBack.InitCallBack(ref callback);
			FillCollection(selectedObjects);
			// Unlike Process, there is no abort check between FillCollection and the fill of
			// dependents.
			if (m_context.Options.Get<bool>(SyncOptions.IncludeDependentObjects))
			{
				FillDepends(callback);
			}
			else
			{
				FillChildsAndBinds(callback);
			}
			// An abort gives null rather than a partial collection.
			if (callback.IsAborted) return null;
			SelectedObjectCollection resultCollection = new SelectedObjectCollection();
			
			foreach (KeyValuePair<SyncLegacy.Steps, SyncObjectCollection> keyValuePair in m_arrSteps)
			{
				var currentStep = keyValuePair.Key;
				// These steps add nothing to the result; each object in every other step becomes a
				// SelectedObject built from its search levels and select type.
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
			if (callback.IsAborted) return null;
			return resultCollection;
		}

		private void SetCompareStatus(ISyncPairObject obj, CompareStatuses status)
		{
			SearchLevels<string> uniqueIndex = obj.GetSearchLevels();
			// Only the first original status is kept. For example, Equal set to
			// NotDefined_In_Source and later to Recreated still restores to Equal.
			if (!m_savedStatuses.ContainsKey(uniqueIndex))
			{
				m_savedStatuses.Add(uniqueIndex, obj.Status);
			}
			obj.SetStatus(status);
			// The matching SyncObject, if one exists, gets the new status too, so both views
			// agree.
			SyncObject syncObject = FindInSync(uniqueIndex);
			if (!ReferenceEquals(syncObject, null))
			{
				syncObject.Status = status;
			}
		}

		private void RestoreCompareStatuses()
		{
			ISyncPairObject obj;
			foreach (KeyValuePair<SearchLevels<string>, CompareStatuses> savedStatus in m_savedStatuses)
			{
				// Each saved key is looked up again in the model, and its pair gets back the
				// status saved before it was first changed.
				obj = SyncHelper.FindObject(m_model, savedStatus.Key);
				obj.SetStatus(savedStatus.Value);
			}
		}
		
		/// <summary>
		/// Lazily yields the action ids needed before a column can be changed. The passes run in
		/// this order: dependents matching the first mask (handled recursively, deepest first),
		/// then indexes and keys that use the column, then two further dependent masks, and finally
		/// default and rule unbindings. Each object that is dropped and exists in the source is
		/// marked NotDefined_In_Source, so later steps create it again and do not drop it twice.
		/// Because this is an iterator, nothing runs until it is enumerated.
		/// </summary>
		private IEnumerable<int> UnbindColumnDepends(IModelObject column)
		{
			// The indexes checked in the second pass are children of the column's parent table.
			IModelObject _table = column.Parent;
			var _columnPair = SyncHelper.FindObject(m_model, column.GetSearchLevels());

			foreach (Depend columnDepend in SyncHelper.GetDependsUnderSafe(column))
			{
				// Dependents are resolved in the Target model by link id, so every drop here acts
				// on target-side objects.
				IModelObject columnDependObject = m_model.Target.GetObjectByLink(columnDepend.Link.LinkId);
				if (BitWorker.ContainsBitMask(columnDependObject.TypeIndex, ModelObject.TypeIndexes.ComputedColumn))
				{
					ISyncPairObject columnDependPair = SyncHelper.FindObject(m_model, columnDependObject.GetSearchLevels());
					// Pairs already NotDefined_In_Source are skipped. This includes pairs marked
					// earlier in this walk, so a dependent reached twice is not processed again.
					if (columnDependPair.Status != CompareStatuses.NotDefined_In_Source)
					{
						// Recursing first puts the dependent's own dependents ahead of its drop in
						// the yielded sequence.
						foreach (int id in UnbindColumnDepends(columnDependObject))
						{
							yield return id;
						}

						// The IsDropped check keeps a drop produced elsewhere in the same context
						// from being generated a second time.
						if (!m_context.IsDropped(columnDependObject.GetSearchLevels()))
						{
							foreach (int id in SyncManager.GenerateActionsDrop(m_context, columnDependObject))
							{
								yield return id;
							}

							// Target-only objects keep their status, so they are not created later.
							if (columnDependPair.Status != CompareStatuses.NotDefined_In_Target)
							{
								SetCompareStatus(columnDependPair, CompareStatuses.NotDefined_In_Source);
							}
						}
					}
				}
			}

			foreach (IModelObject index in _table.GetChildren(ObjTypes.Index))
			{
				var indexPair = SyncHelper.FindObject(m_model, index.GetSearchLevels());
				if (indexPair.Status != CompareStatuses.NotDefined_In_Source)
				{
					bool needToDrop = false;
					// A match in either IndexedColumns or IncludedColumns sets needToDrop. The
					// break only leaves the inner loop, so the second property is still scanned.
					if (index.Properties.Contains(ObjProperty.Infos.IndexedColumns))
					{
						foreach (IndexColumn indexColumn in index.Properties.GetProperty<List<IndexColumn>>(ObjProperty.Infos.IndexedColumns).Value)
						{
							DirectLink link = indexColumn.Column.Link;
							// Match is by link id, comparing each index column's link with the
							// column's Link.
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
						// When ContainsBitMask reports masks 6 and 9 for the index type, the drop
						// targets the object referenced by DependedKey instead of the index.
						if (BitWorker.ContainsBitMask(index.TypeIndex, 6, 9))
						{
							_objectToDrop = SyncHelper.GetRefObjectIfExists(index, ObjProperty.Infos.DependedKey);
						}
						else
						{
							_objectToDrop = index;
						}

						// The status and IsDropped checks apply to the object that will actually
						// be dropped, which may not be the index.
						ISyncPairObject objectToDropPair = SyncHelper.FindObject(m_model, _objectToDrop.GetSearchLevels());
						if (objectToDropPair.Status != CompareStatuses.NotDefined_In_Source && !m_context.IsDropped(_objectToDrop.GetSearchLevels()))
						{
							// For types with mask 10, the UnbindXmlSecondaryIndexes drops are
							// yielded before the index's own drop.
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

							// As with computed columns, only pairs that also exist in the source
							// are marked for re-creation.
							if (objectToDropPair.Status != CompareStatuses.NotDefined_In_Target)
							{
								SetCompareStatus(objectToDropPair, CompareStatuses.NotDefined_In_Source);
							}
						}
					}
				}
			}
			// Each pass re-enumerates the column's dependents for a single type, so all Check
			// drops come before any DefaultDRI drop.
			foreach (Depend depend in SyncHelper.GetDependsUnderSafe(column))
			{
				IModelObject dependObject = m_model.Target.GetObjectByLink(depend.Link.LinkId);
				if (BitWorker.ContainsBitMask(dependObject.TypeIndex, ObjTypes.Check))
				{
					var dependPair = SyncHelper.FindObject(m_model, dependObject.GetSearchLevels());
					if (dependPair.Status != CompareStatuses.NotDefined_In_Source && !m_context.IsDropped(dependObject.GetSearchLevels()))
					{
						foreach (int id in SyncManager.GenerateActionsDrop(m_context, dependObject))
						{
							yield return id;
						}

						if (dependPair.Status != CompareStatuses.NotDefined_In_Target)
						{
							SetCompareStatus(dependPair, CompareStatuses.NotDefined_In_Source);
						}
					}
				}
			}
			foreach (Depend depend in SyncHelper.GetDependsUnderSafe(column))
			{
				IModelObject dependObject = m_model.Target.GetObjectByLink(depend.Link.LinkId);
				if (BitWorker.ContainsBitMask(dependObject.TypeIndex, ObjTypes.DefaultDRI))
				{
					var dependPair = SyncHelper.FindObject(m_model, dependObject.GetSearchLevels());
					if (dependPair.Status != CompareStatuses.NotDefined_In_Source && !m_context.IsDropped(dependObject.GetSearchLevels()))
					{
						foreach (int id in SyncManager.GenerateActionsDrop(m_context, dependObject))
						{
							yield return id;
						}

						if (dependPair.Status != CompareStatuses.NotDefined_In_Target)
						{
							SetCompareStatus(dependPair, CompareStatuses.NotDefined_In_Source);
						}
					}
				}
			}

			// Objects above the column are unbound rather than dropped, and only when GetReference
			// finds a Default reference, so the bound object itself is left in place.
			foreach (Depend depend in SyncHelper.GetDependsAboveSafe(column))
			{
				IModelObject dependObject = m_model.Target.GetObjectByLink(depend.Link.LinkId);
				if (BitWorker.ContainsBitMask(dependObject.TypeIndex, ObjTypes.Default) && m_context.GetReference(dependObject, ObjProperty.Infos.Default) != null)
				{
					foreach (int id in SyncManager.GenerateActionsUnbind(m_context, column, dependObject))
					{
						yield return id;
					}

					// A Dropped column pair becomes Recreated once a default is unbound from it;
					// its earlier status stays saved for restore.
					if (_columnPair.Status == CompareStatuses.Dropped)
					{
						SetCompareStatus(_columnPair, CompareStatuses.Recreated);
					}
				}
			}

			foreach (Depend depend in SyncHelper.GetDependsAboveSafe(column))
			{
				IModelObject dependObject = m_model.Target.GetObjectByLink(depend.Link.LinkId);

				// The rule pass follows the same pattern as the default pass, with its own
				// GetReference check.
				if (BitWorker.ContainsBitMask(dependObject.TypeIndex, ObjTypes.Rule) && m_context.GetReference(dependObject, ObjProperty.Infos.Rule) != null)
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

		private IEnumerable<int> UnbindXmlSecondaryIndexes(IModelObject index)
		{
			IModelObject table = index.Parent;
			// Scans the table's children of the given type code and keeps only those whose
			// PrimaryXmlIndex reference has the same search levels as the index.
			foreach (IModelObject childIndex in table.GetChildren(12582924))
			{
				IModelObject childPrimaryIndex = SyncHelper.GetRefObjectIfExists(childIndex, ObjProperty.Infos.PrimaryXmlIndex);
				if (!index.GetSearchLevels().Equals(childPrimaryIndex.GetSearchLevels()))
				{
					continue;
				}
				var childIndexPair = SyncHelper.FindObject(m_model, childIndex.GetSearchLevels());
				// The same guard as the other passes: skip pairs missing from the source and
				// objects already dropped in this context.
				if (childIndexPair.Status != CompareStatuses.NotDefined_In_Source && !m_context.IsDropped(childIndex.GetSearchLevels()))
				{
					foreach (int id in SyncManager.GenerateActionsDrop(m_context, childIndex))
					{
						yield return id;
					}
					if (childIndexPair.Status != CompareStatuses.NotDefined_In_Target)
					{
						SetCompareStatus(childIndexPair, CompareStatuses.NotDefined_In_Source);
					}
				}
			}
		}

		private bool HasPermissions(int type)
		{
			ITreeMainType treeMainType;
			// Returns false when the type has no tree main type; otherwise the result depends on
			// whether its groups include PermissionHolders.
			return m_context.Model.Target.TryGetTreeMainType(type, out treeMainType)
			       && treeMainType.TreeGroups.Contains(ObjTreeGroups.PermissionHolders);
		}

		private static bool IsDropped(ObjectSyncState state)
		{
			// Recreated and Parent bits are masked off first. For example, Dropped|Parent gives
			// Dropped and returns true, while Created|Dropped matches nothing here and returns
			// false.
			switch (state & ~ObjectSyncState.Recreated & ~ObjectSyncState.Parent)
			{
				case ObjectSyncState.Dropped:
				case ObjectSyncState.Renamed:
				case ObjectSyncState.ParentRenamed:
					return true;
			}
			return false;
		}

		private static bool IsRecreated(ObjectSyncState state)
		{
			// After the same masking, Created plus a drop, rename or parent rename counts as a
			// re-creation. Created|Dropped|Recreated reduces to Created|Dropped and returns true;
			// Created alone returns false.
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
		/// Creates, drops, or drops and re-creates the one extended property by the pair's status.
		/// </summary>
		private IEnumerable<int> SynchonizeExtendedPropertyAlterEx(ISyncPairObject extendedProperty)
		{
			// When the pair is not different, nothing is yielded, even if only one side exists.
			bool different = SyncHelper.IsObjectDifferentExcludeNonSchema(extendedProperty);
			if (different && !object.ReferenceEquals(extendedProperty.Target, null))
			{
				// The target's drop ids come before the source's create ids. With only a source
				// present, only the create is generated.
				foreach (int id in SyncManager.GenerateActionsDrop(m_context, extendedProperty.Target))
				{
					yield return id;
				}
			}
			if (different && !object.ReferenceEquals(extendedProperty.Source, null))
			{
				foreach (int id in SyncManager.GenerateActionsCreate(m_context, extendedProperty.Source))
				{
					yield return id;
				}
			}
		}
	}
}
