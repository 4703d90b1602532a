/*
 * Decides how a column that differs between the source and target models is synchronized, and
 * builds the DDL actions for it. GetSyncMethod turns the base Alter decision into Alter or
 * DropCreate based on nullability, type kind, column kind, computed and identity settings, and
 * native type conversion. The alter, rename, bind and unbind generators share one pattern. A
 * table-level Alter editor becomes context.ActionParent between SaveContext and RestoreContext,
 * column-level editors are filled through SetProperty and added as child actions, and then the
 * container is saved. SetProperty rewrites some values for the target: lengths and CLR types under
 * Only8, and collation when collation is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quest.Schema.Common;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.ActionGen;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.MSSQL.Actions;
using Quest.Schema.MSSQL.Actions.ActionEdits;
using Quest.Schema.MSSQL.Interfaces.Divisors;
using Quest.Schema.MSSQL.Interfaces.Enums;
using Quest.Schema.MSSQL.Sync.Workers.Sync.SqlTypeConvert;
using Quest.Schema.MSSQL.Sync.Workers.Sync.SyncTable;
using Quest.Schema.MSSQL.Interfaces.SystemTypes;
using Quest.Shared;
using Quest.Shared.Decorators.Values;
using Quest.Shared.Dictionary;
using Quest.Shared.MSSQL.Helper;
using Quest.Shared.MSSQL.Types;
using OptionsModel = Quest.Schema.MSSQL.Interfaces.Options.Model;
using SqlSystemTypes = Quest.Schema.MSSQL.Interfaces.SystemTypes.SystemTypes;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	/// <summary>
	/// Column worker. It relies on the SyncContext's ActionParent as shared state, and every method
	/// that replaces it restores it in a finally block so that a failing generator leaves the
	/// context unchanged.
	/// </summary>
	internal class SyncWorkerColumn : SyncWorkerTablePartObject
	{
		/// <summary>
		/// Bit flags tested on the last resolved level of a column's Type reference.
		/// </summary>
		private const int TypeFlagClr = 64;
		private const int TypeFlagSystem = 128;
		/// <summary>
		/// Both type flags together, so the source and target type kinds are compared on both bits
		/// at once.
		/// </summary>
		private const int TypeKindMask = TypeFlagClr | TypeFlagSystem;
		/// <summary>
		/// When SetTypeProperties finds this flag on the resolved type, it copies length,
		/// precision, scale, collation and the XML settings.
		/// </summary>
		private const int TypeFlagHasFacets = 256;

		/// <summary>
		/// Masks a column's own TypeIndex down to its column kind, which is compared against the
		/// kind constants below.
		/// </summary>
		private const int ColumnKindMask = 31;
		private const int ColumnKindPlain = 3;
		private const int ColumnKindComputed = 5;
		private const int ColumnKindIdentity = 6;
		private const int ColumnKindSparse = 9;

		/// <summary>
		/// Masks a referenced object's TypeIndex so the bind and unbind switches can branch on the
		/// kind of object.
		/// </summary>
		private const int ObjectTypeMask = ObjType.Masks.Type;
		private const int ObjectTypeUserType = ObjTypes.Type;
		private const int ObjectTypeDefault = ObjTypes.Default;
		private const int ObjectTypeRule = ObjTypes.Rule;
		private const int ObjectTypeXmlCollection = ObjTypes.XmlCollection;
		private const int ObjectTypeDefaultConstraint = ObjTypes.DefaultDRI;

		/// <summary>
		/// Only an Alter result from the base is refined. Every check below either keeps Alter or
		/// forces DropCreate, and the first check that matches decides.
		/// </summary>
		public override SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject pairObj)
		{
			SyncMethods method = base.GetSyncMethod(context, pairObj);
			if (method != SyncMethods.Alter)
				return method;

			// If the pair differs only in OrderIndex, Default, Rule or non-schema properties, a
			// plain Alter is enough.
			if (!pairObj.IsObjectDifferentExcludeNonSchema(ObjProperty.Infos.OrderIndex, ObjProperty.Infos.Default, ObjProperty.Infos.Rule))
				return SyncMethods.Alter;
			// The Type references of both sides are resolved so the type kind flags of the final
			// level can be compared.
			var isl = pairObj.Source.ResolveLevels(pairObj.Source.Properties.GetProperty(ObjProperty.Infos.Type).Value);
			var itl = pairObj.Target.ResolveLevels(pairObj.Target.Properties.GetProperty(ObjProperty.Infos.Type).Value);
			// The column goes from nullable (or unset) in the target to NOT NULL in the source, so
			// the configured strategy decides whether existing rows can be kept.
			if (pairObj.Source.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsNullable, out IPropertyValue<bool> isn) && !isn.Value)
			{
				if (!pairObj.Target.Properties.TryGetNotNullProperty(ObjProperty.Infos.IsNullable,
				    out IPropertyValue<bool> itn) || itn.Value)
				{
					switch (context.Options.Get<NullToNotNullValueStrategies>(OptionsModel.Sync.NullToNotNullValueStrategy))
					{
						// Corrective falls through to the remaining checks and keeps Alter
						// possible.
						case NullToNotNullValueStrategies.Corrective:
							break;
						case NullToNotNullValueStrategies.Default:
							// With the Default strategy, Alter is kept only when
							// GetDefaultOrConstant reports Insert for the source column. Any other
							// result rebuilds the column.
							if (SyncColumnsWorker.GetDefaultOrConstant(pairObj.Source) != DefaultOrConstant.Insert)
								return SyncMethods.DropCreate;
							break;
						case NullToNotNullValueStrategies.Drop:
							return SyncMethods.DropCreate;
						default:
							// An enum value with no branch here fails loudly instead of silently
							// choosing a method.
							throw new ApplicationException("Wrong logical branch.");
					}
				}
			}
			if ((isl.LastLevelTypeIndex & TypeKindMask) != (itl.LastLevelTypeIndex & TypeKindMask))
				return SyncMethods.DropCreate;

			// Past this point only columns whose source type carries the system flag can still be
			// altered. Any other source type is rebuilt.
			if (!isl.LastLevelTypeIndex.ContainsBitMask(TypeFlagSystem))
			{
				return SyncMethods.DropCreate;
			}
			// A change of column kind is allowed only when both sides pass the ContainsBitMask
			// test for the plain and sparse kinds. Any other kind change forces DropCreate.
			if ((pairObj.Source.TypeIndex & ColumnKindMask) != (pairObj.Target.TypeIndex & ColumnKindMask))
			{
				if (!pairObj.Source.TypeIndex.ContainsBitMask(new[] { ColumnKindPlain, ColumnKindSparse })
					|| !pairObj.Target.TypeIndex.ContainsBitMask(new[] { ColumnKindPlain, ColumnKindSparse }))
				{
					return SyncMethods.DropCreate;
				}
			}
			// A computed source column is altered only if Body, IsPersisted and IsNullable all
			// match. Otherwise it is rebuilt.
			if (pairObj.Source.TypeIndex.ContainsBitMask(ColumnKindComputed))
			{
				if (!pairObj.IsObjectDifferentByProperties(ObjProperty.Infos.Body, ObjProperty.Infos.IsPersisted, ObjProperty.Infos.IsNullable))
					return SyncMethods.Alter;
				return SyncMethods.DropCreate;
			}
			// A source that is computed has already returned above, so this catches a computed
			// target that becomes an ordinary column.
			if (pairObj.Target.TypeIndex.ContainsBitMask(ColumnKindComputed)
				&& pairObj.Source.TypeIndex.ContainsBitMask(ColumnKindComputed) == false) 
			{
				return SyncMethods.DropCreate;
			}
			// Identity columns are rebuilt when Type, Increment or Seed differ. Under the Only8
			// condition, a change of IsReplicated also forces a rebuild.
			if (pairObj.Source.TypeIndex.ContainsBitMask(ColumnKindIdentity))
			{
				if (pairObj.IsObjectDifferentByProperties(ObjProperty.Infos.Type, ObjProperty.Infos.Increment, ObjProperty.Infos.Seed))
				{
					return SyncMethods.DropCreate;
				}

				if (Divisors.Conditions.All.Only8.IsTrue(new[] { context.TargetDivisor })
					&& pairObj.IsObjectDifferentByProperties(ObjProperty.Infos.IsReplicated)  )
				{
					return SyncMethods.DropCreate;
				}
					
				return SyncMethods.Alter;
			}
			var snt = pairObj.Source.Properties.GetProperty( ObjProperty.Infos.NativeType ).Value;
			var tnt = pairObj.Target.Properties.GetProperty(ObjProperty.Infos.NativeType).Value;
			// A Timestamp on either side always forces DropCreate, whatever the other type is.
			if (tnt == NativeTypes.Timestamp || snt == NativeTypes.Timestamp)
			{
				return SyncMethods.DropCreate;
			}
			// A target Text or Ntext column can be altered only into Xml, or into Varchar or
			// Nvarchar with a length of -1.
			if (tnt == NativeTypes.Text || tnt == NativeTypes.Ntext)
			{
				if (snt == NativeTypes.Xml)
				{
					return SyncMethods.Alter;
				}
				if (snt == NativeTypes.Varchar || snt == NativeTypes.Nvarchar)
				{
					if(pairObj.Source.Properties.GetProperty(ObjProperty.Infos.Length).Value == -1)
					{
						return SyncMethods.Alter;
					}
				}
				return SyncMethods.DropCreate;
			}
			// A target Image column can be altered only into Varbinary with a length of -1.
			if (tnt == NativeTypes.Image)
			{
				if (snt == NativeTypes.Varbinary && pairObj.Source.Properties.GetProperty(ObjProperty.Infos.Length).Value == -1)
				{
					return SyncMethods.Alter;
				}
				return SyncMethods.DropCreate;
			}
			// All other type changes depend on the conversion class. Only Implicit and
			// ImplicitTruncate keep Alter, and every other ConvertType rebuilds the column.
			ConvertType ct = SyncColumnsWorker.GetColumnConvertType(context, pairObj);
			if (ct != ConvertType.Implicit && ct != ConvertType.ImplicitTruncate)
			{
				return SyncMethods.DropCreate;
			}
			return SyncMethods.Alter;
		}
		/// <summary>
		/// Runs after the base filter. Default is kept only when its reference resolves to a
		/// default constraint, and Rule is always dropped from a column create. In this class,
		/// bound defaults and rules are attached through Bind actions in GenerateActionsBind.
		/// </summary>
		protected override bool FilterCreateProperty(SyncContext context, IModelObject syncObject, PropertyRecord prop)
		{
			if (!base.FilterCreateProperty(context, syncObject, prop))
				return false;
			if ((prop.Info ).Index == ObjProperty.Infos.Default.Index)
			{
				var levels = syncObject.ResolveLevels( (SearchLevels)prop.Value.Value );
				return levels.LastLevel.TypeIndex.ContainsBitMask(ObjectTypeDefaultConstraint);
			}
			if((prop.Info ).Index == ( ObjProperty.Infos.Rule ).Index)
				return false;
			return true;
		}
		internal override void InitializeCreateChilds(SyncContext context, IModelObject syncObject)
		{
			// A default constraint referenced by the column gets its own create actions, added as
			// children of this worker. This check compares the strong type index for equality, not
			// through a bit test.
			if(syncObject.Properties.TryGetNotNullProperty(ObjProperty.Infos.Default, out IPropertyValue<SearchLevels> value))
			{
				var levels = syncObject.ResolveLevels( value.Value );
				if(levels.LastLevelStrongTypeIndex == ObjectTypeDefaultConstraint)
				{
					AddChildActions(SyncManager.GenerateActionsCreate(context, syncObject.FindObject(levels) ));
				}
			}
		}

		internal override void SetProperty(SyncContext context, DDLPropActionEdit editor, IModelObject obj, PropertyInfo property, object value)
		{
			// These rewrites run only when the target divisor meets the Only8 condition. Under
			// that condition a length of -1 becomes a fixed size, and CLR types become nvarchar.
			if( Divisors.Conditions.All.Only8.IsTrue( new[] { context.TargetDivisor } ) )
			{
				int iix;
				switch( ( property ).Index )
				{
					case ObjProperty.Infos.Indices.Length:
						iix = Convert.ToInt32( value );
						// Example: under Only8, Nvarchar with -1 becomes (short)4000, and Varchar
						// or Varbinary with -1 becomes (short)8000. VarbinaryMax and unlisted
						// types keep -1, except ClrType, which becomes 4000.
						if( iix == -1 )
						{
							var ntt = obj.Properties.GetProperty( ObjProperty.Infos.NativeType ).Value;
							switch( ntt )
							{
								case NativeTypes.VarbinaryMax:
								{
									break;
								}
								case NativeTypes.Nvarchar:
								{
									value = (short)4000;
									break;
								}
								case NativeTypes.Varbinary:
								case NativeTypes.Varchar:
								{
									value = (short)8000;
									break;
								}
								default:
								{
									if( ntt == NativeTypes.ClrType )
									{
										value = (short)4000;
									}

									break;
								}
							}
						}

						break;
					// A Type reference that resolves to a CLR type is replaced with the target's
					// nvarchar type reference.
					case ObjProperty.Infos.Indices.Type:
					{
						var searchLevels = obj.ResolveLevels( (SearchLevels)value );
						if( searchLevels.LastLevel.TypeIndex.ContainsBitMask( TypeFlagClr ) )
						{
							value = GetNativeTypeRef( context, NativeTypes.Nvarchar );
						}

						break;
					}
				}
			}
			// For any target, a collation is replaced with the target's current collation when
			// GetCollationValue finds one. Otherwise the given value is used.
			if ((property).Index == ObjProperty.Infos.Indices.Collation)
			{
				var res = GetCollationValue(context, obj);
				if ( res != null)
				{
					value = res.Value;
				}
			}
			base.SetProperty(context, editor, obj, property, value);
		}
		/// <summary>
		/// If ActionParent is a container, a table-level Alter editor is created and installed, and
		/// this method calls itself. The recursive call then takes the second branch only when that
		/// editor is not a container. The actions it returns become children of this worker.
		/// </summary>
		public override IEnumerable<int> GenerateActionsAlter(SyncContext context, ISyncPairObject syncObject)
		{
			if (context.ActionParent.IsContainer)
			{ 
				var eiat = SyncWorker.CreateDDLActionEditor( context, syncObject.GetSearchLevels().GetParentLevels(), ScriptActions.Infos.Alter );
				context.SaveContext();
				try
				{
					context.ActionParent = eiat;
					this.AddChildActions( GenerateActionsAlter( context, syncObject ) );
				}
				finally
				{
					context.RestoreContext();
				}

				return SyncManager.SaveInContainer( context, eiat );
			}

			// Column-level Alter that carries the source column's type, facet and nullability
			// properties.
			var ieat = SyncWorker.CreateDDLActionEditor( context, syncObject.Source.GetSearchLevels(), ScriptActions.Infos.Alter );
			SetTypeProperties( context, ieat, syncObject.Source );
			return SyncManager.SaveInContainer( context, ieat  );
		}
		
		/// <summary>
		/// Type and IsNullable are always written. The facet properties are written only when the
		/// resolved type has TypeFlagHasFacets.
		/// </summary>
		private void SetTypeProperties(SyncContext context, DDLPropActionEdit editor, IModelObject column)
		{
			SetPropertyIfExists( context, editor, column, ObjProperty.Infos.Type );
			var levels = column.ResolveLevels( column.Properties.GetProperty( ObjProperty.Infos.Type ).Value );
			if( levels.LastLevelTypeIndex.ContainsBitMask( TypeFlagHasFacets ) )
			{
				this.SetPropertyIfExists( context, editor, column, ObjProperty.Infos.Length );
				this.SetPropertyIfExists( context, editor, column, ObjProperty.Infos.Precision );
				this.SetPropertyIfExists( context, editor, column, ObjProperty.Infos.Scale );
				if( column.Properties.TryGetNotNullProperty( ObjProperty.Infos.Collation, out IPropertyValue value ) )
				{
					// The target collation is used when collation is ignored, and the column's own
					// collation is the fallback.
					value = GetCollationValue( context, column ) ?? value;
					this.SetProperty( context, editor, column, ObjProperty.Infos.Collation, value.Value );
				}
				this.SetPropertyIfExists( context, editor, column, ObjProperty.Infos.XmlCollection );
				this.SetPropertyIfExists( context, editor, column, ObjProperty.Infos.IsXMLDocument );
			}
			this.SetPropertyIfExists( context, editor, column, ObjProperty.Infos.IsNullable );
		}
		
		/// <summary>
		/// Returns null unless the IgnoreCollation option is on and the model has a pair for this
		/// column whose target has a non-null collation. In that case the target's collation is
		/// returned, so altering the column keeps it.
		/// </summary>
		private static IPropertyValue<string> GetCollationValue(SyncContext context, IModelObject column)
		{
			if( context.Options.Get<bool>( OptionsModel.Compare.IgnoreCollation ) )
			{
				var pairObj = context.Model.FindObject( column.GetStrongSearchLevels() );
				if( pairObj is not null && pairObj.Target is not null &&
				    pairObj.Target.Properties.TryGetNotNullProperty( ObjProperty.Infos.Collation, out IPropertyValue<string> targetCollation ) )
				{
					return targetCollation;
				}
			}

			return null;
		}
		
		/// <summary>
		/// This is an iterator, so nothing runs, not even the SetReference calls, until the caller
		/// enumerates the result. Each branch first clears or replaces the column's reference to
		/// refObject, and then yields the actions that detach it.
		/// </summary>
		public override IEnumerable<int> GenerateActionsUnbind(SyncContext context, IModelObject mainObject, IModelObject refObject)
		{
			switch( refObject.TypeIndex & ObjectTypeMask )
			{
				// A default constraint is detached by clearing the column's Default reference and
				// dropping the constraint object.
				case ObjectTypeDefaultConstraint:
				{
					context.SetReference( mainObject, ObjProperty.Infos.Default, null );
					foreach( var item in SyncManager.GenerateActionsDrop( context, refObject ) )
					{
						yield return item;
					}

					break;
				}
				case ObjectTypeUserType:
				{
					// The column's Type is pointed at its native type instead of the user type
					// (ClrType maps to nvarchar in GetNativeTypeRef).
					context.SetReference( mainObject, ObjProperty.Infos.Type, GetNativeTypeRef( context, mainObject ) );
					// A CLR user type is handled by rebuilding the column. It is renamed to a
					// temporary name, recreated under its old name as nvarchar, filled from the
					// temporary column, and then the temporary column is dropped.
					if( refObject.TypeIndex.ContainsBitMask( TypeFlagClr ) )
					{
						var levels = mainObject.GetSearchLevels();
						var parentLevels = levels.GetParentLevels();
						// Builds the temporary column path: the same parent levels plus tmp_
						// followed by a GUID without hyphens, keeping the original level type
						// index.
						parentLevels.Add( $"tmp_{Guid.NewGuid().ToString().Replace("-", "")}", levels.LastLevelTypeIndex );
						foreach( var item in SyncManager.GenerateActionsRename( context, mainObject, levels.LastLevel.Index, parentLevels.LastLevel.Index ) )
						{
							yield return item;
						}

						// Создание новой колонки
						var container = SyncWorker.CreateDDLActionEditor( context, mainObject.Parent.GetSearchLevels(), ScriptActions.Infos.Alter);
						context.SaveContext();
						try
						{
							context.ActionParent = container;
							// The create editor uses the original levels, so the new column takes
							// the old name that the rename freed.
							var aeca = SyncWorker.CreateDDLActionEditor( context, levels, ScriptActions.Infos.Create );
							this.SetNativeTypeProperties( context, aeca, mainObject );
							this.AddChildActions( SyncManager.SaveInContainer( context, aeca ) );
						}
						finally
						{
							context.RestoreContext();
						}

						foreach( var item in SyncManager.SaveInContainer( context, container ) )
						{
							yield return item;
						}

						// Перенос данных из временной колонки
						StringBuilder ss = new StringBuilder();
						// The new column is filled from the temporary one. The statement is
						// qualified by the table's parent name and then the table name, and each
						// value is cast to nvarchar(max).
						ss.AppendFormat( "UPDATE {0}.{1} SET {2} = CAST({3} AS nvarchar(max))",
										 SQLServerHelper.BrackedName.GetName( mainObject.Parent.Parent.Name ),
										 SQLServerHelper.BrackedName.GetName( mainObject.Parent.Name ),
										 SQLServerHelper.BrackedName.GetName( levels.LastLevel.Index ),
										 SQLServerHelper.BrackedName.GetName( parentLevels.LastLevel.Index ) );
						foreach( var item in SyncManager.GenerateActionsScript( context, ss.ToString(), true ) )
						{
							yield return item;
						}

						// Удаление временной колонки
						foreach( var item in SyncManager.GenerateActionsDropEmpty( context, parentLevels ) )
						{
							yield return item;
						}

						// The recreated column is added as a new column, so the context moves it
						// to the end of the table's column order.
						context.MoveColumnToEnd( mainObject );
					}
					else
					{
						// Any other user type is detached by altering the column in place to its
						// native type and facets.
						var container = SyncWorker.CreateDDLActionEditor( context, mainObject.GetSearchLevels().GetParentLevels(), ScriptActions.Infos.Alter );
						context.SaveContext();
						try
						{
							context.ActionParent = container;
							var aec = SyncWorker.CreateDDLActionEditor( context, mainObject.GetSearchLevels(), ScriptActions.Infos.Alter );
							this.SetNativeTypeProperties( context, aec, mainObject );
							this.AddChildActions( SyncManager.SaveInContainer( context, aec ) );
						}
						finally
						{
							context.RestoreContext();
						}

						foreach( var item in SyncManager.SaveInContainer( context, container ) )
						{
							yield return item;
						}
					}

					break;
				}
				case ObjectTypeXmlCollection:
				{
					// An XML schema collection is detached by clearing the reference and altering
					// the column back to its native type properties.
					context.SetReference( mainObject, ObjProperty.Infos.XmlCollection, null );
					var container = SyncWorker.CreateDDLActionEditor( context, mainObject.GetSearchLevels().GetParentLevels(), ScriptActions.Infos.Alter );
					context.SaveContext();
					try
					{
						context.ActionParent = container;
						var aec = SyncWorker.CreateDDLActionEditor( context, mainObject.GetSearchLevels(), ScriptActions.Infos.Alter );
						this.SetNativeTypeProperties( context, aec, mainObject );
						this.AddChildActions( SyncManager.SaveInContainer( context, aec ) );
					}
					finally
					{
						context.RestoreContext();
					}

					foreach( var item in SyncManager.SaveInContainer( context, container ) )
					{
						yield return item;
					}

					break;
				}
				case ObjectTypeDefault:
				case ObjectTypeRule:
				{
					// A bound default or rule clears the matching reference, and then a Bind
					// action with BindType UnBind is emitted under the current ActionParent.
					if( refObject.TypeIndex.ContainsBitMask( ObjectTypeDefault ) )
					{
						context.SetReference( mainObject, ObjProperty.Infos.Default, null );
					}
					else if( refObject.TypeIndex.ContainsBitMask( ObjectTypeRule ) )
					{
						context.SetReference( mainObject, ObjProperty.Infos.Rule, null );
					}

					var aec = context.ActionParent.CreateAction( ScriptActions.Infos.Bind );
					var bae = (BindActionEdit)aec;
					bae.Object = mainObject.GetSearchLevels();
					bae.BindObject = refObject.GetSearchLevels();
					bae.BindType = BindTypes.UnBind;
					foreach( var item in SyncManager.SaveInContainer( context, bae ) )
						yield return item;
					break;
				}
				default:
					throw new NotImplementedException();
			}
		}
		/// <summary>
		/// Unlike GenerateActionsUnbind, this method is not an iterator. SetReference and the
		/// action editors run as soon as it is called, and their saved results are returned.
		/// </summary>
		public override IEnumerable<int> GenerateActionsBind(SyncContext context, IModelObject mainObject, SearchLevels<string> refObject)
		{
			switch( refObject.LastLevelTypeIndex & ObjectTypeMask )
			{
				case ObjectTypeDefault:
				case ObjectTypeRule:
				{
					// A default or rule is attached by recording the reference and then emitting a
					// Bind action with BindType Bind.
					if( refObject.LastLevelTypeIndex.ContainsBitMask( ObjectTypeDefault ) )
					{
						context.SetReference( mainObject, ObjProperty.Infos.Default, refObject );
					}
					else if( refObject.LastLevelTypeIndex.ContainsBitMask( ObjectTypeRule ) )
					{
						context.SetReference( mainObject, ObjProperty.Infos.Rule, refObject );
					}

					var aec = context.ActionParent.CreateAction( ScriptActions.Infos.Bind );
					var bae = (BindActionEdit)aec;
					bae.Object = mainObject.GetSearchLevels();
					bae.BindObject = refObject;
					bae.BindType = BindTypes.Bind;
					return SyncManager.SaveInContainer( context, bae );
				}
				case ObjectTypeUserType:
				case ObjectTypeXmlCollection:
				{
					// A user type or XML collection is recorded as the column's Type or
					// XmlCollection. The column is then altered inside a table-level Alter
					// container, using SetTypeProperties so that the facets of the new type are
					// written.
					if( refObject.LastLevelTypeIndex.ContainsBitMask( ObjectTypeXmlCollection ) )
					{
						context.SetReference( mainObject, ObjProperty.Infos.XmlCollection, refObject );
					}
					else if( refObject.LastLevelTypeIndex.ContainsBitMask( ObjectTypeUserType ) )
					{
						context.SetReference( mainObject, ObjProperty.Infos.Type, refObject );
					}

					var container = SyncWorker.CreateDDLActionEditor( context, mainObject.GetSearchLevels().GetParentLevels(), ScriptActions.Infos.Alter );
					context.SaveContext();
					try
					{
						context.ActionParent = container;
						var aec = SyncWorker.CreateDDLActionEditor( context, mainObject.GetSearchLevels(), ScriptActions.Infos.Alter );
						this.SetTypeProperties( context, aec, mainObject );
						this.AddChildActions( SyncManager.SaveInContainer( context, aec ) );
					}
					finally
					{
						context.RestoreContext();
					}

					return SyncManager.SaveInContainer( context, container );
				}
				default:
					throw new NotImplementedException();
			}
		}
		/// <summary>
		/// Writes the column's properties as a plain native type. ClrType becomes nvarchar with
		/// length -1, which SetProperty turns into 4000 under Only8. Other types copy only the
		/// facets their SQL Server type descriptor declares.
		/// </summary>
		private void SetNativeTypeProperties(SyncContext context, DDLPropActionEdit editor, IModelObject column)
		{
			var nt = column.Properties.GetProperty( ObjProperty.Infos.NativeType ).Value;
			if( nt == NativeTypes.ClrType )
			{
				SetProperty( context, editor, column, ObjProperty.Infos.Type, GetNativeTypeRef( context, NativeTypes.Nvarchar ) );
				SetProperty( context, editor, column, ObjProperty.Infos.Length, (short)( -1 ) );
			}
			else
			{
				SetProperty( context, editor, column, ObjProperty.Infos.Type, GetNativeTypeRef( context, column ) );
				var descr = SQLServerHelper.Types.Descriptors.GetDescriptor( nt );
				if( descr.HasLength )
				{
					this.SetPropertyIfExists( context, editor, column, ObjProperty.Infos.Length );
				}

				if( descr.HasPrecision )
				{
					this.SetPropertyIfExists( context, editor, column, ObjProperty.Infos.Precision );
				}

				if( descr.HasScale )
				{
					this.SetPropertyIfExists( context, editor, column, ObjProperty.Infos.Scale );
				}

				if( descr.HasCollation )
				{
					this.SetPropertyIfExists( context, editor, column, ObjProperty.Infos.Collation ); }
				}
			

			// Nullability is written for both native and CLR columns, so an unbind never loses the
			// NOT NULL setting.
			this.SetPropertyIfExists( context, editor, column, ObjProperty.Infos.IsNullable );
		}
		/// <summary>
		/// ClrType columns map to the nvarchar system type, and every other native type maps to
		/// itself.
		/// </summary>
		private static SearchLevels<string> GetNativeTypeRef(SyncContext context, IModelObject column)
		{
			var nt = column.Properties.GetProperty( ObjProperty.Infos.NativeType ).Value;
			if( nt == NativeTypes.ClrType )
			{
				nt = NativeTypes.Nvarchar;
			}

			return GetNativeTypeRef( context, nt );
		}
		/// <summary>
		/// The descriptor is looked up for the target divisor, so the returned type path matches
		/// the target's system type set.
		/// </summary>
		private static SearchLevels<string> GetNativeTypeRef(SyncContext context, NativeTypes nativeType)
		{
			return SqlSystemTypes.GetHelper( context.TargetDivisor ).GetDescriptor( nativeType ).Content.SearchLevelsString;
		}
		/// <summary>
		/// A column rename is wrapped in a table-level Alter container. The base rename actions are
		/// collected as children of this worker while that container is the ActionParent, and the
		/// container is then saved.
		/// </summary>
		public override IEnumerable<int> GenerateActionsRename(SyncContext context, IModelObject syncObject, string oldName, string newName)
		{
			var container = SyncWorker.CreateDDLActionEditor( context, syncObject.GetSearchLevels().GetParentLevels(), ScriptActions.Infos.Alter );
			context.SaveContext();
			 
			try
			{
				context.ActionParent = container;
				baseGenerateActionsRename(context, syncObject, oldName, newName);
			}
			finally
			{
				context.RestoreContext();
			}

			return SyncManager.SaveInContainer( context, container );
		}
		/// <summary>
		/// Adds the base class's rename actions as child actions of this worker.
		/// </summary>
		private void baseGenerateActionsRename(SyncContext context, IModelObject syncObject, string oldName, string newName)
		{
			AddChildActions(base.GenerateActionsRename(context, syncObject, oldName, newName));
		}
	}
}
