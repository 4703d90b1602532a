/*
 * Orders and extends lists of action ids before they are scripted, looking actions up through the
 * context's action manager and objects in the source and target models. Most helpers yield ids
 * lazily, so no work happens until the caller enumerates them. Full-text index drops are added for
 * indexes being dropped, actions whose behaviour is NullOnApplying are split out of a list,
 * error-check actions are interleaved after qualifying actions, and create actions are sorted by
 * dependency. A recursive check decides whether an object change needs a drop, and a lookup finds
 * an object across the step collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Actions.Contents;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.ActionConverter.ActionBehaviour;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Shared;
using Quest.Shared.Dictionary;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
	public partial class Sync
	{
		/// <summary>
		/// Runs in two passes. The first collects dropped indexes from direct Drop actions on an
		/// Index and from key drops inside table Alter actions, which contribute the index each key
		/// references. The second pass yields drop ids for full-text indexes on each index's parent
		/// table that reference that index.
		/// </summary>
		private IEnumerable<int> GenerateActionsDropFulltext(params IEnumerable<int>[] actions)
		{
			List<SearchLevels<string>> droppedIndexes = new List<SearchLevels<string>>();
			foreach (IEnumerable<int> actionIds in actions)
			{
				foreach (int id in actionIds)
				{
					ModelAction action;
					if (m_context.ActionManager.NewActions.TryGetAction(id, out action))
					{
						if (action.Info == ScriptActions.Infos.Drop)
						{
							DDLActionContent dropContent = (DDLActionContent)action.Content;
							if (dropContent.Obj.LastLevelStrongTypeIndex == ObjTypes.Index)
							{
								IModelObject index = m_context.Model.Target.GetObject(dropContent.Obj);
								if (!object.ReferenceEquals(index, null))
								{
									droppedIndexes.Add(index.GetSearchLevels());
								}
							}
						}
						else if (action.Info.SupportSubActions && action.Info == ScriptActions.Infos.Alter)
						{
							DDLActionContent alterContent = (DDLActionContent)action.Content;
							if (alterContent.Obj.LastLevelStrongTypeIndex == ObjTypes.Table)
							{
								foreach (ModelAction subAction in action.SubActions)
								{
									if (subAction.Info == ScriptActions.Infos.Drop)
									{
										DDLActionContent subContent = (DDLActionContent)subAction.Content;
										if (subContent.Obj.LastLevelTypeIndex.ContainsBitMask(ObjTypes.Key, 536936448))
										{
											// The key's full path is the altered table's path plus
											// the last level of the dropped sub-object, typed as
											// Key, so it can be resolved in the target model.
											SearchLevels<string> constraintLevels = alterContent.Obj.Clone();
											constraintLevels.Add(subContent.Obj.LastLevel.Index, ObjTypes.Key);
											IModelObject constraint = m_context.Model.Target.GetObject(constraintLevels);
											if (!object.ReferenceEquals(constraint, null))
											{
												IModelObject referencedIndex = m_model.Target.GetObject(constraint.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.ReferencedIndex).Value);
												droppedIndexes.Add(referencedIndex.GetSearchLevels());
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// This pass starts only after every action list is scanned, so it sees all dropped
			// indexes.
			foreach (SearchLevels<string> indexLevels in droppedIndexes)
			{
				IModelObject table = m_context.Model.Target.GetObject(indexLevels.GetParentLevels());
				if (table.TypeIndex.ContainsBitMask(ObjTypes.Table))
				{
					foreach (IModelObject fulltext in table.GetChildren(ObjTypes.FullTextIndex))
					{
						IModelObject usedIndex = m_model.Target.GetObject(fulltext.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.ReferencedIndex).Value);
						if (usedIndex.GetSearchLevels().Equals(indexLevels))
						{
							foreach (int id in SyncManager.GenerateActionsDrop(m_context, fulltext))
							{
								yield return id;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes from the caller's list, in place, each action whose behaviour is NullOnApplying
		/// and yields those ids in their original order; the list holds only the remaining actions
		/// once the sequence is fully consumed.
		/// </summary>
		private IEnumerable<int> ExtractNonTransactionActions(List<int> actions)
		{
			int i = 0;
			while (i < actions.Count)
			{
				ModelAction action;
				if (m_context.ActionManager.NewActions.TryGetAction(actions[i], out action) && GetActionBehaviour(action) == ActionBehaviours.NullOnApplying)
				{
					yield return actions[i];
					actions.RemoveAt(i);
					// Offsets the increment below so the element shifted into slot i is examined;
					// for [a,b,c] with a removed at i=0, i goes to -1 then 0, now pointing at b.
					i--;
				}
				i++;
			}
		}

		/// <summary>
		/// Every input id is passed through, and the error-check ids for the given transaction mode
		/// follow directly after any primary action whose info index is listed or whose content
		/// asks for a check.
		/// </summary>
		private IEnumerable<int> ProcessErrorChecks(IEnumerable<int> actions, bool inTransaction)
		{
			foreach (int _id in actions)
			{
				yield return _id;
				ModelAction _action;
				if (m_context.ActionManager.NewActions.TryGetPrimaryAction(_id, out _action))
				{
					bool _addErrorCheck = false;
					switch (_action.Info.Index)
					{
					case -5:
					case -4:
					case -3:
					case -2:
					case 1:
					case 2:
					case 6:
						_addErrorCheck = true;
						break;
					}
					if (_addErrorCheck || _action.Content.NeedAddErrorCheck)
					{
						foreach (int _idErrorCheck in SyncManager.GenerateActionsErrorCheck(m_context, inTransaction))
						{
							yield return _idErrorCheck;
						}
					}
				}
			}
		}

		private ActionBehaviours GetActionBehaviour(ModelAction action)
		{
			ISet<ModelAction, ActionBehaviourStrategy> set;
			ActionBehaviourStrategy actionBehaviourStrategy;
			// Behaviour is None unless a set exists for the action's info and that set holds a
			// strategy for this action.
			if (m_context.ActionBehaviourSet.TryGetSet(action.Info, out set) && set.TryGetObject(action, out actionBehaviourStrategy))
			{
				return actionBehaviourStrategy(action);
			}
			return ActionBehaviours.None;
		}

		/// <summary>
		/// Emits ids grouped per object so an object comes after the objects in the dictionary that
		/// it depends on in the source model; the dictionary is emptied as groups are emitted.
		/// </summary>
		private IEnumerable<int> ReorderObjectsForCreate(Dictionary<SearchLevels<string>, List<int>> objects)
		{
			List<SearchLevels<string>> objectList = new List<SearchLevels<string>>(objects.Keys);
			while (objectList.Count > 0)
			{
				int objectCount = objectList.Count;
				int i = 0;
				while (i < objectList.Count)
				{
					SearchLevels<string> objectLevels = objectList[i];
					IModelObject obj = m_context.Model.Source.GetObject(objectLevels);
					bool allowCreate = true;
					foreach (Depend depend in SyncHelper.GetDependsAboveSafe(obj))
					{
						if (objects.ContainsKey(m_model.Source.GetObjectByLink(depend.Link.LinkId).GetSearchLevels()))
						{
							allowCreate = false;
							break;
						}
					}
					if (allowCreate)
					{
						foreach (int id in objects[objectLevels])
						{
							yield return id;
						}
						objects.Remove(objectLevels);
						objectList.RemoveAt(i);
						i--;
					}
					i++;
				}
				// A pass that emits nothing means a dependency cycle, so the first remaining
				// object is forced out to keep the loop finite; with A and B depending on each
				// other, A goes first and B follows next pass.
				if (objectCount == objectList.Count)
				{
					SearchLevels<string> objectLevels = objectList[0];
					foreach (int id in objects[objectLevels])
					{
						yield return id;
					}
					objects.Remove(objectLevels);
					objectList.RemoveAt(0);
				}
			}
		}

		/// <summary>
		/// Returns true when a side is missing, the masked type indexes differ, the target is
		/// Named, the sync method is DropCreate, or a dependency above is Named or a scheduled Type
		/// that itself returns true; false when only non-schema parts differ.
		/// </summary>
		private bool IsDropNeedToAlter(ISyncPairObject syncObject)
		{
			if (object.ReferenceEquals(syncObject.Target, null) || object.ReferenceEquals(syncObject.Source, null))
			{
				return true;
			}
			if (!SyncHelper.IsObjectDifferentExcludeNonSchema(syncObject))
			{
				return false;
			}
			if ((syncObject.Target.TypeIndex & 2147467487) != (syncObject.Source.TypeIndex & 2147467487))
			{
				return true;
			}
			if (syncObject.Target.TypeIndex.ContainsBitMask(TypeFlags.Named))
			{
				return true;
			}
			if (SyncManager.GetSyncMethod(m_context, syncObject) == SyncMethods.DropCreate)
			{
				return true;
			}
			foreach (Depend depend in SyncHelper.GetDependsAboveSafe(syncObject.Target))
			{
				SearchLevels<string> searchLevels = m_model.Target.ResolveLink(depend.Link.LinkId);
				if (searchLevels.LastLevel.TypeIndex.ContainsBitMask(TypeFlags.Named))
				{
					return true;
				}
				if (searchLevels.LastLevel.TypeIndex.ContainsBitMask(ObjTypes.Type))
				{
					ISyncPairObject syncPairObject = SyncHelper.FindObject(m_model, searchLevels);
					// Recursion is limited to types also present in the Types step.
					if (m_arrSteps[Steps.Types].Contains(syncPairObject.GetSearchLevels()) && IsDropNeedToAlter(syncPairObject))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Searches the step collections in their enumeration order and returns the first match, or
		/// null if no step holds the object.
		/// </summary>
		private SyncObject FindInSync(SearchLevels<string> obj)
		{
			foreach (SyncObjectCollection syncObjectCollection in m_arrSteps.Values)
			{
				if (syncObjectCollection.Contains(obj))
				{
					return syncObjectCollection[obj];
				}
			}
			return null;
		}
	}
}
