/*
 * Carries the state that one synchronization run shares while it generates actions: the pair
 * model, divisors, action manager, generator, messages, overridden references, reordered column
 * orders and per-object sync states. All of that lives in one private SyncContextUnchanged holder.
 * Every copy made through the copy constructor or SaveContext points to that same holder, so its
 * changes are seen by all copies and RestoreContext does not undo them. Only Flags,
 * AddTransaction, ActionParent and the saved-context link belong to each instance, and those are
 * what save and restore bring back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Quest.Schema.Common;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.ObjectToAction;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Actions;
using Quest.Schema.MSSQL.ActionConverter;
using Quest.Schema.MSSQL.ActionConverter.ActionBehaviour;
using Quest.Schema.MSSQL.ActionGen;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.SyncLegacy;
using Quest.Shared.MSSQL.Helper;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync.Context
{
	public class SyncContext
	{		
		/// <summary>
		/// Subscriptions go to the shared holder, so a handler added through any copy hears actions
		/// raised through every other copy.
		/// </summary>
		public event EventHandler<ActionCreatedEventArgs> ActionCreated {
			add { m_unchanged.ActionCreated += value; }
			remove { m_unchanged.ActionCreated -= value; }
		}

		/// <summary>
		/// Flags start at zero and AddTransaction at true. Both divisors are cast to the two-part
		/// version/edition divisor, so a model whose divisors are another type throws
		/// InvalidCastException here. The generator and the behaviour selector are both built from
		/// the target divisor.
		/// </summary>
		public SyncContext(ISyncPairModel model, ActionManager actionManager, ActionVirtualConverter converter, OptionsStorage options) {
			m_actionParent = actionManager;
			AddTransaction = true;

			m_unchanged = new SyncContextUnchanged() {
				SyncObjects = new SyncObjectCollection(model),
				Converter = converter,
				Options = options,
				Model = model,
				SourceDivisor = (TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>>)model.Source.Divisor,
				TargetDivisor = (TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>>)model.Target.Divisor,
				ActionManager = actionManager,

				ActionMessages = new List<Message>(),
				ValidateActions = new List<int>(),

				ActionGenerator = new ObjectToActionGenerator((TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>>)model.Target.Divisor, GenerationModes.OneActionChunk),

				ActionBehaviourSet = Selectors.GetSelector((TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>>)model.Target.Divisor),

				ChangedReferences = new Dictionary<SearchLevels<String>, Dictionary<Int16, SearchLevels>>(),
				ReorderedColumns = new Dictionary<SearchLevels<String>, Dictionary<String, Int32>>(),
				DroppedObjects = new Dictionary<SearchLevels<String>, Boolean>(),
				CreatedObjects = new Dictionary<SearchLevels<String>, Boolean>()
			};
		}

		/// <summary>
		/// Takes the parent's holder by reference and copies only the per-instance values, so the
		/// child can change ActionParent or Flags without touching the parent.
		/// </summary>
		public SyncContext(SyncContext parent) {
			this.Copy(parent);
		}

		public SyncObjectCollection SyncObjects {
			get { return m_unchanged.SyncObjects; }
		}

		public ISyncPairModel Model {
			get { return m_unchanged.Model; }
		}

		public TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>> SourceDivisor {
			get { return m_unchanged.SourceDivisor; }
		}

		public TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>> TargetDivisor {
			get { return m_unchanged.TargetDivisor; }
		}

		/// <summary>
		/// Unlike most properties here it is per instance; the first constructor starts it as the
		/// passed action manager.
		/// </summary>
		public ActionOwner ActionParent {
			get { return m_actionParent; }
			set { m_actionParent = value; }
		}

		public ActionManager ActionManager {
			get { return m_unchanged.ActionManager; }
		}

		public List<Message> ActionMessages {
			get { return m_unchanged.ActionMessages; }
		}

		public List<Int32> ValidateActions {
			get { return m_unchanged.ValidateActions; }
		}

		public ObjectToActionGenerator ActionGenerator {
			get { return m_unchanged.ActionGenerator; }
		}

		public SetSelector<ActionInfo, ISet<ModelAction, ActionBehaviourStrategy>> ActionBehaviourSet {
			get { return m_unchanged.ActionBehaviourSet; }
		}

		public OptionsStorage Options { 
			get { return m_unchanged.Options; }
		}

		public SyncContextFlags Flags { get; set; }
		public Boolean AddTransaction { get; set; }

		public ObjectSyncStateCollection StateCollection {
			get { return m_unchanged.StateCollection; }
		}

		public void NotifyActionCreated(IActionEdit editor) {
			m_unchanged.NotifyActionCreated(editor);
		}

		/// <summary>
		/// The snapshot keeps the previous saved context in its own link, so nested pairs unwind in
		/// order: save S1, save S2, restore returns the values at S2 and re-arms S1 for the next
		/// restore.
		/// </summary>
		public void SaveContext() {
			m_savedContext = new SyncContext(this);
		}

		/// <summary>
		/// Does nothing if SaveContext was never called or every save has already been restored.
		/// </summary>
		public void RestoreContext() {
			if (!Object.ReferenceEquals(m_savedContext, null))
				this.Copy(m_savedContext);
		}

		/// <summary>
		/// True only when every bit of flag is set in Flags, so a zero flag always tests true.
		/// </summary>
		public bool TestFlag(SyncContextFlags flag) {
			return ((this.Flags & flag) == flag);
		}

		/// <summary>
		/// Created once by the first constructor, then shared by reference among all contexts
		/// copied from it.
		/// </summary>
		private sealed class SyncContextUnchanged {
			public event EventHandler<ActionCreatedEventArgs> ActionCreated;

			public ActionVirtualConverter Converter;
			public SyncObjectCollection SyncObjects;
			public OptionsStorage Options;

			public ISyncPairModel Model;
			public TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>> SourceDivisor;
			public TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>> TargetDivisor;

			public ActionManager ActionManager;
			public List<Message> ActionMessages;
			public List<Int32> ValidateActions;

			public Dictionary<SearchLevels<String>, Dictionary<Int16, SearchLevels>> ChangedReferences;

			public Dictionary<SearchLevels<String>, Dictionary<String, Int32>> ReorderedColumns;
			public Dictionary<SearchLevels<String>, Boolean> DroppedObjects;
			public Dictionary<SearchLevels<String>, Boolean> CreatedObjects;
			public readonly ObjectSyncStateCollection StateCollection = new ObjectSyncStateCollection();
			public ObjectToActionGenerator ActionGenerator;
			public SetSelector<ActionInfo, ISet<ModelAction, ActionBehaviourStrategy>> ActionBehaviourSet;

			/// <summary>
			/// The holder, not the SyncContext, is passed as the event sender.
			/// </summary>
			public void NotifyActionCreated(IActionEdit editor) {
				var handler = this.ActionCreated;
				if (!Object.ReferenceEquals(this.ActionCreated, null))
					handler(this, new ActionCreatedEventArgs(editor));
			}
		}

		/// <summary>
		/// An override stored by SetReference for this object and property index wins; otherwise
		/// the model's non-null property value is used, and null is returned when neither exists.
		/// </summary>
		public Quest.Schema.Common.Interfaces.Tree.Search.SearchLevels GetReference(IModelObject obj, PropertyInfo<SearchLevels> property) {
			Dictionary<Int16, SearchLevels> levels;
			SearchLevels result;
			if (m_unchanged.ChangedReferences.TryGetValue(obj.GetSearchLevels(), out levels) && levels.TryGetValue(property.Index, out result))
				return result;

			IPropertyValue<SearchLevels> fromModel;
			if (obj.Properties.TryGetNotNullProperty<SearchLevels>(property, out fromModel))
				return fromModel.Value;

			return null;
		}

		/// <summary>
		/// Keyed by the object's search levels, then by property index; the inner map is created on
		/// first use, and a second call for the same pair replaces the earlier value.
		/// </summary>
		public void SetReference(IModelObject obj, PropertyInfo<SearchLevels> property, SearchLevels value) {
			Dictionary<Int16, SearchLevels> levels;
			if (!m_unchanged.ChangedReferences.TryGetValue(obj.GetSearchLevels(), out levels)) {
				levels = new Dictionary<Int16, SearchLevels>();
				m_unchanged.ChangedReferences.Add(obj.GetSearchLevels(), levels);
			}

			levels[property.Index] = value;
		}

		/// <summary>
		/// Uses the order recorded by MoveColumnToEnd when the parent has been reordered and this
		/// column's name is in its map; otherwise it uses the model's OrderIndex.
		/// </summary>
		public Int32 GetColumnOrder(IModelObject column) {
			Dictionary<String, Int32> columns;
			Int32 result;
			if (m_unchanged.ReorderedColumns.TryGetValue(column.Parent.GetSearchLevels(), out columns) &&
				columns.TryGetValue(column.Name, out result))
				return result;

			return column.Properties.GetProperty<Int32>(ObjProperty.Infos.OrderIndex).Value;
		}

		/// <summary>
		/// The first move under a parent seeds its map with every column's model OrderIndex, so
		/// later lookups see the whole table's positions. Example: A=0, B=1, C=2 and A is moved: B
		/// and C sat above 0, so they drop to 0 and 1, and A takes Count - 1 = 2.
		/// </summary>
		public void MoveColumnToEnd(IModelObject column) {
			Dictionary<String, Int32> columns;

			if (!m_unchanged.ReorderedColumns.TryGetValue(column.Parent.GetSearchLevels(), out columns)) {
				columns = new Dictionary<String, Int32>();

				// Add throws if two columns under the parent share a name.
				foreach (IModelObject i in column.Parent.GetChildren(NodeTypes.Column))
					columns.Add(i.Name, i.Properties.GetProperty<Int32>(ObjProperty.Infos.OrderIndex).Value);

				m_unchanged.ReorderedColumns.Add(column.Parent.GetSearchLevels(), columns);
			}
			
			// A name absent from the map is left unmoved.
			if (columns.ContainsKey(column.Name)) {
				List<String> changedCols = new List<String>(columns.Keys);
				// Read from the already seeded map, so this is the column's current position,
				// which may differ from its model one after earlier moves.
				Int32 colOrder = this.GetColumnOrder(column);

				foreach (String colName in changedCols) {
					if (colName != column.Name) {
						Int32 order = columns[colName];
						if (order > colOrder)
							columns[colName] = order - 1;
					}
				}
				// Count - 1 is the last slot when the recorded orders run from 0 without gaps.
				columns[column.Name] = columns.Count - 1;
			}
		}

		#region Object state methods
		public void MarkDropped(SearchLevels<String> obj) {
			m_unchanged.StateCollection.Add(obj, ObjectSyncState.Dropped);
		}

		/// <summary>
		/// Tests only the Dropped bit, so a state that combines Dropped with other bits still
		/// counts as dropped.
		/// </summary>
		public Boolean IsDropped(SearchLevels<String> obj) {
			return (this.m_unchanged.StateCollection.GetState(obj) & ObjectSyncState.Dropped) == ObjectSyncState.Dropped;
		}

		public void MarkCreated(SearchLevels<String> obj) {
			m_unchanged.StateCollection.Add(obj, ObjectSyncState.Created);
		}

		public Boolean IsCreated(SearchLevels<String> obj) {
			return (this.m_unchanged.StateCollection.GetState(obj) & ObjectSyncState.Created) == ObjectSyncState.Created;
		}

		public void ChangeState(SearchLevels<String> obj, ObjectSyncState state) {
			m_unchanged.StateCollection.Add(obj, state);
		}

		public ObjectSyncState GetObjectState(SearchLevels<String> obj) {
			return m_unchanged.StateCollection.GetState(obj);
		}
		#endregion

		/// <summary>
		/// Hands the edited action to the shared converter and returns its saving status.
		/// </summary>
		public SavingActionStatuses ActionSaveHandling(IActionEdit actionedit) {
			return m_unchanged.Converter.Convert(actionedit);
		}

		public String GetBrackedName(String name) {
			return SQLServerHelper.BrackedName.GetName(name);
		}

		/// <summary>
		/// Copies the holder by reference and carries the saved-context link along, which is what
		/// lets nested saves unwind.
		/// </summary>
		private void Copy(SyncContext source) {
			m_savedContext = source.m_savedContext;
			this.Flags = source.Flags;
			this.AddTransaction = source.AddTransaction;
			this.m_actionParent = source.m_actionParent;
			this.m_unchanged = source.m_unchanged;
		}

		#region Fields

		/// <summary>
		/// Shared among all copies and never replaced by save or restore, only by Copy from a
		/// context that holds the same instance.
		/// </summary>
		SyncContextUnchanged m_unchanged;
		SyncContext m_savedContext;
		ActionOwner m_actionParent;
		#endregion
	}
}
