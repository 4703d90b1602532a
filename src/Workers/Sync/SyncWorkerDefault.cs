/*
 * Builds synchronization actions (create, drop, alter) for objects defined by a SQL body, with a
 * separate stub path for encrypted objects. For create and alter, objects whose type lacks the
 * Named flag get a DDL editor whose body is the source body after ValidateBody rewrites mismatched
 * leading identifiers. Named objects fall back to base create, or for alter to property and child
 * initialization under the editor. Encrypted objects produce nothing unless
 * AllowStubEncryptedObjects is on; then create and alter emit a stub, while drop goes through
 * base. Stub building turns on StubMode inside a saved context, which makes FilterCreateProperty
 * drop the Encrypted and Schemabound properties.
 */
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.Parser;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.Messages;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Shared.Dictionary;
using System;
using System.Collections.Generic;
using SyncOptions = Quest.Schema.MSSQL.Interfaces.Options.Model.Sync;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    /// <summary>Синхронизатор тела и базовых параметров верхнего уровня</summary>
    class SyncWorkerBodyObject: SyncWorker 
    {
        #region Методы базового класса

        /// <summary>
        /// This is an iterator, so none of these checks or messages run until the caller enumerates
        /// the result. The encrypted check comes first, so an encrypted object never reaches the
        /// regular body path.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<int> GenerateActionsCreate(SyncContext context, IModelObject syncObject)
        {
            if (SyncHelper.IsEncrypted(syncObject))
            {
                if (context.Options.Get<bool>(SyncOptions.AllowStubEncryptedObjects))
                {
                    context.AddActionMessage(new Message(CommonMessages.Synchronizer.StubInsteadEncrypted).Add(CommonMsgArguments.Obj, syncObject.GetSearchLevels()));
                    foreach (var item in GenerateActionsCreateStub(context, syncObject))
                        yield return item;
                }
                // Ends the sequence after the stub actions. With the option off, an encrypted
                // object yields no actions and no message.
                yield break;
            }
            // Objects without the Named type flag are scripted directly from their stored body.
            // Named objects use the base class's generic creation.
            if (syncObject.TypeIndex.ContainsBitMask(TypeFlags.Named) == false)
            {
                DDLPropActionEdit actPropEdit = CreateDDLActionEditor(context, syncObject.GetSearchLevels(), ScriptActions.Infos.Create);

                // The validated body, not the raw stored one, goes into the Create action.
                string body = ValidateBody(context, syncObject);
                actPropEdit.Properties.SetProperty(ObjProperty.Infos.Body, body);

                // AnsiNulls and QuotedIdentifier are copied from the object alongside the body.
                SetProperties(context, actPropEdit, syncObject, ObjProperty.Infos.AnsiNulls, ObjProperty.Infos.QuotedIdentifier);

                foreach (int item in SyncManager.SaveInContainer(context, actPropEdit))
                    yield return item;
            }
            else
            {
                foreach (var item in baseGenerateActionsCreate(context, syncObject))
                    yield return item;
            }      
        }

        /// <summary>
        /// Wraps the base call in an ordinary method so that the iterator above reaches base
        /// behaviour without a base access inside its own body.
        /// </summary>
        private System.Collections.Generic.IEnumerable<int> baseGenerateActionsCreate(SyncContext context, IModelObject syncObject)
        {
            return base.GenerateActionsCreate(context, syncObject);
        }

        /// <summary>
        /// Non-encrypted objects are dropped exactly as the base class does it. Encrypted ones are
        /// dropped only when the stub option is on, after logging DropEncrypted.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<int> GenerateActionsDrop(SyncContext context, IModelObject syncObject)
        {
            if (SyncHelper.IsEncrypted(syncObject))
            {
                if (context.Options.Get<bool>(SyncOptions.AllowStubEncryptedObjects))
                {
                    context.AddActionMessage(new Message(CommonMessages.Synchronizer.DropEncrypted).Add(CommonMsgArguments.Obj, syncObject.GetSearchLevels()));
                    foreach (var item in baseGenerateActionsDrop(context, syncObject))
                        yield return item;
                }
                yield break;
            }

            foreach (var item in baseGenerateActionsDrop(context, syncObject))
                yield return item;
        }

        /// <summary>
        /// Same wrapper pattern as baseGenerateActionsCreate, used from the drop iterator.
        /// </summary>
        private System.Collections.Generic.IEnumerable<int> baseGenerateActionsDrop(SyncContext context, IModelObject syncObject)
        {
            return base.GenerateActionsDrop(context, syncObject);
        }

        public override System.Collections.Generic.IEnumerable<int> GenerateActionsAlter(SyncContext context, ISyncPairObject syncObject)
        {
            // The Alter editor is created before the encrypted check. Both non-stub branches below
            // fill this same editor and save it once at the end.
            var actPropEdit = CreateDDLActionEditor(context, syncObject.Source.GetSearchLevels(), ScriptActions.Infos.Alter);
            if (SyncHelper.IsEncrypted(syncObject.Source))
            {
                if (context.Options.Get<bool>(SyncOptions.AllowStubEncryptedObjects))
                {
                    context.AddActionMessage(new Message(CommonMessages.Synchronizer.StubInsteadEncrypted).Add(CommonMsgArguments.Obj, syncObject.Source.GetSearchLevels()));
                    foreach (var item in GenerateActionsAlterStub(context, syncObject.Source))
                        yield return item;
                }
                yield break;
            }

            if (syncObject.Source.TypeIndex.ContainsBitMask(TypeFlags.Named) == false)
            {
                string body = ValidateBody(context, syncObject.Source);
                          
                // The stored body is a CREATE script, so after name validation it is converted to
                // ALTER form for the Alter action.
                actPropEdit.Properties.SetProperty(ObjProperty.Infos.Body, ScriptUtils.ReplaceCreateToAlter(body));
                SetProperties(context, actPropEdit, syncObject.Source, ObjProperty.Infos.AnsiNulls, ObjProperty.Infos.QuotedIdentifier);
            }
            else
            {
                // Named objects get their properties and then their children. ActionParent points
                // at the editor while the children are built, so they attach to this action.
                // RestoreContext in finally puts the previous parent back even if initialization
                // throws.
                InitializeCreateProperties(context, syncObject.Source, actPropEdit);

                context.SaveContext();
                try
                {
                    context.ActionParent = actPropEdit;//внедрение объекта в новый контейнер обеспечиается это обеспечено в InitializeCreateChilds
                    InitializeCreateChilds(context, syncObject.Source);
                }
                finally
                {
                    context.RestoreContext();
                }
            }

            foreach (int item in SyncManager.SaveInContainer(context, actPropEdit))
                yield return item;
        }

        #endregion

        #region Тюнинг CREATE

        /// <summary>Дополнительная фильтрация свойств в GenerateCreateActions</summary>
        /// <param name="context"></param>
        /// <param name="syncObject"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        protected override bool FilterCreateProperty(SyncContext context, IModelObject syncObject, PropertyRecord prop)
        {
            // StubMode is only set inside GenerateActionsStub's saved context, so this filtering
            // affects stub headers only. Otherwise the decision is the base class's.
            if (context.TestFlag(SyncContextFlags.StubMode))
                switch (prop.Info.Index)
                {
                    case ObjProperty.Infos.Indices.Encrypted:
                    case ObjProperty.Infos.Indices.Schemabound:
                        {
                            return false; //отрезаем свойства заголовка при создании заглушки
                        }
                }
            return base.FilterCreateProperty(context, syncObject, prop);
        }

        #endregion

        #region Валидация имен объектов в теле
        /// <summary>
        /// Проверка и замена объекта, в SQL-скриптах тела 
        /// сравнение имен осуществляется без учета регистра.
        /// Подмена имен на стандартные имена, описанные в объекте.
        /// Выдает сообщение если объекта нет (ошибка в регистре или других параметрах SQL), с замену имени на стандартное, 
        /// такое же как написано в скрипте объекта.
        /// Список составляющих имя объекта зависит от типа объекта, метод GetNamesForValidateBody() 
        /// создает этот список, его генерацией реализуется основные отличия для синхронизатора конкретного типа.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncObject"></param>
        /// <returns></returns>
        protected string ValidateBody(SyncContext context, IModelObject syncObject)
        {
            // Works on a local copy of the body string. The object's stored property is not
            // modified.
            string body = syncObject.Properties.GetProperty<string>(ObjProperty.Infos.Body).Value;

            bool errorMsgAdded = false; //Маркер добавлялось ли сообщение об ошибке в эту функцию, 
                                        //нужен чтобы добавлять сообщение только 1 раз, в начале проверки объекта
            //Список элементов-массивов из 1-ой, 2-ух и 3-ух строк (семейства, msschema, name)
            System.Collections.Generic.IList<SearchLevels<string>> names = GetNamesForValidateBody(context, syncObject);
            // With a null or empty name list, the body is returned unchanged.
            if (names != null && names.Count > 0)
            {
                // offset holds the total length change from earlier replacements. Example:
                // replacing a 7-character identifier with an 11-character name sets offset to 4,
                // so the next identifier found at original position 30 is edited at 34.
                int offset = 0;
                //Счетчик, чтоб не выходить за границу массива names
                int arrIndex = 0;
                //Поиск совпадений в исходном скрипте
                foreach (QName qname in ParserService.GetObjectIdentifiers(body))
                {
                    // Identifiers are matched by position: the first one found is compared with
                    // names[0], the second with names[1], and so on. With the default one-entry
                    // list, only the first identifier in the body is checked.
                    SearchLevels<string> expectedName = names[arrIndex];
                    //если имя не совпадает со списком 
                    if (expectedName != null && !qname.Equals(expectedName.ToIndexArray(), syncObject.Parent.Comparer.EqualityComparer, false))
                    {
                        // Only one BodyNameDoesNotMutch message is added per object, however many
                        // identifiers are replaced.
                        if (!errorMsgAdded)
                        {
                            errorMsgAdded = true;
                            context.AddActionMessage(new Message(Synchronizer.BodyNameDoesNotMutch).Add(CommonMsgArguments.Obj, syncObject.GetSearchLevels()));
                        }
                        //заключение идентификатора в скобки [idetifiers]
                        string bdName = Shared.MSSQL.Helper.SQLServerHelper.BrackedName.GetMultiName(expectedName.Indexes);
                        //замена найденного идентификатора на корректное имя
                        body = body.Remove(qname.Offset + offset, qname.Length);
                        // Remove and Insert use the same shifted position, so the new name takes
                        // exactly the old identifier's place.
                        body = body.Insert(qname.Offset + offset, bdName);
                        //offset должен считать разницу между старым и новым именами, чтоб корректно рассчитывать новый офсет
                        offset += bdName.Length - qname.Length;
                    }
                    arrIndex++;
                    // Stops scanning once every expected name has been paired with an identifier,
                    // so later identifiers are left alone.
                    if (arrIndex >= names.Count) break;
                }
            }
            return body;
        }

        /// <summary>Создает список массивов, составляющих имя объекта</summary>
        /// <param name="context"></param>
        /// <param name="syncObject"></param>
        /// <returns></returns>
        protected virtual System.Collections.Generic.IList<SearchLevels<string>> GetNamesForValidateBody(SyncContext context, IModelObject syncObject)
        {
            // Default expectation is the object's own name taken from the Schema level down to the
            // Object level. Derived workers override this to check more identifiers.
            return new List<SearchLevels<string>> { syncObject.GetSearchLevels().GetLevels(ObjectType.Schema, ObjectType.Object) };
        }
        #endregion

        #region Методы для создания заглушки

        public override System.Collections.Generic.IEnumerable<int> GenerateActionsCreateStub(SyncContext context, IModelObject obj)
        {
            // Shared stub builder with the Create action.
            return GenerateActionsStub(context, obj, ScriptActions.Infos.Create);
        }

        public override System.Collections.Generic.IEnumerable<int> GenerateActionsAlterStub(SyncContext context, IModelObject obj)
        {
            // Same stub builder with the Alter action, used when the target already exists.
            return GenerateActionsStub(context, obj, ScriptActions.Infos.Alter);
        }

        /// <summary>
        /// This method is not an iterator, so its steps run as soon as it is called. The context,
        /// including the StubMode flag, is restored before the caller enumerates the returned
        /// sequence.
        /// </summary>
        protected virtual System.Collections.Generic.IEnumerable<int> GenerateActionsStub(SyncContext context, IModelObject obj, ActionInfo actionInfo)
        {
            context.SaveContext();
            try
            {
                // Setting StubMode before the header is built is what makes FilterCreateProperty
                // exclude Encrypted and Schemabound.
                context.Flags |= SyncContextFlags.StubMode;

                var searchLevels = obj.GetSearchLevels();
                var actionEditor = CreateDDLActionEditor(context, searchLevels, actionInfo);

                InitializeStubHeader(context, actionEditor, obj);

                string body = InitializeStubBody(context, obj);

                // The stub text is stored as BodyPart, while the regular path stores a full script
                // in Body.
                actionEditor.Properties.SetProperty(ObjProperty.Infos.BodyPart, body);

                return SyncManager.SaveInContainer(context, actionEditor);
            }
            finally
            {
                context.RestoreContext();
            }
        }

        protected virtual void InitializeStubHeader(SyncContext context, DDLPropActionEdit editor, IModelObject obj)
        {
            // Header properties pass through FilterCreateProperty, so under StubMode they exclude
            // the encryption and schemabinding options.
            InitializeCreateProperties(context, obj, editor);

            context.SaveContext();
            try
            {
                // Children are attached to the stub editor. The nested save/restore puts back the
                // outer ActionParent, and the outer StubMode flag stays set.
                context.ActionParent = editor;//внедрение объекта в новый контейнер обеспечиается это обеспечено в InitializeCreateChilds
                InitializeCreateChilds(context, obj);
            }
            finally
            {
                context.RestoreContext();
            }
        }
        protected virtual string InitializeStubBody(SyncContext context, IModelObject obj)
        {
            // Single quotes in the full name are doubled so the name cannot end the N'...' literal
            // early. RAISERROR at severity 16 makes every execution of the stub fail with this
            // message.
            return string.Format("RAISERROR (N'The stub has been generated instead of the encrypted object {0}', 16, 1)", obj.GetSearchLevels().FullName.Replace("'", "''"));
        }


        #endregion
    }

    /// <summary>Синхронизатор тела и базовых параметров верхнего уровня</summary>
    class SyncWorkerDefault: SyncWorkerBodyObject
    {
    }
}
