/*
 * Plans the column-level steps needed to bring an existing table's columns in line with the
 * desired model, and derives the SQL used to carry old column data into new columns.
 * GenerateAlterScenario walks every column pair, picks a sync method for each and turns it into
 * add, drop, rename, move, alter and set-property operations through the AddOperation helpers,
 * which merge repeated requests. It then regroups them by action and adds row GUID flag changes at
 * both ends. EmulateAlter replays that scenario over the existing column list to predict the
 * resulting columns. ConvertColumnData combines GetColumnConvertType, the rename list from
 * GetRenameList and the fallbacks from GetDefaultOrConstant into one value expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Parser;
using Quest.Schema.Common.Interfaces.Tree;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.ActionGen;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Schema.MSSQL.Sync.Workers.Sync.SqlTypeConvert;
using QuestMSSQL = Quest.Schema.MSSQL.Interfaces;
using Quest.Shared.Decorators.Values;
using Quest.Shared.MSSQL.Types;
using Quest.Shared.MSSQL.Helper;
using Quest.Schema.Common.Interfaces;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync.SyncTable
{
  internal static partial class SyncColumnsWorker
  {
    /// <summary>
    /// Returns operations grouped in a fixed order: row GUID flag removal first, then preparing
    /// drops, renames, data adds, moves, data drops, alters, computed adds and property sets, then
    /// row GUID flag assignment last.
    /// </summary>
    public static List<SyncColumnOperation> GenerateAlterScenario(SyncContext context, ISyncPairObject table)
    {
      List<SyncColumnOperation> operations = new List<SyncColumnOperation>();

      foreach (ISyncPairObject column in table.GetChildren(CommonData.TypeIndexes.Column))
      {
        SyncMethods syncType;
        // A column present on both sides with no data-relevant difference is normally skipped. It
        // is rebuilt with DropCreate only when it is computed and a column it depends on is
        // created, deleted or changed, so the computed column is recreated together with the
        // column it reads.
        if (column.Status != CompareStatuses.Created
            && column.Status != CompareStatuses.Deleted
            && !TestColumnDataChanged(context, column))
        {
          bool useDropCreate = false;
          if (column.Target.TypeIndex.ContainsBitMask(CommonData.TypeIndexes.Computations))
          {
            // Each dependency that links to a column is resolved in the target model and looked up
            // among this table's pairs; the first changed one is enough to force the rebuild.
            foreach (Depend depend in column.Target.GetDependsAboveSafe())
            {
              if (depend.Link.StrongTypeIndex == CommonData.TypeIndexes.Column)
              {
                ISyncPairObject dependedColumn = table.FindObject(context.Model.Target.ResolveLink(depend.Link.LinkId));
                if (dependedColumn.Status == CompareStatuses.Created
                    || dependedColumn.Status == CompareStatuses.Deleted
                    || TestColumnDataChanged(context, dependedColumn))
                {
                  useDropCreate = true;
                  break;
                }
              }
            }
          }

          if (!useDropCreate)
          {
            continue;
          }

          syncType = SyncMethods.DropCreate;
        }
        else
        {
          // Created, deleted and changed columns take whatever method SyncManager chooses for the
          // pair.
          syncType = SyncManager.GetSyncMethod(context, column);
        }

        switch (syncType)
        {
          case SyncMethods.Create:
            operations.AddOperationCreate(column, column.Source);
            break;
          case SyncMethods.Drop:
            // A timestamp target column gets a PreparingDrop added directly, so computed columns
            // that depend on it are not rebuilt here, unlike the AddOperationDrop path.
            if (column.Target.TypeIndex.ContainsBitMask(QuestMSSQL.ModelObject.TypeIndexes.TimestampColumn))
            {
              operations.AddOperation(new SyncColumnOperation(SyncAction.PreparingDrop,
                column, column.Target.Name, column.Target, string.Empty, null));
            }
            else
            {
              operations.AddOperationDrop(table, column, column.Target);
            }
            break;
          case SyncMethods.Alter:
            // A real type change becomes a single AlterData. Otherwise only IsPersisted and
            // IsReplicated differences are emitted as separate property sets, and each only when
            // the desired column has a non-null value for it.
            if (TestColumnTypeChanged(context, column))
            {
              operations.AddOperationAlter(column, column.Target, column.Target.Name, column.Source, column.Source.Name);
            }
            else
            {
              if (column.IsObjectDifferentByProperties(QuestMSSQL.ObjProperty.Infos.IsPersisted)
                && column.Source.Properties.TryGetNotNullProperty(QuestMSSQL.ObjProperty.Infos.IsPersisted, out IPropertyValue<bool> isPersisted))
              {
                operations.AddOperationSet(column, column.Source, column.Source.Name, QuestMSSQL.ObjProperty.Infos.IsPersisted, isPersisted.Value);
              }
              if (column.IsObjectDifferentByProperties(QuestMSSQL.ObjProperty.Infos.IsReplicated)
                && column.Source.Properties.TryGetNotNullProperty(QuestMSSQL.ObjProperty.Infos.IsReplicated, out IPropertyValue<bool> isReplicated))
              {
                operations.AddOperationSet(column, column.Source, column.Source.Name, QuestMSSQL.ObjProperty.Infos.IsReplicated, isReplicated.Value);
              }
            }
            break;
          case SyncMethods.DropCreate:
            // Three shapes. A computed desired column is dropped and recreated with no data
            // carried over. A computed existing column is replaced and may have data moved out of
            // it. When both columns are plain, the new column is created and the old data is
            // preserved or dropped according to the checks below.
            bool targetIsComputed = column.Target.TypeIndex.ContainsBitMask(CommonData.TypeIndexes.Computations);
            bool sourceIsComputed = column.Source.TypeIndex.ContainsBitMask(CommonData.TypeIndexes.Computations);
            if (sourceIsComputed)
            {
              operations.AddOperationDrop(table, column, column.Target);
              operations.AddOperationCreate(column, column.Source);
            }
            else if (targetIsComputed)
            {
              SyncColumnOperation dropOperation = operations.AddOperationDrop(table, column, column.Target);
              operations.AddOperationCreate(column, column.Source);
              // With IgnoreLosingData set, the data is not moved and a losing-data warning is
              // attached to the drop instead.
              if (context.Options.Get(QuestMSSQL.Options.Model.Sync.IgnoreLosingData))
              {
                Message message = new Message(CommonMessages.Synchronizer.LosingData);
                message.Add(CommonMsgArguments.Obj, column.Target.GetSearchLevels());
                dropOperation.Messages.Add(message);
              }
              else if (column.TestAllowUpdateData())
              {
                operations.AddOperationMove(column, column.Target, column.Target.Name, column.Source, column.Source.Name);
              }
            }
            else
            {
              // The new column is queued under the desired name while the old one still exists
              // under its current name; the grouping at the end decides which runs first.
              operations.AddOperationCreate(column, column.Source);
              // When the data cannot be updated, the old column is only dropped. The warning is
              // skipped for timestamp columns, whose values are not user data.
              if (!column.TestAllowUpdateData())
              {
                SyncColumnOperation dropOperation = operations.AddOperationPreparingDrop(table, column, column.Target);
                if (!column.Target.TypeIndex.ContainsBitMask(QuestMSSQL.ModelObject.TypeIndexes.TimestampColumn))
                {
                  Message message = new Message(CommonMessages.Synchronizer.LosingDataNotAllowUpdate);
                  message.Add(CommonMsgArguments.Obj, column.Source.GetSearchLevels());
                  dropOperation.Messages.Add(message);
                }
              }
              else if (context.Options.Get(QuestMSSQL.Options.Model.Sync.IgnoreLosingData))
              {
                SyncColumnOperation dropOperation = operations.AddOperationPreparingDrop(table, column, column.Target);
                Message message = new Message(CommonMessages.Synchronizer.LosingData);
                message.Add(CommonMsgArguments.Obj, column.Target.GetSearchLevels());
                dropOperation.Messages.Add(message);
              }
              else
              {
                // A fresh name per call: "tmp_" followed by the 32 hex digits of a new GUID with
                // the dashes removed, 36 characters in total.
                string newTemporaryName = $"tmp_{Guid.NewGuid().ToString().Replace("-", string.Empty)}";

                // Because renames are ordered before adds, the old column moves to the temporary
                // name before a new column, which may share its name, is added. The move then
                // reads from the temporary name, and the temporary column is dropped last. For
                // example, B becomes tmp_x, a new B is added, B is filled from tmp_x and tmp_x is
                // dropped.
                operations.AddOperationRename(column, column.Target, column.Target.Name, column.Target, newTemporaryName);
                operations.AddOperationMove(column, column.Target, newTemporaryName, column.Source, column.Source.Name);
                // Passing false gives a DropData, which is ordered after the move, unless the
                // column is a computed base column.
                operations.AddOperationDrop(false, table, column, column.Target, newTemporaryName);
              }
            }
            break;
          default:
            throw new ApplicationException("Wrong logical branch.");
        }
      }

      // FindActions keeps insertion order, so operations stay in creation order within each group.
      // Only the eight listed actions are carried into the new list.
      List<SyncColumnOperation> newOperations = new List<SyncColumnOperation>(operations.Count);

      newOperations.AddRange(operations.FindActions(SyncAction.PreparingDrop));
      newOperations.AddRange(operations.FindActions(SyncAction.RenameData));
      newOperations.AddRange(operations.FindActions(SyncAction.AddData));
      newOperations.AddRange(operations.FindActions(SyncAction.MoveData));
      newOperations.AddRange(operations.FindActions(SyncAction.DropData));
      newOperations.AddRange(operations.FindActions(SyncAction.AlterData));
      newOperations.AddRange(operations.FindActions(SyncAction.AddComputed));
      newOperations.AddRange(operations.FindActions(SyncAction.SetProperty));
      operations = newOperations;

      // Finds the first existing column and the first desired column whose IsRowGUID property is
      // true; the loop stops once both are found.
      ISyncPairObject rowGUIDColumnOriginal = null;
      ISyncPairObject rowGUIDColumnSource = null;
      foreach (ISyncPairObject child in table.GetChildren(CommonData.TypeIndexes.Column))
      {
        if (rowGUIDColumnOriginal == null && child.Target != null 
          && child.Target.Properties.TryGetNotNullProperty(QuestMSSQL.ObjProperty.Infos.IsRowGUID, out IPropertyValue<bool> isRowGUID) && isRowGUID.Value)
        {
          rowGUIDColumnOriginal = child;
        }
        if (rowGUIDColumnSource == null && child.Source != null
          && child.Source.Properties.TryGetNotNullProperty(QuestMSSQL.ObjProperty.Infos.IsRowGUID, out IPropertyValue<bool> isSourceRowGUID) && isSourceRowGUID.Value)
        {
          rowGUIDColumnSource = child;
        }
        if (rowGUIDColumnOriginal != null && rowGUIDColumnSource != null)
        {
          break;
        }
      }
      bool removeRowGUIDColumnOriginal;
      bool addRowGUIDColumnSource;
      // When the same column, by search levels, is the row GUID column on both sides, nothing
      // changes. Otherwise the old flag is cleared and the new one is set, and either side may be
      // absent.
      if (rowGUIDColumnOriginal != null && rowGUIDColumnSource != null && rowGUIDColumnOriginal.GetSearchLevels().Equals(rowGUIDColumnSource.GetSearchLevels()))
      {
        removeRowGUIDColumnOriginal = false;
        addRowGUIDColumnSource = false;
      }
      else
      {
        addRowGUIDColumnSource = rowGUIDColumnSource != null;
        removeRowGUIDColumnOriginal = rowGUIDColumnOriginal != null;
      }

      if (removeRowGUIDColumnOriginal)
      {
        // Inserted directly at index 0, bypassing AddOperation, so the flag is cleared before any
        // other column step.
        operations.Insert(0, new SyncColumnOperation(rowGUIDColumnOriginal, rowGUIDColumnOriginal.Target.Name,
          rowGUIDColumnOriginal.Target, QuestMSSQL.ObjProperty.Infos.IsRowGUID, false));
      }
      if (addRowGUIDColumnSource)
      {
        // Goes through AddOperation. If the new row GUID column is itself being added, the
        // existing add operation is returned and no separate set is appended.
        operations.AddOperation(new SyncColumnOperation(rowGUIDColumnSource, rowGUIDColumnSource.Source.Name,
          rowGUIDColumnSource.Source, QuestMSSQL.ObjProperty.Infos.IsRowGUID, true));
      }

      return operations;
    }

    /// <summary>
    /// Starts from every column that already exists (any status but Created), ordered by the
    /// context's column order. It then applies each scenario operation by name, using the existing
    /// table's name comparer, and returns the predicted column objects in their final order.
    /// </summary>
    public static List<IModelObject> EmulateAlter(SyncContext context, ISyncPairObject table)
    {
      List<SyncColumnInfo> columns = new List<SyncColumnInfo>();
      foreach (ISyncPairObject column in table.GetChildren(CommonData.TypeIndexes.Column))
      {
        if (column.Status != CompareStatuses.Created)
        {
          columns.Add(new SyncColumnInfo(column, column.Target, column.Target.Name));
        }
      }
      columns.Sort(delegate(SyncColumnInfo x, SyncColumnInfo y)
        {
          return context.GetColumnOrder(x.Column).CompareTo(context.GetColumnOrder(y.Column));
        });

      CollectionComparer<string> comparer = table.Target.Comparer;

      List<SyncColumnOperation> operations = GenerateAlterScenario(context, table);
      foreach (SyncColumnOperation operation in operations)
      {
        switch (operation.Action)
        {
          case SyncAction.AddData:
          case SyncAction.AddComputed:
            // New columns are appended at the end, and only when no column with that name is
            // present yet.
            if (columns.FindColumn(operation.NewName, comparer) == null)
            {
              columns.Add(new SyncColumnInfo(operation.Original, operation.NewColumn, operation.NewName));
            }
            break;
          case SyncAction.PreparingDrop:
          case SyncAction.DropData:
            // Drops remove the column by its old name; a name that is not in the list is ignored.
            SyncColumnInfo columnToDrop = columns.FindColumn(operation.OldName, comparer);
            if (!ReferenceEquals(columnToDrop, null))
            {
              columns.Remove(columnToDrop);
            }
            break;
          case SyncAction.RenameData:
          case SyncAction.AlterData:
          case SyncAction.SetProperty:
            // Renames, alters and property sets replace the entry in place, so the column keeps
            // its position. In the temporary-rename example, B is replaced by tmp_x at B's slot,
            // the new B is appended, and then tmp_x is removed.
            SyncColumnInfo columnForRenameOrAlter = columns.FindColumn(operation.OldName, comparer);
            if (!ReferenceEquals(columnForRenameOrAlter, null))
            {
              int index = columns.IndexOf(columnForRenameOrAlter);
              columns[index] = new SyncColumnInfo(operation.Original, operation.NewColumn, operation.NewName);
            }
            break;
          // A move changes only data, not the column list.
          case SyncAction.MoveData:
            break;
        }
      }

      List<IModelObject> result = new List<IModelObject>(columns.Count);
      foreach (SyncColumnInfo column in columns)
      {
        result.Add(column.Column);
      }

      return result;
    }

    /// <summary>
    /// Maps old to new names for every RenameData, using the parent table's equality comparer.
    /// Returns null, not an empty dictionary, when there are no renames. Dictionary.Add throws if
    /// the same old name appears twice.
    /// </summary>
    public static Dictionary<string, string> GetRenameList(List<SyncColumnOperation> operations)
    {
      Dictionary<string, string> renameList = null;

      foreach (SyncColumnOperation operation in operations)
      {
        if (operation.Action == SyncAction.RenameData)
        {
          if (renameList == null)
          {
            renameList = new Dictionary<string, string>(operation.Original.Target.Parent.Comparer.EqualityComparer);
          }

          renameList.Add(operation.OldName, operation.NewName);
        }
      }

      return renameList;
    }

    /// <summary>
    /// Overload for callers that need only the kind of fallback, not its text.
    /// </summary>
    public static DefaultOrConstant GetDefaultOrConstant(IModelObject column)
    {
      string constant;
      return GetDefaultOrConstant(column, out constant);
    }

    /// <summary>
    /// Constant when the column has a default of its own, Default when the zero value of its
    /// native type has to stand in, Insert when its type has none.
    /// </summary>
    public static DefaultOrConstant GetDefaultOrConstant(IModelObject column, out string constant)
    {
      // A default object attached to the column wins and yields its value as a Constant.
      IModelObject columnDefault = SyncHelper.GetRefObjectIfExists(column, QuestMSSQL.ObjProperty.Infos.Default);
      if (!ReferenceEquals(columnDefault, null))
      {
        constant = ActionGenerationHelper.Column.GetDefaultValue(columnDefault);
        return DefaultOrConstant.Constant;
      }

      constant = null;
      IPropertyValue<NativeTypes> nativeType;
      // A native type missing from the switch, such as sql_variant or xml, or no native type at
      // all, leaves constant null and gives Insert. For example, smallint gives "0" with Default.
      if (column.Properties.TryGetNotNullProperty(QuestMSSQL.ObjProperty.Infos.NativeType, out nativeType))
      {
        switch (nativeType.Value)
        {
          case NativeTypes.bit: case NativeTypes.tinyint: case NativeTypes.smallint: case NativeTypes.int_: case NativeTypes.bigint:
          case NativeTypes.decimal_: case NativeTypes.numeric: case NativeTypes.float_: case NativeTypes.real: case NativeTypes.money: case NativeTypes.smallmoney:
            constant = "0";
            break;
          case NativeTypes.char_: case NativeTypes.varchar: case NativeTypes.text:
            constant = "''";
            break;
          case NativeTypes.nchar: case NativeTypes.nvarchar: case NativeTypes.ntext:
            constant = "N''";
            break;
          case NativeTypes.binary: case NativeTypes.varbinary: case NativeTypes.image:
            constant = "0x";
            break;
          case NativeTypes.datetime: case NativeTypes.smalldatetime: case NativeTypes.date: case NativeTypes.datetime2: case NativeTypes.datetimeoffset:
            constant = "'19000101'";
            break;
          case NativeTypes.time:
            constant = "'00:00:00'";
            break;
          case NativeTypes.uniqueidentifier:
            constant = "'00000000-0000-0000-0000-000000000000'";
            break;
        }
      }
      return constant == null ? DefaultOrConstant.Insert : DefaultOrConstant.Default;
    }

    /// <summary>
    /// Builds the SQL expression that fills the new column from the old one during a data move.
    /// renameList may be null.
    /// </summary>
    public static string ConvertColumnData(SyncContext context, ISyncPairObject column, Dictionary<string, string> renameList)
    {
      ConvertType convertType = GetColumnConvertType(context, column);

      string result;

      // NotAllowed also covers a missing existing column. The desired column's default or zero
      // constant is used when it has a default or is not nullable; otherwise the value is NULL.
      if (convertType == ConvertType.NotAllowed)
      {
        if (!ReferenceEquals(SyncHelper.GetRefObjectIfExists(column.Source, QuestMSSQL.ObjProperty.Infos.Default), null)
            || column.Source.Properties.TryGetNotNullProperty(QuestMSSQL.ObjProperty.Infos.IsNullable, out IPropertyValue<bool> isNullable) && !isNullable.Value)
        {
          result = GetDefaultValue(column, context);
        }
        else
        {
          result = "NULL";
        }
      }
      else
      {
        // A computed existing column contributes its own body, with renamed columns substituted
        // and wrapped in parentheses. A renamed plain column is read under its new name, for
        // example the temporary name.
        if (column.Target.TypeIndex.ContainsBitMask(CommonData.TypeIndexes.Computations))
        {
          result = ResolveComputedBody(renameList, column.Target.Properties.GetProperty<string>(QuestMSSQL.ObjProperty.Infos.Body).Value);
        }
        else if (renameList != null && renameList.ContainsKey(column.Target.Name))
        {
          result = SQLServerHelper.BrackedName.GetName(renameList[column.Target.Name]);
        }
        else
        {
          result = SQLServerHelper.BrackedName.GetName(column.Target.Name);
        }

        // Every non-implicit kind, ImplicitTruncate included, is cast to the desired base type,
        // for example CAST([Price] AS <base type>).
        if (convertType != ConvertType.Implicit)
        {
          result = $"CAST({result} AS {ActionGenerationHelper.Column.GetBaseTypeName(column.Source)})";
        }

        // Only a change from nullable to not nullable needs null handling; the option picks the
        // strategy.
        if (column.Target.TestColumnNullable() && !column.Source.TestColumnNullable())
        {
          switch (context.Options.Get(QuestMSSQL.Options.Model.Sync.NullToNotNullValueStrategy))
          {
            // Leaves the expression unchanged and records an error message that the step fails if
            // null values exist.
            case NullToNotNullValueStrategies.DoNothingAndRaiseError:
              {
                Message message = new Message(QuestMSSQL.Messages.Synchronizer.ErrorOccuredIfColumnDataContainsNullValues);
                message.Add(CommonMsgArguments.Obj, column.Source.GetSearchLevels());
                message.Add(QuestMSSQL.MsgArguments.Type, column.Source.ResolveLevels(column.Source.Properties.GetProperty(QuestMSSQL.ObjProperty.Infos.Type).Value));
                SyncManager.AddActionMessage(context, message);
                break;
              }
            // Wraps the expression in ISNULL only when a real default or zero constant exists.
            // Otherwise it jumps to the error case and leaves the expression as it is.
            case NullToNotNullValueStrategies.AssignDefaultConstantAndRaiseWarning:
              if (GetDefaultOrConstant(column.Source) != DefaultOrConstant.Insert)
              {
                string defaultValue = GetDefaultValue(column, context);
                result = $"ISNULL({result}, {defaultValue})";
              }
              else
              {
                goto case NullToNotNullValueStrategies.DoNothingAndRaiseError;
              }
              break;
            // Always wraps the expression. When no constant exists, the placeholder text from
            // GetDefaultValue ends up inside ISNULL and a message asks for it to be replaced.
            case NullToNotNullValueStrategies.AlwaysAssignDefaultConstant:
              {
                string defaultValue = GetDefaultValue(column, context);
                result = $"ISNULL({result}, {defaultValue})";
                break;
              }
            default:
              throw new ApplicationException("Wrong logical branch.");
          }
        }
      }

      return result;
    }

    /// <summary>
    /// A default of the column's own is returned silently. The zero constant and the placeholder
    /// each record a message naming the column and its type, so the user learns that a substitute
    /// value was used.
    /// </summary>
    private static string GetDefaultValue(ISyncPairObject column, SyncContext context)
    {
      Message message;
      string constant;
      DefaultOrConstant result = GetDefaultOrConstant(column.Source, out constant);

      switch (result)
      {
        case DefaultOrConstant.Constant:
          return constant;
        case DefaultOrConstant.Default:
          message = new Message(QuestMSSQL.Messages.Synchronizer.UsageTypeDefault);
          break;
        case DefaultOrConstant.Insert:
          message = new Message(QuestMSSQL.Messages.Synchronizer.NeedInsertColumnDefault);
          constant = "<insert column default here>";
          break;
        default:
          throw new ApplicationException("Wrong logical branch.");
      }
      message.Add(CommonMsgArguments.Obj, column.Source.GetSearchLevels());
      message.Add(QuestMSSQL.MsgArguments.Type, column.Source.ResolveLevels(column.Source.Properties.GetProperty<SearchLevels>(QuestMSSQL.ObjProperty.Infos.Type).Value));
      SyncManager.AddActionMessage(context, message);
      return constant;
    }

    /// <summary>
    /// Classifies how old data converts to the desired column. With no existing column it is
    /// NotAllowed. With equal native types it is Implicit, except sql_variant with a different
    /// Type. Different types are looked up in ConvertMap for the target divisor. Implicit string or
    /// binary conversions may be downgraded to ImplicitTruncate.
    /// </summary>
    public static ConvertType GetColumnConvertType(SyncContext context, ISyncPairObject column)
    {
      ConvertType result;
      if (ReferenceEquals(column.Target, null))
      {
        result = ConvertType.NotAllowed;
      }
      else
      {
        NativeTypes sourceType = column.Source.Properties.GetProperty(QuestMSSQL.ObjProperty.Infos.NativeType).Value;
        NativeTypes targetType = column.Target.Properties.GetProperty(QuestMSSQL.ObjProperty.Infos.NativeType).Value;

        if (targetType == sourceType)
        {
          result = ConvertType.Implicit;
          if (sourceType == NativeTypes.SQL_VARIANT)
          {
            if (SyncHelper.IsObjectDifferentByProperties(column, QuestMSSQL.ObjProperty.Infos.Type))
            {
              result = ConvertType.NotAllowed;
            }
          }
        }
        else
        {
          result = ConvertMap.GetConvertType(context.TargetDivisor, targetType, sourceType);
        }

        if (result == ConvertType.Implicit)
        {
          // The length check applies only when both types are character, binary or large-object
          // types.
          if ((sourceType == NativeTypes.CHAR || sourceType == NativeTypes.NCHAR
            || sourceType == NativeTypes.VARCHAR || sourceType == NativeTypes.NVARCHAR
            || sourceType == NativeTypes.BINARY || sourceType == NativeTypes.VARBINARY
            || sourceType == NativeTypes.TEXT || sourceType == NativeTypes.NTEXT
            || sourceType == NativeTypes.IMAGE)
            && (targetType == NativeTypes.CHAR || targetType == NativeTypes.NCHAR
            || targetType == NativeTypes.VARCHAR || targetType == NativeTypes.NVARCHAR
            || targetType == NativeTypes.BINARY || targetType == NativeTypes.VARBINARY
            || targetType == NativeTypes.TEXT || targetType == NativeTypes.NTEXT
            || targetType == NativeTypes.IMAGE))
          {
            // source
            short sourceLength;
            // Large-object types, and negative lengths (max), count as short.MaxValue, so they
            // never look shorter than a sized type.
            if (sourceType == NativeTypes.TEXT || sourceType == NativeTypes.NTEXT || sourceType == NativeTypes.IMAGE)
            {
              sourceLength = short.MaxValue;
            }
            else
            {
              sourceLength = column.Source.Properties.GetProperty(QuestMSSQL.ObjProperty.Infos.Length).Value;
              if (sourceLength < 0)
              {
                sourceLength = short.MaxValue;
              }
            }

            // target
            short targetLength;
            if (targetType == NativeTypes.TEXT || targetType == NativeTypes.NTEXT || targetType == NativeTypes.IMAGE)
            {
              targetLength = short.MaxValue;
            }
            else
            {
              targetLength = column.Target.Properties.GetProperty(QuestMSSQL.ObjProperty.Infos.Length).Value;
              if (targetLength < 0)
              {
                targetLength = short.MaxValue;
              }
            }

            // Binary data going into an existing nchar or nvarchar column compares against double
            // the target length. For example, an old nvarchar(6) counts as 12 against a new
            // varbinary(10), and 12 > 10 gives ImplicitTruncate.
            if (sourceType == NativeTypes.BINARY || sourceType == NativeTypes.VARBINARY)
            {
              if (targetType == NativeTypes.NCHAR || targetType == NativeTypes.NVARCHAR)
              {
                targetLength *= 2;
              }
            }

            // Truncation is flagged only when the old column can hold more than the new one; equal
            // lengths stay Implicit.
            if (targetLength > sourceLength)
            {
              result = ConvertType.ImplicitTruncate;
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Rewrites a computed column body so that it reads renamed columns under their new names.
    /// "SELECT " (7 characters) is prefixed so the parser sees a statement, and it is cut off again
    /// after the rewrite. Only one-part identifiers found in the rename list are replaced. The
    /// result is always wrapped in parentheses, even when there is nothing to rename.
    /// </summary>
    private static string ResolveComputedBody(Dictionary<string, string> renameList, string text)
    {
      if (renameList != null && renameList.Count > 0)
      {
        string selectText = "SELECT " + text;
        int renameOffset = 0;
        foreach (QName identifier in SyncWorker.ParserService.GetObjectIdentifiers(selectText))
        {
          if (identifier.Count == 1 && renameList.ContainsKey(identifier.Last))
          {
            string bracketedName = SQLServerHelper.BrackedName.GetName(renameList[identifier.Last]);
            // Offsets come from the original text, so each position is shifted by how much the
            // earlier replacements grew or shrank the text.
            selectText = selectText.Remove(identifier.Offset + renameOffset, identifier.Length);
            selectText = selectText.Insert(identifier.Offset + renameOffset, bracketedName);
            // The adjustment uses the identifier's length as written in the body, brackets
            // included.
            renameOffset += bracketedName.Length - identifier.Length;
          }
        }
        text = selectText.Substring(7);
      }

      return string.Format("({0})", text);
    }

    #region Tests

    /// <summary>
    /// Plain columns report their IsNullable property, computed columns count as not nullable, and
    /// any other column type counts as nullable.
    /// </summary>
    public static bool TestColumnNullable(this IModelObject column)
    {
      if (column.TypeIndex.ContainsBitMask(QuestMSSQL.ModelObject.TypeIndexes.BaseColumn))
      {
        return column.Properties.GetProperty(QuestMSSQL.ObjProperty.Infos.IsNullable).Value;
      }
      else if (column.TypeIndex.ContainsBitMask(QuestMSSQL.ModelObject.TypeIndexes.ComputedColumn))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Reports whether data can be written into the desired column. Computed and timestamp desired
    /// columns, a timestamp existing column and a TIMESTAMP native type all refuse it.
    /// </summary>
    public static bool TestAllowUpdateData(this ISyncPairObject column)
    {
      if (column.Source.TypeIndex.ContainsBitMask(QuestMSSQL.ModelObject.TypeIndexes.ComputedColumn, QuestMSSQL.ModelObject.TypeIndexes.TimestampColumn))
      {
        return false;
      }
      if (column.Target.TypeIndex.ContainsBitMask(QuestMSSQL.ModelObject.TypeIndexes.TimestampColumn))
      {
        return false;
      }
      NativeTypes sourceType = column.Source.Properties.GetProperty(QuestMSSQL.ObjProperty.Infos.NativeType).Value;
      switch (sourceType)
      {
        case NativeTypes.TIMESTAMP:
          return false;
      }
      return true;
    }

    /// <summary>
    /// Only a TIMESTAMP native type refuses inserted data.
    /// </summary>
    public static bool TestAllowInsertData(this ISyncPairObject column)
    {
      NativeTypes sourceType = column.Source.Properties.GetProperty(QuestMSSQL.ObjProperty.Infos.NativeType).Value;
      switch (sourceType)
      {
        case NativeTypes.TIMESTAMP:
          return false;
      }
      return true;
    }

    /// <summary>
    /// Computed columns and TIMESTAMP or SQL_VARIANT native types cannot take a default or
    /// constant.
    /// </summary>
    public static bool TestAllowDefaultOrConstant(this ISyncPairObject column)
    {
      if (column.Source.TypeIndex.ContainsBitMask(QuestMSSQL.ModelObject.TypeIndexes.ComputedColumn))
      {
        return false;
      }
      NativeTypes sourceType = column.Source.Properties.GetProperty(QuestMSSQL.ObjProperty.Infos.NativeType).Value;
      switch (sourceType)
      {
        case NativeTypes.TIMESTAMP:
        case NativeTypes.SQL_VARIANT:
          return false;
      }
      return true;
    }

    /// <summary>
    /// A pair counts as changed when its status differs, when any property other than Default, Rule
    /// or OrderIndex differs, or when its type changed. A column that differs only in those three
    /// properties is skipped by GenerateAlterScenario.
    /// </summary>
    public static bool TestColumnDataChanged(SyncContext context, ISyncPairObject column)
    {
      if (column.Status.IsDifferent() || column.IsObjectDifferentByPropertiesExclude(
        QuestMSSQL.ObjProperty.Infos.Default, QuestMSSQL.ObjProperty.Infos.Rule, QuestMSSQL.ObjProperty.Infos.OrderIndex))
      {
        return true;
      }

      return TestColumnTypeChanged(context, column);
    }

    public static bool TestColumnTypeChanged(SyncContext context, ISyncPairObject column)
    {
      // Size, precision, scale, collation and nullability differences count as a type change.
      if (column.IsObjectDifferentByProperties(QuestMSSQL.ObjProperty.Infos.Length, QuestMSSQL.ObjProperty.Infos.Precision,
        QuestMSSQL.ObjProperty.Infos.Scale, QuestMSSQL.ObjProperty.Infos.Collation, QuestMSSQL.ObjProperty.Infos.IsNullable))
      {
        return true;
      }
      SearchLevels<string> oldType = column.Target.ResolveLevels(context.GetReference(column.Target, QuestMSSQL.ObjProperty.Infos.Type));
      SearchLevels<string> newType = column.Source.ResolveLevels(column.Source.Properties.GetProperty(QuestMSSQL.ObjProperty.Infos.Type).Value);
      // Only the last level of each type name is compared, so the same type name under different
      // schemas counts as unchanged.
      if (!oldType.LastLevel.Equals(newType.LastLevel))
      {
        return true;
      }
      SearchLevels xmlCollectionOld = context.GetReference(column.Target, QuestMSSQL.ObjProperty.Infos.XmlCollection);
      SearchLevels xmlCollectionNew = column.Source.GetRefFieldIfExists(QuestMSSQL.ObjProperty.Infos.XmlCollection);
      // An XML collection on one side only is a change. When both sides have one, a different
      // collection name or a different IsXMLDocument setting is a change.
      if (!ReferenceEquals(xmlCollectionOld, null) || !ReferenceEquals(xmlCollectionNew, null))
      {
        if (ReferenceEquals(xmlCollectionOld, null) || ReferenceEquals(xmlCollectionNew, null))
        {
          return true;
        }
        SearchLevels<string> xmlCollectionOldName = column.Target.ResolveLevels(xmlCollectionOld);
        SearchLevels<string> xmlCollectionNewName = column.Source.ResolveLevels(xmlCollectionNew);
        if (!xmlCollectionOldName.LastLevel.Equals(xmlCollectionNewName.LastLevel))
        {
          return true;
        }
        if (column.IsObjectDifferentByProperties(QuestMSSQL.ObjProperty.Infos.IsXMLDocument))
        {
          return true;
        }
      }
      return false;
    }

    #endregion

    #region Private Extension Methods

    /// <summary>
    /// Lazily yields the operations with the given action, in list order.
    /// </summary>
    private static IEnumerable<SyncColumnOperation> FindActions(this IEnumerable<SyncColumnOperation> operations, SyncAction action)
    {
      foreach (SyncColumnOperation _operation in operations)
      {
        if (_operation.Action == action)
        {
          yield return _operation;
        }
      }
    }

    /// <summary>
    /// Returns the first column whose name matches by the table's comparer, or null.
    /// </summary>
    private static SyncColumnInfo FindColumn(this IEnumerable<SyncColumnInfo> columns, string name, CollectionComparer<string> comparer)
    {
      foreach (SyncColumnInfo column in columns)
      {
        if (comparer.EqualityComparer.Equals(column.Name, name))
        {
          return column;
        }
      }
      return null;
    }

    /// <summary>
    /// Appends an operation unless an equivalent one is already queued, in which case it returns
    /// the existing one. Callers such as AddOperationDrop rely on getting back whichever instance
    /// is in the list, so they can attach messages to it.
    /// </summary>
    private static SyncColumnOperation AddOperation(this List<SyncColumnOperation> operations, SyncColumnOperation operation)
    {
      switch (operation.Action)
      {
        case SyncAction.AddData:
        case SyncAction.AddComputed:
          // An add with the same action and new name is merged. A real add also discards earlier
          // property sets for the same column, because the created column already carries its
          // properties.
          foreach (SyncColumnOperation _operation in operations)
          {
            if (_operation.Action == operation.Action && _operation.NewName == operation.NewName)
            {
              return _operation;
            }
          }

          for (int i = operations.Count - 1; i >= 0; i--)
          {
            // Iterates backwards so that RemoveAt does not shift indexes that are still to be
            // visited.
            SyncColumnOperation _operation = operations[i];
            if (_operation.Action == SyncAction.SetProperty && _operation.Original.GetSearchLevels().Equals(operation.Original.GetSearchLevels()))
            {
              operations.RemoveAt(i);
            }
          }
          break;

        case SyncAction.PreparingDrop:
        case SyncAction.DropData:
          // Drops merge on action and old name, which matters when several dropped columns ask to
          // rebuild the same dependent computed column.
          foreach (SyncColumnOperation _operation in operations)
          {
            if (_operation.Action == operation.Action && _operation.OldName == operation.OldName)
            {
              return _operation;
            }
          }
          break;

        case SyncAction.SetProperty:
          // A property set is absorbed by an add already queued for the same column.
          foreach (SyncColumnOperation _operation in operations)
          {
            if (_operation.Action == SyncAction.AddComputed || _operation.Action == SyncAction.AddData)
            {
              if (_operation.Original.GetSearchLevels().Equals(operation.Original.GetSearchLevels()))
              {
                return _operation;
              }
            }
          }
          break;
      }
      operations.Add(operation);
      return operation;
    }

    /// <summary>
    /// Creates the column under its own name.
    /// </summary>
    private static void AddOperationCreate(this List<SyncColumnOperation> operations,
      ISyncPairObject original, IModelObject newColumn)
    {
      operations.AddOperationCreate(original, newColumn, newColumn.Name);
    }

    private static void AddOperationCreate(this List<SyncColumnOperation> operations,
      ISyncPairObject original, IModelObject newColumn, string newName)
    {
      // Anything in the Computations bitmask becomes AddComputed, which is ordered after data
      // operations and alters; everything else is AddData.
      if (newColumn.TypeIndex.ContainsBitMask(CommonData.TypeIndexes.Computations))
      {
        operations.AddOperation(new SyncColumnOperation(SyncAction.AddComputed,
          original, string.Empty, null, newName, newColumn));
      }
      else
      {
        operations.AddOperation(new SyncColumnOperation(SyncAction.AddData,
          original, string.Empty, null, newName, newColumn));
      }
    }

    private static SyncColumnOperation AddOperationPreparingDrop(this List<SyncColumnOperation> operations,
      ISyncPairObject table, ISyncPairObject original, IModelObject oldColumn)
    {
      return operations.AddOperationDrop(true, table, original, oldColumn, oldColumn.Name);
    }

    private static SyncColumnOperation AddOperationDrop(this List<SyncColumnOperation> operations,
      ISyncPairObject table, ISyncPairObject original, IModelObject oldColumn)
    {
      return operations.AddOperationDrop(false, table, original, oldColumn, oldColumn.Name);
    }

    /// <summary>
    /// Before the old column goes, each computed column built on it is dropped and recreated when
    /// the pair shows no property differences, because it would break with the old column. The call
    /// recurses through AddOperationDrop, and merging in AddOperation keeps repeated requests
    /// single.
    /// </summary>
    private static SyncColumnOperation AddOperationDrop(this List<SyncColumnOperation> operations, bool isPreparingDrop,
      ISyncPairObject table, ISyncPairObject original, IModelObject oldColumn, string oldName)
    {
      foreach (Depend dependBelow in oldColumn.GetDependsUnderSafe())
      {
        SearchLevels<string> levels = oldColumn.Model.ResolveLink(dependBelow.Link.LinkId);
        if (levels.LastLevelTypeIndex.ContainsBitMask(QuestMSSQL.ModelObject.TypeIndexes.ComputedColumnBase))
        {
          IModelObject _oldColumn = oldColumn.FindObject(levels);
          ISyncPairObject _original = table.FindObject(_oldColumn.GetSearchLevels());
          if (!_original.IsObjectDifferentByProperties())
          {
            operations.AddOperationDrop(table, _original, _oldColumn);
            operations.AddOperationCreate(_original, _oldColumn);
          }
        }
      }

      // Explicit preparing drops and computed base columns become PreparingDrop, which is ordered
      // first; all other columns become DropData, which runs after moves.
      if (isPreparingDrop || oldColumn.TypeIndex.ContainsBitMask(QuestMSSQL.ModelObject.TypeIndexes.ComputedColumnBase))
      {
        return operations.AddOperation(new SyncColumnOperation(SyncAction.PreparingDrop,
          original, oldName, oldColumn, string.Empty, null));
      }
      
      return operations.AddOperation(new SyncColumnOperation(SyncAction.DropData,
          original, oldName, oldColumn, string.Empty, null));
    }

    /// <summary>
    /// Queues an alter. When nullability changes to not null and the old column is nullable or its
    /// nullability is unknown, an error message is attached, because existing nulls would make the
    /// step fail.
    /// </summary>
    private static void AddOperationAlter(this List<SyncColumnOperation> operations,
      ISyncPairObject original, IModelObject oldColumn, string oldName, IModelObject newColumn, string newName)
    {
      SyncColumnOperation operation = new SyncColumnOperation(SyncAction.AlterData,
          original, oldName, oldColumn, newName, newColumn);

      if (original.IsObjectDifferentByProperties(QuestMSSQL.ObjProperty.Infos.IsNullable))
      {
        if (newColumn.Properties.TryGetNotNullProperty(QuestMSSQL.ObjProperty.Infos.IsNullable, out IPropertyValue<bool> isNullable) && !isNullable.Value)
        {
          if (!oldColumn.Properties.TryGetNotNullProperty(QuestMSSQL.ObjProperty.Infos.IsNullable, out isNullable) || isNullable.Value)
          {
            Message message = new Message(QuestMSSQL.Messages.Synchronizer.ErrorOccuredIfColumnDataContainsNullValues);
            message.Add(CommonMsgArguments.Obj, oldColumn.GetSearchLevels());
            message.Add(QuestMSSQL.MsgArguments.Type, oldColumn.ResolveLevels(oldColumn.Properties.GetProperty(QuestMSSQL.ObjProperty.Infos.Type).Value));
            operation.Messages.Add(message);
          }
        }
      }

      operations.AddOperation(operation);
    }

    private static void AddOperationRename(this List<SyncColumnOperation> operations,
      ISyncPairObject original, IModelObject oldColumn, string oldName, IModelObject newColumn, string newName)
    {
      operations.AddOperation(new SyncColumnOperation(SyncAction.RenameData,
          original, oldName, oldColumn, newName, newColumn));
    }

    private static void AddOperationMove(this List<SyncColumnOperation> operations,
      ISyncPairObject original, IModelObject oldColumn, string oldName, IModelObject newColumn, string newName)
    {
      // Nothing is moved into a timestamp column.
      if (newColumn.TypeIndex.ContainsBitMask(QuestMSSQL.ModelObject.TypeIndexes.TimestampColumn))
      {
        return;
      }

      operations.AddOperation(new SyncColumnOperation(SyncAction.MoveData,
          original, oldName, oldColumn, newName, newColumn));
    }

    /// <summary>
    /// Queues a single boolean property change for one column by name; AddOperation may merge it
    /// into an add for the same column.
    /// </summary>
    private static void AddOperationSet(this List<SyncColumnOperation> operations,
      ISyncPairObject original, IModelObject column, string name, PropertyInfo<bool> property, bool value)
    {
      operations.AddOperation(new SyncColumnOperation(original, name, column, property, value));
    }

    #endregion
  }
}
