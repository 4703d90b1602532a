/*
 * Describes one pending change to a table column: either an action with the column's old and new
 * names and model objects, or the setting of one boolean property to a new value. The public
 * constructors choose between these two forms, and both chain to the private constructor that
 * fills every field, so the fields cannot change after construction. Each operation also carries
 * its own message list, which callers can add to.
 */
using System;
using System.Diagnostics;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces;
using Quest.Shared.Dictionary;
using Quest.Schema.Common.Interfaces.Messaging;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync.SyncTable
{
    internal sealed class SyncColumnOperation
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SyncAction m_action;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISyncPairObject m_original;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IModelObject m_oldColumn;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string m_oldName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IModelObject m_newColumn;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string m_newName;
        /// <summary>
        /// Set only through the property constructor; the other public constructor leaves it null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly PropertyInfo<bool> m_property = null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool m_propertyValue;
        /// <summary>
        /// Created empty for each operation; the reference never changes, but the list's contents
        /// can.
        /// </summary>
        private readonly System.Collections.Generic.List<Quest.Schema.Common.Interfaces.Messaging.Message> m_messages = new System.Collections.Generic.List<Quest.Schema.Common.Interfaces.Messaging.Message>();

        /// <summary>
        /// Used for every action except SetProperty. The chained constructor runs before this body,
        /// so the argument check throws only after the fields are set, and the assignments below
        /// write the same values again.
        /// </summary>
        public SyncColumnOperation(SyncAction action, ISyncPairObject original, string oldName, IModelObject oldColumn, string newName, IModelObject newColumn) :
            this(action, original, oldName, oldColumn, newName, newColumn, null, false)
        {
            if (action == SyncAction.SetProperty)
                throw new ArgumentException("Invalid constructor usage or invalid SyncAction. Use constructor for SetProperty instead", "action");

            m_action = action;
            m_original = original;
            m_oldName = oldName;
            m_oldColumn = oldColumn;
            m_newName = newName;
            m_newColumn = newColumn;
            m_property = null;
            m_propertyValue = false;
        }

        /// <summary>
        /// A property change uses the same name and column for both old and new, so OldName equals
        /// NewName and OldColumn equals NewColumn in this form.
        /// </summary>
        public SyncColumnOperation(ISyncPairObject original, string name, IModelObject column, PropertyInfo<bool> property, bool newValue) :
            this(SyncAction.SetProperty, original, name, column, name, column, property, newValue)
        { }

        private SyncColumnOperation(SyncAction action, ISyncPairObject original, string oldName, IModelObject oldColumn, string newName, IModelObject newColumn,
                                     PropertyInfo<bool> property, bool newValue)
        {
            m_action = action;
            m_original = original;
            m_oldName = oldName;
            m_oldColumn = oldColumn;
            m_newName = newName;
            m_newColumn = newColumn;
            m_property = property;
            m_propertyValue = newValue;
        }

        public SyncAction Action { [DebuggerStepThrough] get { return m_action; } }
        public ISyncPairObject Original { [DebuggerStepThrough] get { return m_original; } }
        public IModelObject OldColumn { [DebuggerStepThrough] get { return m_oldColumn; } }
        public string OldName { [DebuggerStepThrough] get { return m_oldName; } }
        public IModelObject NewColumn { [DebuggerStepThrough] get { return m_newColumn; } }
        public string NewName { [DebuggerStepThrough] get { return m_newName; } }
        public PropertyInfo<bool> Property { [DebuggerStepThrough] get { return m_property; } }
        public bool PropertyValue { [DebuggerStepThrough] get { return m_propertyValue; } }

        public System.Collections.Generic.List<Quest.Schema.Common.Interfaces.Messaging.Message> Messages { [DebuggerStepThrough] get { return m_messages; } }

        public override string ToString()
        {
            // The SetProperty form reads Property.Name, so the property passed to its constructor
            // must be non-null; other actions print only the old and new names.
            if (Action == SyncAction.SetProperty)
                return string.Format("Action:{0} Name:{1} Property:{2} NewValue:{3}", Action, NewName, Property.Name, PropertyValue);
            else
                return string.Format("Action:{0} OldName: {1} NewName:{2} ", Action, OldName, NewName);
        }
    }
}
