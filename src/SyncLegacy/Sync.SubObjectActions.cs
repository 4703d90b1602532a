/*
 * Turns compared object pairs into sequences of action ids and pulls selected drop actions out of
 * prepared action lists. Both methods are lazy iterators over m_context, so nothing runs until the
 * caller enumerates them. ExtractDropNamedSubObjects removes ids from the caller's lists as it
 * yields them, so stopping early leaves those lists only partly filtered.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Actions.Contents;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{

	public partial class Sync
	{
		/// <summary>
		/// Created pairs yield create actions for the source and deleted pairs yield drop actions
		/// for the target. Modified pairs yield the target's drop before the source's create, and
		/// any other status yields nothing.
		/// </summary>
		private IEnumerable<int> GenerateActionsPropertyEnumerator(ISyncPairObject syncObject)
		{
			if (syncObject.Status == CompareStatuses.Created)
			{
				foreach (int id in SyncManager.GenerateActionsCreate(m_context, syncObject.Source))
				{
					yield return id;
				}
			}
			else if (syncObject.Status == CompareStatuses.Deleted)
			{
				foreach (int id in SyncManager.GenerateActionsDrop(m_context, syncObject.Target))
				{
					yield return id;
				}
			}
			else if (syncObject.Status == CompareStatuses.Modified)
			{
				foreach (int id in SyncManager.GenerateActionsDrop(m_context, syncObject.Target))
				{
					yield return id;
				}
				foreach (int id in SyncManager.GenerateActionsCreate(m_context, syncObject.Source))
				{
					yield return id;
				}
			}
		}

		/// <summary>
		/// Yields and removes two kinds of action. The first is a drop whose last type level
		/// matches Index or Statistic and whose object still exists in the target model. The second
		/// is an alter on a table or view that carries a drop sub-action whose object still exists
		/// under the altered object.
		/// </summary>
		private IEnumerable<int> ExtractDropNamedSubObjects(List<int>[] actions)
		{
			for (int i = 0; i < actions.Length; i++)
			{
				List<int> actionIds = actions[i];
				for (int j = 0; j < actionIds.Count; j++)
				{
					int actionId = actionIds[j];
					ModelAction modelAction;
					if (m_context.ActionManager.NewActions.TryGetAction(actionId, out modelAction))
					{
						if (modelAction.Info == ScriptActions.Infos.Drop)
						{
							DDLActionContent dropContent = (DDLActionContent)modelAction.Content;
							if (dropContent.Obj.LastLevelTypeIndex.ContainsBitMask(ObjTypes.Index, ObjTypes.Statistic))
							{
								IModelObject modelObject = m_context.Model.Target.GetObject(dropContent.Obj);
								if (!object.ReferenceEquals(modelObject, null))
								{
									// Stepping j back after RemoveAt keeps the id that moved into
									// slot j from being skipped.
									actionIds.RemoveAt(j);
									j--;
									yield return actionId;
								}
							}
						}
						else if (modelAction.Info.SupportSubActions && modelAction.Info == ScriptActions.Infos.Alter)
						{
							DDLActionContent alterContent = (DDLActionContent)modelAction.Content;
							if (alterContent.Obj.LastLevelTypeIndex.ContainsBitMask(ObjTypes.Table, ObjTypes.View))
							{
								foreach (ModelAction subAction in modelAction.SubActions)
								{
									if (subAction.Info == ScriptActions.Infos.Drop)
									{
										DDLActionContent subContent = (DDLActionContent)subAction.Content;
										if (subContent.Obj.LastLevelTypeIndex.ContainsBitMask(536936448))
										{
											// Builds the sub-object's path under the altered
											// object by cloning the alter's search levels and
											// appending the sub-object's last index.
											SearchLevels<string> searchLevels = alterContent.Obj.Clone();
											searchLevels.Add(subContent.Obj.LastLevel.Index, 536936448);
											IModelObject subObject = m_context.Model.Target.GetObject(searchLevels);
											if (!object.ReferenceEquals(subObject, null))
											{
												actionIds.RemoveAt(j);
												j--;
												yield return actionId;
												// Stops at the first match so the alter id is
												// removed and yielded only once.
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
