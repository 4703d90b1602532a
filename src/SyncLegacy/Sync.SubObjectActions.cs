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
		/// Maps a compare status to action ids: Created creates from source, Deleted drops from
		/// target, Modified drops the target then creates the source. Any other status yields
		/// nothing.
		/// </summary>
		private IEnumerable<int> GenerateActionsPropertyEnumerator(ISyncPairObject syncObject)
		{
			if (syncObject.Status == CompareStatuses.Created)
			{
				foreach (int id in SyncManager.GenerateActionsCreate(this.m_context, syncObject.Source))
				{
					yield return id;
				}
			}
			else if (syncObject.Status == CompareStatuses.Deleted)
			{
				foreach (int id in SyncManager.GenerateActionsDrop(this.m_context, syncObject.Target))
				{
					yield return id;
				}
			}
			else if (syncObject.Status == CompareStatuses.Modified)
			{
				// Drop comes before create so the recreated object does not collide with the one
				// still in the target.
				foreach (int id in SyncManager.GenerateActionsDrop(this.m_context, syncObject.Target))
				{
					yield return id;
				}
				foreach (int id in SyncManager.GenerateActionsCreate(this.m_context, syncObject.Source))
				{
					yield return id;
				}
			}
			yield break;
		}

		/// <summary>
		/// Pulls out of the given lists, and yields, the drop actions whose object still exists in
		/// the target model, including alters whose matching sub-action drop does. The lists are
		/// changed in place.
		/// </summary>
		private IEnumerable<int> ExtractDropNamedSubObjects(List<int>[] actions)
		{
			for (int i = 0; i < actions.Length; i++)
			{
				List<int> list = actions[i];
				for (int j = 0; j < list.Count; j++)
				{
					int num = list[j];
					ModelAction modelAction;
					if (this.m_context.ActionManager.NewActions.TryGetAction(num, out modelAction))
					{
						if (modelAction.Info == ScriptActions.Infos.Drop)
						{
							DDLActionContent ddlactionContent = (DDLActionContent)modelAction.Content;
							if (ddlactionContent.Obj.LastLevelTypeIndex.ContainsBitMask(ObjTypes.Index, ObjTypes.Statistic))
							{
								IModelObject modelObject = this.m_context.Model.Target.GetObject(ddlactionContent.Obj);
								if (!object.ReferenceEquals(modelObject, null))
								{
									// Removing at j shifts the next item into j, so j is stepped
									// back to avoid skipping it.
									list.RemoveAt(j);
									j--;
									yield return num;
								}
							}
						}
						else if (modelAction.Info.SupportSubActions && modelAction.Info == ScriptActions.Infos.Alter)
						{
							DDLActionContent ddlactionContent = (DDLActionContent)modelAction.Content;
							if (ddlactionContent.Obj.LastLevelTypeIndex.ContainsBitMask(ObjTypes.Table, ObjTypes.View))
							{
								foreach (ModelAction modelAction2 in modelAction.SubActions)
								{
									if (modelAction2.Info == ScriptActions.Infos.Drop)
									{
										DDLActionContent ddlactionContent2 = (DDLActionContent)modelAction2.Content;
										if (ddlactionContent2.Obj.LastLevelTypeIndex.ContainsBitMask(536936448))
										{
											// The sub-action's level is appended to a copy of the
											// parent path, so the parent's own search levels stay
											// unchanged.
											SearchLevels<string> searchLevels = ddlactionContent.Obj.Clone();
											searchLevels.Add(ddlactionContent2.Obj.LastLevel.Index, 536936448);
											IModelObject modelObject2 = this.m_context.Model.Target.GetObject(searchLevels);
											if (!object.ReferenceEquals(modelObject2, null))
											{
												list.RemoveAt(j);
												j--;
												yield return num;
												// One matching sub-drop is enough to move the whole
												// alter, and the action must not be removed twice.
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
			yield break;
		}
	}
}
