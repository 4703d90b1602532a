/*
 * Grows the set of schema objects queued for synchronization until no step has unprocessed
 * entries. FillDepends walks the step collections in m_arrSteps in a fixed order. For each entry
 * not yet marked Processed, it finds the compared pair in m_model and uses the pair's
 * CompareStatuses value, and sometimes its sync method, to decide which related objects must also
 * be queued. Those objects go through AddObjectToSync or into the drop, bind and unbind lists in
 * m_arrStepsForTreeNode. Queuing can append entries to steps that already ran in the current pass,
 * so the whole walk repeats until TestAllProcessed returns true. The callback is polled after each
 * handled entry, and an abort returns at once, leaving later entries unprocessed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.Tree;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.Divisors;
using Quest.Schema.MSSQL.Interfaces.ObjProperty;
using Quest.Schema.MSSQL.Sync.Workers.Sync;
using Quest.Schema.MSSQL.Sync.Workers.Sync.SyncTable;
using Quest.Shared;
using Quest.Shared.Decorators.Values;
using Quest.Shared.Processing;
using CompareOptions = Quest.Schema.MSSQL.Interfaces.Options.Model.Compare;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
    public partial class Sync
    {
        /// <summary>
        /// Finds all necessary objects to Synchronize.
        /// </summary>
        private void FillDepends(ICallBack callback)
        {
            // Both divisors are cast to the two-part version/edition divisor so the More9 and
            // Only8 conditions can be tested against them. A model whose divisor is any other type
            // makes the cast throw InvalidCastException before any step is visited.
            var targetDivisor = ((TwoPartDivisor <IntervalDivisor <Version>, ArrayDivisor <ServerEngineEditions>>) Model.Target.Divisor);
            var sourceDivisor = ((TwoPartDivisor <IntervalDivisor <Version>, ArrayDivisor <ServerEngineEditions>>) Model.Source.Divisor);

            // Each pass of this loop visits every step once, in the order of the regions below.
            // Every step is walked with an index, and Count is read again on each turn. Entries
            // appended to a step while its own loop runs are therefore handled in the same pass.
            // Entries appended to a step whose loop has already run wait for the next pass.
            do
            {
                #region Users

                for (int index = 0; index < m_arrSteps[Steps.Users].Count; index++)
                {
                    // Every region reads its entry by index rather than with foreach, so the
                    // collection can grow during the loop without invalidating an enumerator.
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Users][index];

                    // The Processed flag is the only guard against handling an entry twice across
                    // passes. Each region sets it after the entry's work, whether or not anything
                    // was queued.
                    if (!sourceSyncObject.Processed)
                    {
                        // FindObject yields the compared pair, which has a Source side, a Target
                        // side or both, depending on the status.
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        // Users get dependency work only when they differ and are Missed; users
                        // with other statuses are only marked processed. The two divisor checks
                        // are separate if statements, so a target that satisfied both More9 and
                        // Only8 would get both AddAuthorizedObjects and AddOwnedObjects.
                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject) && sourceSyncObject.Status == CompareStatuses.Missed)
                        {
                            if (Divisors.Conditions.All.More9.IsTrue(targetDivisor) == true)
                            {
                                AddAuthorizedObjects(sourceSyncObject);
                            }
                            if (Divisors.Conditions.All.Only8.IsTrue(targetDivisor) == true)
                            {
                                AddOwnedObjects(sourceSyncObject);
                            }
                        }

                        // Processed is set before the abort check, so an entry that was just
                        // handled counts as done even when the method returns right after it.
                        sourceSyncObject.Processed = true;

                        // When an abort is seen, the method returns from inside the outer loop,
                        // and TestAllProcessed is not consulted for that pass.
                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region DBRoles

                for (int index = 0; index < m_arrSteps[Steps.Roles].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Roles][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        // A role is followed only when it differs in something beyond non-schema
                        // properties. Its status then picks one of two paths, and
                        // AddAuthorizationPrincipal runs after either of them.
                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {

                            // A role that still exists in the source has its members checked. Each
                            // member is read from the source role's children and resolved to a
                            // principal; when that principal's pair is Added, it is queued so that
                            // it is created together with the role.
                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                            {

                                // The member children are selected by the single type index in the
                                // array. Their Source is enumerated, so this path is taken only
                                // when the status is not Missed.
                                foreach (IModelObject roleMember in sourceSyncObject.FindObject(m_model).Source.GetChildren(new[] { 41943040 }))
                                {
                                    SearchLevels sourceSearchLevels;
                                    SearchLevels<string> targetSearchLevels;

                                    // ReferencedPrincipal holds search levels relative to the
                                    // source member. GetProperty is used without a null check, so
                                    // every member child is expected to carry this property.
                                    sourceSearchLevels = roleMember.Properties.GetProperty<SearchLevels>(
                                                                ObjProperty.Infos.ReferencedPrincipal).Value;

                                    // ResolveLevels turns the relative levels into string levels
                                    // that can be looked up in the comparison model.
                                    // FindObjectIfExists returns null when no pair exists, and a
                                    // member without a pair is skipped.
                                    targetSearchLevels = SyncHelper.ResolveLevels(Model.Source, sourceSearchLevels);

                                    ISyncPairObject childSyncRoleMemberPairObject =
                                        SyncHelper.FindObjectIfExists(m_model, targetSearchLevels);
                                    
                                    // Only an Added principal is queued here. Principals that
                                    // already exist in the target, whether Equal or Modified, need
                                    // nothing for the membership.
                                    if (!ReferenceEquals(childSyncRoleMemberPairObject, null) &&
                                        childSyncRoleMemberPairObject.Status == CompareStatuses.Added)
                                        // Add roles for future sync.
                                        AddObjectToSync(childSyncRoleMemberPairObject);

                                }
                            }
                            else
                            {
                                // A role that is Missed from the source gets its authorized
                                // objects collected, but only when the target satisfies More9.
                                if (Divisors.Conditions.All.More9.IsTrue(targetDivisor) == true)
                                {
                                    AddAuthorizedObjects(sourceSyncObject);
                                }
                            }

                            // AddAuthorizationPrincipal runs for every differing role, whichever
                            // branch was taken above.
                            AddAuthorizationPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region CLR assemblies

                for (int index = 0; index < m_arrSteps[Steps.Assemblies].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Assemblies][index];

                    if (!sourceSyncObject.Processed)
                    {
                        // Elsewhere in this method, an Added pair is used only through its Source
                        // and a Missed pair only through its Target. For this reason, work on the
                        // target side is skipped for Added entries, and work on the source side is
                        // skipped for Missed entries.
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            // FillDependsUnder is called only when the assembly has a target side,
                            // so an Added assembly skips it.
                            if (sourceSyncObject.Status != CompareStatuses.Added)
                                FillDependsUnder(pairObject);

                            // FillDependsAbove is called only when the assembly has a source side,
                            // so a Missed assembly skips it.
                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                                FillDependsAbove(pairObject);

                            // Assemblies queue their authorization principal but no node owner,
                            // unlike most of the regions below.
                            AddAuthorizationPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Schemas

                for (int index = 0; index < m_arrSteps[Steps.Schemas].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Schemas][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        // Only a schema that is Missed from the source has its owned objects
                        // collected. AddAuthorizationPrincipal still runs for every differing
                        // schema, whatever its status.
                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            if (sourceSyncObject.Status == CompareStatuses.Missed)
                                AddOwnedObjects(sourceSyncObject);

                            AddAuthorizationPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Owners

                for (int index = 0; index < m_arrSteps[Steps.Owners].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Owners][index];

                    if (!sourceSyncObject.Processed)
                    {
                        // Owners are followed only when both models fall in the same divisor
                        // class, that is, both Only8 or both More9. With a mixed pair, or when
                        // neither condition holds, the entry is marked processed and nothing is
                        // queued for it.
                        if (((Divisors.Conditions.All.Only8.IsTrue(targetDivisor) == true) &&
                             (Divisors.Conditions.All.Only8.IsTrue(sourceDivisor) == true)) ||
                            ((Divisors.Conditions.All.More9.IsTrue(targetDivisor) == true) &&
                             (Divisors.Conditions.All.More9.IsTrue(sourceDivisor) == true)))
                        {
                            // The pair lookup and the difference check happen only after the
                            // divisor test, so entries skipped by that test never call FindObject.
                            ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                            if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                            {
                                // ResolveOwner maps the owner entry's search levels to the levels
                                // of the owning object. When that object has a pair in the model,
                                // the pair is queued whatever its status; when it has no pair,
                                // nothing is queued.
                                SearchLevels<string> objectSearchLevels = SyncHelper.ResolveOwner(m_model, sourceSyncObject.GetSearchLevels());
                                ISyncPairObject newPairObject =
                                    SyncHelper.FindObjectIfExists(m_model, objectSearchLevels);

                                if (!ReferenceEquals(newPairObject, null))
                                    AddObjectToSync(newPairObject);
                            }
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Defaults

                for (int index = 0; index < m_arrSteps[Steps.Defaults].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Defaults][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            // Both Missed and Modified defaults are first unbound from every
                            // target object that refers to them through the Default property. Each
                            // such object goes into UnbindDefaults, paired with the target
                            // default. An Added default has no target bindings and skips this
                            // step.
                            if (sourceSyncObject.Status == CompareStatuses.Missed || sourceSyncObject.Status == CompareStatuses.Modified)
                            { 
                                // The target side's dependents are read through the Safe variant.
                                // Only dependencies that are marked as coming from a property, and
                                // whose property index is the Default property's index, lead to an
                                // unbind.
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
                                {
                                    if (depend.Type.FromProperty && depend.Type.PropertyIndex == ObjProperty.Infos.Default.Index)
                                    {
                                        // unbind in target
                                        IModelObject objectToUnbind = Model.Target.GetObjectByLink(depend.Link.LinkId);
                                        // Entries are stored as the bound object followed by the
                                        // default. The Types and Tables regions also put the bound
                                        // object first when they add to these lists.
                                        m_arrStepsForTreeNode[StepsForTreeNode.UnbindDefaults].AddWithCheck(objectToUnbind, pairObject.Target);
                                    }
                                }
                            }
                            // Only a Modified default is bound again afterwards. The binding list
                            // is built from the source default's dependents, resolved in the
                            // source model, so the default ends up bound to the same objects that
                            // use it in the source. A Missed default is only unbound.
                            if (sourceSyncObject.Status == CompareStatuses.Modified)
                            {
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Source))
                                {
                                    if (depend.Type.FromProperty && depend.Type.PropertyIndex == ObjProperty.Infos.Default.Index)
                                    {
                                        // bind in source
                                        IModelObject objectToBind = Model.Source.GetObjectByLink(depend.Link.LinkId);
                                        m_arrStepsForTreeNode[StepsForTreeNode.BindDefaults].AddWithCheck(objectToBind, pairObject.Source);
                                    }
                                }
                            }

                            // AddNodeOwner runs for every differing default, including Added ones,
                            // which skip both binding loops above.
                            AddNodeOwner(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Rules

                for (int index = 0; index < m_arrSteps[Steps.Rules].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Rules][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            // This region mirrors the Defaults region, but keys on the Rule
                            // property and fills the UnbindRules and BindRules lists instead. As
                            // with defaults, a Missed rule is only unbound, a Modified rule is
                            // unbound and then bound again, and an Added rule only gets its owner
                            // queued.
                            if (sourceSyncObject.Status == CompareStatuses.Missed || sourceSyncObject.Status == CompareStatuses.Modified)
                            {
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
                                {
                                    if (depend.Type.FromProperty && depend.Type.PropertyIndex == ObjProperty.Infos.Rule.Index)
                                    {
                                        // unbind in target
                                        IModelObject objectToUnbind = Model.Target.GetObjectByLink(depend.Link.LinkId);
                                        m_arrStepsForTreeNode[StepsForTreeNode.UnbindRules].AddWithCheck(objectToUnbind, pairObject.Target);
                                    }
                                }
                            }
                            if (sourceSyncObject.Status == CompareStatuses.Modified)
                            {
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Source))
                                {
                                    if (depend.Type.FromProperty && depend.Type.PropertyIndex == ObjProperty.Infos.Rule.Index)
                                    {
                                        // bind in source
                                        IModelObject objectToBind = Model.Source.GetObjectByLink(depend.Link.LinkId);
                                        m_arrStepsForTreeNode[StepsForTreeNode.BindRules].AddWithCheck(objectToBind, pairObject.Source);
                                    }
                                }
                            }

                            AddNodeOwner(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Types

                for (int index = 0; index < m_arrSteps[Steps.Types].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Types][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {

                            // The second comparison also excludes the Default and Rule properties.
                            // A type that still differs here has changed its definition and takes
                            // the full path below; a type that differs only in its bound default
                            // or rule takes the else branch, which only swaps those bindings.
                            if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject, ObjProperty.Infos.Default, ObjProperty.Infos.Rule))
                            {
                                // A type that is Missed, or that is rebuilt by drop and create,
                                // affects every target object that uses it, so each target
                                // dependent goes through AnalyzeAndFillDepends with this pair. For
                                // example, a Modified type whose sync method is Alter skips this
                                // loop, while the same type synced by DropCreate runs it.
                                if (sourceSyncObject.Status == CompareStatuses.Missed || SyncManager.GetSyncMethod(m_context, pairObject) == SyncMethods.DropCreate)
                                {
                                    foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
                                    {
                                        IModelObject newObj = Model.Target.GetObjectByLink(depend.Link.LinkId);

                                        AnalyzeAndFillDepends(newObj, pairObject);
                                    }
                                }

                                // The type's own default and rule are unbound on the target side
                                // whenever the type exists there. Either reference may be absent,
                                // in which case GetRefObjectIfExists returns null and that unbind
                                // is skipped.
                                if (sourceSyncObject.Status != CompareStatuses.Added)
                                {
                                    // unbind Default and Rule for old
                                    IModelObject refObject;

                                    refObject = SyncHelper.GetRefObjectIfExists(pairObject.Target, ObjProperty.Infos.Default);
                                    if (!ReferenceEquals(refObject, null))
                                        m_arrStepsForTreeNode[StepsForTreeNode.UnbindDefaults].AddWithCheck(pairObject.Target, refObject);

                                    refObject = SyncHelper.GetRefObjectIfExists(pairObject.Target, ObjProperty.Infos.Rule);
                                    if (!ReferenceEquals(refObject, null))
                                        m_arrStepsForTreeNode[StepsForTreeNode.UnbindRules].AddWithCheck(pairObject.Target, refObject);
                                }

                                // Bind Default and Rule for new
                                if (sourceSyncObject.Status != CompareStatuses.Missed)
                                {
                                    // The bind list is filled from the source type's references,
                                    // so the type ends up bound to the default and rule it has in
                                    // the source. A Missed type has no source side and gets no
                                    // bind entries.
                                    IModelObject refObject;

                                    refObject = SyncHelper.GetRefObjectIfExists(pairObject.Source, ObjProperty.Infos.Default);
                                    if (!ReferenceEquals(refObject, null))
                                        m_arrStepsForTreeNode[StepsForTreeNode.BindDefaults].AddWithCheck(pairObject.Source, refObject);

                                    refObject = SyncHelper.GetRefObjectIfExists(pairObject.Source, ObjProperty.Infos.Rule);
                                    if (!ReferenceEquals(refObject, null))
                                        m_arrStepsForTreeNode[StepsForTreeNode.BindRules].AddWithCheck(pairObject.Source, refObject);
                                }

                                // FillDependsAbove and AddNodeOwner are reached only on the
                                // definition-change path; a change that touches only the bindings
                                // queues neither.
                                if (sourceSyncObject.Status != CompareStatuses.Missed)
                                    FillDependsAbove(pairObject);

                                AddNodeOwner(sourceSyncObject);
                            }
                            else
                            {
                                // unbind Default and Rule for old
                                if (SyncHelper.IsObjectDifferentByProperties(pairObject, ObjProperty.Infos.Default))
                                {
                                    IModelObject refObject;

                                    refObject = SyncHelper.GetRefObjectIfExists(pairObject.Target, ObjProperty.Infos.Default);
                                    if (!ReferenceEquals(refObject, null))
                                        m_arrStepsForTreeNode[StepsForTreeNode.UnbindDefaults].AddWithCheck(pairObject.Target, refObject);

                                    // bind Default and Rule for new
                                    refObject = SyncHelper.GetRefObjectIfExists(pairObject.Source, ObjProperty.Infos.Default);
                                    if (!ReferenceEquals(refObject, null))
                                        m_arrStepsForTreeNode[StepsForTreeNode.BindDefaults].AddWithCheck(pairObject.Source, refObject);
                                }

                                // unbind Default and Rule for old
                                if (SyncHelper.IsObjectDifferentByProperties(pairObject, ObjProperty.Infos.Rule))
                                {
                                    IModelObject refObject;

                                    refObject = SyncHelper.GetRefObjectIfExists(pairObject.Target, ObjProperty.Infos.Rule);
                                    if (!ReferenceEquals(refObject, null))
                                        m_arrStepsForTreeNode[StepsForTreeNode.UnbindRules].AddWithCheck(pairObject.Target, refObject);

                                    // bind Default and Rule for new
                                    refObject = SyncHelper.GetRefObjectIfExists(pairObject.Source, ObjProperty.Infos.Rule);
                                    if (!ReferenceEquals(refObject, null))
                                        m_arrStepsForTreeNode[StepsForTreeNode.BindRules].AddWithCheck(pairObject.Source, refObject);
                                }
                            }

                            // After either path, the default and rule referenced by the source
                            // type are queued into the Defaults and Rules steps when their pairs
                            // are Added or Modified. Those steps run before Types in every pass,
                            // so these entries are handled in the next pass. A referenced default
                            // whose pair is Equal is not queued.
                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                            {
                                IModelObject refObject = SyncHelper.GetRefObjectIfExists(pairObject.Source, ObjProperty.Infos.Default);
                                if (!ReferenceEquals(refObject, null))
                                {
                                    // GetSearchLevels gives the referenced object's levels, which
                                    // FindObjectIfExists looks up in the comparison model; the
                                    // lookup returns null when there is no pair.
                                    ISyncPairObject newPairObject = SyncHelper.FindObjectIfExists(m_model, refObject.GetSearchLevels());
                                    if (!ReferenceEquals(newPairObject, null) && (newPairObject.Status == CompareStatuses.Added || newPairObject.Status == CompareStatuses.Modified))
                                        AddObjectToSync(Steps.Defaults, newPairObject);
                                }

                                refObject = SyncHelper.GetRefObjectIfExists(pairObject.Source, ObjProperty.Infos.Rule);
                                if (!ReferenceEquals(refObject, null))
                                {
                                    ISyncPairObject newPairObject = SyncHelper.FindObjectIfExists(m_model, refObject.GetSearchLevels());
                                    if (!ReferenceEquals(newPairObject, null) && (newPairObject.Status == CompareStatuses.Added || newPairObject.Status == CompareStatuses.Modified))
                                        AddObjectToSync(Steps.Rules, newPairObject);
                                }
                            }
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Functions

                for (int index = 0; index < m_arrSteps[Steps.Functions].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Functions][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            // FillDependsUnder runs only for functions that exist in the target.
                            if (sourceSyncObject.Status != CompareStatuses.Added)
                                FillDependsUnder(pairObject);

                            // A function that exists in the target may be used by columns, DRI
                            // defaults or check constraints. Each such dependent is recorded in
                            // DependsDrop together with the target function, and the table that
                            // owns it is queued for the Tables step. That step runs later in the
                            // same pass, so the table is handled before this pass ends.
                            if (sourceSyncObject.Status != CompareStatuses.Added)
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
                                {
                                    // The dependency link is resolved in the target model, and the
                                    // last level's TypeIndex is the dependent's own type.
                                    SearchLevels<string> searchLevels = Model.Target.ResolveLink(depend.Link.LinkId);
                                    int newTypeIndex = searchLevels.LastLevel.TypeIndex;

                                    // The dependent's type index is tested with BitWorker against
                                    // the Column, DefaultDRI and Check masks. Dependents of any
                                    // other kind get no drop entry in this loop.
                                    if (BitWorker.ContainsBitMask(newTypeIndex, new[] { ObjTypes.Column, ObjTypes.DefaultDRI, ObjTypes.Check }))
                                    {
                                        // GetObject is called on the resolved levels, so the
                                        // dropped object is the target model's instance of the
                                        // dependent, paired with the function that exists in the
                                        // target.
                                        m_arrStepsForTreeNode[StepsForTreeNode.DependsDrop].AddWithCheck(new CommonObjectWithDepend(Model.Target.GetObject(searchLevels), pairObject.Target));

                                        // ResolveDatabaseObject turns the dependent's levels into
                                        // those of its owning database object. When no pair exists
                                        // for that object, only the DependsDrop entry remains.
                                        SearchLevels<string> newObjectSearchLevels = SyncHelper.ResolveDatabaseObject(Model.Target, searchLevels);

                                        ISyncPairObject tablePair = SyncHelper.FindObjectIfExists(m_model, newObjectSearchLevels);

                                        // The third argument, true, is passed in the same way as
                                        // in the partition regions below.
                                        if (!ReferenceEquals(tablePair, null))
                                            AddObjectToSync(Steps.Tables, tablePair, true);
                                    }
                                }

                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                                FillDependsAbove(pairObject);

                            // Functions and procedures queue their execution principal in addition
                            // to their owner and authorization principal; tables and views do not.
                            AddNodeOwner(sourceSyncObject);
                            AddAuthorizationPrincipal(sourceSyncObject);
                            AddExecutionPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Procedures

                for (int index = 0; index < m_arrSteps[Steps.Procedures].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Procedures][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            // Procedures follow the general pattern: dependents below for an
                            // existing target, dependencies above for an existing source, and then
                            // owner, authorization principal and execution principal.
                            if (sourceSyncObject.Status != CompareStatuses.Added)
                                FillDependsUnder(pairObject);

                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                                FillDependsAbove(pairObject);

                            AddNodeOwner(sourceSyncObject);
                            AddAuthorizationPrincipal(sourceSyncObject);
                            AddExecutionPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region XML Schema Collection

                for (int index = 0; index < m_arrSteps[Steps.XMLCollections].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.XMLCollections][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            // For an XML schema collection that exists in the target, every target
                            // object that uses it goes through AnalyzeAndFillDepends with the
                            // collection's pair. An Added collection has no target dependents to
                            // analyze.
                            if (sourceSyncObject.Status != CompareStatuses.Added)
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
                                {
                                    AnalyzeAndFillDepends(Model.Target.GetObjectByLink(depend.Link.LinkId), pairObject);
                                }

                            // XML collections queue their node owner and authorization principal,
                            // but they never call FillDependsAbove.
                            AddNodeOwner(sourceSyncObject);
                            AddAuthorizationPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region DDL triggers

                for (int index = 0; index < m_arrSteps[Steps.DDLTriggers].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.DDLTriggers][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            // DDL triggers follow only their dependencies above and queue only an
                            // execution principal; no node owner or authorization principal is
                            // queued for them.
                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                                FillDependsAbove(pairObject);

                            AddExecutionPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Tables, Indexes, Constraints

                for (int index = 0; index < m_arrSteps[Steps.Tables].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Tables][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        // The table's sync method is computed once, before the difference check.
                        // It is reused below by the column unbind and bind passes, the foreign-key
                        // decisions and the DropCreate handling.
                        SyncMethods syncTableMethod = SyncManager.GetSyncMethod(m_context, pairObject);

                        // bIsAddingNewIndexes is set when any index child exists in the target
                        // with a status other than Equal, and its target type index carries the
                        // DataIndex Indexes group mask. The scan stops at the first match. The
                        // flag is used later to force foreign keys that compare Equal to be
                        // treated as modified.
                        bool bIsAddingNewIndexes = false;
                        foreach (ISyncPairObject indexPairObject in pairObject.GetChildren(ObjTypes.Index))
                        {
                            if (indexPairObject.Status != CompareStatuses.Equal &&
                                indexPairObject.Status != CompareStatuses.Added &&
                                BitWorker.ContainsBitMask(indexPairObject.Target.TypeIndex, ObjType.Infos.DataIndex.Group.Indexes))
                            {
                                // new index to sync
                                bIsAddingNewIndexes = true;

                                break;
                            }
                        }

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            // For tables, FillDependsUnder runs only when the table exists in the
                            // target; source-side work begins at the next check.
                            if (sourceSyncObject.Status != CompareStatuses.Added)
                                FillDependsUnder(pairObject);

                            // Everything in this block reads pairObject.Source, so it runs only
                            // for tables that still exist in the source.
                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                            {
                                // Find depends above columns of the table (source)
                                foreach (IModelObject column in pairObject.Source.GetChildren(new[] { ObjTypes.Column }))
                                {
                                    // A source column's dependencies above are objects the column
                                    // uses. Those in the Function, Type or XmlCollection group
                                    // whose pairs are Added are queued so that they exist before
                                    // the column is created. Their steps run before Tables, so
                                    // these entries are handled in the next pass.
                                    foreach (Depend depend in SyncHelper.GetDependsAboveSafe(column))
                                    {
                                        SearchLevels<string> searchLevels = Model.Source.ResolveLink(depend.Link.LinkId);

                                        // The mask clears the sign bit and the low 14 bits, so a
                                        // type index is matched by its group rather than its exact
                                        // kind. For example, any index from ObjTypes.Function to ObjTypes.Function +
                                        // 16383 masks to ObjTypes.Function and falls into the same case.
                                        switch (searchLevels.LastLevel.TypeIndex & ObjType.Masks.Type /* by groups*/)
                                        {
                                            case ObjTypes.Function:
                                                // Each case looks the dependency up again with
                                                // FindObjectIfExists, so a dependency without a pair
                                                // is skipped, and only the Added status queues
                                                // anything.
                                                ISyncPairObject functionPair = SyncHelper.FindObjectIfExists(m_model, searchLevels);
                                                if (!ReferenceEquals(functionPair, null) && functionPair.Status == CompareStatuses.Added)
                                                    AddObjectToSync(Steps.Functions, functionPair);
                                                break;
                                            case ObjTypes.Type:
                                                ISyncPairObject typePair = SyncHelper.FindObjectIfExists(m_model, searchLevels);
                                                if (!ReferenceEquals(typePair, null) && typePair.Status == CompareStatuses.Added)
                                                    AddObjectToSync(Steps.Types, typePair);
                                                break;
                                            case ObjTypes.XmlCollection:
                                                ISyncPairObject xmlCollectionPair = SyncHelper.FindObjectIfExists(m_model, searchLevels);
                                                if (!ReferenceEquals(xmlCollectionPair, null) && xmlCollectionPair.Status == CompareStatuses.Added)
                                                    AddObjectToSync(Steps.XMLCollections, xmlCollectionPair);
                                                break;
                                        }
                                    }

                                    //rule for column of the table (source)
                                    IModelObject rule = SyncHelper.GetRefObjectIfExists(column, ObjProperty.Infos.Rule);
                                    if (!ReferenceEquals(rule, null))
                                    {
                                        ISyncPairObject newPairObject = SyncHelper.FindObjectIfExists(m_model, rule.GetSearchLevels());
                                        if (!ReferenceEquals(newPairObject, null) && newPairObject.Status == CompareStatuses.Added)
                                        {
                                            AddObjectToSync(Steps.Rules, newPairObject);

                                            // bind new rule
                                            m_arrStepsForTreeNode[StepsForTreeNode.BindRules].AddWithCheck(column, rule);
                                        }
                                    }

                                    // Defaults for column of the table (source)
                                    IModelObject refObject = SyncHelper.GetRefObjectIfExists(column, ObjProperty.Infos.Default);
                                    // The Default reference is followed only when its type index
                                    // carries the Default mask. A column whose Default property
                                    // points at an object of another type, such as a DRI default,
                                    // queues nothing here.
                                    if (!ReferenceEquals(refObject, null) && BitWorker.ContainsBitMask(refObject.TypeIndex, ObjTypes.Default))
                                    {
                                        ISyncPairObject newPairObject = SyncHelper.FindObjectIfExists(m_model, refObject.GetSearchLevels());
                                        if (!ReferenceEquals(newPairObject, null) && newPairObject.Status == CompareStatuses.Added)
                                        {
                                            AddObjectToSync(Steps.Defaults, newPairObject);

                                            // bind new default
                                            m_arrStepsForTreeNode[StepsForTreeNode.BindDefaults].AddWithCheck(column, refObject);
                                        }
                                    }
                                }

                                // Old bindings are removed only when the table is synced by Alter,
                                // and only for columns that have a target side. A column's default
                                // or rule is unbound when its data type changed and the column
                                // itself is altered, or when that property differs. For example, a
                                // column whose type changed, whose own method is not Alter and
                                // whose default is unchanged keeps its default binding here.
                                if (syncTableMethod == SyncMethods.Alter)
                                {
                                    // Unbind defaults and rules of modified columns
                                    foreach (ISyncPairObject column in pairObject.GetChildren(ObjTypes.Column))
                                    {
                                        if (!ReferenceEquals(column.Target, null))
                                        {

                                            SyncMethods syncColumnMethod = SyncManager.GetSyncMethod(m_context, column);

                                            // TestColumnDataChanged is evaluated once per column
                                            // and serves both the default check and the rule
                                            // check.
                                            bool isDataTypeChanged = SyncColumnsWorker.TestColumnDataChanged(m_context,column);
                                            if ((isDataTypeChanged && syncColumnMethod == SyncMethods.Alter) || SyncHelper.IsObjectDifferentByProperties(column, ObjProperty.Infos.Default))
                                            {
                                                // unbind old default for target column
                                                IModelObject refObject = SyncHelper.GetRefObjectIfExists(column.Target, ObjProperty.Infos.Default);
                                                // Only a reference whose type carries the Default
                                                // mask is unbound. The entry is wrapped in a
                                                // CommonObjectWithDepend made from the target column
                                                // and its default.
                                                if (!ReferenceEquals(refObject, null) && BitWorker.ContainsBitMask(refObject.TypeIndex, ObjTypes.Default))
                                                    m_arrStepsForTreeNode[StepsForTreeNode.UnbindDefaults].AddWithCheck(new CommonObjectWithDepend(column.Target, refObject));
                                            }

                                            if ((isDataTypeChanged && syncColumnMethod == SyncMethods.Alter) || SyncHelper.IsObjectDifferentByProperties(column, ObjProperty.Infos.Rule))
                                            {
                                                // unbind old rule for target column
                                                IModelObject rule = SyncHelper.GetRefObjectIfExists(column.Target, ObjProperty.Infos.Rule);
                                                if (!ReferenceEquals(rule, null))
                                                    m_arrStepsForTreeNode[StepsForTreeNode.UnbindRules].AddWithCheck(new CommonObjectWithDepend(column.Target, rule));
                                            }
                                        }
                                    }
                                }

                                // Bindings are added again for any table sync method other than
                                // default(SyncMethods). Unlike the unbind pass, this pass does not
                                // require the column's own method to be Alter: a changed data type
                                // or a differing property is enough.
                                if (syncTableMethod != default(SyncMethods))
                                {
                                    // Bind new Default
                                    foreach (ISyncPairObject column in pairObject.GetChildren(ObjTypes.Column))
                                    {
                                        if (!ReferenceEquals(column.Source, null))
                                        {
                                            // Only columns that have a source side are considered,
                                            // because the new binding is read from column.Source.
                                            bool isDataTypeChanged = SyncColumnsWorker.TestColumnDataChanged(m_context, column);

                                            if (isDataTypeChanged || SyncHelper.IsObjectDifferentByProperties(column, ObjProperty.Infos.Default))
                                            {
                                                // bind new default id
                                                IModelObject refObject =
                                                    SyncHelper.GetRefObjectIfExists(column.Source, ObjProperty.Infos.Default);
                                                if (!ReferenceEquals(refObject, null) && BitWorker.ContainsBitMask(refObject.TypeIndex, ObjTypes.Default))
                                                    m_arrStepsForTreeNode[StepsForTreeNode.BindDefaults].AddWithCheck(new CommonObjectWithDepend(column.Source, refObject));
                                            }

                                            // The rule binding is handled independently of the
                                            // default binding, so a column can gain a rule entry
                                            // without a default entry, and the reverse.
                                            if (isDataTypeChanged || SyncHelper.IsObjectDifferentByProperties(column, ObjProperty.Infos.Rule))
                                            {
                                                // bind new rule id
                                                IModelObject rule = SyncHelper.GetRefObjectIfExists(column.Source, ObjProperty.Infos.Rule);
                                                if (!ReferenceEquals(rule, null))
                                                    m_arrStepsForTreeNode[StepsForTreeNode.BindRules].AddWithCheck(new CommonObjectWithDepend(column.Source, rule));
                                            }
                                        }
                                    }
                                }

                                // Check constraints and DRI defaults on the source table may call
                                // functions. An Added function that they use is queued to the
                                // Functions step so that it exists first; because Functions runs
                                // earlier in the pass, it is handled in the next pass.
                                foreach (IModelObject child in pairObject.Source.GetChildren(new[] { ObjTypes.Check, ObjTypes.DefaultDRI }))
                                    foreach (Depend depend in SyncHelper.GetDependsAboveSafe(child))
                                    {
                                        SearchLevels<string> searchLevels = Model.Source.ResolveLink(depend.Link.LinkId);

                                        switch (searchLevels.LastLevel.TypeIndex & ObjType.Masks.Type)// by groups
                                        {
                                            case ObjTypes.Function:
                                                ISyncPairObject functionPair = SyncHelper.FindObjectIfExists(m_model, searchLevels);
                                                if (!ReferenceEquals(functionPair, null) && functionPair.Status == CompareStatuses.Added)
                                                    AddObjectToSync(Steps.Functions, functionPair);
                                                break;
                                        }
                                    }
                            }

                            // Search Foreign keys to sync.
                            List<SearchLevels<string>> processedKeys = new List<SearchLevels<string>>();
                            if (!ReferenceEquals(pairObject.Source, null))
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Source))
                                {
                                    SearchLevels<string> searchLevels = Model.Source.ResolveLink(depend.Link.LinkId);

                                    // The dependents below the source table are filtered to
                                    // foreign keys by type mask. Such keys are typically keys on
                                    // other tables that reference this one.
                                    if (BitWorker.ContainsBitMask(searchLevels.LastLevel.TypeIndex, ObjTypes.ForeignKey))
                                    {
                                        ISyncPairObject pair = SyncHelper.FindObjectIfExists(m_model, searchLevels);

                                        // A foreign key whose pair is missing or Added is skipped
                                        // by this scan and is not recorded in processedKeys.
                                        if (!ReferenceEquals(pair, null) && pair.Status != CompareStatuses.Added)
                                        {
                                            bool isModified = true;

                                            // Any key that is not Equal counts as modified, and so
                                            // does an Equal key when the table is rebuilt by
                                            // DropCreate. An Equal key on a table that is not
                                            // rebuilt counts as modified only if
                                            // bIsAddingNewIndexes is set, or if one of its
                                            // referenced columns is not Equal. For example, an
                                            // Equal key on a table synced by Alter, with no index
                                            // changes and two Equal referenced columns, is not
                                            // queued.
                                            if (pair.Status == CompareStatuses.Equal && syncTableMethod != SyncMethods.DropCreate)
                                            {
                                                // now check all key columns
                                                isModified = false;

                                                if (!bIsAddingNewIndexes)
                                                {

                                                    // RefColumns holds the key's column levels relative
                                                    // to the key's source object, and each one is
                                                    // resolved before lookup. The Status of the result
                                                    // is read without a null check, so FindObject is
                                                    // expected to return a pair for every referenced
                                                    // column.
                                                    foreach (SearchLevels searchLevel in pair.Source.Properties.GetProperty<List<SearchLevels>>(ObjProperty.Infos.RefColumns).Value)
                                                    {
                                                        SearchLevels<string> columnSearchLevel = pair.Source.ResolveLevels(searchLevel);

                                                        ISyncPairObject columnPairObject = m_context.Model.FindObject(columnSearchLevel);

                                                        if (columnPairObject.Status != CompareStatuses.Equal)
                                                        {
                                                            isModified = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // new indexes, always modified
                                                    isModified = true;
                                                }
                                            }
                                            if (isModified)
                                                AddObjectToSync(Steps.FKeys, pair);

                                            // The key is recorded whether or not it was queued, so
                                            // a key that was judged unchanged is also shielded
                                            // from the target-side scan.
                                            processedKeys.Add(searchLevels);
                                        }
                                    }
                                }

                            if (!ReferenceEquals(pairObject.Target, null))
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
                                {
                                    SearchLevels<string> searchLevels = Model.Target.ResolveLink(depend.Link.LinkId);

                                    // Foreign keys found among the target table's dependents are
                                    // queued unconditionally, provided the source-side scan did
                                    // not record them and their pair exists and is not Added. This
                                    // includes keys that exist only in the target. The Contains
                                    // check relies on SearchLevels<string>'s own Equals.
                                    if (!processedKeys.Contains(searchLevels))
                                    {
                                        if (BitWorker.ContainsBitMask(searchLevels.LastLevel.TypeIndex, ObjTypes.ForeignKey))
                                        {
                                            ISyncPairObject pair = SyncHelper.FindObjectIfExists(m_model, searchLevels);

                                            if (!ReferenceEquals(pair, null) && pair.Status != CompareStatuses.Added)
                                                AddObjectToSync(Steps.FKeys, pair);
                                        }
                                    }
                                }

                            // Search child Relations to update.
                            foreach (ISyncPairObject child in pairObject.GetChildren(ObjTypes.ForeignKey))
                            {
                                if (child.Status != CompareStatuses.Equal || SyncManager.TestReferencesChanged(m_context, child))
                                {
                                    AddObjectToSync(Steps.FKeys, child);

                                    // TryGetNotNullProperty reads RefTable from the key's source
                                    // side and succeeds only when the property holds a value; the
                                    // Missed check before it keeps that read off keys with no
                                    // source.
                                    if (child.Status != CompareStatuses.Missed && child.Source.Properties.TryGetNotNullProperty<SearchLevels>(ObjProperty.Infos.RefTable, out var refTable))
                                    {
                                        // Add reftable for future process
                                        SearchLevels<string> refTableSearchLevels =
                                            SyncHelper.ResolveLevels(Model.Source, refTable.Value);
                                        ISyncPairObject refTablePairObject =
                                            SyncHelper.FindObjectIfExists(m_model, refTableSearchLevels);

                                        if (!ReferenceEquals(refTablePairObject, null) && refTablePairObject.Status != CompareStatuses.Equal)
                                            AddObjectToSync(Steps.Tables, refTablePairObject);
                                    }
                                }
                                else if (syncTableMethod == SyncMethods.DropCreate)
                                    // Drop all FKeys due to sync Table DROPCREATE
                                    AddObjectToSync(Steps.FKeys, child);
                            }

                            // Every DML trigger on the table is queued to the Triggers step,
                            // whatever its own status or the table's sync method.
                            foreach (ISyncPairObject child in pairObject.GetChildren(ObjTypes.DMLTrigger))
                                AddObjectToSync(Steps.Triggers, child);

                            // Find depend DataSpaces, Partitions Function and schema of table to sync.
                            if (sourceSyncObject.Status != CompareStatuses.Missed && !m_context.Options.Get<bool>(CompareOptions.IgnoreDataspaces))
                            {
                                foreach (ISyncPairObject child in pairObject.GetChildren(ObjTypes.Index))
                                {
                                    if (child.HasSource)
                                    {
                                        IModelObject dataSpace = null;

                                        // For each index that has a source side, a property
                                        // mapping for its Dataspace takes precedence and is
                                        // resolved in the target model. Without a mapping, the
                                        // source index's non-null Dataspace property is resolved
                                        // in the source model. Only a data space whose type
                                        // carries the PartitionScheme mask is followed.
                                        if (child.TryGetPropertyMapping(ObjProperty.Infos.Dataspace, out IPropertyValue<SearchLevels> dataSpaceValue))
                                        {
                                            dataSpace = Model.Target.GetObject(((IValue<SearchLevels>)dataSpaceValue).Value);
                                        }
                                        else if (child.Source.Properties.TryGetNotNullProperty(ObjProperty.Infos.Dataspace, out dataSpaceValue))
                                        {
                                            dataSpace = Model.Source.GetObject(((IValue<SearchLevels>)dataSpaceValue).Value);
                                        }

                                        if (!ReferenceEquals(dataSpace, null) && BitWorker.ContainsBitMask(dataSpace.TypeIndex, ObjTypes.PartitionScheme))
                                        {
                                            // The scheme is queued only when it differs, but its
                                            // partition function is checked in either case. The
                                            // function is read from the scheme's source Function
                                            // property and is queued when it differs.
                                            // PartitionSchemes and PartitionFunctions run after
                                            // Tables, so both are handled in this pass.
                                            ISyncPairObject dataSpacePair = SyncHelper.FindObjectIfExists(m_model, dataSpace.GetSearchLevels());

                                            if (!ReferenceEquals(dataSpacePair, null))
                                            {
                                                if (SyncHelper.IsObjectDifferentExcludeNonSchema(dataSpacePair))
                                                    AddObjectToSync(Steps.PartitionSchemes, dataSpacePair);

                                                IPropertyValue functionPropertyValue = dataSpacePair.Source.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.Function);
                                                SearchLevels<string> functionSearchLevels = SyncHelper.ResolveLevels(Model.Source, ((IValue<SearchLevels>)functionPropertyValue).Value);
                                                ISyncPairObject functionPair = SyncHelper.FindObjectIfExists(m_model, functionSearchLevels);

                                                if (!ReferenceEquals(functionPair, null))
                                                {
                                                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(functionPair))
                                                        AddObjectToSync(Steps.PartitionFunctions, functionPair);
                                                }
                                            }
                                        }
                                    }
                                }

                                // The table's own FILESTREAM data space goes through the same
                                // lookup, with the mapping first and the source property second,
                                // followed by the same queuing of the partition scheme and its
                                // function.
                                IModelObject filestreamDataspace = null;

                                if (pairObject.TryGetPropertyMapping(ObjProperty.Infos.FilestreamDataspace, out IPropertyValue<SearchLevels> dataSpaceInTargetFilestream))
                                {
                                    filestreamDataspace = Model.Target.GetObject(((IValue<SearchLevels>)dataSpaceInTargetFilestream).Value);
                                }
                                else if (pairObject.Source.Properties.TryGetNotNullProperty<SearchLevels>(ObjProperty.Infos.FilestreamDataspace, out dataSpaceInTargetFilestream))
                                {
                                    filestreamDataspace = Model.Source.GetObject(((IValue<SearchLevels>)dataSpaceInTargetFilestream).Value);
                                }

                                if (!ReferenceEquals(filestreamDataspace, null) && BitWorker.ContainsBitMask(filestreamDataspace.TypeIndex, ObjTypes.PartitionScheme))
                                {
                                    ISyncPairObject dataSpacePair = SyncHelper.FindObjectIfExists(m_model, filestreamDataspace.GetSearchLevels());

                                    if (!ReferenceEquals(dataSpacePair, null))
                                    {
                                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(dataSpacePair))
                                            AddObjectToSync(Steps.PartitionSchemes, dataSpacePair);

                                        IPropertyValue functionPropertyValue = dataSpacePair.Source.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.Function);
                                        SearchLevels<string> functionSearchLevels = SyncHelper.ResolveLevels(Model.Source, ((IValue<SearchLevels>)functionPropertyValue).Value);
                                        ISyncPairObject functionPair = SyncHelper.FindObjectIfExists(m_model, functionSearchLevels);

                                        if (!ReferenceEquals(functionPair, null))
                                        {
                                            if (SyncHelper.IsObjectDifferentExcludeNonSchema(functionPair))
                                                AddObjectToSync(Steps.PartitionFunctions, functionPair);
                                        }
                                    }
                                }

                            }

                            // The node owner and authorization principal are queued for every
                            // differing table, including tables that are Missed from the source.
                            AddNodeOwner(sourceSyncObject);
                            AddAuthorizationPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Views

                for (int index = 0; index < m_arrSteps[Steps.Views].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Views][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            // Views follow the table pattern in a reduced form: dependents below,
                            // column type dependencies, triggers and data spaces, with no
                            // foreign-key or binding work.
                            if (sourceSyncObject.Status != CompareStatuses.Added)
                                FillDependsUnder(pairObject);

                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                            {
                                // A source view column whose type is an Added type in the model
                                // causes that type to be queued. The Types step runs earlier in
                                // the pass, so the type is handled in the next pass.
                                foreach (IModelObject child in pairObject.Source.GetChildren(new[] { ObjTypes.Column }))
                                    foreach (Depend depend in SyncHelper.GetDependsAboveSafe(child))
                                    {
                                        SearchLevels<string> searchLevels = Model.Source.ResolveLink(depend.Link.LinkId);

                                        switch (searchLevels.LastLevel.TypeIndex & ObjType.Masks.Type /* by groups */)
                                        {
                                            case ObjTypes.Type:
                                                ISyncPairObject typePair = SyncHelper.FindObjectIfExists(m_model, searchLevels);
                                                if (!ReferenceEquals(typePair, null) && typePair.Status == CompareStatuses.Added)
                                                    AddObjectToSync(Steps.Types, typePair);
                                                break;
                                        }
                                    }

                                // For views, FillDependsAbove runs inside the Missed check, after
                                // the column type scan.
                                FillDependsAbove(pairObject);
                            }

                            // As with tables, every DML trigger on the view is queued to the
                            // Triggers step.
                            foreach (ISyncPairObject child in pairObject.GetChildren(ObjTypes.DMLTrigger))
                                AddObjectToSync(Steps.Triggers, child);

                            // Find depend DataSpaces, Partitions Function and schema of table to sync.
                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                            {
                                foreach (ISyncPairObject child in pairObject.GetChildren(ObjTypes.Index))
                                {
                                    if (!ReferenceEquals(child.Source, null))
                                    {
                                        IModelObject dataSpace = null;

                                        if (pairObject.TryGetPropertyMapping(ObjProperty.Infos.Dataspace, out IPropertyValue<SearchLevels> dataSpaceValue))
                                        {
                                            dataSpace = Model.Target.GetObject(((IValue<SearchLevels>)dataSpaceValue).Value);
                                        }
                                        else if (pairObject.Source.Properties.TryGetNotNullProperty(ObjProperty.Infos.Dataspace, out dataSpaceValue))
                                        {
                                            dataSpace = Model.Source.GetObject(((IValue<SearchLevels>)dataSpaceValue).Value);
                                        }

                                        if (!ReferenceEquals(dataSpace, null) && BitWorker.ContainsBitMask(dataSpace.TypeIndex, ObjTypes.PartitionScheme))
                                        {
                                            ISyncPairObject dataSpacePair = SyncHelper.FindObjectIfExists(m_model, dataSpace.GetSearchLevels());

                                            if (!ReferenceEquals(dataSpacePair, null))
                                            {
                                                if (SyncHelper.IsObjectDifferentExcludeNonSchema(dataSpacePair))
                                                    AddObjectToSync(Steps.PartitionSchemes, dataSpacePair);

                                                IPropertyValue functionPropertyValue = dataSpacePair.Source.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.Function);
                                                SearchLevels<string> functionSearchLevels = SyncHelper.ResolveLevels(Model.Source, ((IValue<SearchLevels>)functionPropertyValue).Value);
                                                ISyncPairObject functionPair = SyncHelper.FindObjectIfExists(m_model, functionSearchLevels);

                                                if (!ReferenceEquals(functionPair, null))
                                                {
                                                    if (SyncHelper.IsObjectDifferentExcludeNonSchema(functionPair))
                                                        AddObjectToSync(Steps.PartitionFunctions, functionPair);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            AddNodeOwner(sourceSyncObject);
                            AddAuthorizationPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Triggers

                for (int index = 0; index < m_arrSteps[Steps.Triggers].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Triggers][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                            {
                                // The trigger's parent table or view is found with
                                // ResolveDatabaseObject and FindObject, and a pair is expected to
                                // exist for it because its Status is read directly. When the
                                // parent is Added, it is queued so that it is created before the
                                // trigger. StrongTypeIndex is matched exactly against Table and
                                // View, so a parent of any other type is not queued. Both of those
                                // steps ran earlier in this pass, so the parent is handled in the
                                // next pass.
                                ISyncPairObject dependSchemaPairObject = SyncHelper.FindObject(m_model, SyncHelper.ResolveDatabaseObject(m_model, sourceSyncObject.GetSearchLevels()));
                                if (dependSchemaPairObject.Status == CompareStatuses.Added)
                                    switch (dependSchemaPairObject.GetSearchLevels().LastLevel.StrongTypeIndex)
                                    {
                                        case ObjTypes.Table:
                                            AddObjectToSync(Steps.Tables, dependSchemaPairObject); break;
                                        case ObjTypes.View:
                                            AddObjectToSync(Steps.Views, dependSchemaPairObject); break;
                                    }

                                // FillDependsAbove runs only for triggers that still exist in the
                                // source, after the parent has been handled.
                                FillDependsAbove(pairObject);
                            }

                            // Triggers queue only an execution principal; no node owner or
                            // authorization principal is queued for them.
                            AddExecutionPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Partition functions

                for (int index = 0; index < m_arrSteps[Steps.PartitionFunctions].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.PartitionFunctions][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            // A changed partition function that exists in the target has every
                            // partition scheme built on it queued with the true argument.
                            // PartitionSchemes runs immediately after this step, so those schemes
                            // are handled in the same pass.
                            if (sourceSyncObject.Status != CompareStatuses.Added)
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(sourceSyncObject.FindObject(m_model).Target))
                                {
                                    SearchLevels<string> searchLevels = Model.Target.ResolveLink(depend.Link.LinkId);
                                    int newTypeIndex = searchLevels.LastLevel.TypeIndex;

                                    // Only dependents in the PartitionScheme group are queued, and
                                    // only when they have a pair; other kinds of dependents of the
                                    // function are ignored here.
                                    switch (newTypeIndex & ObjType.Masks.Type /* by groups */)
                                    {
                                        case ObjTypes.PartitionScheme:
                                            ISyncPairObject schemePair = SyncHelper.FindObjectIfExists(m_model, searchLevels);
                                            if (!ReferenceEquals(schemePair, null))
                                                AddObjectToSync(Steps.PartitionSchemes, schemePair, true);
                                            break;
                                    }
                                }
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Partition schemes

                for (int index = 0; index < m_arrSteps[Steps.PartitionSchemes].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.PartitionSchemes][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        // A scheme queued for its changed function is rebuilt like a changed one (as
                        // GenerateScript does), so the indexes on it are moved off first.
                        if (sourceSyncObject.ManualSync || SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            if (sourceSyncObject.Status != CompareStatuses.Added)
                            {
                                // Only target dependents in the Index group are acted on. Indexes
                                // whose parent is Missed are not added to DependsDrop. The owning
                                // database object is queued with the true argument in every case,
                                // so it goes through its own step. For a table, that step runs
                                // before this one, so the table is handled in the next pass.
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
                                {
                                    SearchLevels<string> searchLevels = Model.Target.ResolveLink(depend.Link.LinkId);
                                    ISyncPairObject objPair = SyncHelper.FindObjectIfExists(m_model, searchLevels);

                                    // The dependent is resolved in the target model, and further
                                    // work needs its pair in the comparison model; one without a
                                    // pair is skipped.
                                    if (ReferenceEquals(objPair, null))
                                        continue;

                                    int newTypeIndex = searchLevels.LastLevel.TypeIndex;

                                    switch (newTypeIndex & ObjType.Masks.Type /* by groups */)
                                    {
                                        case ObjTypes.Index:
                                            // The parent pair is found from the target index's
                                            // parent levels with FindObject, and its Status is
                                            // read directly, so that pair is expected to exist.
                                            ISyncPairObject parentPair = SyncHelper.FindObject(m_model, objPair.Target.Parent.GetSearchLevels());
                                            if (parentPair.Status != CompareStatuses.Missed)
                                            {
                                                // drop used index
                                                m_arrStepsForTreeNode[StepsForTreeNode.DependsDrop].AddWithCheck(new CommonObjectWithDepend(objPair.Target, pairObject.Target));
                                            }

                                            AddObjectToSync(SyncHelper.FindObject(m_model, SyncHelper.ResolveDatabaseObject(objPair)), true);
                                            break;
                                    }
                                }
                            }

                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                            {
                                // A scheme's source dependencies in the PartitionFunction group
                                // are queued to PartitionFunctions when the scheme is Added, or
                                // when the function itself differs. That step ran earlier, so the
                                // functions are handled in the next pass.
                                foreach (Depend depend in SyncHelper.GetDependsAboveSafe(pairObject.Source))
                                {
                                    SearchLevels<string> searchLevels = Model.Source.ResolveLink(depend.Link.LinkId);
                                    ISyncPairObject objPair = SyncHelper.FindObjectIfExists(m_model, searchLevels);

                                    if (objPair != null)
                                    {
                                        int newTypeIndex = searchLevels.LastLevel.TypeIndex;

                                        switch (newTypeIndex & ObjType.Masks.Type /* by groups */)
                                        {
                                            case ObjTypes.PartitionFunction:

                                                // An Added scheme queues its function even when the
                                                // function compares equal. An existing scheme queues
                                                // its function only when the function differs.
                                                if (sourceSyncObject.Status == CompareStatuses.Added || SyncHelper.IsObjectDifferentExcludeNonSchema(objPair))
                                                    AddObjectToSync(Steps.PartitionFunctions, objPair);

                                                break;
                                        }
                                    }
                                }
                            }
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Synonyms

                for (int index = 0; index < m_arrSteps[Steps.Synonyms].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Synonyms][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            // Functions, procedures and views in the target that depend on an
                            // existing synonym are queued whatever their own compare status. All
                            // three steps run before Synonyms, so they are handled in the next
                            // pass.
                            if (sourceSyncObject.Status != CompareStatuses.Added)
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
                                {
                                    SearchLevels<string> searchLevels = Model.Target.ResolveLink(depend.Link.LinkId);
                                    ISyncPairObject newPairObject = SyncHelper.FindObjectIfExists(m_model, searchLevels);

                                    if (!ReferenceEquals(newPairObject, null))
                                    {
                                        int newTypeIndex = searchLevels.LastLevel.TypeIndex;

                                        // Dependents in any other group are ignored; dependents
                                        // without a pair in the model were already skipped by the
                                        // null check above.
                                        switch (newTypeIndex & ObjType.Masks.Type /* by groups */)
                                        {
                                            case ObjTypes.Function:
                                                AddObjectToSync(Steps.Functions, newPairObject); break;
                                            case ObjTypes.Procedure:
                                                AddObjectToSync(Steps.Procedures, newPairObject); break;
                                            case ObjTypes.View:
                                                AddObjectToSync(Steps.Views, newPairObject); break;
                                        }
                                    }
                                }

                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                                FillDependsAbove(pairObject);

                            AddNodeOwner(sourceSyncObject);
                            AddAuthorizationPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Aggregates

                for (int index = 0; index < m_arrSteps[Steps.Aggregates].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Aggregates][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            // Aggregates use the same rule as synonyms: functions, procedures and
                            // views in the target that depend on them are queued whatever their
                            // own status, and they are handled in the next pass.
                            if (sourceSyncObject.Status != CompareStatuses.Added)
                                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
                                {
                                    SearchLevels<string> searchLevels = Model.Target.ResolveLink(depend.Link.LinkId);
                                    ISyncPairObject newPairObject = SyncHelper.FindObjectIfExists(m_model, searchLevels);

                                    if (!ReferenceEquals(newPairObject, null))
                                    {
                                        int newTypeIndex = searchLevels.LastLevel.TypeIndex;
                                        switch (newTypeIndex & ObjType.Masks.Type /* by groups */)
                                        {
                                            case ObjTypes.Function:
                                                AddObjectToSync(Steps.Functions, newPairObject); break;
                                            case ObjTypes.Procedure:
                                                AddObjectToSync(Steps.Procedures, newPairObject); break;
                                            case ObjTypes.View:
                                                AddObjectToSync(Steps.Views, newPairObject); break;
                                        }
                                    }
                                }

                            // Dependencies above, the node owner and the authorization principal
                            // follow the same status rules as in the Synonyms region.
                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                                FillDependsAbove(pairObject);

                            AddNodeOwner(sourceSyncObject);
                            AddAuthorizationPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Sequences

                for (int index = 0; index < m_arrSteps[Steps.Sequences].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.Sequences][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        // The dependent scan runs before the difference check and independently of
                        // it. A Missed sequence, or one rebuilt by drop and create, therefore
                        // analyzes its target dependents even when
                        // IsObjectDifferentExcludeNonSchema returns false.
                        if (sourceSyncObject.Status == CompareStatuses.Missed || SyncManager.GetSyncMethod(m_context, pairObject) == SyncMethods.DropCreate)
                        {
                            foreach (Depend depend in SyncHelper.GetDependsUnderSafe(pairObject.Target))
                            {
                                IModelObject obj = Model.Target.GetObjectByLink(depend.Link.LinkId);

                                AnalyzeAndFillDepends(obj, pairObject);
                            }
                        }

                        // The difference check gates only the dependencies above, the node owner
                        // and the authorization principal.
                        if (SyncHelper.IsObjectDifferentExcludeNonSchema(pairObject))
                        {
                            if (sourceSyncObject.Status != CompareStatuses.Missed)
                                FillDependsAbove(pairObject);

                            AddNodeOwner(sourceSyncObject);
                            AddAuthorizationPrincipal(sourceSyncObject);
                        }

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Foreign Keys

                for (int index = 0; index < m_arrSteps[Steps.FKeys].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.FKeys][index];

                    if (!sourceSyncObject.Processed)
                    {
                        // Foreign keys get no dependency search here; each entry is only marked
                        // Processed so that later passes skip it. The authorization object and
                        // extended property regions below do the same.
                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Authorization objects

                for (int index = 0; index < m_arrSteps[Steps.AuthorizationObjects].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.AuthorizationObjects][index];

                    if (!sourceSyncObject.Processed)
                    {
                        // Authorization objects are only marked Processed, so later passes skip
                        // them.
                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Permissions (DB Grants)

                for (int index = 0; index < m_arrSteps[Steps.DBGrants].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.DBGrants][index];

                    if (!sourceSyncObject.Processed)
                    {
                        ISyncPairObject pairObject = sourceSyncObject.FindObject(m_model);

                        // A grant that still exists in the source passes its source object's name
                        // to AddPrincipal, together with the source model.
                        if (sourceSyncObject.Status != CompareStatuses.Missed)
                            AddPrincipal(m_model.Source, pairObject.Source.Name);

                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region DB Extended Properties

                for (int index = 0; index < m_arrSteps[Steps.DBExtendedProperties].Count; index++)
                {
                    SyncObject sourceSyncObject = m_arrSteps[Steps.DBExtendedProperties][index];

                    if (!sourceSyncObject.Processed)
                    {
                        // Extended properties are only marked Processed, so later passes skip
                        // them.
                        sourceSyncObject.Processed = true;

                        if (callback.IsAborted)
                            return;
                    }
                }

                #endregion

                #region Final All objects

                // Entries that are still unprocessed here were appended to a step after that
                // step's loop had already run in this pass. For each such entry that is not
                // Missed, every permission holder of its source object is passed to AddPrincipal.
                // Users are left out of this pass and handled in the loop below.
                foreach (KeyValuePair<Steps, SyncObjectCollection> pair in m_arrSteps)
                {
                    if (pair.Key != Steps.Users)
                    {
                        // The inner loop reads Count on each turn, so entries that AddPrincipal
                        // appends to the current step's collection are also visited.
                        for (int index = 0; index < pair.Value.Count; index++)
                        {
                            var syncObject = pair.Value[index];

                            if (!syncObject.Processed && syncObject.Status != CompareStatuses.Missed)
                                foreach (IModelObject objectPermissionHolder in
                                    GetAllPermissionHolders(syncObject.FindObject(m_model).Source))
                                {
                                    AddPrincipal(m_model.Source, objectPermissionHolder.Name);
                                }
                        }
                    }
                }

                // AddPrincipal can append users. Each round copies the current users into
                // processedUsers and enumerates the copy, so the collection can grow without
                // disturbing that enumeration. The round repeats while the collection holds more
                // entries than the copy. For example, with two users and one added during the
                // round, Count is 3 and the copy holds 2, so a second round runs over all three;
                // if that round adds none, 3 > 3 is false and the loop ends.
                SyncObjectCollection users = m_arrSteps[Steps.Users];
                List<SyncObject> processedUsers;
                do
                {
                    processedUsers = new List<SyncObject>(users);

                    foreach (SyncObject syncObject in processedUsers)
                    {
                        // Users are not marked Processed here, so every unprocessed, non-Missed
                        // user is visited again in each repeat round.
                        if (!syncObject.Processed && syncObject.Status != CompareStatuses.Missed)
                            foreach (IModelObject objectPermissionHolder in
                                GetAllPermissionHolders(syncObject.FindObject(m_model).Source))
                            {
                                AddPrincipal(m_model.Source, objectPermissionHolder.Name);
                            }
                    }
                } while (users.Count > processedUsers.Count);

                // The abort check follows the principal pass. Otherwise the outer loop repeats
                // until TestAllProcessed succeeds, which also picks up the entries that were
                // queued into steps already visited in this pass.
                if (callback.IsAborted)
                    return;

                #endregion

                // Cycling to resolve User Grants.
            } while (!TestAllProcessed());
        }
    }
}
