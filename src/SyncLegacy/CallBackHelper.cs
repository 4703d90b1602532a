/*
 * Reports progress across all objects in the given steps: the constructor totals the collection
 * counts, and each NextObject call bumps a counter, sends a percent and returns false once the
 * callback is aborted.
 */
namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
	using Quest.Shared.Processing;

	internal class CallBackHelper
	{
		private readonly int m_totalObjects;

		private readonly ICallBack m_callback;

		private int m_processedObjects;

		public CallBackHelper(ICallBack callback, System.Collections.Generic.Dictionary<Steps, SyncObjectCollection> steps)
		{
			this.m_callback = callback;

			CallBack.InitCallBack(ref this.m_callback);

			this.m_totalObjects = 0;
			this.m_processedObjects = 0;

			foreach (var kvp in steps)
			{
				this.m_totalObjects += kvp.Value.Count;
			}
		}

		public bool NextObject()
		{
			this.m_processedObjects += 1;
			// Zero objects send nothing and calls past the total are not reported; with 4 objects
			// the third call sends 75.
			if (this.m_processedObjects <= this.m_totalObjects)
			{
				this.m_callback.SendPercentCallBack(this.m_processedObjects * 100 / this.m_totalObjects);
			}

			return !this.m_callback.IsAborted;
		}
	}
}
