/*
 * Base class for workers that turn compared schema object pairs into DDL script actions (create,
 * drop, alter, rename, authorization, grant) for the LQMSSQL platform. GetSyncMethod chooses the
 * kind of change, and each GenerateActions method builds one action under context.ActionParent,
 * fills its properties and returns the ids that SyncManager.SaveInContainer or the action counter
 * report. Create actions fill properties through FilterCreateProperty and SetProperty, then let
 * subclasses add child actions while ActionParent temporarily points at the new action. Property
 * values that are non-restricted SearchLevels are resolved relative to the owning object before
 * being stored on the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Actions.Contents;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.ObjectToAction;
using Quest.Schema.Common.Interfaces.Parser;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Types;
using Quest.Schema.Common.Parser;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Shared.Decorators.Values;
using Quest.Shared.Dictionary;
using Quest.Shared.Filtering;

using System.ComponentModel;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    internal abstract class SyncWorker
    {
        /// <summary>
        /// Shared by all workers and set once in the static constructor, so every subclass uses the
        /// same LQMSSQL script utilities.
        /// </summary>
        private static readonly ScriptUtils ms_scriptUtils;
        public static ScriptUtils ScriptUtils
        {
            get { return SyncWorker.ms_scriptUtils; }
        }

        private static readonly ParserService ms_parserService;
        public static ParserService ParserService
        {
            get { return SyncWorker.ms_parserService; }
        }

        /// <summary>
        /// Passed to every grant generation call so create and drop grants are built under the same
        /// filter, which is built once in the static constructor.
        /// </summary>
        protected static readonly ActionGenerationContext GrantGenerationContext;

        static SyncWorker()
        {
            ms_scriptUtils = GlobalServices.Get<ScriptUtils>(Quest.Shared.ProviderPlatforms.LQMSSQL);
            ms_parserService = GlobalServices.Get<ParserService>(Quest.Shared.ProviderPlatforms.LQMSSQL);

            // The filter is built with the flag true and the single value 69; grant generation
            // sees only what this filter allows.
            FilterList<Int32, Int16> grantFilter = new FilterList<Int32, Int16>(true);
            grantFilter.Add(69);
            GrantGenerationContext = new ActionGenerationContext(grantFilter);
        }

        #region helpers
        /// <summary>
        /// Iterator with only yield break, so callers get a valid empty sequence rather than null
        /// when an override has no actions to report.
        /// </summary>
        public static IEnumerable<Int32> NoActions()
        {
            yield break;
        }
        #endregion

        #region SyncMethods

        /// <summary>
        /// Add maps to Create and Remove to Drop without looking at the type; every other status
        /// needs the type registered in ObjType.Infos, otherwise an exception naming the object is
        /// thrown.
        /// </summary>
        public virtual SyncMethods GetSyncMethod(SyncContext context, Quest.Schema.Common.Interfaces.Model.Pair.ISyncPairObject pairObj)
        {
            if (pairObj.Status == CompareStatuses.Add)
            {
                return SyncMethods.Create;
            }
            if (pairObj.Status == CompareStatuses.Remove)
            {
                return SyncMethods.Drop;
            }

            TypeInfo info;
            if (!ObjType.Infos.Dictionary.TryGetValue(pairObj.Type.Index, out info))
            {
                throw new Exception("Type not found for object " + pairObj.GetSearchLevels().FullName);
            }

            // For types carrying the language extension, a difference between source and target in
            // the bits kept by mask 192 cannot be altered in place, so the object is dropped and
            // recreated; for example TypeIndex 64 against 128 gives DropCreate, while 65 against
            // 64 stays Alter.
            if (info.ExtensionInfos.ExtensionExists(ObjType.Lang.ExtensionInfo) && ((pairObj.Source.TypeIndex & 192) != (pairObj.Target.TypeIndex & 192)))
            {
                return SyncMethods.DropCreate;
            }

            return SyncMethods.Alter;
        }

        /// <summary>
        /// Reports a reference change only when one side of the pair is missing; a pair with both
        /// sides present returns false here, and subclasses override to compare further.
        /// </summary>
        public virtual bool TestReferencesChanged(SyncContext context, Quest.Schema.Common.Interfaces.Model.Pair.ISyncPairObject syncObject)
        {
            if (object.ReferenceEquals(syncObject.Source, null) || object.ReferenceEquals(syncObject.Target, null))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the object name is set on the drop action; no properties are copied.
        /// </summary>
        public virtual IEnumerable<Int32> GenerateActionsDrop(SyncContext context, IModelObject syncObject)
        {
            DDLPropActionEdit action = CreateDDLActionEditor(context, syncObject.GetSearchLevels(), ScriptActions.Infos.Drop);
            return SyncManager.SaveInContainer(context, action);
        }
        public virtual IEnumerable<Int32> GenerateActionsCreate(SyncContext context, IModelObject syncObject)
        {
            var fullName = syncObject.GetSearchLevels();

            //a system-named object is created without an explicit name
            IPropertyValue<Boolean> isValue;
            // For a system-named object the last level's name is replaced by null while its type
            // index is kept, so the create is scripted without an explicit name; an IsSystemNamed
            // property that is false or absent keeps the full name.
            if (syncObject.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsSystemNamed, out isValue) && isValue.Value)
            {
                var parentLevels = fullName.GetParentLevels();
                parentLevels.Add(null, fullName.LastLevel.TypeIndex);
                fullName = parentLevels;
            }

            DDLPropActionEdit action = CreateDDLActionEditor(context, fullName, ScriptActions.Infos.Create);

            InitializeCreateProperties(context, syncObject, action);

            // ActionParent is switched to the new action so child actions nest under it; the
            // finally block restores the previous parent even if a child generation throws,
            // otherwise later actions would attach to the wrong parent.
            context.SaveContext();
            try
            {
                context.ActionParent = action;
                InitializeCreateChilds(context, syncObject);
            }
            finally
            {
                context.RestoreContext();
            }

            return SyncManager.SaveInContainer(context, action);
        }

        #region helper
        /// <summary>
        /// The action is created by the current ActionParent, so callers must set ActionParent to
        /// the container they want before calling; the cast assumes the action info yields a
        /// DDLPropActionEdit.
        /// </summary>
        protected static DDLPropActionEdit CreateDDLActionEditor(SyncContext context, SearchLevels<string> searchLevels, ActionInfo actionInfo)
        {
            DDLPropActionEdit editor = (DDLPropActionEdit)context.ActionParent.CreateAction(actionInfo);
            editor.SetObject(context.ActionGenerator.NormalizeObjectName(editor.Info, searchLevels));
            return editor;
        }
        /// <summary>
        /// Count() enumerates the sequence so that any deferred generation inside it runs; the
        /// count itself is discarded.
        /// </summary>
        protected internal void AddChildActions(IEnumerable<Int32> actions)
        {
            actions.Count();
        }
        #endregion

        #region Create
        internal virtual void InitializeCreateProperties(SyncContext context, IModelObject syncObject, DDLPropActionEdit editor)
        {
            // Every property passing FilterCreateProperty is copied with its raw value, so
            // subclasses change which properties reach a create by overriding the filter.
            foreach (PropertyRecord prop in syncObject.Properties.GetAllProperties())
            {
                if (FilterCreateProperty(context, syncObject, prop))
                {
                    SetProperty(context, editor, syncObject, prop.Info, prop.Value.Value);
                }
            }
        }
        /// <summary>
        /// A property the object lacks or holds as null is skipped silently rather than set to
        /// null.
        /// </summary>
        protected virtual void SetProperties(SyncContext context, DDLPropActionEdit editor, IModelObject obj, params PropertyInfo[] properties)
        {
            foreach (var property in properties)
            {
                SetPropertyIfExists(context, editor, obj, property);
            }
        }
        protected virtual void SetNonEqualProperties(SyncContext context, DDLPropActionEdit editor, ISyncPairObject pairObj, params PropertyInfo[] properties)
        {
            PairModelPropertyRecord record;

            // Only properties whose compare status is NotEqual are written; a property missing
            // from the pair or equal on both sides is skipped.
            foreach (PropertyInfo property in properties)
            {
                if (pairObj.Properties.TryGetValue(property, out record)
                    && record.Status == CompareStatuses.NotEqual)
                {
                    // A mapped value takes precedence over the source value; without a mapping the
                    // source's current value is used, and a null source value leaves the property
                    // unset.
                    if (record.HasMapping)
                    {
                        SetProperty(context, editor, pairObj.Source, property, record.MappingValue);
                    }
                    else
                    {
                        SetPropertyIfExists(context, editor, pairObj.Source, property);
                    }
                }
            }
        }

        internal virtual Boolean SetPropertyIfExists(SyncContext context, DDLPropActionEdit editor, IModelObject obj, PropertyInfo property)
        {
            IPropertyValue propValue;
            if (obj.Properties.TryGetNotNullProperty(property, out propValue))
            {
                SetProperty(context, editor, obj, property, propValue.Value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Operator precedence makes this (target declares the property) or (source has no
        /// declaration collection for the type, or does not declare it). A property declared only
        /// by the source evaluates false and is dropped, keeping properties the target cannot
        /// accept out of the script.
        /// </summary>
        internal static Boolean IsPropertyValid(SyncContext context, int typeIndex, PropertyInfo property)
        {
            try
            {
                IPropertyDeclarationCollection declarations;
                // The same out variable is reused for the source lookup, so the second Contains
                // checks the source collection.
                return context.Model.Target.PropertyDeclaration.TryGetPropertyDeclarationCollection(typeIndex, out declarations) && (declarations.Contains(property)) ||
                        (!context.Model.Source.PropertyDeclaration.TryGetPropertyDeclarationCollection(typeIndex, out declarations) || (!declarations.Contains(property)));
            }
            catch (Exception)
            {
                //unsupported type
                return true;
            }
        }
        /// <summary>
        /// Invalid properties are ignored silently, so a caller cannot tell from this method
        /// whether the value was written.
        /// </summary>
        internal virtual void SetProperty(SyncContext context, DDLPropActionEdit editor, IModelObject obj, PropertyInfo property, object value)
        {
            if (!IsPropertyValid(context, obj.TypeIndex, property))
            {
                return;
            }

            IPropertyValue propValue;

            // Values already wrapped as IPropertyValue are stored as they are, without the
            // SearchLevels resolution below.
            if ((propValue = value as IPropertyValue) != null)
            {
                editor.Properties.SetProperty(property, propValue);
            }
            else
            {
                var valueSearchLevels = value as SearchLevels;
                // A single non-restricted SearchLevels is resolved against the owning object so a
                // relative reference becomes a full name; restricted levels are stored unchanged.
                if (!object.ReferenceEquals(valueSearchLevels, null) && valueSearchLevels.Type != SearchLevelsTypes.Restricted)
                {
                    value = obj.ResolveLevels((SearchLevels)value);
                }
                else
                {
                    // A collection of SearchLevels is resolved element by element into a new list,
                    // keeping restricted elements as they are; any other value type is stored
                    // unchanged.
                    var valueSearchLevelsCollection = value as IEnumerable<SearchLevels>;
                    if (!object.ReferenceEquals(valueSearchLevelsCollection, null))
                    {
                        var resolvedLevels = new List<SearchLevels>();
                        foreach (var levels in valueSearchLevelsCollection)
                        {
                            resolvedLevels.Add(levels.Type != SearchLevelsTypes.Restricted ? obj.ResolveLevels(levels) : levels);
                        }
                        value = resolvedLevels;
                    }
                }

                editor.Properties.SetProperty(property, value);
            }
        }
        protected virtual Boolean FilterCreateProperty(SyncContext context, IModelObject syncObject, PropertyRecord prop)
        {
            // filter null value properties
            if (object.ReferenceEquals(prop.Value, null) || object.ReferenceEquals(prop.Value.Value, null))
            {
                return false;
            }

            // filter "OrderIndex" property
            if (prop.Info == ObjProperty.Infos.OrderIndex)
            {
                return false;
            }

            // filter "Name" property
            if (prop.Info == ObjProperty.Infos.Name)
            {
                return false;
            }

            // Read-only properties are never scripted on create.
            if (prop.State == PropertyContextStates.ReadOnly)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Default has no children; subclasses override to generate child actions, which run while
        /// ActionParent is the object's create action.
        /// </summary>
        internal virtual void InitializeCreateChilds(SyncContext context, IModelObject syncObject)
        {
            //none
        }
        #endregion

        /// <summary>
        /// Alters the object with every property whose compare status is NotEqual; the owner is
        /// left to the authorization alter that SyncManager appends.
        /// </summary>
        public virtual IEnumerable<Int32> GenerateActionsAlter(SyncContext context, ISyncPairObject syncObject)
        {
            DDLPropActionEdit action = CreateDDLActionEditor(context, syncObject.Source.GetSearchLevels(), ScriptActions.Infos.Alter);
            // The authorization principal is excluded from the alter; ToArray supplies the params
            // array the helper expects.
            SetNonEqualProperties(context, action, syncObject, syncObject.Properties.Keys.Where(p => p != ObjProperty.Infos.AuthorizationPrincipal).ToArray());
            return SyncManager.SaveInContainer(context, action);
        }

        public virtual IEnumerable<Int32> GenerateActionsUnbind(SyncContext context, IModelObject mainObject, IModelObject refObject)
        {
            throw new NotSupportedException();
        }

        public virtual IEnumerable<Int32> GenerateActionsBind(SyncContext context, IModelObject mainObject, SearchLevels<string> refObject)
        {
            throw new NotSupportedException();
        }

        public virtual IEnumerable<Int32> GenerateActionsCreateStub(SyncContext context, IModelObject obj)
        {
            throw new NotSupportedException();
        }

        public virtual IEnumerable<Int32> GenerateActionsAlterStub(SyncContext context, IModelObject obj)
        {
            throw new NotSupportedException();
        }

        public virtual IEnumerable<Int32> GenerateActionsRecompile(SyncContext context, IModelObject obj)
        {
            // Recompile uses a plain DDL content editor rather than a property editor, and the
            // object levels are set without name normalization.
            IActionEdit action = context.ActionParent.CreateAction(ScriptActions.Infos.Recompile);
            DDLActionEdit<DDLActionContent> editor = (DDLActionEdit<DDLActionContent>)action;
            editor.SetObject(obj.GetSearchLevels());
            return SyncManager.SaveInContainer(context, action);
        }

        public virtual IEnumerable<Int32> GenerateActionsCreateEmpty(SyncContext context, SearchLevels<string> levels)
        {
            DDLPropActionEdit action = CreateDDLActionEditor(context, levels, ScriptActions.Infos.Create);
            return SyncManager.SaveInContainer(context, action);
        }

        public virtual IEnumerable<Int32> GenerateActionsDropEmpty(SyncContext context, SearchLevels<string> levels)
        {
            DDLPropActionEdit action = CreateDDLActionEditor(context, levels, ScriptActions.Infos.Drop);
            return SyncManager.SaveInContainer(context, action);
        }

        public virtual IEnumerable<Int32> GenerateActionsDropAuthorization(SyncContext context, IModelObject obj)
        {
            string schemaName = null;
            // Objects at a level below Schema get the schema name dbo as principal; for other
            // objects the principal's name is left null with the NamedSchema type.
            if(obj.GetSearchLevels().ObjectLevel < Scheme.Schema)
            {
                schemaName = "dbo";
            }

            DDLPropActionEdit alter = CreateDDLActionEditor(context, obj.GetSearchLevels(), ScriptActions.Infos.Alter);
            alter.Properties.SetProperty<SearchLevels>(ObjProperty.Infos.AuthorizationPrincipal,
                new SearchLevels<string>(NamespaceLevels.Server, new SearchLevel<string>(schemaName, ObjTypeIndexes.NamedSchema)));
            return SyncManager.SaveInContainer(context, alter);
        }

        public virtual IEnumerable<Int32> GenerateActionsCreateAuthorization(SyncContext context, IModelObject obj)
        {
            DDLPropActionEdit alter = CreateDDLActionEditor(context, obj.GetSearchLevels(), ScriptActions.Infos.Alter);
            // When the object has an authorization principal it is resolved relative to the
            // object; otherwise the same fallback principal as GenerateActionsDropAuthorization is
            // used.
            if (SyncHelper.IsPropertyExists(obj, ObjProperty.Infos.AuthorizationPrincipal))
            {
                alter.Properties.SetProperty<SearchLevels>(ObjProperty.Infos.AuthorizationPrincipal,
                    obj.ResolveLevels(obj.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.AuthorizationPrincipal).Value));
            }
            else
            {
                string schemaName = null;

                if (obj.GetSearchLevels().ObjectLevel < Scheme.Schema)
                {
                    schemaName = "dbo";
                }

                alter.Properties.SetProperty<SearchLevels>(ObjProperty.Infos.AuthorizationPrincipal, 
                    new SearchLevels<string>(NamespaceLevels.Server, new SearchLevel<string>(schemaName, ObjTypeIndexes.NamedSchema)));
            }
            return SyncManager.SaveInContainer(context, alter);
        }

        public virtual IEnumerable<Int32> GenerateActionsRename(SyncContext context, IModelObject syncObject, string oldName, string newName)
        {
            DDLPropActionEdit action = CreateDDLActionEditor(context, syncObject.GetSearchLevels(), ScriptActions.Infos.Alter);
            // Only the new name is set; oldName is not used, since the action already targets the
            // object's current levels.
            action.Properties.SetProperty(ObjProperty.Infos.Name, newName);
            return SyncManager.SaveInContainer(context, action);
        }

        public virtual IEnumerable<int> GenerateActionsCreateGrant(SyncContext context, IModelObject syncObject, IModelObject grantObject)
        {
            // The counter is enabled around generation so the ids of every action that
            // GenerateAction creates under the current parent are collected and returned when it
            // is disabled; both calls must stay paired.
            context.ActionManager.EnableActionCounter();

            context.ActionGenerator.GenerateAction(ScriptActions.Infos.Create, grantObject, context.ActionParent, GrantGenerationContext);

            return context.ActionManager.DisableActionCounter();
        }

        public virtual IEnumerable<int> GenerateActionsDropGrant(SyncContext context, IModelObject syncObject, IModelObject grantObject)
        {
            context.ActionManager.EnableActionCounter();

            // Mirrors the create-grant path with a Drop action and the same grant filter context.
            context.ActionGenerator.GenerateAction(ScriptActions.Infos.Drop, grantObject, context.ActionParent, GrantGenerationContext);

            return context.ActionManager.DisableActionCounter();
        }
        #endregion
    }
}
