// Stand-in for the host: the action model (Quest.Schema.Common.Interfaces.Actions and .Contents).
// The action manager records the actions a module makes: each action gets an id when it is
// created, is saved either at top level (the manager is the container) or into another action
// (its sub-actions), can be counted while it is saved, and the top-level actions can be reordered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces.Actions.Contents;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.Tree.Search;

namespace Quest.Schema.Common.Interfaces.Actions
{
	/// <summary>The kind of an action; one instance per kind, compared by reference.</summary>
	public sealed class ActionInfo
	{
		private readonly Func<ActionManager, ModelAction, IActionEdit> m_editFactory;

		public ActionInfo(int index, string name, bool supportSubActions, Func<ActionManager, ModelAction, IActionEdit> editFactory)
		{
			Index = index;
			Name = name;
			SupportSubActions = supportSubActions;
			m_editFactory = editFactory;
		}

		public int Index { get; }
		public string Name { get; }
		public bool SupportSubActions { get; }

		internal IActionEdit CreateEdit(ActionManager manager, ModelAction action) => m_editFactory(manager, action);

		public override string ToString() => Name;
	}

	/// <summary>A recorded action: its kind, its content, its messages and its nested actions.</summary>
	public sealed class ModelAction
	{
		private readonly List<ModelAction> m_subActions = new List<ModelAction>();

		internal ModelAction(int id, ActionInfo info)
		{
			Id = id;
			Info = info;
		}

		public int Id { get; }
		public ActionInfo Info { get; }
		public ActionContent Content { get; internal set; }
		public List<Message> Messages { get; } = new List<Message>();
		public IEnumerable<ModelAction> SubActions => m_subActions;

		internal void AddSubAction(ModelAction action) => m_subActions.Add(action);

		/// <summary>One plain line: the kind, then what the content holds.</summary>
		public override string ToString() => (Info.Name + " " + Content).TrimEnd();
	}

	public interface IActionEdit
	{
		ActionInfo Info { get; }
		ModelAction Action { get; }
		List<Message> Messages { get; }
	}

	public enum SavingActionStatuses
	{
		Save,
		Skip,
	}

	public enum ActionConfigurations
	{
		/// <summary>No batch separator after the action.</summary>
		NoGo,
		/// <summary>An error check follows the action.</summary>
		ErrorCheck,
	}

	/// <summary>Something actions are created in and saved into: the manager or another action.</summary>
	public abstract class ActionOwner
	{
		protected ActionOwner(ActionManager manager)
		{
			Manager = manager ?? (ActionManager)this;
		}

		protected ActionManager Manager { get; }

		/// <summary>True for the manager, whose saved actions are top-level ones.</summary>
		public abstract bool IsContainer { get; }

		public IActionEdit CreateAction(ActionInfo info) => Manager.NewEdit(info);

		public IActionEdit CreateActionEdit(ActionInfo info) => Manager.NewEdit(info);

		public void SaveAction(IActionEdit edit)
		{
			if (Manager.Accept(edit))
			{
				Keep(edit.Action);
			}
		}

		protected abstract void Keep(ModelAction action);
	}

	public sealed class ActionManager : ActionOwner
	{
		private readonly Stack<List<int>> m_counters = new Stack<List<int>>();
		private Func<IActionEdit, SavingActionStatuses> m_saveHandling;
		private int m_lastId;

		public ActionManager() : base(null)
		{
		}

		public override bool IsContainer => true;

		public ActionCollection NewActions { get; } = new ActionCollection();

		/// <summary>The handler decides, for every action saved at any level, whether it is kept.</summary>
		public void SetSaveHandling(Func<IActionEdit, SavingActionStatuses> handler)
		{
			m_saveHandling = handler;
		}

		/// <summary>From now on the ids of the actions saved are collected, nested actions included.</summary>
		public void EnableActionCounter()
		{
			m_counters.Push(new List<int>());
		}

		/// <summary>The ids of the actions saved since the matching EnableActionCounter.</summary>
		public IEnumerable<int> DisableActionCounter() => m_counters.Pop();

		internal IActionEdit NewEdit(ActionInfo info) => info.CreateEdit(this, new ModelAction(++m_lastId, info));

		internal bool Accept(IActionEdit edit)
		{
			if (m_saveHandling != null && m_saveHandling(edit) == SavingActionStatuses.Skip)
			{
				return false;
			}
			NewActions.Register(edit.Action);
			foreach (var counter in m_counters)
			{
				counter.Add(edit.Action.Id);
			}
			return true;
		}

		protected override void Keep(ModelAction action) => NewActions.AddPrimary(action);
	}

	/// <summary>The saved actions: the top-level (primary) ones in order, and every saved one by id.</summary>
	public sealed class ActionCollection : IEnumerable<ModelAction>
	{
		private readonly Dictionary<int, ModelAction> m_all = new Dictionary<int, ModelAction>();
		private List<ModelAction> m_primary = new List<ModelAction>();

		public bool TryGetAction(int id, out ModelAction action) => m_all.TryGetValue(id, out action);

		/// <summary>True only for a top-level action.</summary>
		public bool TryGetPrimaryAction(int id, out ModelAction action) =>
			m_all.TryGetValue(id, out action) && m_primary.Contains(action);

		/// <summary>
		/// Puts the top-level actions in the order of the given ids; ids of nested actions are
		/// passed over, and top-level actions not named keep their order after the named ones.
		/// </summary>
		public void Reorder(IEnumerable<int> ids)
		{
			var ordered = new List<ModelAction>();
			foreach (int id in ids)
			{
				if (m_all.TryGetValue(id, out ModelAction action) && m_primary.Contains(action) && !ordered.Contains(action))
				{
					ordered.Add(action);
				}
			}
			ordered.AddRange(m_primary.Where(a => !ordered.Contains(a)));
			m_primary = ordered;
		}

		internal void Register(ModelAction action) => m_all[action.Id] = action;
		internal void AddPrimary(ModelAction action) => m_primary.Add(action);

		public IEnumerator<ModelAction> GetEnumerator() => m_primary.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>The edit of one action; an action can own nested actions, saved into it.</summary>
	public abstract class ActionEdit<TContent> : ActionOwner, IActionEdit where TContent : ActionContent, new()
	{
		protected ActionEdit(ActionManager manager, ModelAction action) : base(manager)
		{
			Action = action;
			Content = new TContent();
			action.Content = Content;
		}

		public ModelAction Action { get; }
		public ActionInfo Info => Action.Info;
		public List<Message> Messages => Action.Messages;
		public TContent Content { get; }
		public override bool IsContainer => false;

		protected override void Keep(ModelAction action) => Action.AddSubAction(action);
	}

	public class DDLActionEdit<TContent> : ActionEdit<TContent> where TContent : DDLActionContent, new()
	{
		public DDLActionEdit(ActionManager manager, ModelAction action) : base(manager, action)
		{
		}

		public SearchLevels<string> Obj => Content.Obj;

		public void SetObject(SearchLevels<string> obj)
		{
			Content.Obj = obj;
		}
	}

	/// <summary>The edit of a create, alter or drop: the object and the properties to set on it.</summary>
	public sealed class DDLPropActionEdit : DDLActionEdit<DDLPropActionContent>
	{
		public DDLPropActionEdit(ActionManager manager, ModelAction action) : base(manager, action)
		{
		}

		public PropertyCollection Properties => Content.Properties;
	}

	public class TextActionEdit : ActionEdit<TextActionContent>
	{
		public TextActionEdit(ActionManager manager, ModelAction action) : base(manager, action)
		{
		}

		public string Text
		{
			get => Content.Text;
			set => Content.Text = value;
		}
	}

	public sealed class CommentActionEdit : TextActionEdit
	{
		public CommentActionEdit(ActionManager manager, ModelAction action) : base(manager, action)
		{
		}
	}
}

namespace Quest.Schema.Common.Interfaces.Actions.Contents
{
	public class ActionContent
	{
		private readonly HashSet<ActionConfigurations> m_configurations = new HashSet<ActionConfigurations>();

		public bool NeedAddErrorCheck => m_configurations.Contains(ActionConfigurations.ErrorCheck);

		public void SetConfiguration(ActionConfigurations configuration, bool value)
		{
			if (value)
			{
				m_configurations.Add(configuration);
			}
			else
			{
				m_configurations.Remove(configuration);
			}
		}
	}

	public class DDLActionContent : ActionContent
	{
		public SearchLevels<string> Obj { get; set; }

		public override string ToString() => Obj?.FullName ?? string.Empty;
	}

	public sealed class DDLPropActionContent : DDLActionContent
	{
		public PropertyCollection Properties { get; } = new PropertyCollection();

		public override string ToString() =>
			Properties.Count == 0 ? base.ToString() : base.ToString() + " {" + string.Join(", ", Properties.GetAllProperties().Select(p => p.Info.Name + "=" + p.Value)) + "}";
	}

	public sealed class TextActionContent : ActionContent
	{
		public string Text { get; set; }

		public override string ToString() => Text == null ? string.Empty : "\"" + Text.Replace("\r", "").Replace("\n", "\\n") + "\"";
	}
}
