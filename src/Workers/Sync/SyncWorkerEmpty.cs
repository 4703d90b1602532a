/*
 * A single shared SyncWorker with no behaviour of its own, reached through Instance; the private
 * constructor prevents creating other instances.
 */
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.SyncLegacy;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	internal class SyncWorkerEmpty : SyncWorker
	{
		static readonly SyncWorkerEmpty m_instance = new SyncWorkerEmpty();

		public static SyncWorkerEmpty Instance {
			get { return SyncWorkerEmpty.m_instance; }
		}

		private SyncWorkerEmpty() {
		}
	}
}
