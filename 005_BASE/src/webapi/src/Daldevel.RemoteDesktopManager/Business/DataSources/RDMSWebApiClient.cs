/*
 * Carries each call of a remote-server client interface to an RDMSWebClient over HTTP, and turns
 * failures into retries, default results or offline and cancel exceptions. Authenticated calls
 * read the WebClient property, which logs in through the data source with up to three attempts.
 * They then run inside ExecuteAction, which times the call and re-runs it once through RetryAction
 * after logging off. Anonymous calls use PrepareLogin and the webClient field instead, so they
 * skip login. The cancel flag, the logged-in flag and the client's certificate and profiler
 * settings are shared by all calls, and PrepareLogin must create the client before the field is
 * used.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using Daldevel.Analytics;
using Daldevel.RemoteDesktopManager.Business.AzureAD;
using Daldevel.RemoteDesktopManager.Kernel;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Credentials;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Business.Results;
using Daldevel.RemoteDesktopManager.Business.Twilio.Model;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Server.ApiWrapper;
using Daldevel.Server.ApiWrapper.Models;
using Daldevel.Server.ApiWrapper.Models.Gateway;
using Daldevel.Server.ApiWrapper.Models.Pam.Dto;
using Daldevel.Server.EntryNextAction;
using Daldevel.Server.Models;
using Daldevel.Server.Pam.Dto;
using Daldevel.Utils;
using SecurityManager = Daldevel.RemoteDesktopManager.Managers.SecurityManager;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public sealed class RDMSWebApiClient : IRDMSClient
    {
        /// <summary>
        /// Passed to the RDMSWebClient constructor in PrepareLogin only. Changing it later does not
        /// affect a client that already exists until ResetWebClient drops that client and a new one
        /// is built.
        /// </summary>
        public int Timeout { get; set; } = 5;
        /// <summary>
        /// Appended to DataSource.Server to form the client's base address, so the server value
        /// must not already end with this path.
        /// </summary>
        private const string ApiRoute = "/api/";
        #region Private Members

        /// <summary>
        /// Supplies the server address, login, logoff, server info, offline state and two-factor
        /// state. Nearly every member dereferences it, so it must be assigned before the first
        /// call.
        /// </summary>
        public RDMSConnectionDataSource DataSource { get; set; }
        /// <summary>
        /// The cancel state lives on the web client once one exists, and in the local field before
        /// that. While it reads true, ExecuteAction and GetData return default results without
        /// contacting the server.
        /// </summary>
        public bool UserCanceled
        {
            get
            {
                return this.webClient == null ? this.userCanceled : this.webClient.UserCanceled;
            }
            set
            {
                // Writes go to the same place reads come from. A flag set before the client
                // existed therefore stays on the local field, and PrepareLogin clears the property
                // after creating a client anyway.
                if (this.webClient != null)
                {
                    this.webClient.UserCanceled = value;
                }
                else
                {
                    this.userCanceled = value;
                }
            }
        }

        /// <summary>
        /// Read whenever certificate authentication is applied. Set it before
        /// ClientCertificateAuthentication, because that setter applies the mode at once with
        /// whatever thumbprint is current. PrepareLogin and ConfigureWebClient re-apply both values
        /// later.
        /// </summary>
        public string ClientCertificateThumbprint { get; set; }

        public ClientCertificateAuthentication ClientCertificateAuthentication
        {
            get { return this.clientCertificateAuthentication; }
            set
            {
                this.clientCertificateAuthentication = value;
                // Has an effect only when a client already exists. Otherwise PrepareLogin or
                // ConfigureWebClient applies the same mode and thumbprint once the client is
                // created.
                this.InitialiseClientAuthentication(this.clientCertificateAuthentication, this.ClientCertificateThumbprint);
            }
        }
        private ClientCertificateAuthentication clientCertificateAuthentication;
        /// <summary>
        /// Set by Login for successful and expired-password results, and cleared by LogOff or a
        /// failed login. ExecuteAction retries an UnauthorizedAccess answer only while this is
        /// true. On a "Not Found" answer it throws a cancel instead of retrying when this is false.
        /// </summary>
        private bool isLogged;
        #endregion

        #region Private Proprerties

        private bool userCanceled;
        /// <summary>
        /// Created by PrepareLogin and cleared by ResetWebClient. Anonymous requests read this
        /// field directly, while authenticated requests go through the WebClient property so that a
        /// login runs first.
        /// </summary>
        private RDMSWebClient webClient;
        /// <summary>
        /// Every read logs in through the data source and then returns the field, so each
        /// authenticated request starts with DataSource.Login. The getter returns null after a
        /// cancel or repeated login failures. Callers either guard that with ?. or let the
        /// resulting NullReferenceException reach ExecuteAction and RetryAction.
        /// </summary>
        private RDMSWebClient WebClient
        {
            get
            {
                try
                {
                    // Test login mode makes a single attempt with no retry and no error mapping.
                    // The flag passed to Login is false when the server requires two-factor
                    // authentication and true otherwise.
                    if (this.DataSource.TestLoginMode)
                    {
                        if (DataSource.IsTwoFactorServerRequired)
                            this.DataSource.Login(false);
                        else
                        this.DataSource.Login(true);

                        return this.webClient; // No error handling for now, if user cancel, we do not want to retry
                    }

                    // Gives up to three attempts, with i = 2, 1, 0. Only the first attempt passes
                    // true to Login; the later two pass false.
                    for (int i = 2; i >= 0; i--)
                    {
                        try
                        {
                            DataSource.Login(i == 2);

                            if (this.UserCanceled)
                            {
                                return null;
                            }

                            return this.webClient;
                        }
                        catch (Exception ex)
                        {
                            // Going offline is not treated as a cancel. The flag is cleared and
                            // the connection manager is marked ready before the exception reaches
                            // the caller.
                            if (ErrorManager.IsException<TryGoOfflineException>(ex))
                            {
                                this.UserCanceled = false;
                                ConnectionManager.IsReady = true;
                                throw;
                            }
                            else if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                            {
                                // Setting the shared flag makes later ExecuteAction calls return
                                // default results at once instead of trying the server again.
                                this.UserCanceled = true;
                                ConnectionManager.IsReady = false;
                                throw;
                            }

                            // Any other failure marks the connection manager not ready before the
                            // code decides whether to retry.
                            ConnectionManager.IsReady = false;

                            if (this.UserCanceled)
                            {
                                return null;
                            }

                            // if exception is one of them, then we can go in offline mode.
                            if (ex is RDMSLoginException || ex is ActionFailedRetryException)
                            {
                                // On the last attempt a login-type failure ends quietly: the
                                // cancel flag is set and null is returned instead of an exception.
                                // Example: three RDMSLoginException failures in a row return null
                                // with UserCanceled true.
                                if (i == 0)
                                {
                                    this.UserCanceled = true;
                                    return null;
                                }
                                else
                                    continue;
                            }

                            // Exceptions of any other type are rethrown on the attempt where they
                            // occur, with no further retries.
                            throw;
                        }
                    }

                    return null;
                }
                finally
                {
                    // Runs on every exit path, including exceptions and null returns. This
                    // refreshes the profiler and certificate settings whenever a client exists
                    // after a login attempt.
                    this.ConfigureWebClient();
                }
            }
        }
        #endregion

        #region Method

        /// <summary>
        /// Performs the first login as an anonymous request, so it does not go through the
        /// WebClient property, and records whether the session now counts as logged in.
        /// </summary>
        public RDMSLoginInfo Login(string userName, LoginParameters parameters)
        {
            WebServerInfo serverInfo = this.DataSource.ServerInfo;

            // A failed server-info probe that captured an exception is rethrown unchanged, and the
            // login request is never sent.
            if (serverInfo.Failed && serverInfo.Exception != null)
            {
                throw serverInfo.Exception;
            }

            // The local machine name and the Windows user name travel with every login request.
            parameters.LocalMachineName = System.Environment.MachineName;
            parameters.LocalUserName = SecurityManager.CurrentWindowsUserName;

            // The anonymous path avoids re-entering DataSource.Login and lets PrepareLogin create
            // the client when needed. Exceptions from the request are not caught here.
            InfoDataEntity<LoginEntity> result = this.ExecuteAnonymousAction(() =>
            {
                return this.webClient.LoginWithPartial(userName, parameters);
            });

            // result.Data is null in case of RDMS server with no Partial Connection Cache
            if (result.Data == null)
            {
                isLogged = false;
                return new RDMSLoginInfo { Result = ServerLoginResult.Failed };
            }

            RDMSLoginInfo info = RDMSWebApiClient.ToRDMSLogin(result.Data);
            // Expired-password results count as logged in. As a result, a later UnauthorizedAccess
            // answer to an authenticated call triggers a retry rather than being returned as is.
            this.isLogged = info.Result == ServerLoginResult.Successful || info.Result == ServerLoginResult.MasterPasswordExpired || info.Result == ServerLoginResult.PasswordExpired;

            ProcessProfilerLogs(info);

            return info;
        }

        /// <summary>
        /// Copies server-side profiler lines into the local profiler with a "Remote: " prefix. This
        /// happens only when remote profiling is enabled. Null login info or an empty list does
        /// nothing.
        /// </summary>
        private static void ProcessProfilerLogs(RDMSLoginInfo loginInfo)
        {
            if (loginInfo == null)
            {
                return;
            }

            if (!ProfileManager.IsRemoteEnabled)
            {
                return;
            }

            if (!ArrayUtils.IsNullOrEmpty(loginInfo.ProfilerLogs))
            {
                loginInfo.ProfilerLogs.ForEach(l => { ProfileManager.LogDebug($"Remote: {l}", ProfilerLevel.Other); });
            }
        }

        /// <summary>
        /// The flag is cleared first, so later unauthorized answers are not retried even when no
        /// client exists. The Azure sign-out runs before the server logout. A failure in either is
        /// logged at debug level and swallowed, and a failure in the Azure call skips the server
        /// logout.
        /// </summary>
        public void LogOff()
        {
            this.isLogged = false;

            if (this.webClient == null)
            {
                return;
            }

            try
            {
                AzureAuthManager.LogOut();
                this.webClient.LogOut();
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false, true);
            }
        }

        /// <summary>
        /// Drops the client so the next PrepareLogin builds a new one with the current server
        /// address and timeout. Because the field is now null, clearing UserCanceled writes the
        /// local flag.
        /// </summary>
        public void ResetWebClient()
        {
            this.webClient = null;
            UserCanceled = false;
        }

        /// <summary>
        /// Forces a login through the WebClient property and reports whether a client came back.
        /// The canGetWebClient flag makes a call that arrives while another is still resolving
        /// return false at once. The flag is restored in finally, even when login throws.
        /// </summary>
        public bool TouchProxy()
        {
            if (this.canGetWebClient)
            {
                this.canGetWebClient = false;

                try
                {
                    return this.WebClient != null;
                }
                finally
                {
                    this.canGetWebClient = true;
                }
            }

            return false;
        }
        #endregion

        public ConnectionLastUsageEntity[] GetConnectionLastUsageLog()
        {
            // Bypasses ExecuteAction, so there is no timing, retry or error mapping. A null client
            // gives a null array, and exceptions from the request reach the caller.
            return this.WebClient?.GetConnectionLastUsageLog().Data;
        }

        /// <summary>
        /// Returns an empty string when the Azure service is not usable, the authentication result
        /// on success, and null when authentication throws. In every case, the finally block copies
        /// the access token from the service's last result to the client as the bearer token. If
        /// there is no token, it clears the bearer token and logs an error.
        /// </summary>
        public string LoginAzure(string username)
        {
            if (!AzureAuthService.Valid)
            {
                return string.Empty;
            }

            string authResult;
            try
            {
                authResult = AzureAuthService.Authenticate(username);
                return authResult;
            }
            catch (Exception ex)
            {
                // Only a user cancel is logged here, and only a cancel sets the cancel flag. Other
                // authentication errors are swallowed and yield null.
                if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                {
                    BusinessManager.LogService.LogError(ex);
                    this.UserCanceled = true;
                }
                return null;
            }
            finally
            {
                if (AzureAuthService.AuthResult != null && !String.IsNullOrEmpty(AzureAuthService.AuthResult.AccessToken))
                {
                    this.webClient.BearerToken = AzureAuthService.AuthResult.AccessToken;
                }
                else
                {
                    BusinessManager.LogService.LogError("Failed Office365 login",
                        $"Did not received valid result from Office365 authentication for user: {username}");
                    this.webClient.BearerToken = null;
                }
            }
        }

        #region Adapters
        /// <summary>
        /// Maps the server's login response to local login info, and returns null for a null
        /// source. The session key, user, server info and database version go to the constructor,
        /// and the remaining fields are copied one to one.
        /// </summary>
        public static RDMSLoginInfo ToRDMSLogin(LoginEntity source)
        {
            if (source == null)
            {
                return null;
            }

            return new RDMSLoginInfo(source.SessionKey, source.UserEntity, source.ServerInfo, source.DatabaseVersion)
            {
                DebugInfo = source.DebugInfo,
                Result = source.Result,
                ProfilerLogs = source.ProfilerLogs,
                NeedToChangePasswordID = source.NeedToChangePasswordID,
                TwoFactorEntity = source.TwoFactorEntity,
                ErrorMessage = source.Message,
                UserLicenseType = source.UserLicenceType
            };
        }
        #endregion

        #region IRDMSClient Members
        /// <summary>
        /// Wrappers built on ExecuteActionResult never return null. When the call yields nothing,
        /// ExecuteActionResult substitutes an InternalError result. Exceptions raised by
        /// ExecuteAction, such as offline or cancel exceptions, still reach the caller.
        /// </summary>
        public BaseResultEntity AddLogEntry(ConnectionLogEntity logEntry)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.AddLogEntry(logEntry);
            });
        }

        public BaseResultEntity AddUser(UserEntity user, string password)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.AddUser(user, password);
            });
        }

        public void BackupNow()
        {
            // The server call returns nothing, so the lambda returns null. ExecuteAction treats
            // that as a normal empty answer, and only its exception handling and retry matter
            // here.
            this.ExecuteAction<InfoDataEntity<bool>>(() =>
            {
                this.WebClient.BackupNow();
                return null;
            });
        }

        public BaseResultEntity ChangePassword(Guid changePasswordID, string newPassword)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.ChangePassword(changePasswordID, newPassword);
            });
        }

        public BaseResultEntity ChangePassword(string oldPassword, string newPassword)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.ChangePassword(oldPassword, newPassword);
            });
        }

        public GatewayHealth CheckGatewayHealth(Guid gatewayId)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.CheckGatewayHealth(gatewayId);
            });
        }

        public BaseResultEntity CheckIn(Guid connectionID)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.CheckIn(connectionID);
            });
        }

        /// <summary>
        /// Needs the current user's ID and returns false without calling the server when there is
        /// none. The call bypasses ExecuteAction, so exceptions propagate. A null client also
        /// yields false, because null never equals Success.
        /// </summary>
        public bool CheckInPamCredential(Guid pamCredentialID)
        {
            if (!SecurityManager.UserInfoID.HasValue)
            {
                return false;
            }
            return this.WebClient?.PamCheckin(SecurityManager.UserInfoID.Value, pamCredentialID) == SaveResult.Success;
        }

        public BaseResultEntity CheckOut(Guid connectionID, string comment, DateTime? expirationDate)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.CheckOut(connectionID, comment, expirationDate);
            });
        }

        public PamCheckout CheckoutPamCredential(PamCheckout checkout)
        {
            // Uses Error log mode. A missing answer, whether caused by a cancelled session or by
            // the server, yields null.
            InfoDataEntity<PamCheckout> checkoutProcess = this.ExecuteAction(() =>
            {
                return this.WebClient.CheckoutPamCredential(checkout);
            }, ExecuteActionLogMode.Error);

            if (checkoutProcess == null)
            {
                return null;
            }

            return checkoutProcess.Data;
        }

        public ConnectionHandbookPage CreateConnectionHandbookPage(ConnectionHandbookPage connectionHandbookPage)
        {
            return this.ExecuteActionData(() =>
            {
                return WebClient.CreateConnectionHandbookPage(connectionHandbookPage);
            });
        }

        /// <summary>
        /// Returns the created data only when the server reports Success. Any other result, or no
        /// answer at all, gives null.
        /// </summary>
        public string CreatePasswordTemplate(PasswordConfiguration passwordConfiguration)
        {
            var result = this.ExecuteAction(() =>
            {
                return this.WebClient.CreatePasswordConfiguration(passwordConfiguration);
            }, ExecuteActionLogMode.Error);

            if (result == null || result.Result != SaveResult.Success)
            {
                return null;
            }

            return result.Data;
        }

        public BaseResultEntity DeleteAttachment(AttachmentItem attachment)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.DeleteAttachment(attachment);
            });
        }

        /// <summary>
        /// True only when an answer came back with Success. A cancelled session or a missing answer
        /// gives false, and the connection ID is sent as a string.
        /// </summary>
        public bool DeleteConnection(Connection connection)
        {
            DeleteInfoEntity result = this.ExecuteAction(() =>
            {
                return this.WebClient.DeleteConnection(connection.ID.ToString());
            }, ExecuteActionLogMode.Error);

            return result != null && result.Result == SaveResult.Success;
        }

        public bool DeleteConnectionHandbookHistory(string historyID)
        {
            DeleteInfoEntity result = this.ExecuteAction(() =>
            {
                return this.WebClient.DeleteConnectionHandbookHistory(historyID);
            }, ExecuteActionLogMode.Error);

            return result != null && result.Result == SaveResult.Success;
        }

        public bool DeleteConnectionHandbookPage(Guid pageID)
        {
            DeleteInfoEntity result = this.ExecuteAction(() =>
            {
                return this.WebClient.DeleteConnectionHandbookPage(pageID);
            }, ExecuteActionLogMode.Error);

            return result != null && result.Result == SaveResult.Success;
        }

        /// <summary>
        /// Returns false both when the server reports false and when no answer came back, because
        /// ExecuteActionData falls back to default(bool).
        /// </summary>
        public bool DeleteConnectionLogs(DeleteConnectionLogFilter filter)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.DeleteConnectionLogs(filter);
            });
        }

        public bool DeleteDataSourceSettingHistory(int historyId)
        {
            DeleteInfoEntity result = this.ExecuteAction(() =>
            {
                return this.WebClient.DeleteDataSourceSettingHistory(historyId);
            }, ExecuteActionLogMode.Error);

            return result != null && result.Result == SaveResult.Success;
        }

        public BaseResultEntity DeleteGroupInfo(Guid securityGroupId)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.DeleteGroupInfo(securityGroupId);
            });
        }

        public BaseResultEntity DeleteGroupInfoHistory(int historyID)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.DeleteGroupInfoHistory(historyID);
            });
        }

        /// <summary>
        /// The answer is discarded, so callers learn of a failure only through the exceptions
        /// ExecuteAction throws.
        /// </summary>
        public void DeleteHistory(Guid? connectionID, int? historyID, DateTime? date)
        {
            this.ExecuteAction(() =>
            {
                return this.WebClient.DeleteHistory(connectionID, historyID, date);
            }, ExecuteActionLogMode.Error);
        }

        public BaseResultEntity DeletePasswordConfiguration(PasswordConfiguration configuration)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.DeletePasswordConfiguration(configuration);
            });
        }

        public BaseResultEntity DeleteRepository(Guid repositoryId, Guid? newRepositoryID)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.DeleteRepository(repositoryId, newRepositoryID);
            });
        }

        public BaseResultEntity DeleteRoleInfo(Guid id)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.DeleteRoleInfo(id);
            });
        }

        public BaseResultEntity DeleteUserInfo(Guid id)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.DeleteUserInfo(id);
            });
        }

        public BaseResultEntity DeleteUserInfoHistory(int historyID)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.DeleteUserInfoHistory(historyID);
            });
        }

        public byte[] DownloadAttachmentDocument(Guid attachmentID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.DownloadAttachmentDocument(attachmentID);
            });
        }

        /// <summary>
        /// Every failure case returns (null, empty string), so callers can test the byte array
        /// alone.
        /// </summary>
        public (byte[], string) DownloadRecording(Guid recordingId)
        {
            var result = this.ExecuteAction(() =>
            {
                return this.WebClient.DownloadRecording(recordingId);
            }, ExecuteActionLogMode.Error);

            if (result == null || result.Result != SaveResult.Success || result.Data == null)
            {
                return (null, string.Empty);
            }

            return (result.Data.FileBytes, result.Data.Extension);
        }

        /// <summary>
        /// Same success test as DeleteConnection: a non-null answer with Success.
        /// </summary>
        public bool EntriesDeleteHistory(Guid? connectionID, int? historyID, DateTime? date)
        {
            var result = this.ExecuteAction(() =>
            {
                return this.WebClient.EntriesDeleteHistory(connectionID, historyID, date);
            }, ExecuteActionLogMode.Error);

            return result != null && result.Result == SaveResult.Success;
        }

        public RemoteCommandBatchResult ExecuteBatchRemoteCommands(RemoteCommandBatchInput input)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.ExecuteBatchRemoteCommands(input);
            });
        }

        public RemoteCommandResult ExecuteRemoteCommand(string commandName, RemoteCommandInput input)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.ExecuteRemoteCommand(commandName, input);
            });
        }

        public string[] GenerateAlternateBackupCodes()
        {
            var answer = this.ExecuteAction(() =>
            {
                return this.WebClient.GenerateAlternateBackupCodes();
            }, ExecuteActionLogMode.Error);

            if (answer == null || answer.Result != SaveResult.Success)
            {
                return null;
            }

            return answer.Data;
        }

        /// <summary>
        /// PrepareLogin runs here and again inside ExecuteAnonymousAction. The outer
        /// ExecuteActionData adds timing, logging and one retry around the anonymous request. A
        /// retry re-runs PrepareLogin through the lambda, but the request itself still skips login.
        /// </summary>
        public bool GenerateAndSendAlternateEmailValidationCode()
        {
            PrepareLogin();
            return this.ExecuteActionData(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return webClient.GenerateSendAlternateEmailValidationCode();
                });
            });
        }

        public TokenContainer GenerateGatewayToken(Guid connectionId)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GenerateGatewayToken(connectionId);
            });
        }

        /// <summary>
        /// Anonymous request: it reads the field rather than the WebClient property, so it works
        /// before a login has taken place.
        /// </summary>
        public AccountInfoEntity GetAccountInfo()
        {
            return this.ExecuteActionData(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.GetAccountInfo();
                });
            });
        }

        /// <summary>
        /// A missing answer yields null, while an answer with null Data passes its null through.
        /// </summary>
        public PamCheckout[] GetActivePendingPamCheckouts()
        {
            InfoDataEntity<PamCheckout[]> result = this.ExecuteAction(() =>
            {
                return this.WebClient.GetActivePendingPamCheckouts();
            }, ExecuteActionLogMode.Error);

            if (result == null)
            {
                return null;
            }

            return result.Data;
        }

        /// <summary>
        /// ExecuteActionMultipleData already turns a missing answer into an empty array. The ??
        /// also covers an answer whose Data is null, so callers always receive an array.
        /// </summary>
        public ConnectionLogEntity[] GetAdministrationLogs(LogAdministrationFilter logFilter)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetAdministrationLogs(logFilter);
            }) ?? new ConnectionLogEntity[] { };
        }

        public ConnectionStateInformation[] GetAllConnectionStates()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetAllConnectionStates();
            });
        }

        public AttachmentItem[] GetAttachments(string connectionID)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetAttachments(connectionID);
            });
        }

        /// <summary>
        /// Anonymous and outside ExecuteAction, so there is no cancel check or retry, and
        /// exceptions propagate. Any result other than Success yields null.
        /// </summary>
        public AuthAnvilSettingsEntity GetAuthAnvilSettings()
        {
            var result = this.ExecuteAnonymousAction(() =>
            {
                return this.webClient.GetAuthAnvilSettings();
            });

            if (result != null && result.Result == SaveResult.Success)
            {
                return result.Data;
            }

            return null;
        }

        public BackupJobEntity GetBackupJob()
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetBackupJob();
            });
        }

        /// <summary>
        /// A missing answer and an answer with null Data both yield null.
        /// </summary>
        public TwoFactorEntity GetBaseUserTwoFactorEntity(Guid userInfoId, TwoFactorAuthenticationType twoFactorAuthenticationType)
        {
            InfoDataEntity<TwoFactorEntity> result = this.ExecuteAction(() =>
            {
                return this.WebClient.GetBaseUserTwoFactorEntity(userInfoId, twoFactorAuthenticationType);
            }, ExecuteActionLogMode.Error);

            if (result?.Data != null)
            {
                return result.Data;
            }

            return null;
        }

        public ConnectionStateInformationDetail GetCheckOut(Guid connectionID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetCheckOut(connectionID);
            });
        }

        /// <summary>
        /// The ?. lets a failed login produce a null answer, which ExecuteActionData logs and turns
        /// into null, instead of raising a NullReferenceException.
        /// </summary>
        public CacheValues GetConnectionCacheIDAndVersion(Guid dataSourceID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient?.GetConnectionCacheIDAndVersion(dataSourceID.ToString());
            });
        }

        public ConnectionHandbookPage GetConnectionHandbookPage(Guid connectionID, Guid pageID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetConnectionHandbookPage(connectionID, pageID);
            });
        }

        public ConnectionHandbookPage[] GetConnectionHandbookPages(Guid connectionID)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetConnectionHandbookPages(connectionID);
            });
        }

        public ConnectionHandbookPageHistory[] GetConnectionHandbookPagesHistory(Guid connectionID)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetConnectionHandbookPagesHistory(connectionID);
            });
        }

        public string GetConnectionLogsBackup(DeleteConnectionLogFilter filter)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetConnectionLogsBackup(filter);
            });
        }

        public string GetConnectionOverridesHash()
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetConnectionOverridesHash();
            });
        }

        public ConnectionInfoEntity[] GetConnectionsWithMultiVaultFilter(Guid[] repositoryIDs, MultiVaultSearchItemParameters searchParameters)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetConnectionsWithMultiVaultFilter(repositoryIDs, searchParameters);
            });
        }

        public ConnectionType[] GetConnectionTypes(Guid[] repositoryIDs)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetConnectionTypes(repositoryIDs);
            });
        }

        /// <summary>
        /// The server returns serialized bytes, which SerializationManager turns back into
        /// CredentialEntryDetails. A missing answer returns null before deserialization is
        /// attempted.
        /// </summary>
        public CredentialEntryDetails GetCredentialEntryDetails(Guid connectionId)
        {
            var details = this.ExecuteActionData(() =>
            {
                return this.WebClient.GetCredentialEntryDetails(connectionId);
            });

            if (details == null)
            {
                return null;
            }
            return (CredentialEntryDetails)SerializationManager.LoadObjectFromBytes(details, typeof(CredentialEntryDetails));
        }

        public EntrySummary GetCredentialsTree(Guid repositoryId)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetCredentialTree(repositoryId);
            });
        }

        /// <summary>
        /// Builds new login parameters that carry the password and the local machine and Windows
        /// user names, then fetches the user through an authenticated call.
        /// </summary>
        public UserEntity GetCurrentUser(string password)
        {
            LoginParameters parameters = new LoginParameters();
            parameters.Password = password;
            parameters.LocalMachineName = System.Environment.MachineName;
            parameters.LocalUserName = SecurityManager.CurrentWindowsUserName;

            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetCurrentUser(parameters);
            });
        }

        /// <summary>
        /// Reads the webClient field without PrepareLogin, so a client must already exist. The ?.
        /// turns a missing answer into null.
        /// </summary>
        public CustomUserPasswordPolicy GetCustomUserPasswordPolicy()
        {
            return this.ExecuteAction(() =>
            {
                return this.webClient.GetCustomUserPasswordPolicy();
            }, ExecuteActionLogMode.Error)?.Data;
        }

        /// <summary>
        /// Timed with a stopwatch whose Count is set to the number of connections returned, or zero
        /// when that list is null.
        /// </summary>
        public DataSourceSettingsEntity GetData(string proxyConnectionCacheID, byte[] version, string repositoryID)
        {
            using (var stopwatch = DebugStopwatchManager.Create("GetData", true, ProfilerLevel.Verbose))
            {
                DataOptionsEntity options = new DataOptionsEntity()
                {
                    ConnectionCacheID = proxyConnectionCacheID,
                    Version = version,
                    RepositoryID = repositoryID
                };

                // Checked before ExecuteAction, so nothing is sent and no login is attempted once
                // the user has cancelled.
                if (this.UserCanceled)
                {
                    return null;
                }

                InfoDataEntity<DataSourceSettingsEntity> result = this.ExecuteAction(() =>
                {
                    // Reads the property once into a local. That keeps login to one run per
                    // attempt and turns a null client into a null answer rather than an exception.
                    var webClient = this.WebClient;
                    if (webClient == null)
                    {
                        return null;
                    }

                    return webClient.GetData(options);
                }, ExecuteActionLogMode.Error);

                if (result == null)
                {
                    return null;
                }

                // Any result other than Success is treated the same as no answer.
                if (result.Result != SaveResult.Success)
                {
                    return null;
                }

                stopwatch.Count = result.Data.Connections?.Length ?? 0;
                return result.Data;
            }
        }

        public BackupLogEntity[] GetDatabaseBackupLogs(string backupLogId)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetDatabaseBackupLogs(backupLogId);
            });
        }

        public DataSourceInfoEntity GetDataSourceInfo()
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetDataSourceInfo();
            });
        }

        public DataSourcePermissionModel GetDataSourcePermissions()
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetDataSourcePermissions();
            });
        }

        public DataSourceSettingHistoryEntity[] GetDataSourceSettingHistories()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetDataSourceSettingHistories();
            });
        }

        public string GetDataSourceSettingHistoryData(int historyData)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetDataSourceSettingHistoryData(historyData);
            });
        }

        public GatewaySummary[] GetDaldevelGateways()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetDaldevelGateways(false);
            });
        }

        /// <summary>
        /// First tries the request variant that carries the user name in the body. If that throws
        /// for any reason, the other variant is tried. Exceptions from the second attempt
        /// propagate.
        /// </summary>
        public DuoDevice[] GetDuoDevices(string username)
        {
            try
            {
                return this.ExecuteActionMultipleData(() =>
                {
                    return this.ExecuteAnonymousAction(() =>
                    {
                        return this.webClient.GetDuoDevicesFromBody(username);
                    });
                });
            }
            catch
            {
                return this.ExecuteActionMultipleData(() =>
                {
                    return this.ExecuteAnonymousAction(() =>
                    {
                        return webClient.GetDuoDevices(username);
                    });

                });
            }
        }

        public DataSourceSettings GetEditDataSourceSettings()
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetDataSourceSettings(true);
            });
        }

        public string GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateAttachmentType)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetEmbeddedAttachment(connectionID, AttachmentManager.ToPrivateAttachmentTypeString(privateAttachmentType));
            });
        }

        public bool GetForcePublicIPValidation()
        {
            return this.ExecuteActionData(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.GetForcePublicIPValidation();
                });
            });
        }

        public GroupInfoHistoryEntity[] GetGroupInfoHistories(Guid groupInfoID)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetGroupInfoHistories(groupInfoID);
            });
        }

        public string GetGroupInfoHistoryData(int historyID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetGroupInfoHistoryData(historyID);
            });
        }
        
        public GroupInfoEntity[] GetGroupInfos()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetGroupInfos();
            });
        }

        public GroupInfoEntity[] GetGroupInfosByUserInfoId(Guid userInfoId)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetGroupInfos(userInfoId);
            });
        }

        public string[] GetGroupNames()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetGroupNames();
            });
        }

        public ConnectionHandbookPage[] GetHandbookPagesWithDataFilter(string filter)
        {
            // Uses the search endpoint when the server info reports support for it, and the
            // data-filter endpoint otherwise. Both paths return an empty array when no answer came
            // back.
            if (DataSource.ServerInfo.SupportsSearchHandbookPagesAPI)
            {
                return ExecuteActionMultipleData(() => WebClient.SearchHandbookPages(filter));
            }

            return ExecuteActionMultipleData(() => WebClient.GetHandbookPagesWithDataFilter(filter));
        }

        public ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetHistory(connectionID);
            });
        }

        public string GetHistoryData(Guid connectionID, int historyID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetHistoryData(connectionID, historyID);
            });
        }

        public ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetHistoryDeleted();
            });
        }

        public ConnectionStateInformationDetail GetLockEdit(Guid connectionID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetLockEdit(connectionID);
            });
        }

        public ConnectionLogEntity[] GetLogEntries(LogFilterEntity logFilter)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetLogEntries(logFilter);
            }) ?? new ConnectionLogEntity[] { };
        }

        public string[] GetLoggedUserNames()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetLoggedUserNames();
            });
        }

        public LoginAttemptEntity[] GetLoginAttempt(LoginAttemptFilterEntity filter)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetLoginAttempt(filter);
            });
        }

        public LogMessageEntity[] GetLogMessages(LogServerFilter filter)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetLogMessages(filter);
            });
        }

        public string[] GetLogProfilers()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetLogProfilers();
            });
        }

        public string[] GetMachineNames()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetMachineNames();
            });
        }
        /// <summary>
        /// The data source ID is sent as a string, as it is in GetConnectionCacheIDAndVersion.
        /// </summary>
        public byte[] GetMaxSessionVersion(Guid dataSourceID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetMaxSessionVersion(dataSourceID.ToString());
            });
        }

        public ConnectionLogEntity[] GetOpenedConnectionInfo(Guid connectionID)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                // Uses the same ?. guard as GetConnectionCacheIDAndVersion, so a failed login
                // yields an empty array rather than an exception.
                return this.WebClient?.GetOpenedConnectionInfo(connectionID);
            });
        }

        public ConnectionLogEntity[] GetOpenedConnections()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetOpenedConnections();
            });
        }
        public ConnectionLogEntity[] GetOpenedConnectionsAllVaults()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetOpenedConnectionsAllVaults();
            });
        }

        public BrokeringTreeItem GetPamBrokeringTree()
        {
            var result = this.ExecuteAction(() =>
            {
                return this.WebClient.GetPamBrokeringTree();
            }, ExecuteActionLogMode.Error);

            if (result == null)
            {
                return null;
            }

            return result.Data;
        }

        /// <summary>
        /// The credential ID string is converted with ToGuid before the request is sent. The result
        /// is null when no answer came back.
        /// </summary>
        public PamCredentialForBrokering GetPamCredentialsForBrokeringById(string credentialPAMID)
        {
            var result = this.ExecuteAction(() =>
            {
                return this.WebClient.GetPamCredentialsForBrokeringById(credentialPAMID.ToGuid());
            }, ExecuteActionLogMode.Error);

            if (result == null)
            {
                return null;
            }

            return result.Data;
        }

        public EntryNextAction GetPamNextAction(Guid connectionID)
        {
            var result = this.ExecuteAction(() =>
            {
                return this.WebClient.GetPamNextAction(connectionID);
            }, ExecuteActionLogMode.Error);

            if (result == null)
            {
                return null;
            }

            return result.Data;
        }

        /// <summary>
        /// The password arrives as the answer's SecureString data. A missing answer yields null.
        /// </summary>
        public SecureString GetPamPassword(string credentialPAMID)
        {
            var result = this.ExecuteAction(() =>
            {
                return this.WebClient.GetPamPassword(credentialPAMID.ToGuid());
            }, ExecuteActionLogMode.Error);

            if (result == null)
            {
                return null;
            }

            return result.Data;
        }

        /// <summary>
        /// Unlike most data wrappers, a missing answer yields an empty string rather than null. A
        /// present answer's Data is returned unchanged.
        /// </summary>
        public string GetPersonalConnectionCacheID()
        {
            var result = this.ExecuteAction(() =>
            {
                return this.WebClient.GetPersonnalConnectionCacheID();
            }, ExecuteActionLogMode.Error);

            if (result == null)
            {
                return String.Empty;
            }

            return result.Data;
        }
        public string GetPersonalConnections()
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetPersonnalConnections();
            });
        }

        public AttachmentItem[] GetPrivateAttachments(string connectionID, PrivateAttachmentType privateAttachmentType)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetPrivateAttachments(connectionID, AttachmentManager.ToPrivateAttachmentTypeString(privateAttachmentType));
            });
        }
        /// <summary>
        /// Uses the ?. guard, so a failed login gives a missing answer and therefore an empty
        /// array.
        /// </summary>
        public RepositoryEntity[] GetRepositories()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient?.GetRepositories();
            });
        }

        public RepositoryEntity GetRepository(Guid repositoryID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetRepository(repositoryID);
            });
        }

        /// <summary>
        /// Anonymous request wrapped for data extraction, so a repository name can be looked up
        /// before login.
        /// </summary>
        public string GetRepositoryName(Guid repositoryID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.GetRepositoryName(repositoryID);
                });
            });
        }

        public RepositoryAssignmentEntity[] GetRepositoryRoles(Guid repositoryId)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetRepositoryRoles(repositoryId);
            });
        }

        public RepositoryAssignmentEntity[] GetRepositoryUsers(Guid repositoryId)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetRepositoryUsers(repositoryId);
            });
        }

        public RoleAssignment[] GetRoleAssignments(Guid roleId)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetRoleAssignments(roleId);
            });
        }

        public RoleEntity[] GetRoles()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetRoles();
            });
        }

        public SecurityGroupAssignment[] GetSecurityGroupAssignments(Guid securityGroupId)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetSecurityGroupAssignments(securityGroupId);
            });
        }

        public ServerDiagnostic GetServerDiagnostic()
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetServerDiagnostic();
            });
        }

        /// <summary>
        /// Anonymous and outside ExecuteAction, so exceptions propagate. Only a Success answer
        /// yields data; any other answer yields null.
        /// </summary>
        public WebServerInfo GetServerInformation()
        {
            var result = this.ExecuteAnonymousAction(() =>
            {
                return this.webClient.GetServerInformation();
            });

            if (result != null && result.Result == SaveResult.Success)
            {
                return result.Data;
            }

            return null;
        }

        /// <summary>
        /// Checks that the reply belongs to this request. A new GUID is sent, and the Base64 reply
        /// must start with those 16 bytes followed by a 64-bit tick count. Example: a 24-byte reply
        /// splits into 16 check bytes and 8 time bytes. A mismatched GUID returns null. Any
        /// exception, including a null reply, invalid Base64 or a reply shorter than 16 bytes, also
        /// returns null.
        /// </summary>
        public DateTime? GetServerTime()
        {
            try
            {
                Guid check = Guid.NewGuid();

                string serverTime = this.ExecuteActionData(() => this.WebClient.GetServerTime(check));

                byte[] buffer = Convert.FromBase64String(serverTime);

                Byte[] checkBytes = new Byte[16];
                Byte[] time = new Byte[buffer.Length - checkBytes.Length];

                System.Buffer.BlockCopy(buffer, 0, checkBytes, 0, checkBytes.Length);
                System.Buffer.BlockCopy(buffer, checkBytes.Length, time, 0, time.Length);

                Guid checkResult = new Guid(checkBytes);

                if (check != checkResult)
                {
                    return null;
                }

                // The ticks are read in the machine's byte order, and the resulting DateTime has
                // an unspecified Kind.
                return new DateTime(BitConverter.ToInt64(time, 0));
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Any exception is swallowed and yields null, including the offline and cancel exceptions
        /// ExecuteAction can throw. A missing answer yields an empty array instead.
        /// </summary>
        public Byte[][] GetServerVersions()
        {
            try
            {
                return this.ExecuteActionMultipleData(() =>
                {
                    return this.WebClient.GetServerVersions();
                });
            }
            catch
            {
                return null;
            }
        }

        public RemoteCommandDefinition[] GetSupportedRemoteCommands()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetRemoteCommandDefinitions();
            });
        }

        public TodoEntity[] GetTodoData(RDMSTodoFilter todoFilter)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetTodoData(todoFilter);
            });
        }

        /// <summary>
        /// Falls back to 10 when the anonymous request does not return Success. Exceptions are not
        /// caught.
        /// </summary>
        public int GetTwoFactorEmailInterval()
        {
            var result = this.ExecuteAnonymousAction(() =>
            {
                return this.webClient.GetTwoFactorEmailInterval();
            });

            if (result != null && result.Result == SaveResult.Success)
            {
                return result.Data;
            }

            return 10;
        }

        /// <summary>
        /// A malformed ID makes Guid.Parse throw inside the lambda. ExecuteAction then logs it,
        /// pauses, and RetryAction logs the data source off and runs the lambda again. When the
        /// second run throws the same error, that error is rethrown, unless the user has cancelled,
        /// in which case null is returned.
        /// </summary>
        public TwoFactorInfo GetTwoFactorInfo(string userSecurityEntityID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetEncrypted2FAInfo(Guid.Parse(userSecurityEntityID));
            });
        }

        /// <summary>
        /// Reads the field directly, as GetCustomUserPasswordPolicy does, so a client must already
        /// exist.
        /// </summary>
        public TwoFactorAuthenticationType[] GetTwoFactorSupportedType()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.webClient.GetTwoFactorSupportedType();
            });
        }
        public UserEntity GetUser(Guid userId)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetUser(userId);
            });
        }

        public Guid[] GetUserGroupInfos(Guid userInfoId)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetUserGroupInfos(userInfoId);
            });
        }
        public UserInfoHistoryEntity[] GetUserInfoHistories(Guid userInfoID)
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetUserInfoHistories(userInfoID);
            });
        }

        public string GetUserInfoHistoryData(int historyID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetUserInfoHistoryData(historyID);
            });
        }

        public string[] GetUserNames()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetUserNames();
            });
        }

        public UserRoamingSettingModel GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.GetUserRoamingSettings(settingType, cacheId);
            });
        }

        public UserEntity[] GetUsers()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetUsers();
            });
        }

        public UserListItem[] GetUsersList()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetUsersList();
            });
        }

        public string[] GetUsersLocked()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetUsersLocked();
            });
        }

        public Guid[] GetUsersWithSubscription()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetUsersWithSubscription();
            });
        }

        public UserInfoTemplate[] GetUserTemplates()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.GetUserTemplates();
            });
        }

        /// <summary>
        /// True when the server returns a definition for the command. A missing answer or null Data
        /// gives false.
        /// </summary>
        public bool IsRemoteCommandSupported(string commandName)
        {
            var result = this.ExecuteAction(() =>
            {
                return this.WebClient.GetRemoteCommandDefinition(commandName);
            }, ExecuteActionLogMode.Error);

            return result?.Data != null;
        }

        public bool IsRepositoryEmpty(Guid repositoryID)
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.IsRepositoryEmpty(repositoryID);
            });
        }

        /// <summary>
        /// SilentError mode logs a failure at debug level. If that logging call returns true, the
        /// usual offline or cancel exception is still thrown.
        /// </summary>
        public void KeepAlive()
        {
            this.ExecuteAction<InfoDataEntity<bool>>(() =>
            {
                this.WebClient.KeepAlive();
                return null;
            }, ExecuteActionLogMode.SilentError);
        }

        public BaseResultEntity LockEdit(Guid connectionID)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.LockEdit(connectionID);
            });
        }

        public BaseResultEntity MarkAsClosed(Guid connectionID)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.MarkAsClosed(connectionID);
            });
        }

        public BaseResultEntity MarkAsClosedRunnings(Guid connectionID)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.MarkAsClosedRunnings(connectionID);
            });
        }

        public BaseResultEntity ReleaseLockEdit(Guid connectionID)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.ReleaseLockEdit(connectionID);
            });
        }

        /// <summary>
        /// Anonymous and outside ExecuteAction. The result is true only for a Success answer, and
        /// exceptions propagate.
        /// </summary>
        public bool ResetPassword(UserEntity user, string newPassword)
        {
            var result = this.ExecuteAnonymousAction(() =>
            {
                return this.webClient.ResetPassword(user, newPassword);
            });

            return result != null && result.Result == SaveResult.Success;
        }

        /// <summary>
        /// Nothing is sent when login yields no client, and the answer is not inspected.
        /// </summary>
        public void ResetServerCache(ServerCacheElement cacheElement)
        {
            WebClient?.InvalidateCacheElement(cacheElement);
        }

        /// <summary>
        /// Anonymous validation wrapped in ExecuteActionData. A missing answer is reported as
        /// false.
        /// </summary>
        public bool SafeNetValidation(string accountName, string passCode)
        {
            return this.ExecuteActionData(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.SafeNetValidation(accountName, passCode);
                });

            });
        }

        /// <summary>
        /// ExecuteActionResult turns a missing answer into InternalError, while the inner anonymous
        /// call skips the login step.
        /// </summary>
        public BaseResultEntity SaveAccount(SaveAccountInfoEntity accountInfo)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.SaveAccount(accountInfo);

                });
            });
        }

        public BaseResultEntity SaveAccount(UserProfileModel accountInfo)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.SaveAccount(accountInfo);
                });
            });
        }

        public BaseResultEntity SaveAttachment(AttachmentItem attachment)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveAttachment(attachment);
            });
        }

        public BaseResultEntity SaveBackupJob(BackupJobEntity backupJob)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveBackupJob(backupJob);
            });
        }

        /// <summary>
        /// Uses ExecuteAction directly rather than ExecuteActionResult. This method and
        /// SaveConnections can therefore return null where the other save methods return an
        /// InternalError result.
        /// </summary>
        public BaseResultEntity SaveConnection(ConnectionInfoEntity connection)
        {
            return this.ExecuteAction(() =>
            {
                return this.WebClient.SaveConnection(connection);
            });
        }

        public BaseResultEntity SaveConnectionOverride(ConnectionOverrideInfoEntity connectionOverride)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveConnectionOverride(connectionOverride);
            });
        }

        public BaseResultEntity SaveConnections(ConnectionInfoEntity[] connectionInfos)
        {
            return this.ExecuteAction(() =>
            {
                return this.WebClient.SaveConnections(connectionInfos);
            });
        }

        public BaseResultEntity SaveDataSourceSettings(DataSourceSettingsEntity dataSourceSettings)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveDataSourceSettings(dataSourceSettings);
            });
        }

        public BaseResultEntity SaveGroupInfo(string originalName, GroupInfoEntity groupInfo)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveGroupInfo(originalName, groupInfo);
            });
        }

        public BaseResultEntity SaveLicenses(DataSourceLicense[] licenses)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveLicenses(licenses);
            });
        }

        public BaseResultEntity SaveLicenseUsers(LicenseAssignmentEntity[] licenseAssigment)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveLicenseUsers(licenseAssigment);
            });
        }
        public BaseResultEntity SavePermissions(DataSourcePermissionModel model)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveDataSourcePermissions(model);
            });
        }
        /// <summary>
        /// The answer is discarded, so only exceptions raised by ExecuteAction report a failure.
        /// </summary>
        public void SavePersonalConnections(string content)
        {
            this.ExecuteAction(() =>
            {
                return this.WebClient.SavePersonnalConnections(content);
            }, ExecuteActionLogMode.Error);
        }

        public BaseResultEntity SaveRepository(RepositoryEntity repository)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveRepository(repository);
            });
        }

        public BaseResultEntity SaveRepositoryRoles(Guid repositoryId, RepositoryAssignmentEntity[] rolesAssigment)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveRepositoryRoles(repositoryId, rolesAssigment);
            });
        }

        public BaseResultEntity SaveRepositoryUsers(Guid repositoryId, RepositoryAssignmentEntity[] usersAssigment)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveRepositoryUsers(repositoryId, usersAssigment);
            });
        }

        public BaseResultEntity SaveRole(RoleEntity role, SaveRoleElement saveElement)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveRole(role, saveElement);
            });
        }

        public BaseResultEntity SaveRoleAssignments(Guid roleId, RoleAssignment[] assignments)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveRoleAssignments(roleId, assignments);
            });
        }

        public BaseResultEntity SaveSecurityGroupsAssignments(Guid securityGroupId, SecurityGroupAssignment[] assigments)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveSecurityGroupAssignments(securityGroupId, assigments);
            });
        }

        public BaseResultEntity SaveTodo(TodoEntity todo)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveTodo(todo);
            });
        }

        /// <summary>
        /// PrepareLogin runs first because the lambda reads the webClient field. On Success, the
        /// cached two-factor info is reset and the data source keeps the saved info as its current
        /// value. ExecuteActionResult never returns null, so the result can be read directly.
        /// </summary>
        public BaseResultEntity SaveTwoFactorInfo(TwoFactorInfo twoFactorInfo)
        {
            this.PrepareLogin();

            var result = this.ExecuteActionResult(() =>
            {
                return this.webClient.SaveTwoFactorInfo(twoFactorInfo);
            });

            if (result.Result == SaveResult.Success)
            {
                ((RDMSSecuritySubDataSource)DataSource.Security).ResetCachedUserTwoFactorInfo();
                DataSource.TwoFactorInfo = twoFactorInfo;
            }

            return result;
        }

        /// <summary>
        /// On Success the cache is always reset. The data source's current two-factor info is
        /// replaced only when the given ID matches the logged-in user's security ID. Guid.Parse
        /// throws on a malformed ID. This overload has no PrepareLogin, so a client must already
        /// exist.
        /// </summary>
        public BaseResultEntity SaveTwoFactorInfo(string userSecurityEntityID, TwoFactorInfo twoFactorInfo)
        {
            var result = this.ExecuteActionResult(() =>
            {
                return this.webClient.SaveTwoFactorInfo(userSecurityEntityID, twoFactorInfo);
            });

            if (result.Result == SaveResult.Success)
            {
                ((RDMSSecuritySubDataSource)DataSource.Security).ResetCachedUserTwoFactorInfo();

                if (this.DataSource.LoginInfo.User.UserSecurity.ID == Guid.Parse(userSecurityEntityID))
                {
                    DataSource.TwoFactorInfo = twoFactorInfo;
                }
            }

            return result;
        }

        public BaseResultEntity SaveUser(UserEntity user, SaveUserElement saveElement)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveUser(user, saveElement);
            });
        }
        public BaseResultEntity SaveUserRoamingSetting(UserRoamingSettingModel roamingSetting)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveUserRoamingSetting(roamingSetting);
            });
        }

        public BaseResultEntity SaveUserSettings(string xml)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.SaveUserSettings(xml);
            });
        }

        /// <summary>
        /// Uses the same anonymous pattern as the alternate-email method: prepare the client, wrap
        /// the call for result handling, and send without logging in.
        /// </summary>
        public BaseResultEntity SendValidationCodeEmail()
        {
            PrepareLogin();

            return this.ExecuteActionResult(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.SendValidationCodeEmail();
                });
            });
        }

        public BaseResultEntity SendValidationCodeEmail(string receipient, string secretKey)
        {
            PrepareLogin();

            return this.ExecuteActionResult(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.SendValidationCodeEmail(receipient, secretKey);
                });
            });
        }

        public BaseResultEntity SendValidationCodeEmail(Guid userID, string receipient, string secretKey)
        {
            PrepareLogin();

            return this.ExecuteActionResult(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.SendValidationCodeEmail(userID, receipient, secretKey);
                });
            });
        }

        /// <summary>
        /// Returns the message data from the server, or null when no answer came back. PrepareLogin
        /// runs before the anonymous request.
        /// </summary>
        public Message SendValidationCodeSms()
        {
            PrepareLogin();

            return this.ExecuteActionData(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.SendValidationCodeSms();
                });
            });
        }

        public Message SendValidationCodeSms(string receipient, string secretKey)
        {
            PrepareLogin();

            return this.ExecuteActionData(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.SendValidationCodeSms(receipient, secretKey);
                });
            });
        }

        public Message SendValidationCodeSms(Guid userID, string receipient, string secretKey)
        {
            PrepareLogin();

            return this.ExecuteActionData(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.SendValidationCodeSms(userID, receipient, secretKey);
                });
            });
        }

        /// <summary>
        /// The answer is discarded. Failures surface only as exceptions from ExecuteAction.
        /// </summary>
        public void SetResetTwoFactor(string userID, bool resetTwoFactor)
        {
            this.ExecuteAction(() =>
            {
                return this.WebClient.SetResetTwoFactor(userID, resetTwoFactor);
            }, ExecuteActionLogMode.Error);
        }

        public ServerUserType[] SupportedServerUserTypes()
        {
            return this.ExecuteActionMultipleData(() =>
            {
                return this.WebClient.SupportedServerUserTypes();
            });
        }

        /// <summary>
        /// Runs an anonymous request inside ExecuteAction, so the call gets timing and retry
        /// without a prior login. The result is true only for Success.
        /// </summary>
        public bool TruncateHistory(DateTime date)
        {
            var result = this.ExecuteAction(() =>
            {
                return this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.TruncateHistory(date);
                });
            }, ExecuteActionLogMode.Error);

            return result != null && result.Result == SaveResult.Success;
        }

        public BaseResultEntity UnlockUsers(string[] users)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.UnlockUsers(users);
            });
        }

        public ConnectionHandbookPage UpdateConnectionHandbookPage(ConnectionHandbookPage connectionHandbookPage)
        {
            return this.ExecuteActionData(() =>
            {
                return WebClient.UpdateConnectionHandbookPage(connectionHandbookPage);
            });
        }

        public BaseResultEntity UpdateConnectionHandbookPageSummaries(ConnectionHandbookPageSummary[] summaries)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.UpdateConnectionHandbookPageSummaries(summaries);
            });
        }

        public BaseResultEntity UpdateLogEntry(ConnectionLogEntity logEntry)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.UpdateLogEntry(logEntry);
            });
        }

        /// <summary>
        /// The closed-log info is converted with ToEntity before it is sent.
        /// </summary>
        public BaseResultEntity UpdateLogEntryEnd(LogConnectionClosedInfo logEntryId, DateTime endDateTime, string closePrompt)
        {
            return this.ExecuteActionResult(() =>
            {
                return WebClient.UpdateLogEntryEnd(logEntryId.ToEntity());
            });
        }

        public BaseResultEntity UpdatePasswordConfiguration(PasswordConfiguration passwordConfiguration)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.UpdatePasswordConfiguration(passwordConfiguration);
            });
        }

        public BaseResultEntity UpdateUserName(UserEntity user)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.UpdateUserName(user);
            });
        }

        public BaseResultEntity UploadAttachmentDocument(Guid attachmentID, byte[] data)
        {
            return this.ExecuteActionResult(() =>
            {
                return this.WebClient.UploadAttachmentDocument(attachmentID, data);
            });
        }

        /// <summary>
        /// Anonymous and outside ExecuteAction. A WebException is shown to the user as an error
        /// message and reported as false, while other exceptions propagate.
        /// </summary>
        public bool Validate2fa(TwoFactorInfo twoFactorInfo)
        {
            try
            {
                var result = this.ExecuteAnonymousAction(() =>
                {
                    return this.webClient.Validate2fa(twoFactorInfo);
                });

                return result != null && result.Result == SaveResult.Success;
            }
            catch (WebException e)
            {
                UIManager.ShowErrorMessage(e.Message);
                return false;
            }
        }

        public bool ValidateToken()
        {
            return this.ExecuteActionData(() =>
            {
                return this.WebClient.ValidateToken();
            });
        }

        /// <summary>
        /// Runs one request with profiling, session recovery and error mapping. A cancelled state,
        /// or a null answer, returns the default value. Unauthorized answers while logged in, "Not
        /// Found" answers while logged in, HTTP 401 responses and unlogged web errors re-run the
        /// request once through RetryAction. Other failures are logged and retried after a 300 ms
        /// pause. Exceptions that escape are cancel, offline or try-offline exceptions, or an error
        /// raised by the retry.
        /// </summary>
        private T ExecuteAction<T>(ExecuteActionDelegate<T> action, ExecuteActionLogMode logMode = ExecuteActionLogMode.Error) where T : BaseResultEntity
        {
            if (this.UserCanceled)
            {
                return default(T);
            }

            string actionName = "WebAPI";

            // The delegate's method name is extracted only when profiling is on. Otherwise the
            // timer label is the plain "WebAPI".
            if (DebugStopwatchManager.IsProfilingEnabled)
            {
                actionName = $"{actionName}.{ReflectionUtils.ExtractDelegateMethodName(action)}";
            }

            using (DebugStopwatchManager.Create(actionName, true, ProfilerLevel.API))
            {
                try
                {
                    T answer = action.Invoke();

                    if (answer == null)
                    {
                        return default(T);
                    }

                    // The data source is marked logged out before the retry, and the retry's
                    // WebClient read logs in again.
                    if (this.isLogged && answer.Result == SaveResult.UnauthorizedAccess)
                    {
                        DataSource.IsLogged = false;
                        var result = this.RetryAction(action, actionName);
                        return result;
                    }

                    // The comparison is an exact string match. Only a logged-in session retries;
                    // otherwise the request is abandoned as a user cancel.
                    if (answer.ErrorMessage == "Not Found")// User no logger exist anymore
                    {
                        if (!this.isLogged)
                        {
                            throw new UserCancelConnectionException();
                        }

                        var result = this.RetryAction(action, actionName);
                        return result;
                    }

                    return answer;
                }
                catch (WebException e)
                {
                    // Only protocol failures carry an HTTP response. Timeouts and connection
                    // failures leave it null and skip the status checks.
                    var response = e.Response as HttpWebResponse;

                    if (response != null)
                    {
                        // Unauthorized so user is not login anymore and we want to retry the request.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            var result = this.RetryAction(action, actionName);
                            return result;
                        }
                    }

                    // This local is distinct from the isLogged field. It holds what the logging
                    // call returned, and when true it turns the web error into an exception
                    // instead of a retry. Log modes other than Error and SilentError log nothing
                    // and leave it false.
                    bool isLogged = false;

                    switch (logMode)
                    {
                        case ExecuteActionLogMode.Error:
                            isLogged = LogManager.LogSilentErrorWithoutErrorHandling(e);
                            break;
                        case ExecuteActionLogMode.SilentError:
                            isLogged = LogManager.LogDebug(e, true, true);
                            break;
                        default:
                            break;
                    }

                    if (isLogged)
                    {
                        // An offline data source gets GoOfflineException with its prompt disabled.
                        // Otherwise a UserCancelConnectionException carries the web error message.
                        if (this.DataSource.IsOffline)
                        {
                            throw new GoOfflineException(e.Message) { DisablePrompt = true };
                        }
                        else
                        {
                            throw new UserCancelConnectionException(e.Message);
                        }
                    }

                    // HTTP 503 becomes TryGoOfflineException, which the WebClient property also
                    // passes through after clearing the cancel flag.
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw new TryGoOfflineException(e.Message);
                    }

                    // Remaining web errors get one retry. Exceptions from that retry leave this
                    // method directly, without the second try block below.
                    return this.RetryAction(action, actionName);
                }
                catch (Exception e)
                {
                    // Cancels are rethrown. Other errors are logged silently unless the user
                    // already cancelled, and control then falls through to the retry below after a
                    // 300 ms pause.
                    if (ErrorManager.IsException<UserCancelConnectionException>(e))
                    {
                        throw;
                    }
                    else
                    {
                        if (!this.UserCanceled)
                        {
                            LogManager.LogSilentError(e);
                        }
                    }

                    Thread.Sleep(300);
                }

                // The failed attempt may itself have set the cancel flag, for example through a
                // login in the WebClient property. In that case no retry is made.
                if (this.UserCanceled)
                {
                    return default(T);
                }

                // Second chance after a non-web exception. A 503 from the retry becomes
                // TryGoOfflineException. Other web errors and cancels are rethrown. Any other
                // exception is rethrown unless the user has cancelled meanwhile, in which case the
                // default value is returned.
                try
                {
                    var result = this.RetryAction(action, actionName);
                    return result;
                }
                catch (WebException e)
                {
                    var response = e.Response as HttpWebResponse;

                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw new TryGoOfflineException(e.Message);
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception e)
                {
                    if (ErrorManager.IsException<UserCancelConnectionException>(e))
                    {
                        throw;
                    }

                    if (this.UserCanceled)
                    {
                        return default(T);
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Unwraps Data. A missing answer is logged as "returned null" and becomes default(T). A
        /// present answer with null Data is returned without logging.
        /// </summary>
        private T ExecuteActionData<T>(ExecuteActionDelegate<InfoDataEntity<T>> action)
        {
            InfoDataEntity<T> result = this.ExecuteAction(action, ExecuteActionLogMode.Error);

            if (result == null)
            {
                this.LogActionReturnedNullError(action);
                return default(T);
            }

            return result.Data;
        }
        /// <summary>
        /// A missing answer becomes an empty array after logging. A present answer's Data is
        /// returned even when it is null.
        /// </summary>
        private T[] ExecuteActionMultipleData<T>(ExecuteActionDelegate<InfoMultipleDataEntity<T>> action)
        {
            InfoMultipleDataEntity<T> result = this.ExecuteAction(action, ExecuteActionLogMode.Error);

            if (result == null)
            {
                this.LogActionReturnedNullError(action);
                return new T[] { };
            }

            return result.Data;
        }

        /// <summary>
        /// Never returns null: a missing answer becomes a new result with InternalError after
        /// logging.
        /// </summary>
        private BaseResultEntity ExecuteActionResult<T>(ExecuteActionDelegate<T> action) where T : BaseResultEntity
        {
            BaseResultEntity result = this.ExecuteAction<T>(action, ExecuteActionLogMode.Error);

            if (result == null)
            {
                this.LogActionReturnedNullError(action);

                result = new BaseResultEntity();
                result.Result = SaveResult.InternalError;
            }

            return result;
        }

        /// <summary>
        /// Makes sure a client exists, then runs the request directly, with no cancel check,
        /// timing, retry or exception handling of its own. When PrepareLogin returns early because
        /// of the local cancel flag, the request still runs against whatever client the field
        /// holds.
        /// </summary>
        private T ExecuteAnonymousAction<T>(ExecuteActionDelegate<T> action) where T : BaseResultEntity
        {
            this.PrepareLogin();
            return action.Invoke();
        }

        /// <summary>
        /// Applies the mode to an existing client only. Auto lets the HTTP stack choose a
        /// certificate. Certificate switches to manual selection and looks the thumbprint up in the
        /// current user's personal store. Any other value leaves the client unchanged.
        /// </summary>
        private void InitialiseClientAuthentication(ClientCertificateAuthentication clientAuthentication, string thumbprint)
        {
            if (this.webClient != null)
            {
                switch (clientAuthentication)
                {
                    case ClientCertificateAuthentication.Auto:
                        this.webClient.ClientCertificateOption = ClientCertificateOption.Automatic;
                        break;

                        
                    case ClientCertificateAuthentication.Certificate:
                        {
                            this.webClient.ClientCertificateOption = ClientCertificateOption.Manual;

                            X509Store certStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                            // OpenExistingOnly makes Open throw if the store does not exist rather
                            // than creating it. That exception is not caught here.
                            certStore.Open(OpenFlags.OpenExistingOnly);

                            try
                            {
                                // The false argument includes certificates that fail validation,
                                // so an expired certificate with a matching thumbprint can still
                                // be found. When several match, the first one is used.
                                X509Certificate2Collection certCollection = certStore.Certificates
                                    .Find(X509FindType.FindByThumbprint, thumbprint, false);

                                // With no match, the manual option stays set and no certificate is
                                // assigned here; the miss is only logged at debug level. The
                                // finally block still closes the store.
                                if (certCollection.Count < 1)
                                {
                                    LogManager.LogDebug(MsgResources.DPSClientAuthNoMatchingCertificateFound);
                                    return;
                                }

                                this.webClient.ClientCertificate = certCollection[0];
                            }
                            finally
                            {
                                certStore.Close();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the same label as ExecuteAction, so the log line matches the profiler entry for
        /// that request.
        /// </summary>
        private void LogActionReturnedNullError<T>(ExecuteActionDelegate<T> action) where T : BaseResultEntity
        {
            string actionName = "WebAPI";

            if (DebugStopwatchManager.IsProfilingEnabled)
            {
                actionName = $"{actionName}.{ReflectionUtils.ExtractDelegateMethodName(action)}";
            }

            LogManager.LogSilentError($"{actionName} returned null.");
        }

        #region Private Methods

        /// <summary>
        /// Makes the second and final attempt. It pauses 300 ms, logs the data source off and runs
        /// the delegate again. A delegate that reads WebClient therefore performs a fresh login.
        /// </summary>
        private T RetryAction<T>(ExecuteActionDelegate<T> action, string label) where T : BaseResultEntity
        {
            Thread.Sleep(300);
            
            // The logoff happens before the thread check, so a failed request on a thread that
            // cannot prompt leaves the session logged off as well as cancelled.
            this.DataSource.Logoff(false);
            if (!ThreadManager.CanPromptFromCurrentThread)
                throw new UserCancelConnectionException("Request failed on background thread.");
            using (DebugStopwatchManager.Create($"{label} (Retry)", true, ProfilerLevel.API))
            {
                T answer;
                try
                {
                    answer = action.Invoke();
                }
                catch (NullReferenceException)
                {
                    // A NullReferenceException with no client means no usable client was available
                    // and yields the default value. With a client present, the exception is
                    // rethrown.
                    if (this.webClient == null)
                    {
                        return default(T);
                    }
                    else
                    {
                        throw;
                    }
                }

                if (answer == null)
                {
                    return default(T);
                }

                // A second unauthorized answer becomes a user cancel, so a request is never tried
                // a third time.
                if (answer.Result == SaveResult.UnauthorizedAccess)
                {
                    throw new UserCancelConnectionException();
                }

                return answer;
            }
        }

        /// <summary>
        /// Called from the WebClient property's finally block, and does nothing when no client
        /// exists.
        /// </summary>
        private void ConfigureWebClient()
        {
            if (this.webClient == null)
            {
                return;
            }

            this.webClient.ProfilerEnabled = ProfileManager.IsRemoteEnabled;
            this.InitialiseClientAuthentication(this.ClientCertificateAuthentication, this.ClientCertificateThumbprint);
        }

        /// <summary>
        /// Creates the client on first use from the server address plus the API route and the
        /// timeout. It then reapplies the certificate, Windows-authentication and profiler settings
        /// and clears the cancel flag. The early return reads the local field, not the property.
        /// Once a client exists, cancels are recorded on the client, so this check stops only
        /// cancels recorded while no client existed.
        /// </summary>
        public void PrepareLogin()
        {
            if (this.userCanceled)
            {
                return;
            }

            if (this.webClient == null)
            {
                this.webClient = new RDMSWebClient(this.DataSource.Server + ApiRoute, this.Timeout);
            }

            this.InitialiseClientAuthentication(this.ClientCertificateAuthentication, this.ClientCertificateThumbprint);

            this.webClient.UseWindowsAuthentication = this.DataSource.GetWindowsAuthentication();

            this.webClient.ProfilerEnabled = ProfileManager.IsRemoteEnabled;
            this.UserCanceled = false;
        }

        /// <summary>
        /// The covariant out T lets a delegate that returns a derived result type be passed where a
        /// base result type is expected. Every request must return a BaseResultEntity subtype so
        /// that Result and ErrorMessage can be checked.
        /// </summary>
        private delegate T ExecuteActionDelegate<out T>() where T : BaseResultEntity;
        #endregion
        /// <summary>
        /// Re-entry guard for TouchProxy. It starts true and is false only while TouchProxy is
        /// resolving the client.
        /// </summary>
        private bool canGetWebClient = true;
    }
    #endregion
}
