/*
 * Builds the script steps that set the session to serializable isolation, open a transaction, and
 * later commit it only if one is still open.
 */
using System.Collections.Generic;
using Quest.Schema.MSSQL.Sync.Workers.Sync;
using Quest.Schema.MSSQL.Interfaces.Actions.SetSessionOption;
using Quest.Schema.MSSQL.Interfaces.Actions.SetSessionOption.Values;
using Quest.Shared.Collections;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
    public partial class Sync
    {
        #region support methods for original script
        private IEnumerable<int> AddTransaction()
        {
            // The isolation-level option is listed before BEGIN TRANSACTION, so the transaction it
            // opens runs as serializable.
            return Enumerable.Combine(
                SyncManager.SetSessionOptions(m_context, TransactionIsolationLevels.Serializable, SessionOptions.Infos.TransactionIsolationLevel), 
                SyncManager.GenerateActionsScript(m_context, "BEGIN TRANSACTION", false));
        }

        private IEnumerable<int> EndTransaction()
        {
            // The @@TRANCOUNT check skips COMMIT when no transaction is open, which keeps SQL
            // Server from raising an error.
            return SyncManager.GenerateActionsScript(m_context, "IF @@TRANCOUNT>0 COMMIT TRANSACTION", false); 
        }
        #endregion support methods for original script
    }
}
