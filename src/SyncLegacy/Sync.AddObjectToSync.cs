/*
 * Builds per-step lists of compared objects to synchronize, then orders some of them before the
 * run. FillCollection resolves each selected object in m_model and passes it to AddToSyncManual.
 * That method sends grants and extended properties straight to their steps, and sends everything
 * else through AddToSyncWithChilds. Each pair object is then routed by its type bits into one
 * collection of m_arrSteps, where entries are merged by search levels. PrepareToSync reads those
 * collections, builds separate ordered lists for functions, procedures, assemblies, roles and
 * authorization objects, and refills m_context.SyncObjects, so it must run after FillCollection.
 */
using System;
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Tree;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.Types;
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Shared;
using Quest.Shared.Decorators;
using Quest.Shared.Decorators.Values;
using Quest.Shared.Dictionary;
using Quest.Schema.MSSQL.ActionGen;
using Quest.Schema.MSSQL.Actions;
using Quest.Shared.MSSQL;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy {
public partial class Sync
{
	#region Формирование списка для синхронизации
	
	/// <summary>
	/// Shorthand for an automatic (non-manual) addition routed by the object's own type.
	/// </summary>
	private void AddObjectToSync(ISyncPairObject pairObject)
	{
		AddObjectToSync(pairObject, false);
	}

	private void AddObjectToSync(ISyncPairObject pairObject, bool manualSync)
	{
		// The type comes from the last search level's type index; only the type bits selected by
		// ObjType.Masks.Type drive the switch. A type with no case below is silently not added.
		int typeindex = pairObject.GetSearchLevels().LastLevel.TypeIndex;
		switch (typeindex & ObjType.Masks.Type)
		{
			case ObjTypes.Table:
				AddObjectToSync(Steps.Tables, pairObject, manualSync);
				break;
			case ObjTypes.View:
				AddObjectToSync(Steps.Views, pairObject, manualSync);
				break;
			case ObjTypes.Procedure:
				AddObjectToSync(Steps.Procedures, pairObject, manualSync);
				break;
			case ObjTypes.Function:
				AddObjectToSync(Steps.Functions, pairObject, manualSync);
				break;
			case ObjTypes.Type:
				// Starts from the search level's index, but the Source's index wins, then the
				// Target's. Only indexes with the UserDefined bit reach Steps.Types; other types
				// are dropped.
				int type = typeindex;
				if (!ReferenceEquals(pairObject.Source, null))
				{
					type = pairObject.Source.TypeIndex;
				}
				else if (!ReferenceEquals(pairObject.Target, null))
				{
					type = pairObject.Target.TypeIndex;
				}
				if (BitWorker.ContainsBitMask(type, ObjTypeIndex.UserDefined))
				{
					AddObjectToSync(Steps.Types, pairObject, manualSync);					
				}
				break;
			case ObjTypes.XmlCollection:
				AddObjectToSync(Steps.XMLCollections, pairObject, manualSync);
				break;
			case ObjTypes.DMLTrigger:
				AddObjectToSync(Steps.Triggers, pairObject, manualSync);
				break;
			case ObjTypes.DDLTrigger:
				AddObjectToSync(Steps.DDLTriggers, pairObject, manualSync);
				break;
			case ObjTypes.Rule:
				AddObjectToSync(Steps.Rules, pairObject, manualSync);
				break;
			case ObjTypes.Default:
				AddObjectToSync(Steps.Defaults, pairObject, manualSync);
				break;
			case ObjTypes.DatabasePrincipal:
				// Source and Target are classified separately, so a pair whose two sides classify
				// differently (for example role on one side, user on the other) lands in both
				// Roles and Users. Mask 6 is tested before mask 17, and only the mask 6 branch
				// passes ignoreSystem as false.
				int principalType;
				if (pairObject.HasSource)
				{
					principalType = pairObject.Source.TypeIndex;
					if (BitWorker.ContainsBitMask(principalType, 6))
					{
						AddObjectToSync(Steps.Roles, pairObject, manualSync, false);
					}
					else if (BitWorker.ContainsBitMask(principalType, 17))
					{
						AddObjectToSync(Steps.Roles, pairObject, manualSync);
					}
					else
					{
						AddObjectToSync(Steps.Users, pairObject, manualSync);						
					}
				}
				if (pairObject.HasTarget)
				{
					principalType = pairObject.Target.TypeIndex;
					if (BitWorker.ContainsBitMask(principalType, 6))
					{
						AddObjectToSync(Steps.Roles, pairObject, manualSync, false);
					}
					else if (BitWorker.ContainsBitMask(principalType, 17))
					{
						AddObjectToSync(Steps.Roles, pairObject, manualSync);
					}
					else
					{
						AddObjectToSync(Steps.Users, pairObject, manualSync);
					}
				}
				break;
			case ObjTypes.Assembly:
				AddObjectToSync(Steps.Assemblies, pairObject, manualSync);
				break;
			case ObjTypes.Schema:
				AddObjectToSync(Steps.Schemas, pairObject, manualSync);
				break;
			case ObjTypes.PartitionFunction:
				AddObjectToSync(Steps.PartitionFunctions, pairObject, manualSync);
				break;
			case ObjTypes.PartitionScheme:
				AddObjectToSync(Steps.PartitionSchemes, pairObject, manualSync);
				break;
			case ObjTypes.Synonym:
				AddObjectToSync(Steps.Synonyms, pairObject, manualSync);
				break;
			case ObjTypes.Aggregate:
				AddObjectToSync(Steps.Aggregates, pairObject, manualSync);
				break;
			case ObjTypes.Sequence:
				AddObjectToSync(Steps.Sequences, pairObject, manualSync);
				break;
		}
	}
	
	/// <summary>
	/// Defaults to an automatic addition; ignoreSystem becomes true through the next overload.
	/// </summary>
	private void AddObjectToSync(Steps step, ISyncPairObject pairObject)
	{
		AddObjectToSync(step, pairObject, false);
	}

	private void AddObjectToSync(Steps step, ISyncPairObject pairObject, bool manualSync)
	{
		AddObjectToSync(step, pairObject, manualSync, true);
	}

	/// <summary>
	/// Core insertion used by every other overload. A null pair is ignored, so callers may pass a
	/// lookup result directly. An index missing from ObjType.Infos throws. Otherwise the object is
	/// added once per step, keyed by its search levels.
	/// </summary>
	private void AddObjectToSync(Steps step, ISyncPairObject pairObject, bool manualSync, bool ignoreSystem)
	{
		if (ReferenceEquals(pairObject, null))
		{
			return;
		}
		
		TypeInfo type;
		if (!ObjType.Infos.Dictionary.TryGetValue(pairObject.Type.Index, out type))
		{
			throw new ApplicationException("Type not found for object " + pairObject.GetSearchLevels().FullName);
		}

		// The system filter applies only to types that carry the Define extension info and only
		// when ignoreSystem is set. If either existing side's type index contains mask 256, the
		// object is skipped.
		if (type.ExtensionInfos.ExtensionExists(ObjType.Define.ExtensionInfo))
		{
			if (ignoreSystem)
			{
				if (pairObject.HasSource && BitWorker.ContainsBitMask(pairObject.Source.TypeIndex, 256))
				{
					return;
				}
				if (pairObject.HasTarget && BitWorker.ContainsBitMask(pairObject.Target.TypeIndex, 256))
				{
					return;
				}
			}
		}

		SyncObject so;
		SearchLevels<string> searchLevels = pairObject.GetSearchLevels();
		// A repeated call for the same search levels reuses the existing SyncObject instead of
		// adding a duplicate. New entries start as SelectTypes.Select.
		if (!m_arrSteps[step].TryGetValue(searchLevels, out so))
		{
			so = new SyncObject(pairObject, SelectTypes.Select);
			m_arrSteps[step].Add(so);
		}
		// ManualSync is only ever raised here, never cleared, so one manual addition marks the
		// entry for good.
		if (manualSync)
		{
			so.ManualSync = true;
		}
	}

	/// <summary>
	/// Recursive walk that stops at any object SyncHelper.IsDifferent rejects. The children of such
	/// an object are not visited at all.
	/// </summary>
	private void AddToSyncWithChilds(ISyncPairObject obj)
	{
		if (!SyncHelper.IsDifferent(obj.Status))
		{
			return;
		}
	
		AddObjectToSync(obj, false);
	
		foreach (ISyncPairObject child in obj.GetChildren(0))
		{
			AddToSyncWithChilds(child);
		}
	}

	/// <summary>
	/// Dispatches on the same masked type bits as the routing overload. Schema-object entries and
	/// extended properties go straight to their steps; every other type is added with its differing
	/// descendants.
	/// </summary>
	private void AddToSyncManual(ISyncPairObject obj)
	{
		int typeIndex = obj.GetSearchLevels().LastLevel.TypeIndex;

		switch (typeIndex & ObjType.Masks.Type)
		{
			case ObjectType.SchemaObjects:
				AddObjectToSync(Steps.DBGrants, obj, false);
				break;
			case ObjectType.Permission:
				// A permission is not added itself. The object found at its parent search levels
				// is added to DBGrants instead, and a null lookup result is ignored by the null
				// check in the core overload.
				AddObjectToSync(Steps.DBGrants, SyncHelper.FindObject(m_model, obj.GetSearchLevels().GetParentLevels()), false);
				break;
			case ObjTypes.ExtendedProperty:
				AddObjectToSync(Steps.DBExtendedProperties, obj, false);
				break;
			default:
				AddToSyncWithChilds(obj);
				break;
		}
	}

	/// <summary>
	/// Rebuilds every step collection from scratch, so entries from an earlier call never survive.
	/// </summary>
	private void FillCollection(SelectedObjectCollection selectedObjects)
	{
		foreach (KeyValuePair<Steps,SyncObjectCollection> pair in m_arrSteps)
		{
			pair.Value.Clear();
		}
		foreach (SelectedObject selObj in selectedObjects)
		{
			// Selections that no longer resolve in the model are skipped.
			ISyncPairObject obj = SyncHelper.FindObjectIfExists(m_model, selObj.Levels);
			if (ReferenceEquals(obj, null))
			{
				continue;
			}
			AddToSyncManual(obj);
		}
		// Every collected entry is reset to SelectTypes.None after filling, including those
		// created as Select above.
		foreach (KeyValuePair<Steps,SyncObjectCollection> pair in m_arrSteps)
		{
			foreach (SyncObject so in pair.Value)
			{
				so.SelectType = SelectTypes.None;
			}
		}
	}
	#endregion

	/// <summary>
	/// Must run after FillCollection. Each ordered list is stored in its own field, while
	/// m_context.SyncObjects receives the step collections in their unordered form.
	/// </summary>
	private void PrepareToSync()
	{		
		// Упорядочивание UDFs с учетом зависимостей от других UDFs
		// Если UDF зависит от другой UDF и обе не ожидают синхронизации, то они встанут в свои
		// шаблоны в порядке, промеж них ничего не будет. При этом, если зависимая UDF подлежит
		// синхронизации, то зависимая UDF может не найтись в указанном месте - тогда будет ошибка.
		// Поэтому заранее проходим по списку UDFs и выбираем зависимости - добавляя их в шаблон
		// Либо указываем их на место, если они уже есть
		m_lstUpdateUDFsInRightSequence = new SyncObjectCollection(m_model);
		// For each function, every linked function that is itself queued in Steps.Functions ends
		// up before it in the ordered list. Example: A links to B and the list is empty. B is not
		// in the list yet, so B is appended, then A is appended, giving [B, A].
		foreach (SyncObject so in m_arrSteps[Steps.Functions])
		{
			// Functions being removed are appended as they come, with no dependency handling.
			if (so.Status != CompareStatuses.Removed)
			{
				bool udfAdded = m_lstUpdateUDFsInRightSequence.Contains(so);
				ISyncPairObject pairFunctionObject = so.FindObject(m_model);
				// Links are read from the Source side only, and each one is resolved through the
				// source model.
				foreach (Depend dependObject in SyncHelper.GetDependsAboveSafe(pairFunctionObject.Source))
				{
					IModelObject udfObject = m_model.Source.GetObject(m_model.Source.ResolveLink(dependObject.Link.LinkId));
					if (BitWorker.ContainsBitMask(udfObject.TypeIndex, ObjTypes.Function))
					{
						ISyncPairObject udfPairObject = SyncHelper.FindObjectIfExists(m_model, udfObject.GetSearchLevels());
						if (!ReferenceEquals(udfPairObject, null) && m_arrSteps[Steps.Functions].Contains(udfPairObject.GetSearchLevels()))
						{
							bool dependUdfFound = m_lstUpdateUDFsInRightSequence.Contains(udfPairObject);
							// When this function is already in the list (inserted earlier as
							// someone's dependency), a linked function found after it is moved in
							// front of it. A linked function not yet present is inserted directly
							// before it as a new Select entry.
							if (udfAdded)
							{
								if (dependUdfFound)
								{
									SyncObject dependUdfSyncObject = m_lstUpdateUDFsInRightSequence[udfPairObject.GetSearchLevels()];
									// в таблице уже есть объекты - проверить, возможно какой-то из них должен стоять позже
									if (m_lstUpdateUDFsInRightSequence.IndexOf(so) < m_lstUpdateUDFsInRightSequence.IndexOf(dependUdfSyncObject))
									{
										m_lstUpdateUDFsInRightSequence.Remove(dependUdfSyncObject);
										m_lstUpdateUDFsInRightSequence.Insert(m_lstUpdateUDFsInRightSequence.IndexOf(so), dependUdfSyncObject);
									}
								}
								else
								{
									m_lstUpdateUDFsInRightSequence.Insert(m_lstUpdateUDFsInRightSequence.IndexOf(so), new SyncObject(udfPairObject, SelectTypes.Select));
								}
							}
							else
							{
								// в таблице нет объектов
								if (!dependUdfFound)
								{
									// в таблице отсутствует и объект, куда его нужно встать
									m_lstUpdateUDFsInRightSequence.Add(new SyncObject(udfPairObject, SelectTypes.Select));
								}
								// иначе нету смысла вставлять, он встанет на свое место при самостоятельной проверки
							}
						}
					}
				}
				// Appended last, so every dependency added in the loop above precedes it.
				if (!udfAdded)
				{
					m_lstUpdateUDFsInRightSequence.Add(so);
				}
			}
			else
			{
				m_lstUpdateUDFsInRightSequence.Add(so);
			}
		}

		// Same ordering scheme as for functions, applied to procedures and procedure links.
		m_lstUpdateSPsInRightSequence = new SyncObjectCollection(m_model);
		foreach (SyncObject so in m_arrSteps[Steps.Procedures])
		{
			if (so.Status != CompareStatuses.Removed)
			{
				bool spAdded = m_lstUpdateSPsInRightSequence.Contains(so);
				ISyncPairObject pairDBObject = so.FindObject(m_model);
				foreach (Depend dependObject in SyncHelper.GetDependsAboveSafe(pairDBObject.Source))
				{
					IModelObject spObject = m_model.Source.GetObject(m_model.Source.ResolveLink(dependObject.Link.LinkId));
					if (BitWorker.ContainsBitMask(spObject.TypeIndex, ObjTypes.Procedure))
					{
						ISyncPairObject spPairObject = SyncHelper.FindObjectIfExists(m_model, spObject.GetSearchLevels());
						if (!ReferenceEquals(spPairObject, null) && m_arrSteps[Steps.Procedures].Contains(spPairObject.GetSearchLevels()))
						{
							bool dependSPFound = m_lstUpdateSPsInRightSequence.Contains(spPairObject);
							if (spAdded)
							{
								if (dependSPFound)
								{
									SyncObject dependSPSyncObject = m_lstUpdateSPsInRightSequence[spPairObject.GetSearchLevels()];
									// в таблице уже есть объекты - проверить, возможно какой-то из них должен стоять позже
									if (m_lstUpdateSPsInRightSequence.IndexOf(so) < m_lstUpdateSPsInRightSequence.IndexOf(dependSPSyncObject))
									{
										m_lstUpdateSPsInRightSequence.Remove(dependSPSyncObject);
										m_lstUpdateSPsInRightSequence.Insert(m_lstUpdateSPsInRightSequence.IndexOf(so), dependSPSyncObject);
									}
								}
								else
								{
									m_lstUpdateSPsInRightSequence.Insert(m_lstUpdateSPsInRightSequence.IndexOf(so), new SyncObject(spPairObject, SelectTypes.Select));
								}
							}
							else
							{
								// в таблице нет объектов
								if (!dependSPFound)
								{
									// в таблице отсутствует и объект, куда его нужно встать
									m_lstUpdateSPsInRightSequence.Add(new SyncObject(spPairObject, SelectTypes.Select));
								}
								// иначе нету смысла вставлять, он встанет на свое место при самостоятельной проверки
							}
						}
					}
				}
				if (!spAdded)
				{
					m_lstUpdateSPsInRightSequence.Add(so);
				}
			}
			else
			{
				m_lstUpdateSPsInRightSequence.Add(so);
			}
		}

		// Same ordering scheme again, applied to assemblies and links to assemblies.
		m_lstUpdateAsmbsInRightSequence = new SyncObjectCollection(m_model);
		foreach (SyncObject so in m_arrSteps[Steps.Assemblies])
		{
			if (so.Status != CompareStatuses.Removed)
			{
				bool asmbAdded = m_lstUpdateAsmbsInRightSequence.Contains(so);
				ISyncPairObject pairDBObject = so.FindObject(m_model);
				foreach (Depend dependObject in SyncHelper.GetDependsAboveSafe(pairDBObject.Source))
				{
					IModelObject asmbObject = m_model.Source.GetObject(m_model.Source.ResolveLink(dependObject.Link.LinkId));
					if (BitWorker.ContainsBitMask(asmbObject.TypeIndex, ObjTypes.Assembly))
					{
						ISyncPairObject asmbPairObject = SyncHelper.FindObjectIfExists(m_model, asmbObject.GetSearchLevels());
						if (!ReferenceEquals(asmbPairObject, null) && m_arrSteps[Steps.Assemblies].Contains(asmbPairObject.GetSearchLevels()))
						{
							bool dependAssemblyFound = m_lstUpdateAsmbsInRightSequence.Contains(asmbPairObject);
							if (asmbAdded)
							{
								if (dependAssemblyFound)
								{
									SyncObject dependAsmbSyncObject = m_lstUpdateAsmbsInRightSequence[asmbPairObject.GetSearchLevels()];
									// в таблице уже есть объекты - проверить, возможно какой-то из них должен стоять позже
									if (m_lstUpdateAsmbsInRightSequence.IndexOf(so) < m_lstUpdateAsmbsInRightSequence.IndexOf(dependAsmbSyncObject))
									{
										m_lstUpdateAsmbsInRightSequence.Remove(dependAsmbSyncObject);
										m_lstUpdateAsmbsInRightSequence.Insert(m_lstUpdateAsmbsInRightSequence.IndexOf(so), dependAsmbSyncObject);
									}
								}
								else
								{
									m_lstUpdateAsmbsInRightSequence.Insert(m_lstUpdateAsmbsInRightSequence.IndexOf(so), new SyncObject(asmbPairObject, SelectTypes.Select));
								}
							}
							else
							{
								// в таблице нет объектов
								if (!dependAssemblyFound)
								{
									// в таблице отсутствует и объект, куда его нужно встать
									m_lstUpdateAsmbsInRightSequence.Add(new SyncObject(asmbPairObject, SelectTypes.Select));
								}
								// иначе нету смысла вставлять, он встанет на свое место при самостоятельной проверки
							}
						}
					}
				}
				if (!asmbAdded)
				{
					m_lstUpdateAsmbsInRightSequence.Add(so);
				}
			}
			else
			{
				m_lstUpdateAsmbsInRightSequence.Add(so);
			}
		}

		// Only roles being removed are reordered, using the target-side AuthorizationPrincipal
		// property. The dropped role is placed before the principal that owns it, and other roles
		// are appended unchanged.
		m_lstDropRolesInRightSequence = new SyncObjectCollection(m_model);
		foreach (SyncObject so in m_arrSteps[Steps.Roles])
		{
			if (so.Status == CompareStatuses.Removed)
			{
				bool roleDropped = m_lstDropRolesInRightSequence.Contains(so);
				IPropertyValue<SearchLevels> objectValue;
				IModelObject authorizationPrincipal = null;
				if (so.FindObject(m_model).Target.Properties.TryGetNotNullProperty(ObjProperty.Infos.AuthorizationPrincipal, out objectValue))
				{
					authorizationPrincipal = m_model.Target.GetObject(SyncHelper.ResolveLevels(m_model.Target, objectValue.Value));
				}
				if (!ReferenceEquals(authorizationPrincipal, null))
				{
					// The owner is considered only when its type index matches one of these two
					// masks, and only when it is also queued in Steps.Roles.
					if (BitWorker.ContainsBitMask(authorizationPrincipal.TypeIndex, 17039366, 17039377))
					{
						ISyncPairObject ownerPairObject = SyncHelper.FindObjectIfExists(m_model, authorizationPrincipal.GetSearchLevels());
						if (!ReferenceEquals(ownerPairObject, null) && m_arrSteps[Steps.Roles].Contains(ownerPairObject.GetSearchLevels()))
						{
							bool dependRoleFound = m_lstDropRolesInRightSequence.Contains(ownerPairObject);
							if (roleDropped)
							{
								if (dependRoleFound && m_lstDropRolesInRightSequence.IndexOf(so) > m_lstDropRolesInRightSequence.IndexOf(ownerPairObject))
								{
									// Удаляем этот объект и вставляем перед объектом authorizationPrincipal
									m_lstDropRolesInRightSequence.RemoveAt(m_lstDropRolesInRightSequence.IndexOf(so));
									m_lstDropRolesInRightSequence.Insert(m_lstDropRolesInRightSequence.IndexOf(ownerPairObject), so);
								}
							}
							else if (dependRoleFound)
							{
								// Example: the list is [Owner] and R is owned by Owner. R is
								// inserted at Owner's index 0, giving [R, Owner], so R is dropped
								// first.
								m_lstDropRolesInRightSequence.Insert(m_lstDropRolesInRightSequence.IndexOf(ownerPairObject), so);
							}
							else
							{
								// В таблице отсутствует и объект, куда его нужно встать
								m_lstDropRolesInRightSequence.Add(so);
							}
						}
					}
				}
				// Catches every case the branches above did not place, such as an owner that is
				// missing or not queued.
				if (!m_lstDropRolesInRightSequence.Contains(so))
				{
					m_lstDropRolesInRightSequence.Add(so);
				}
			}
			else
			{
				m_lstDropRolesInRightSequence.Add(so);
			}
		}

		// Сначала в список попадают схемы, затем все остальные объекты
		m_lstDropAuthorizationRightSequence = new SyncObjectCollection(m_model);
		// Two passes: schema-type entries first, then every remaining entry in its original order.
		// The Contains check prevents schemas from being added twice.
		for (int i = 0; i < m_arrSteps[Steps.AuthorizationObjects].Count; ++i)
		{
			SyncObject so = m_arrSteps[Steps.AuthorizationObjects][i];
			if (BitWorker.ContainsBitMask(so.GetSearchLevels().LastLevel.TypeIndex, ObjTypes.Schema))
			{
				m_lstDropAuthorizationRightSequence.Add(so);
			}
		}
		foreach (SyncObject so in m_arrSteps[Steps.AuthorizationObjects])
		{
			if (!m_lstDropAuthorizationRightSequence.Contains(so))
			{
				m_lstDropAuthorizationRightSequence.Add(so);
			}
		}

		// Заполняем объекты для синхронизации в стандартном порядке
		m_context.SyncObjects.Clear();
		// These six steps are not copied here; their objects reach the sync through other paths or
		// through the ordered lists built above. All other steps are copied in the enumeration
		// order of m_arrSteps.
		foreach (KeyValuePair<Steps,SyncObjectCollection> pair in m_arrSteps)
		{
			Steps step = pair.Key;
			switch (step)
			{
				case Steps.FKeys:
				case Steps.Triggers:
				case Steps.TablesRecreate:
				case Steps.Statistics:
				case Steps.Owners:
				case Steps.AuthorizationObjects:
					continue;
			}
			foreach (SyncObject so in pair.Value)
			{
				m_context.SyncObjects.Add(so);
			}
		}
	}
}
/*namespace Quest.Schema.MSSQL.Sync.SyncLegacy*/ }
