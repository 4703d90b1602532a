/*
 * Works out which SQL Server statements are needed to synchronize a database principal, and adds
 * to them checks and prerequisite objects when the principal depends on a login, certificate or
 * asymmetric key. GetSyncMethod first decides between an in-place Alter and DropCreate.
 * GenerateActionsCreate then picks a branch from the target and source divisor conditions and the
 * TypeIndex bit masks. The branches that need a security object run the same sequence: look the
 * object up in the model, add IF-guarded validation scripts to context.ValidateActions, add impact
 * messages, then yield the create actions. The remaining overrides gate authorization and drop
 * handling on the target divisor, or forward to the base worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Quest.Shared;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.ActionGen;
using Quest.Schema.MSSQL.Compare;
using Quest.Schema.MSSQL.Interfaces.Divisors;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.Enums;
using Quest.Schema.MSSQL.Interfaces.Messages;
using Quest.Schema.MSSQL.ActionGen.ExistsCondition;
using Quest.Shared.MSSQL.Helper;
using ObjProperty = Quest.Schema.MSSQL.Interfaces.ObjProperty;

using ExistsConditionContext = Quest.Schema.MSSQL.ActionGen.ExistsCondition.ExistsConditionContextMSSQL;
using SyncOptions = Quest.Schema.MSSQL.Interfaces.Options.Model.Sync;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    #region Database Principal
    /// <summary>
    /// Sync worker for database principals. It overrides the base SyncWorker's choice of sync
    /// method and its create, alter, drop, bind and authorization action generation; the private
    /// static helpers build the guard scripts and the CREATE statements.
    /// </summary>
    class SyncWorkerDatabasePrincipal : SyncWorker
    {
        /// <summary>
        /// Only an Alter decided by the base class can be turned into DropCreate; any other method
        /// passes through unchanged.
        /// </summary>
        public override SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject pairObj)
        {
            SyncMethods method = base.GetSyncMethod(context, pairObj);
            if (method != SyncMethods.Alter)
                return method;
            // A target that meets the Only8 condition never gets an in-place alter.
            if (Divisors.Conditions.All.Only8.IsTrue(context.TargetDivisor))
                return SyncMethods.DropCreate;
            // Compares only the low five bits of each side's TypeIndex. For example, source 0x45 &
            // 31 = 5 and target 0x26 & 31 = 6 differ, so the result is DropCreate; 0x45 and 0x25
            // both give 5, so the Alter stands.
            if ((pairObj.Source.TypeIndex & 31) != (pairObj.Target.TypeIndex & 31))
                return SyncMethods.DropCreate;
            return SyncMethods.Alter;
        }

        /// <summary>
        /// This is an iterator, so nothing below runs until the caller starts enumerating, and that
        /// includes the validation scripts and messages added to the context. The branches are
        /// tested in order and the first match wins; a TypeIndex that matches none of them yields
        /// an empty sequence.
        /// </summary>
        public override IEnumerable<int> GenerateActionsCreate(SyncContext context, IModelObject syncObject)
        {
            // When the move cannot keep the principal's original form, it is recreated as a user
            // tied to a login of the same name. The login is created first if it is missing.
            if (IsMoveUnsupportedPrincipalToOnly8(context, syncObject)
                || IsMoveUnsupportedDirectPrincipal(context, syncObject))
            {
                // Define name for adding login
                SearchLevels<string> _securityObjLevels = new SearchLevels<string>(3, new SearchLevel<string>(syncObject.Name, 17302019));

                // The login levels and the user levels are both keyed by syncObject.Name, so the
                // login and the user share one name.
                SearchLevels<string> _userLevels = new SearchLevels<string>(4, new SearchLevel<string>(syncObject.Name, 17039875));

                // usedByObj is taken only when the login exists in the target: the first object in
                // its Under dependencies counts as already using it. With no target, the login
                // counts as missing.
                ISyncPairObject _securityObjPair = SyncHelper.FindObjectIfExists(context.Model, _securityObjLevels);
                bool _securityObjNotExists = true;
                Depend usedByObj = null;
                if (_securityObjPair != null && _securityObjPair.Target != null)
                {
                    _securityObjNotExists = false;
                    usedByObj = _securityObjPair.Target.Depends.Under.FirstOrDefault();
                }

                // Create Login (if not exists), that we can move user
                testIsLoginExists(context, _securityObjLevels, _userLevels);

                // Check that login is not used
                testIsLoginNotUsed(context, _securityObjLevels, _userLevels);

                // Analyze and write impact messages
                impactMessages(context, _securityObjLevels, syncObject.GetSearchLevels(), _securityObjNotExists, usedByObj);

                // Sets the Login property of each action editor created on the context to the
                // login levels. The cast assumes every editor raised during this enumeration is a
                // DDLPropActionEdit; any other editor type would throw InvalidCastException.
                EventHandler<ActionCreatedEventArgs> loginSetter = (sender, @event) =>
                {
                    DDLPropActionEdit _actionEditor = (DDLPropActionEdit)@event.Editor;
                    _actionEditor.Properties.SetProperty<SearchLevels>(ObjProperty.Infos.Login, _securityObjLevels);
                };

                // The handler stays subscribed only while the empty-create actions are being
                // yielded. The finally block removes it when enumeration ends or the enumerator is
                // disposed, so later actions on the same context are not tagged with this login.
                context.ActionCreated += loginSetter;
                try
                {
                    foreach (var actionItem in GenerateActionsCreateEmpty(context, _userLevels))
                    {
                        yield return actionItem;
                    }
                }
                finally
                {
                    context.ActionCreated -= loginSetter;
                }

                // Stops here so that none of the TypeIndex branches below also adds actions for
                // the same object.
                yield break;

            }

            // On a More9 target, objects matching mask 5 need no prerequisite and go straight to
            // the base create.
            if (Divisors.Conditions.All.More9.IsTrue(context.TargetDivisor)
                && BitWorker.ContainsBitMask(syncObject.TypeIndex, 5))
            {
                foreach (var actionItem in baseGenerateActionsCreate(context, syncObject))
                {
                    yield return actionItem;
                }

                yield break;
            }
            else if ((Divisors.Conditions.All.Only8.IsTrue(context.TargetDivisor)
                    && BitWorker.ContainsBitMask(syncObject.TypeIndex, 5))
                || BitWorker.ContainsBitMask(syncObject.TypeIndex, 3))
            {


                // Handles mask 5 on an Only8 target, and any target for mask 3. Both need a login
                // checked before the user is created.
                SearchLevels<string> _securityObjLevels;
                SearchLevels<string> _userLevels;
                // Define name for adding login
                if (BitWorker.ContainsBitMask(syncObject.TypeIndex, 5))
                {
                    _securityObjLevels = new SearchLevels<string>(3, new SearchLevel<string>(syncObject.Name, 17302019));
                    _userLevels = new SearchLevels<string>(4, new SearchLevel<string>(syncObject.Name, 17039875));
                }
                else
                {
                    // For mask 3 the login comes from the object's own Login reference, and the
                    // user levels are the object's own levels. The mask 5 case above builds both
                    // from the name instead.
                    _securityObjLevels = SyncHelper.GetRefObjectIfExists(syncObject, ObjProperty.Infos.Login).GetSearchLevels();
                    _userLevels = syncObject.GetSearchLevels();
                }

                ISyncPairObject _securityObjPair = SyncHelper.FindObjectIfExists(context.Model, _securityObjLevels);
                bool _securityObjNotExists = true;
                Depend usedByObj = null;


                if (_securityObjPair != null && _securityObjPair.Target != null)
                {
                    _securityObjNotExists = false;
                    usedByObj = _securityObjPair.Target.Depends.Under.FirstOrDefault();
                }

                // Create Login (if not exists), that we can move user
                testIsLoginExists(context, _securityObjLevels, _userLevels);

                // Check that login is not used
                testIsLoginNotUsed(context, _securityObjLevels, _userLevels);

                // Analyze and write impact messages
                impactMessages(context, _securityObjLevels, syncObject.GetSearchLevels(), _securityObjNotExists, usedByObj);

                // Only the mask 5 case creates the user through the empty-create path with the
                // login setter attached. Mask 3 objects already carry their login property, so
                // they use the base create.
                if (BitWorker.ContainsBitMask(syncObject.TypeIndex, 5))
                {
                    EventHandler<ActionCreatedEventArgs> loginSetter = (sender, @event) =>
                    {
                        DDLPropActionEdit _actionEditor = (DDLPropActionEdit)@event.Editor;
                        _actionEditor.Properties.SetProperty<SearchLevels>(ObjProperty.Infos.Login, _securityObjLevels);
                    };

                    context.ActionCreated += loginSetter;
                    try
                    {
                        foreach (var actionItem in GenerateActionsCreateEmpty(context, _userLevels))
                        {
                            yield return actionItem;
                        }
                    }
                    finally
                    {
                        context.ActionCreated -= loginSetter;
                    }

                }
                else
                {
                    foreach (var actionItem in baseGenerateActionsCreate(context, syncObject))
                    {
                        yield return actionItem;
                    }

                }
                yield break;
            }

            // Certificate-backed principal. The certificate is located by resolving the
            // Certificate property relative to the object, then checked the same way a login is
            // checked.
            if (BitWorker.ContainsBitMask(syncObject.TypeIndex, 12))
            {
                ISyncPairObject _securityObjPair;

                SearchLevels<string> _securityObjLevels = syncObject.ResolveLevels(syncObject.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.Certificate).Value);
                // The createCertificate lambda passed below reads _securityObjPair.Source.
                // testSecurityObjectExists invokes it only when AllowCreateSecurityObjects is set.
                _securityObjPair = SyncHelper.FindObjectIfExists(context.Model, _securityObjLevels);
                bool _securityObjNotExists = true;
                Depend usedByObj = null;


                if (_securityObjPair != null && _securityObjPair.Target != null)
                {
                    _securityObjNotExists = false;
                    usedByObj = _securityObjPair.Target.Depends.Under.FirstOrDefault();
                }

                // Create security object (if not exists), that we can move user
                testSecurityObjectExists(context, _securityObjLevels, syncObject.GetSearchLevels(), () => createCertificate(_securityObjPair.Source));

                // Check that security object is not used
                testSecurityObjectNotUsed("EXISTS (SELECT u.name FROM sys.database_principals u INNER JOIN sys.certificates c ON (c.sid = u.sid) WHERE c.name = {0} AND u.type = 'C')", context, _securityObjLevels, syncObject.GetSearchLevels());

                // Analyze and write impact messages
                impactMessages(context, _securityObjLevels, syncObject.GetSearchLevels(), _securityObjNotExists, usedByObj);

                foreach (var actionItem in baseGenerateActionsCreate(context, syncObject))
                {
                    yield return actionItem;
                }

                yield break;
            }

            // Asymmetric-key-backed principal. It follows the certificate path, but uses the
            // AsymmetricKey property, createAsymmetricKey and a catalog join on
            // sys.asymmetric_keys.
            if (BitWorker.ContainsBitMask(syncObject.TypeIndex, 10))
            {
                ISyncPairObject _securityObjPair;
                SearchLevels<string> _securityObjLevels = syncObject.ResolveLevels(syncObject.Properties.GetProperty<SearchLevels>(ObjProperty.Infos.AsymmetricKey).Value);
                _securityObjPair = SyncHelper.FindObjectIfExists(context.Model, _securityObjLevels);
                bool _securityObjNotExists = true;
                Depend usedByObj = null;


                if (_securityObjPair != null && _securityObjPair.Target != null)
                {
                    _securityObjNotExists = false;
                    usedByObj = _securityObjPair.Target.Depends.Under.FirstOrDefault();
                }

                // Create security object (if not exists), that we can move user
                testSecurityObjectExists(context, _securityObjLevels, syncObject.GetSearchLevels(), () => createAsymmetricKey(_securityObjPair.Source));

                // Check that security object is not used
                testSecurityObjectNotUsed("EXISTS (SELECT u.name FROM sys.database_principals u INNER JOIN sys.asymmetric_keys k ON (k.sid = u.sid) WHERE k.name = {0} AND u.type = 'K')", context, _securityObjLevels, syncObject.GetSearchLevels());

                // Analyze and write impact messages
                impactMessages(context, _securityObjLevels, syncObject.GetSearchLevels(), _securityObjNotExists, usedByObj);

                foreach (var actionItem in baseGenerateActionsCreate(context, syncObject))
                {
                    yield return actionItem;
                }

                yield break;
            }


            // The password for these objects is generated in InitializeCreateProperties, so a
            // RandomPassword message is added before the base create runs.
            if (BitWorker.ContainsBitMask(syncObject.TypeIndex, 17))
            {
                SyncManager.AddActionMessage(context, new Message(Synchronizer.RandomPassword)
                {
                    { CommonMsgArguments.Obj, syncObject.GetSearchLevels() }
                });

                foreach (var actionItem in baseGenerateActionsCreate(context, syncObject))
                {
                    yield return actionItem;
                }

                yield break;
            }

            // Mask 6 objects need no prerequisites.
            if (BitWorker.ContainsBitMask(syncObject.TypeIndex, 6))
            {
                foreach (var actionItem in baseGenerateActionsCreate(context, syncObject))
                {
                    yield return actionItem;
                }

                yield break;
            }

            // Mask 9 or 18 objects are created by the base worker, unless
            // IsMoveUnsupportedDirectPrincipal already sent them through the login path at the
            // top.
            if (BitWorker.ContainsBitMask(syncObject.TypeIndex, new[] { 9, 18 }))
            {
                foreach (var actionItem in baseGenerateActionsCreate(context, syncObject))
                {
                    yield return actionItem;
                }
            }
        }

        /// <summary>
        /// True when moving from a More9 source to an Only8 target, for any object matching masks
        /// 10, 12, 9 or 18. GenerateActionsCreate then converts such objects into a login-backed
        /// user.
        /// </summary>
        private static bool IsMoveUnsupportedPrincipalToOnly8(SyncContext context, IModelObject syncObject)
        {
            if (Divisors.Conditions.All.Only8.IsTrue(context.TargetDivisor)
                && Divisors.Conditions.All.More9.IsTrue(context.SourceDivisor))
            {
                return BitWorker.ContainsBitMask(syncObject.TypeIndex, new[] { 10, 12, 9, 18 });
            }
            return false;
        }

        /// <summary>
        /// Masks 9 and 18 are diverted in two cases: a More11 source going to an Only9To10 target,
        /// or a target model that IsContainedDatabase reports as false. The second case applies
        /// whatever the divisors are.
        /// </summary>
        private static bool IsMoveUnsupportedDirectPrincipal(SyncContext context, IModelObject syncObject)
        {
            if ((Divisors.Conditions.All.Only9To10.IsTrue(context.TargetDivisor)
                    && Divisors.Conditions.All.More11.IsTrue(context.SourceDivisor))
                || !IsContainedDatabase(context.Model.Target))
            {
                return BitWorker.ContainsBitMask(syncObject.TypeIndex, new[] { 9, 18 });
            }
            return false;
        }

        /// <summary>
        /// Reads the TypeIndex of the object the target model returns for 3. The result is true
        /// unless that TypeIndex contains mask 3.
        /// </summary>
        private static bool IsContainedDatabase(IModel target)
        {
            return !BitWorker.ContainsBitMask(target.GetObject(3).TypeIndex, 3);
        }


        /// <summary>
        /// Adds at most one message. If the security object is missing, a message is added only
        /// when creating it is disabled; when creation is allowed, testSecurityObjectExists adds
        /// the password message instead. If the object exists, a message is added only when some
        /// object already depends on it.
        /// </summary>
        static private void impactMessages(SyncContext context, SearchLevels<string> securityObjLevels, SearchLevels<string> userLevels, bool securityObjNotExists, Depend usedByObj)
        {
            if (securityObjNotExists)
            {
                if (!context.Options.Get<bool>(SyncOptions.AllowCreateSecurityObjects))
                {
                    SyncManager.AddActionMessage(context, new Message(CommonMessages.Synchronizer.RequiredObjectNotExists)
                                                {
                                                    { CommonMsgArguments.Obj, securityObjLevels },
                                                    { CommonMsgArguments.RequiredForObj, userLevels }
                                                });

                }
            }
            else
            {
                // The UsedByObj argument is resolved from the dependency's link id against the
                // target model, so the message names the dependent object and not the raw link.
                if (!ReferenceEquals(usedByObj, null))
                {
                    SyncManager.AddActionMessage(context, new Message(CommonMessages.Synchronizer.RequiredObjectAlreadyUsedWithUsedBy)
                                                {
                                                    { CommonMsgArguments.Obj, securityObjLevels },
                                                    { CommonMsgArguments.UsedByObj, context.Model.Target.ResolveLink(usedByObj.Link.LinkId) },
                                                    { CommonMsgArguments.RequiredForObj, userLevels }
                                                });
                }
            }
        }

        /// <summary>
        /// Uses the exists-condition builder registered for the type of the last search level, so
        /// the condition matches the kind of security object being checked.
        /// </summary>
        private static string GetNotExistsCondition(SyncContext context, SearchLevels<string> levels)
        {
            return context.ActionGenerator.GetExistsCondition(levels.LastLevelTypeIndex).GetNotExistsCondition(levels, ExistsConditionContext.Instance);
        }

        /// <summary>
        /// Adds a validation script that stops the run with an error if the security object is
        /// already mapped to a database principal. conditionTemplate must contain exactly one {0},
        /// which receives the quoted name.
        /// </summary>
        private static void testSecurityObjectNotUsed(string conditionTemplate, SyncContext context, SearchLevels<string> securityLevels, SearchLevels<string> userLevels)
        {
            // Only the last level's index, meaning the object's own name, goes into the query; the
            // other levels are not used.
            string _tempCondition = string.Format(conditionTemplate, SQLServerHelper.GetQuotedName(securityLevels.LastLevel.Index));

            // Every single quote in the localized message is doubled, so the text stays inside the
            // N'...' literal. A name such as O'Neil becomes O''Neil in the script.
            string _tempAction = string.Format("RAISERROR (N'{0}', 16, 1)",
                                                    GlobalServices.Get<SchemaService>(ProviderPlatforms.Sql2005).GetMessageLocalizer().Localize(new Message(CommonMessages.Synchronizer.RequiredObjectAlreadyUsed)
                                                        {
                                                            { CommonMsgArguments.Obj, securityLevels },
                                                            { CommonMsgArguments.RequiredForObj, userLevels }
                                                        }).Replace("'", "''"));

            // Produces a script of the form IF <condition> BEGIN <statement> END. The same layout
            // is used by testSecurityObjectExists.
            string _actionScript = string.Format("IF {0}\nBEGIN\n   {1}\nEND", _tempCondition, _tempAction);



            // These scripts go into ValidateActions, not into the main action list.
            context.ValidateActions.AddRange(SyncManager.GenerateActionsScript(context, _actionScript, true));
        }

        /// <summary>
        /// Adds a script that runs only when the security object is missing in the target.
        /// Depending on the AllowCreateSecurityObjects option, the script either creates the object
        /// or raises the RequiredObjectNotExists error.
        /// </summary>
        private static void testSecurityObjectExists(SyncContext context, SearchLevels<string> securityObjLevels, SearchLevels<string> userLevels, Func<string> createSecurityObjMethod)
        {
            string _notExistsCondition = GetNotExistsCondition(context, securityObjLevels);

            string _tempAction;

            // createSecurityObjMethod is called only inside this branch, so callers may pass
            // lambdas that are valid only when creation is allowed.
            if (context.Options.Get<bool>(SyncOptions.AllowCreateSecurityObjects))
            {
                // Windows logins get no random password message.
                if (!(securityObjLevels.LastLevelStrongTypeIndex == ObjTypes.ServerPrincipal && securityObjLevels.LastLevel.Index.Contains('\\')))
                {
                    SyncManager.AddActionMessage(context, new Message(Synchronizer.RandomPassword)
                    {
                        { CommonMsgArguments.Obj, securityObjLevels }
                    });
                }
               
                // Every create statement built in this file gets a random password, except Windows
                // logins. That is why the message above is skipped for server principals whose
                // name contains a backslash.
                _tempAction = createSecurityObjMethod();
            }
            else
            {
                // With creation disabled, the missing object becomes a runtime error.
                // impactMessages also reports the same condition as a sync message.
                var msg = new Message(CommonMessages.Synchronizer.RequiredObjectNotExists)
                                                            {
                                                                { CommonMsgArguments.Obj, securityObjLevels },
                                                                { CommonMsgArguments.RequiredForObj, userLevels }
                                                            };
                _tempAction = string.Format("RAISERROR (N'{0}', 16, 1)",
                                                    GlobalServices.Get<SchemaService>(ProviderPlatforms.Sql2005).GetMessageLocalizer().Localize(msg).Replace("'", "''"));
            }

            // For example, the script becomes IF <not-exists condition for the login> BEGIN CREATE
            // LOGIN ... END. When creation is disabled, the body is the RAISERROR instead.
            string _actionScript = string.Format("IF {0}\nBEGIN\n   {1}\nEND", _notExistsCondition, _tempAction);



            context.ValidateActions.AddRange(SyncManager.GenerateActionsScript(context, _actionScript, true));
        }

        /// <summary>
        /// Wraps testSecurityObjectExists, using createLogin as the statement that creates the
        /// missing object.
        /// </summary>
        private static void testIsLoginExists(SyncContext context, SearchLevels<string> loginLevels, SearchLevels<string> userLevels)
        {
            testSecurityObjectExists(context, loginLevels, userLevels, () =>
            {
                return createLogin(context, loginLevels);
            });
        }

        /// <summary>
        /// The catalog query depends on the target: Only8 targets use dbo.sysusers joined to
        /// master.dbo.syslogins; AllAzure More11 targets use sys.sql_logins; all others use
        /// sys.server_principals. Each query matches the login to a database principal by sid.
        /// </summary>
        private static void testIsLoginNotUsed(SyncContext context, SearchLevels<string> loginLevels, SearchLevels<string> userLevels)
        {
            string _tempCondition;

            if (Divisors.Conditions.All.Only8.IsTrue(context.TargetDivisor))
                _tempCondition = @"EXISTS (SELECT u.name FROM dbo.sysusers u INNER JOIN master.dbo.syslogins l ON (l.sid = u.sid) WHERE l.name = {0})";
            else if (Divisors.Conditions.AllAzure.More11.IsTrue(context.TargetDivisor))
                _tempCondition = @"EXISTS (SELECT u.name FROM sys.database_principals u INNER JOIN sys.sql_logins l ON (l.sid = u.sid) WHERE l.name = {0} AND l.type in ('S', 'U', 'G'))";
            else
                _tempCondition = @"EXISTS (SELECT u.name FROM sys.database_principals u INNER JOIN sys.server_principals l ON (l.sid = u.sid) WHERE l.name = {0} AND l.type in ('S', 'U', 'G'))";

            testSecurityObjectNotUsed(_tempCondition, context, loginLevels, userLevels);
        }

        /// <summary>
        /// A backslash in the login name selects the Windows-login form, which has no password. Any
        /// other name gets a SQL login with a freshly generated random password.
        /// </summary>
        private static string createLogin(SyncContext context, SearchLevels<string> login)
        {
            string _tempAction;

            #region Windows NT Login
            // For example, a name with a backslash on a non-Only8 target gives CREATE LOGIN
            // <bracketed name> FROM WINDOWS.
            if (login.LastLevel.Index.Contains('\\'))
            {
                if (Divisors.Conditions.All.Only8.IsTrue(context.TargetDivisor))
                    _tempAction = string.Format("EXEC [sp_grantlogin] @loginame = {0}", SQLServerHelper.GetQuotedName(login.LastLevel.Index));
                else
                    _tempAction = string.Format("CREATE LOGIN {0} FROM WINDOWS", SQLServerHelper.BrackedName.GetName(login.LastLevel.Index));
            }
            #endregion

            #region SQL Server Login
            else
            {
                // Only8 targets use the sp_addlogin procedure with quoted string arguments. Other
                // targets use CREATE LOGIN, which requires a password change at first login and
                // turns on expiration and policy checks.
                if (Divisors.Conditions.All.Only8.IsTrue(context.TargetDivisor))
                    _tempAction = string.Format("EXEC [sp_addlogin] @loginame = {0}, @passwd = {1}", SQLServerHelper.GetQuotedName(login.LastLevel.Index), SQLServerHelper.GetQuotedName(SyncWorkerServerPrincipal.GetRandomPassword()));
                else
                    _tempAction = string.Format("CREATE LOGIN {0} WITH PASSWORD = {1} MUST_CHANGE, CHECK_EXPIRATION = ON, CHECK_POLICY = ON", SQLServerHelper.BrackedName.GetName(login.LastLevel.Index), SQLServerHelper.GetQuotedName(SyncWorkerServerPrincipal.GetRandomPassword()));
            }
            #endregion

            return _tempAction;
        }

        /// <summary>
        /// Uses the source object's name as the bracketed identifier, its Subject property as a
        /// quoted string, and a new random password.
        /// </summary>
        private static string createCertificate(IModelObject certificate)
        {
            return string.Format("CREATE CERTIFICATE {0} ENCRYPTION BY PASSWORD = {1} WITH SUBJECT = {2}", SQLServerHelper.BrackedName.GetName(certificate.Name), SQLServerHelper.GetQuotedName(SyncWorkerServerPrincipal.GetRandomPassword()), SQLServerHelper.GetQuotedName(certificate.Properties.GetProperty<string>(ObjProperty.Infos.Subject).Value));
        }

        /// <summary>
        /// Only RSA_512, RSA_1024 and RSA_2048 are mapped to their names. Any other enum value,
        /// including whatever default(AsymmetricKeyAlgorithms) holds when the property is absent or
        /// null, falls through to RSA_512.
        /// </summary>
        private static string createAsymmetricKey(IModelObject asymmetricKey)
        {
            // extract value of algorithm or use default RSA_512 
            AsymmetricKeyAlgorithms algorithm = default(AsymmetricKeyAlgorithms);
            IPropertyValue<AsymmetricKeyAlgorithms> algorithmValue;
            if (asymmetricKey.Properties.TryGetNotNullProperty<AsymmetricKeyAlgorithms>(ObjProperty.Infos.Algoritm, out algorithmValue))
                algorithm = algorithmValue.Value;

            string _algorithm;
            switch (algorithm)
            {
                case AsymmetricKeyAlgorithms.RSA_512:
                    _algorithm = "RSA_512";
                    break;
                case AsymmetricKeyAlgorithms.RSA_1024:
                    _algorithm = "RSA_1024";
                    break;
                case AsymmetricKeyAlgorithms.RSA_2048:
                    _algorithm = "RSA_2048";
                    break;
                default:
                    _algorithm = "RSA_512";
                    break;
            }

            return string.Format("CREATE ASYMMETRIC KEY {0} WITH ALGORITHM = {1} ENCRYPTION BY PASSWORD = {2}", SQLServerHelper.BrackedName.GetName(asymmetricKey.Name), _algorithm, SQLServerHelper.GetQuotedName(SyncWorkerServerPrincipal.GetRandomPassword()));
        }

        /// <summary>
        /// Gives the iterator GenerateActionsCreate an ordinary instance method through which to
        /// reach the base implementation.
        /// </summary>
        private IEnumerable<int> baseGenerateActionsCreate(SyncContext context, IModelObject syncObject)
        {
            return base.GenerateActionsCreate(context, syncObject);
        }

        /// <summary>
        /// Runs after the base initialization, so the Password set here replaces any value the base
        /// set.
        /// </summary>
        internal override void InitializeCreateProperties(SyncContext context, IModelObject syncObject, DDLPropActionEdit editor)
        {
            base.InitializeCreateProperties(context, syncObject, editor);

            // Objects matching mask 17 or 9 get a generated password. In GenerateActionsCreate,
            // the mask 17 branch reports this with a RandomPassword message.
            if (BitWorker.ContainsBitMask(syncObject.TypeIndex, new[] { 17, 9 }))
            {
                SetProperty(context, editor, syncObject, ObjProperty.Infos.Password, SyncWorkerServerPrincipal.GetRandomPassword());
            }
        }

        /// <summary>
        /// Only DefaultSchema, Login and LanguageName are compared and written into the ALTER.
        /// Changes to other properties must come through DropCreate from GetSyncMethod.
        /// </summary>
        public override IEnumerable<int> GenerateActionsAlter(SyncContext context, ISyncPairObject syncObject)
        {
            // Principals matching mask 6 or 17 cannot be altered here. Reaching this method with
            // one of them is treated as a caller error.
            if (BitWorker.ContainsBitMask(syncObject.Source.TypeIndex, new[] { 6, 17 }))
            {
                throw new ApplicationException("Alter Database principal wrong call");
            }

            DDLPropActionEdit editor = SyncWorker.CreateDDLActionEditor(context, syncObject.Source.GetSearchLevels(), Interfaces.ScriptActions.Infos.Alter);
            SetNonEqualProperties(context, editor, syncObject, ObjProperty.Infos.DefaultSchema, ObjProperty.Infos.Login, ObjProperty.Infos.LanguageName);

            // SaveInContainer stores the editor and returns the action ids produced from it.
            return SyncManager.SaveInContainer(context, editor);
        }

        /// <summary>
        /// On Only8 targets, this method warns when the user is still the authorization principal
        /// of another object that will not be dropped in this run. The drop is generated either
        /// way.
        /// </summary>
        public override IEnumerable<int> GenerateActionsDrop(SyncContext context, IModelObject syncObject)
        {
            if (Divisors.Conditions.All.Only8.IsTrue(context.TargetDivisor))
            {
                foreach (Depend under in syncObject.Depends.Under)
                {
                    // Only dependencies that come from the AuthorizationPrincipal property are
                    // checked; other Under dependencies are ignored.
                    if (under.Type.FromProperty && under.Type.PropertyIndex == ObjProperty.Infos.Indices.AuthorizationPrincipal)
                    {
                        // The dependent object is looked up by link in the target model, then
                        // paired through its search levels, so its compare status and its
                        // membership in SyncObjects can be checked.
                        ISyncPairObject refObjPair = SyncHelper.FindObject(context.Model, context.Model.Target.GetObjectByLink(under.Link.LinkId).GetSearchLevels());

                        if (refObjPair.Status != CompareStatuses.Removed ||
                            !context.SyncObjects.Contains(refObjPair))
                        {
                            SyncManager.AddActionMessage(context, new Message(Synchronizer.CannotDropUserIfOwnRole)
                                                        {
                                                            { CommonMsgArguments.Obj, syncObject.GetSearchLevels() }
                                                        });

                            // One CannotDropUserIfOwnRole message is enough, so the loop stops at
                            // the first dependent object that blocks the drop.
                            break;
                        }
                    }
                }
            }

            // Runs whether or not a message was added; the message does not stop the drop.
            return baseGenerateActionsDrop(context, syncObject);
        }
        /// <summary>
        /// Forwards to the base drop generation.
        /// </summary>
        private IEnumerable<int> baseGenerateActionsDrop(SyncContext context, IModelObject syncObject)
        {
            return base.GenerateActionsDrop(context, syncObject);
        }

        /// <summary>
        /// Binds the actionsEnumerable.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="mainObject">The main object.</param>
        /// <param name="refObject">The ref object.</param>
        /// <returns></returns>
        public override IEnumerable<int> GenerateActionsBind(SyncContext context, IModelObject mainObject, SearchLevels<string> refObject)
        {
            // mainObject is not used; binding is only an empty create of refObject.
            return SyncManager.GenerateActionsCreateEmpty(context, refObject);
        }

        /// <summary>
        /// Unbinding is only an empty drop of refObject's search levels; mainObject is not used.
        /// </summary>
        public override IEnumerable<int> GenerateActionsUnbind(SyncContext context, IModelObject mainObject, IModelObject refObject)
        {
            return SyncManager.GenerateActionsDropEmpty(context, refObject.GetSearchLevels());
        }

        /// <summary>
        /// Authorization changes are generated only for More9 targets; all other targets get no
        /// actions.
        /// </summary>
        public override IEnumerable<int> GenerateActionsDropAuthorization(SyncContext context, IModelObject obj)
        {
            if (Divisors.Conditions.All.More9.IsTrue(context.TargetDivisor))
                return baseGenerateActionsDropAuthorization(context, obj);
            return NoActions();
        }
        /// <summary>
        /// Forwards to the base drop-authorization generation.
        /// </summary>
        private IEnumerable<int> baseGenerateActionsDropAuthorization(SyncContext context, IModelObject obj)
        {
            return base.GenerateActionsDropAuthorization(context, obj);
        }
        /// <summary>
        /// Same divisor gate as GenerateActionsDropAuthorization: More9 targets only, NoActions
        /// otherwise.
        /// </summary>
        public override IEnumerable<int> GenerateActionsCreateAuthorization(SyncContext context, IModelObject obj)
        {
            if (Divisors.Conditions.All.More9.IsTrue(context.TargetDivisor))
                return baseGenerateActionsCreateAuthorization(context, obj);
            return NoActions();
        }
        /// <summary>
        /// Forwards to the base create-authorization generation.
        /// </summary>
        private IEnumerable<int> baseGenerateActionsCreateAuthorization(SyncContext context, IModelObject obj)
        {
            return base.GenerateActionsCreateAuthorization(context, obj);
        }

    }
    #endregion
}
