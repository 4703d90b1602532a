/*
 * Decides how a sequence is synchronized and builds its alter action. A change in type, precision
 * or scale forces a drop and re-create. Other differences go into a single Alter editor that
 * carries the source's differing values, with Cache and Restart flags added for cache size and
 * current value. Both the create-property filter and the alter step honour the option to ignore
 * the sequence's current value.
 */
using System.Collections;
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.ObjProperty;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using CompareOptions = Quest.Schema.MSSQL.Interfaces.Options.Model.Compare;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	internal class SyncWorkerSequence : SyncWorker
	{
		public override SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject pairObj)
		{
			var method = base.GetSyncMethod(context, pairObj);
			// Only an Alter decision is refined here; any other method from the base passes
			// through as it is.
			if(method != SyncMethods.Alter)
				return method;
			// A difference in any one of these three properties upgrades the method from Alter to
			// DropCreate.
			if (pairObj.IsObjectDifferentByProperties(Infos.Type, Infos.Precision, Infos.Scale))
				return SyncMethods.DropCreate;
			return SyncMethods.Alter;
		}

		protected override bool FilterCreateProperty(SyncContext context, IModelObject syncObject, PropertyRecord prop)
		{
			// SequenceCurrentValue yields false when it equals the object's own non-null
			// CurrentValue. Otherwise it yields true unless the ignore option is set. Every other
			// property follows the base rule.
			if (prop.Info == Infos.SequenceCurrentValue)
			{
				IPropertyValue<object> val;
				if (syncObject.Properties.TryGetNotNullProperty(Infos.CurrentValue, out val) && val.Value.Equals(prop.Value.Value))
					return false;
				return !context.Options.Get(CompareOptions.IgnoreSequenceCurrentValue);
			}
			return base.FilterCreateProperty(context, syncObject, prop);
		}

		public override IEnumerable<int> GenerateActionsAlter(SyncContext context, ISyncPairObject syncObject)
		{
			var levels = syncObject.GetSearchLevels();
			var editor = CreateDDLActionEditor(context, levels, ScriptActions.Infos.Alter);
			// Only properties whose status is DifferentValues or NeedSkip are written to the
			// editor; all other statuses are skipped.
			foreach (var property in syncObject.Properties.Values)
			{
				switch (property.Status)
				{
					case CompareStatuses.DifferentValues:
					case CompareStatuses.NeedSkip:
						// A changed cache size also sets the Cache flag, and a changed current
						// value also sets Restart; each is set alongside the value itself.
						if (property.Info == Infos.CacheSize)
							editor.Properties.SetProperty(Infos.Cache, true);
						if (property.Info == Infos.CurrentValue)
							editor.Properties.SetProperty(Infos.Restart, true);
						SetProperty(context, editor, syncObject.Source, property.Info, property.SourceValue);
						break;
				}
			}

			if(context.Options.Get(CompareOptions.IgnoreSequenceCurrentValue))
			{
				/* 
				* CurrentValue равен MinValue или MaxValue в случае, если на последовательность есть ссылки, 
				* в связи с этим попытка его синхронизации может быть неудачной, так как после создания последовательности 
				* основной таблицей (об которую ссылаются) ее CurrentValue может вытолкнуть за границы нового MinValue, MaxValue
				* в связи с этим попытка нового изменения CurrentValue может закончится неудачей
				* В связи с этим заставляем группировку перевычислить значение 
				*/
				IPropertyValue<object> targetCurrentValue;
				IPropertyValue<object> sourceMaxValue, sourceMinValue;
				// The range check runs only when all three values are present and non-null; if any
				// one is missing, it is skipped.
				if (syncObject.Target.Properties.TryGetNotNullProperty(Infos.CurrentValue, out targetCurrentValue) &&
				    syncObject.Source.Properties.TryGetNotNullProperty(Infos.MaxValue, out sourceMaxValue) &&
				    syncObject.Source.Properties.TryGetNotNullProperty(Infos.MinValue, out sourceMinValue))
				{
					// Uses the invariant comparer on the boxed values. For example, a target
					// current value of 0 against a source range of 1 to 100 falls below the
					// minimum and triggers the restart.
					if (Comparer.DefaultInvariant.Compare(targetCurrentValue.Value, sourceMinValue.Value) < 0 ||
					    Comparer.DefaultInvariant.Compare(targetCurrentValue.Value, sourceMaxValue.Value) > 0)
					{
						editor.Properties.SetProperty(Infos.Restart, true);
						IPropertyValue<object> sourceCurrentValue;
						// Restart stays set even if the source has no current value; in that case
						// the editor carries the flag without a CurrentValue.
						if(syncObject.Source.Properties.TryGetNotNullProperty(Infos.CurrentValue, out sourceCurrentValue))
							editor.Properties.SetProperty(Infos.CurrentValue, sourceCurrentValue.Value);
					}
				}				
			}
			return SyncManager.SaveInContainer(context, editor);
		}
	}
}
