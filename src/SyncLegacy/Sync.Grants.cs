/*
 * Produces the grant actions of a schema synchronization as a lazy sequence of integer action ids
 * from SyncManager. SynchronizeGrants is the entry point. It stops at once when permissions are
 * excluded, and when permissions are ignored in comparison it reissues target grants on recreated
 * objects. Otherwise it walks the planned steps. Each pair found there goes either to
 * SynchronizeGrantsCreate, which emits create-grant actions for everything under a source object,
 * or to SynchronizeGrantsAlter. That method recurses through pairs and hands each permission
 * holder to SynchronizeGrantAlterEx, which acts on per-grant compare statuses. Because every
 * method is an iterator, nothing runs until the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.MSSQL.Actions;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.MSSQL.Sync.Workers.Sync;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Interfaces.Compare;
using SyncOptions = Quest.Schema.MSSQL.Interfaces.Options.Model.Sync;
using CompareOptions = Quest.Schema.MSSQL.Interfaces.Options.Model.Compare;


namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
    public partial class Sync
    {
        /// <summary>
        /// Object group queried for dropped objects; their names are then excluded as permission
        /// holders when permissions are ignored.
        /// </summary>
        private const int DroppedOwnerGroup = ObjTypes.DatabasePrincipal;

        /// <summary>
        /// The option checks pick one of three paths, and in the normal path the DBGrants step is
        /// handled before all other steps.
        /// </summary>
        private IEnumerable<int> SynchronizeGrants()
        {
            // Excluding permissions takes precedence over every other path, including the
            // ignore-permissions branch.
            if (m_context.Options.Get<bool>(SyncOptions.ExcludePermissions))
                yield break;

            // With permissions ignored in comparison, no grant is diffed. Only grants on objects
            // the state collection marks as recreated are issued again, read from the target
            // model, and the method ends there.
            if (m_context.Options.Get<bool>(CompareOptions.IgnorePermissions))
            {
                List<string> droppedNames = new List<string>();
                // The index of the last search level serves as the name compared against holder
                // names below.
                foreach (SearchLevels<string> levels in m_context.StateCollection.GetObjects(DroppedOwnerGroup, IsDropped))
                    droppedNames.Add(levels.LastLevel.Index);

                List<SearchLevels<string>> recreated = new List<SearchLevels<string>>(m_context.StateCollection.GetObjects(HasPermissions, IsRecreated));
                foreach (SearchLevels<string> levels in recreated)
                {
                    IModelObject target = m_context.Model.Target.GetObject(levels);
                    foreach (IModelObject holder in target.GetChildren(ObjectType.SchemaObjects))
                    {
                        // A holder whose name matches a dropped object gets no grants reissued.
                        if (droppedNames.Contains(holder.Name))
                            continue;

                        foreach (IModelObject permission in holder.GetChildren(ObjectType.Permission))
                        {
                            // The target object is passed as the grant's parent, so the grant is
                            // issued on the same object it was read from.
                            foreach (int action in SyncManager.GenerateActionsCreateGrant(m_context, target, permission))
                                yield return action;
                        }
                    }
                }
                yield break;
            }

            // Database-level permission holders are diffed first, each located in the model
            // through its sync object.
            foreach (SyncObject syncObject in m_arrSteps[Steps.DBGrants])
            {
                ISyncPairObject permissionHolder = syncObject.FindObject(m_model);
                foreach (int action in SynchronizeGrantAlterEx(permissionHolder))
                    yield return action;
            }

            // Every other step is scanned afterwards; the listed steps are skipped, DBGrants
            // because the loop above already handled it.
            foreach (KeyValuePair<Steps, SyncObjectCollection> step in m_arrSteps)
            {
                switch (step.Key)
                {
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

                foreach (SyncObject syncObject in step.Value)
                {
                    ISyncPairObject syncPair = SyncHelper.FindObjectIfExists(m_model, syncObject.GetSearchLevels());
                    // Objects absent from the model, or with no source side, have nothing to grant
                    // and are skipped.
                    if (object.ReferenceEquals(syncPair, null) || object.ReferenceEquals(syncPair.Source, null))
                        continue;

                    // A missing target, or an object this sync is creating, has no grants in place
                    // to compare, so all its source grants are created; otherwise its grants are
                    // diffed.
                    if (object.ReferenceEquals(syncPair.Target, null)
                        || m_context.IsCreated(syncPair.Source.GetSearchLevels()))
                    {
                        foreach (int action in SynchronizeGrantsCreate(syncPair.Source))
                            yield return action;
                    }
                    else
                    {
                        foreach (int action in SynchronizeGrantsAlter(syncPair))
                            yield return action;
                    }
                }
            }
        }

        /// <summary>
        /// Emits a create-grant action for every permission under every permission holder of the
        /// object, passing the object itself as the grant's parent, and then descends into its
        /// children.
        /// </summary>
        private IEnumerable<int> SynchronizeGrantsCreate(IModelObject syncObject)
        {
            var children = syncObject.GetChildren(ObjectType.SchemaObjects);

            foreach (var holder in children)
            {
                var children2 = holder.GetChildren(ObjectType.Permission);
                foreach (var permission in children2)
                {
                    foreach (int action in SyncManager.GenerateActionsCreateGrant(m_context, syncObject, permission))
                        yield return action;
                }
            }

            // Synchronize grants of child objects
            switch(syncObject.TypeIndex & ObjectType.ObjectGroup)
            {
                // Objects in these groups end the recursion, so no grants of their children are
                // emitted from here.
                case ObjectType.Tables:
                case ObjectType.Relational:
                case ObjectType.Programmability:
                    break;

                default:
                    children = syncObject.GetChildren();
                    foreach(var child in children)
                    {
                        // Permission holders are skipped because their permissions were emitted in
                        // the first loop.
                        if (!child.TypeIndex.ContainsBitMask(ObjectType.SchemaObjects))
                            foreach (int action in SynchronizeGrantsCreate(child))
                                yield return action;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles pairs present on both sides: each permission holder is diffed, then each child
        /// is sent to create or alter by the same rule as the step loop in SynchronizeGrants.
        /// </summary>
        private IEnumerable<int> SynchronizeGrantsAlter(ISyncPairObject syncPair)
        {
            if (object.ReferenceEquals(syncPair.Source, null))
                yield break;

            IEnumerable<ISyncPairObject> children = syncPair.GetChildren(ObjectType.SchemaObjects);
            foreach (ISyncPairObject permissionHolder in children)
            {
                foreach (int action in SynchronizeGrantAlterEx(permissionHolder))
                    yield return action;
            }

            switch (syncPair.Source.TypeIndex & ObjectType.ObjectGroup)
            {
                case ObjectType.Tables:
                case ObjectType.Relational:
                case ObjectType.Programmability:
                    break;
                default:
                    // Children are requested with 0 instead of a type filter; holders and children
                    // without a source are filtered out below.
                    IEnumerable<ISyncPairObject> children2 = syncPair.GetChildren(0);
                    foreach (var item in children2)
                    {
                        if (item.Type.Index.ContainsBitMask(ObjectType.SchemaObjects)
                            || object.ReferenceEquals(item.Source, null))
                            continue;
                        if (object.ReferenceEquals(item.Target, null)
                            || m_context.IsCreated(item.Source.GetSearchLevels()))
                        {
                            foreach (int action in SynchronizeGrantsCreate(item.Source))
                                yield return action;
                        }
                        else
                        {
                            foreach (int action in SynchronizeGrantsAlter(item))
                                yield return action;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Finds the holder's parent pair through its parent search levels and acts on each grant
        /// by compare status. Added creates from the source. Unsame drops the target grant. Extra
        /// drops the target grant and then creates the source one. Any other status yields nothing.
        /// </summary>
        private IEnumerable<int> SynchronizeGrantAlterEx(ISyncPairObject permissionHolder)
        {
            var parentObject = SyncHelper.FindObject(m_model, permissionHolder.GetSearchLevels().GetParentLevels());
            // Without a source-side parent nothing is emitted, because created grants are attached
            // to the source parent.
            if (!object.ReferenceEquals(parentObject.Source, null))
            {
                IEnumerable<ISyncPairObject> grants = permissionHolder.GetChildren(ObjectType.Permission);                        
                
                foreach (ISyncPairObject grant in grants)
                {                                


                    if (grant.Status == CompareStatuses.Added)
                    {
                        foreach (int action in SyncManager.GenerateActionsCreateGrant(m_context, parentObject.Source, grant.Source))
                            yield return action;
                    }
                    else if (grant.Status == CompareStatuses.Unsame)
                    {
                        foreach (int action in SyncManager.GenerateActionsDropGrant(m_context, parentObject.Target, grant.Target))
                            yield return action;
                    }
                    else if (grant.Status == CompareStatuses.Extra)
                    {
                        // The drop is yielded before the create, so callers receive the two
                        // actions in that order.
                        foreach (int action in SyncManager.GenerateActionsDropGrant(m_context, parentObject.Target, grant.Target))
                            yield return action;

                        foreach (int action in SyncManager.GenerateActionsCreateGrant(m_context, parentObject.Source, grant.Source))
                            yield return action;
                    }
                }
            }
        }
        
    }
}
