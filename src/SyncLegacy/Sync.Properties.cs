/*
 * Yields the ids of actions that synchronize extended properties, following the sync steps and the
 * model's pair tree. SynchronizeExtendedProperties is the entry point. It handles database-level
 * properties first, then each object in the remaining steps. It takes a create path when the
 * target object is missing or is created in this sync, and an alter path otherwise. Both paths
 * recurse into child objects, skipping extended-property children already handled directly. They
 * do not descend below schemas, database principals or permissions. All results are produced
 * lazily as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
	public partial class Sync
	{
		private IEnumerable<int> SynchronizeExtendedProperties ()
		{
			// Nothing is yielded when the target model has no extended-property type, or when
			// either the exclude option or the ignore option is set.
			if (!m_context.Model.Target.ContainsTreeMainType (Quest.Schema.MSSQL.Interfaces.ObjType.Infos.ExtendedProperty) ||
				m_context.Options.Get<bool> (Quest.Schema.MSSQL.Interfaces.Options.Model.Sync.ExcludeExtendedProperties) ||
				m_context.Options.Get<bool> (Quest.Schema.MSSQL.Interfaces.Options.Model.Compare.IgnoreExtendedProperties))
				yield break;
			// Database-level extended properties are handled first, one alter pass per object in
			// that step.
			foreach (var syncObject in m_arrSteps[Steps.DBExtendedProperties])
			{
				var syncPair = syncObject.FindObject (m_model);
				foreach (var id in SynchonizeExtendedPropertyAlterEx (syncPair))
					yield return id;
			}
			foreach (var step in m_arrSteps)
			{
				switch (step.Key)
				{
					// These steps are passed over in the per-object walk; DBExtendedProperties was
					// already handled above.
					case Steps.FKeys:
					case Steps.Triggers:
					case Steps.TablesRecreate:
					case Steps.Statistics:
					case Steps.Owners:
					case Steps.AuthorizationObjects:
					case Steps.DBGrants:
					case Steps.DBExtendedProperties:
						continue;
				}
				foreach (var syncObject in step.Value)
				{
					var syncPair = SyncHelper.FindObjectIfExists (m_model, syncObject.GetSearchLevels ());
					// Objects not found in the model, or with no source side, have nothing to copy
					// and are skipped.
					if (object.ReferenceEquals (syncPair, null) || object.ReferenceEquals (syncPair.Source, null))
						continue;
					// When the target is absent or the object is created during this sync, all
					// source properties are created rather than compared.
					if (object.ReferenceEquals (syncPair.Target, null) || m_context.IsCreated (syncPair.Source.GetSearchLevels ())) {
						foreach (var id in SynchronizeExtendedPropertiesCreate (syncPair.Source))
							yield return id;
					} else {
						foreach (var id in SynchronizeExtendedPropertiesAlter (syncPair))
							yield return id;
					}
				}
			}
		}
		private IEnumerable<int> SynchronizeExtendedPropertiesCreate (IModelObject syncObject, bool errorMode = false)
		{
			// A system-named object switches on error mode, which is passed to every descendant.
			// Each extended property in that subtree then gets a CannotSynchronize message and a
			// comment action instead of create actions.
			if (!errorMode && syncObject.Properties.TryGetNotNullProperty (Quest.Schema.MSSQL.Interfaces.ObjProperty.Infos.IsSystemNamed, out var isSystemNamed) &&
				isSystemNamed.Value)
				errorMode = true;
			// The ExtendedProperty filter selects the extended properties directly owned by this object;
			// all other children are visited in the recursive pass below.
			foreach (var child in syncObject.GetChildren (ObjTypes.ExtendedProperty))
			{
				if (!errorMode)
				{
					foreach (var id in SyncManager.GenerateActionsCreate (m_context, child))
						yield return id;
				}
				else
				{
					var message = new Message(Quest.Schema.Common.Interfaces.CommonMessages.Synchronizer.CannotSynchronize);
					message.Add (Quest.Schema.Common.Interfaces.CommonMsgArguments.Obj, child.GetSearchLevels ());
					SyncManager.AddActionMessage (m_context, message);
					foreach (var id in SyncManager.GenerateActionsComment (m_context,
						string.Format ("Cannot synchronize extended property '{0}' for {1} by reason of object is system named", child.Name, syncObject.GetSearchLevels ().FullName)))
						yield return id;
				}
			}
			// Schemas, database principals and permissions contribute only their own properties;
			// their children are not visited.
			switch (syncObject.TypeIndex & ObjType.Masks.Type) {
				case ObjTypes.Schema:
				case ObjTypes.DatabasePrincipal:
				case ObjTypeGroup.Infos.Permission:
					yield break;
			}
			foreach (var child in syncObject.GetChildren (0))
			{
				// Extended-property children were already processed by the loop above, so they are
				// skipped here to avoid duplicate actions.
				if (Quest.Schema.Common.Interfaces.BitWorker.ContainsBitMask (child.TypeIndex, ObjTypes.ExtendedProperty))
					continue;
				foreach (var id in SynchronizeExtendedPropertiesCreate (child, errorMode))
					yield return id;
			}
		}
		private IEnumerable<int> SynchronizeExtendedPropertiesAlter (ISyncPairObject syncPair)
		{
			// A pair with no source side yields nothing.
			if (object.ReferenceEquals (syncPair.Source, null))
				yield break;
			foreach (var child in syncPair.GetChildren (ObjTypes.ExtendedProperty))
				foreach (var id in SynchonizeExtendedPropertyAlterEx (child))
					yield return id;
			switch (syncPair.Source.TypeIndex & ObjType.Masks.Type)
			{
				case ObjTypes.Schema:
				case ObjTypes.DatabasePrincipal:
				case ObjTypeGroup.Infos.Permission:
					yield break;
			}
			foreach (var child in syncPair.GetChildren (0))
			{
				// Children with no source are skipped, as are extended properties already handled
				// above.
				if (Quest.Schema.Common.Interfaces.BitWorker.ContainsBitMask (child.Type.Index, ObjTypes.ExtendedProperty) ||
					object.ReferenceEquals (child.Source, null))
					continue;
				// This uses the same create-or-alter rule as the entry point, applied recursively
				// to each child pair.
				if (object.ReferenceEquals (child.Target, null) || m_context.IsCreated (child.Source.GetSearchLevels ())) {
					foreach (var id in SynchronizeExtendedPropertiesCreate (child.Source))
						yield return id;
				} else {
					foreach (var id in SynchronizeExtendedPropertiesAlter (child))
						yield return id;
				}
			}
		}
	}
}
