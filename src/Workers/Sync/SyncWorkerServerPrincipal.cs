/*
 * Builds create and drop script actions for server principals. Create actions get a generated
 * password with password policy enforcement turned off. InitializeCreateProperties does this only
 * for objects marked as Windows users, after base initialization. GenerateActionsCreateEmpty does
 * it for every principal. Each generate method builds a DDL action editor and returns whatever
 * SyncManager.SaveInContainer yields for it.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    using System.Collections.Generic;
    using Quest.Schema.Common.Interfaces;
    using Quest.Schema.Common.Interfaces.Actions;
    using Quest.Schema.Common.Interfaces.Tree.Search;
    using Quest.Schema.MSSQL.Interfaces;
    using Quest.Schema.MSSQL.Interfaces.ObjProperty;
    using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;

    internal class SyncWorkerServerPrincipal : SyncWorker
    {
        public static string GetRandomPassword()
        {
            // Each call gives a fresh value: the GUID's 32 hex digits with dashes removed, then a
            // fixed suffix.
            return System.Guid.NewGuid().ToString().Replace("-", string.Empty) + "%RnD4U&";
        }
        
        internal override void InitializeCreateProperties(SyncContext context, IModelObject syncObject, DDLPropActionEdit editor)
        {
            // Base setup runs first, so the password settings below are applied after it.
            base.InitializeCreateProperties(context, syncObject, editor);

            // Serious hack in order to create Windows Logins. Otherwise SQLSERVER will append random password
            if (syncObject.TypeIndex.ContainsBitMask(ObjectType.WindowsUser))
            {
                editor.Properties.SetProperty(Infos.Password, GetRandomPassword());
                editor.Properties.SetProperty(Infos.PasswordPolicyEnforced, false);
            }
        }

        /// <inheritdoc />
        public override IEnumerable<int> GenerateActionsCreateEmpty(SyncContext context, SearchLevels<string> levels)
        {
            var editor = CreateDDLActionEditor(context, levels, ScriptActions.Infos.Create);

            // Serious hack in order to create Windows Logins. Otherwise SQLSERVER will append random password
            editor.Properties.SetProperty(Infos.Password, GetRandomPassword());
            // These are set with no type check, unlike in InitializeCreateProperties, so every
            // empty create gets them.
            editor.Properties.SetProperty(Infos.PasswordPolicyEnforced, false);

            return SyncManager.SaveInContainer(context, editor);
        }

        /// <inheritdoc />
        public override IEnumerable<int> GenerateActionsDropEmpty(SyncContext context, SearchLevels<string> levels)
        {
            var editor = CreateDDLActionEditor(context, levels, ScriptActions.Infos.Drop);
            return SyncManager.SaveInContainer(context, editor);
        }
    }
}
