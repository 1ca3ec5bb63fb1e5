/*
 * Drives login, logout, data reset and sync requests for the UI through the singleton
 * DataSynchronizer and the name/value SessionParameter store. Login calls the backend on a
 * background thread. A failure is turned into an ErrorHandler for IonicCallback.Login. On success
 * the code either wipes the database and seeds every session and sync parameter (for a different
 * or first user) or refreshes only the token-related values (for the same user). It then replaces
 * firm settings, schedules cron jobs, enables sync and starts the synchronizer. Logout and reset
 * first stop the synchronizer and cancel cron jobs, then work on the stored state.
 */
using System;
using VelneNia.Resources;
using System.Collections.Generic;
using VelneNia.DataAccessLayer;
using VelneNia.Utilities;
using VelneNia.IonicRelated;
using VelneNia.DependencyInterfaces;
using VelneNia.Services;
using Xamarin.Forms;
using ConstantData = VelneNia.DataAccessLayer.SessionParameter;

namespace VelneNia.ViewModels
{
	/// <summary>
	/// Holds no fields of its own: all state lives in the SessionParameter store, the Database and
	/// the DataSynchronizer singleton, so every public method can be called on a fresh instance and
	/// acts on the same shared state.
	/// </summary>
	public class LoginViewModel
    {
        /// <summary>
        /// Seeds the full set of session values for a user whose data was just cleared. It writes
        /// the username and user identifier hash, which UpdateSessionParameters4Login leaves
        /// untouched, plus the token, operator and names from the backend response, and marks the
        /// session as logged in.
        /// </summary>
        private void InitializeSessionParameters4Login(string username, BackendLoginSessionParameters sessionParameters)
        {
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_USERNAME, ParameterValue = username });
            // The latest API version is reset to the string "0" and the latest app version to an
            // empty string on every login, so any values stored for the previous session are
            // discarded.
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_LATEST_API_VERSION, ParameterValue = string.Format("{0}", 0) });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_LATEST_APP_VERSION, ParameterValue = "" });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_ACCESS_TOKEN, ParameterValue = sessionParameters.AccessToken });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_APPOPERATOR, ParameterValue = sessionParameters.AppOperator});
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_USER_IDENTIFIER_HASH, ParameterValue = sessionParameters.UserIdentifierHash });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_USER_FIRST_LAST_NAMES, ParameterValue = sessionParameters.UserFirstLastNames });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_LOGGED_IN, ParameterValue = "YES" });
        }

        /// <summary>
        /// Writes a download/sync flag pair for each data category, and the two flags of a pair are
        /// always opposite. With clearedDatabase true, CONTACTS gets PERFORM_DOWNLOAD "YES" and
        /// PERFORM_SYNC "NO". With false, the same pair becomes "NO" and "YES". The one call in
        /// this class passes true, right after ClearDatabase.
        /// </summary>
        private void InitializeSynchronizationParameters4Login(bool clearedDatabase)
        {
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_EXTERNALTYPES_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_EXTERNALTYPES_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_WORKCODES_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_WORKCODES_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_CONTACTS_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_CONTACTS_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_MATTERS_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_MATTERS_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_ALTCONTACTS_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_ALTCONTACTS_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_DEPENDENTCONTACTS_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_DEPENDENTCONTACTS_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_CALENDARS_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_CALENDARS_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_EMPLOYEES_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_EMPLOYEES_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_TIMECARDS_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_TIMECARDS_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_PROJECTS_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_PROJECTS_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_TODOS_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_TODOS_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_NOTES_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_NOTES_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_CALLS_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_CALLS_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_CONTACTIMAGES_PERFORM_DOWNLOAD, ParameterValue = clearedDatabase ? "YES" : "NO" });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_CONTACTIMAGES_PERFORM_SYNC, ParameterValue = clearedDatabase ? "NO" : "YES" });
            // The backend refresh flag is set to "NO" whatever clearedDatabase is, unlike the
            // paired category flags above.
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_BACKEND_NEEDTOREFRESH, ParameterValue = "NO" });
            // The last-sync timestamp, last-sync result, cron schedule, sync interval and offline
            // start are reset only for a cleared database. Otherwise their stored values are kept
            // as they are.
            if (clearedDatabase)
            {
                SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_LAST_SYNC_TIMESTAMP, ParameterValue = "0" });
                SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_LAST_SYNC_WAS_OK, ParameterValue = "NO" });
                SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.CRON_JOBS_NEXT_SCHEDULE, ParameterValue = "0" });
                SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SYNCHRONIZATION_SYNC_INTERVAL, ParameterValue = "5" });
                SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.OFFILINE_START_TIMESTAMP, ParameterValue = "0" });
            }
        }

        /// <summary>
        /// Handles a same-user login. It rewrites only the values the backend reissues, plus the
        /// version markers and the logged-in flag. Username, user identifier hash and all
        /// SYNCHRONIZATION_* parameters keep their stored values, so sync resumes from where it
        /// left off.
        /// </summary>
        private void UpdateSessionParameters4Login(BackendLoginSessionParameters sessionParameters)
        {
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_LATEST_API_VERSION, ParameterValue = string.Format("{0}", 0) });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_LATEST_APP_VERSION, ParameterValue = "" });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_ACCESS_TOKEN, ParameterValue = sessionParameters.AccessToken });
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_APPOPERATOR, ParameterValue = sessionParameters.AppOperator});
			SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_USER_FIRST_LAST_NAMES, ParameterValue = sessionParameters.UserFirstLastNames });
            SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_LOGGED_IN, ParameterValue = "YES" });
        }

        /// <summary>
        /// Runs one synchronization pass only if the database reports that it needs one. If not,
        /// nothing runs, and the doLogout broadcast is skipped as well.
        /// </summary>
        private void PerformInitialSynchronization(bool doLogout = false)
        {
            if (Database.GetInstance().DatabaseRequiresSynchronization)
            {
                // The synchronization call is run through ThreadUtils on a background thread. Its
                // callback receives a success flag and the backend error code.
                ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
                {
                    DataSynchronizer.GetInstance().ExecuteDataSynchronization((synchronizedData, backendErrorCode) =>
                    {
                        // A failed pass is only logged with the backend error code. No retry or UI
                        // callback happens here.
                        if (!synchronizedData)
                        {
                            Utilities.Logger.LogErrorMessage("Login view model", string.Format("Failed initial synchronization: {0}", backendErrorCode));
                        }
                        // When doLogout is set, the forced logout is broadcast after the pass
                        // whether or not it succeeded. InvokeResetDataAction is the only caller
                        // here that sets it.
                        if (doLogout)
                        {
                            IonicBroadcast.BackendForceLogout();
                        }
                    });
                }, 0);
            }
        }

        /// <summary>
        /// Unlike PerformInitialSynchronization, runs a synchronization pass without checking
        /// DatabaseRequiresSynchronization and never broadcasts a logout. StartSyncNow and
        /// StartDataRefresh both end here, after they set their own flags.
        /// </summary>
        private void PerformSyncNow()
        {
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
            {
                DataSynchronizer.GetInstance().ExecuteDataSynchronization((synchronizedData, backendErrorCode) =>
                {
                    if (!synchronizedData)
                    {
                        Utilities.Logger.LogErrorMessage("Login view model", string.Format("Failed to perform sync now: {0}", backendErrorCode));
                    }
                });
            }, 0);
        }

        /// <summary>
        /// Entry point for the login screen. All work, including the backend call, runs inside one
        /// background-thread delegate. The UI learns the outcome only through IonicCallback.Login,
        /// called once on each path: backend failure, success or exception.
        /// </summary>
        public void InvokeLoginAction(string accountnumber, string username, string password)
		{
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
            {
                try
                {
                    BackendLoginSessionParameters sessionParameters;
                    FirmSettings firmSettings;
                    UserLoginErrorCode error = UserLoginErrorCode.None;
                    string errorMessage = null;
                    // LoginUser returns success and fills sessionParameters and firmSettings
                    // through out arguments. On failure, error and errorMessage describe why, and
                    // only those two are read in the failure branch.
                    bool success = DataSynchronizer.GetInstance().BackendService.LoginUser(accountnumber, username, password, out sessionParameters, out firmSettings, out error, out errorMessage);
                    if (!success)
                    {
                        ErrorHandler errorHandler = new ErrorHandler();
                        // Each specific login error code maps to the ErrorCode of the same name
                        // and a localized caption in ErrorInfo. The backend's raw errorMessage
                        // always goes into ErrorMessage. Every branch tags the error with
                        // ErrorEntity.Login.
                        switch (error)
                        {
                            case UserLoginErrorCode.FailedWithAccessDenied:
                                errorHandler.ErrorEntity = ErrorEntity.Login;
                                errorHandler.ErrorCode = ErrorCode.FailedWithAccessDenied;
                                errorHandler.ErrorInfo = AppLexicon.GetCaption(AppCaptionId.LOGIN_ERROR_ACCESS_DENIED);
                                errorHandler.ErrorMessage = errorMessage;
                                break;
                            case UserLoginErrorCode.FailedWithInvalidCredentials:
                                errorHandler.ErrorEntity = ErrorEntity.Login;
                                errorHandler.ErrorCode = ErrorCode.FailedWithInvalidCredentials;
                                errorHandler.ErrorInfo = AppLexicon.GetCaption(AppCaptionId.LOGIN_ERROR_INVALID_CREDENTIALS);
                                errorHandler.ErrorMessage = errorMessage;
                                break;
                            case UserLoginErrorCode.FailedWithNonTimekeeper:
                                errorHandler.ErrorEntity = ErrorEntity.Login;
                                errorHandler.ErrorCode = ErrorCode.FailedWithNonTimekeeper;
                                errorHandler.ErrorInfo = AppLexicon.GetCaption(AppCaptionId.LOGIN_ERROR_NOT_TIMEKEEPER);
                                errorHandler.ErrorMessage = errorMessage;
                                break;
                            case UserLoginErrorCode.FailedWithRightsRevoked:
                                errorHandler.ErrorEntity = ErrorEntity.Login;
                                errorHandler.ErrorCode = ErrorCode.FailedWithRightsRevoked;
                                errorHandler.ErrorInfo = AppLexicon.GetCaption(AppCaptionId.LOGIN_ERROR_RIGHTS_REVOKED);
                                errorHandler.ErrorMessage = errorMessage;
                                break;
                            case UserLoginErrorCode.FailedWithUnableToConnect:
                                errorHandler.ErrorEntity = ErrorEntity.Login;
                                errorHandler.ErrorCode = ErrorCode.FailedWithUnableToConnect;
                                errorHandler.ErrorInfo = AppLexicon.GetCaption(AppCaptionId.LOGIN_ERROR_UNABLE_TO_CONNECT_TO_API_SERVER);
                                errorHandler.ErrorMessage = errorMessage;
                                break;
                            case UserLoginErrorCode.FailedWithUnableToConnectToLegacyServer:
                                errorHandler.ErrorEntity = ErrorEntity.Login;
                                errorHandler.ErrorCode = ErrorCode.FailedWithUnableToConnectToLegacyServer;
                                errorHandler.ErrorInfo = AppLexicon.GetCaption(AppCaptionId.LOGIN_ERROR_UNABLE_TO_CONNECT_TO_BACKEND_SERVER);
                                errorHandler.ErrorMessage = errorMessage;
                                break;
                            case UserLoginErrorCode.FailedWithUnableToCommunicate:
                                errorHandler.ErrorEntity = ErrorEntity.Login;
                                errorHandler.ErrorCode = ErrorCode.FailedWithUnableToCommunicate;
                                errorHandler.ErrorInfo = AppLexicon.GetCaption(AppCaptionId.LOGIN_ERROR_UNABLE_TO_COMMUNICATE);
                                errorHandler.ErrorMessage = errorMessage;
                                break;
                            // Verbose is the one case whose user-facing ErrorInfo is the backend's
                            // own message rather than a caption. It is reported as
                            // ErrorCode.Unknown.
                            case UserLoginErrorCode.Verbose:
                                errorHandler.ErrorEntity = ErrorEntity.Login;
                                errorHandler.ErrorCode = ErrorCode.Unknown;
                                errorHandler.ErrorInfo = errorMessage;
                                errorHandler.ErrorMessage = errorMessage;
                                break;
                            // Any other code, including None when the call failed without setting
                            // one, falls back to the generic unknown-error caption.
                            default:
                                errorHandler.ErrorEntity = ErrorEntity.Login;
                                errorHandler.ErrorCode = ErrorCode.Unknown;
                                errorHandler.ErrorInfo = AppLexicon.GetCaption(AppCaptionId.LOGIN_ERROR_UNKNOWN);
                                errorHandler.ErrorMessage = errorMessage;
                                break;
                        }
                        // On failure the callback gets an empty name and an empty operator value,
                        // and the populated ErrorHandler.
                        IonicCallback.Login(success, "", errorHandler, "");
                    }
                    else
                    {
                        // The success branch decides between a full reset and a light update by
                        // comparing the entered username with the one stored from the last login.
                        Logger.LogInfoMessage("Login view model", string.Format("Received user identifier hash: {0}.", sessionParameters.UserIdentifierHash));
                        SessionParameter storedUserName = SessionParameter.GetSessionParameter(ConstantData.SESSION_USERNAME);
                        if (storedUserName != null)
                        {
                            Logger.LogInfoMessage("Login view model", string.Format("Stored user name: {0}.", storedUserName.ParameterValue));
                        }
                        // The comparison ignores case, so "Alice" after a stored "alice" counts as
                        // the same user and keeps the local data. A missing stored username (first
                        // login or cleared store) always counts as a new user.
                        if (storedUserName == null || (storedUserName != null && !username.Equals(storedUserName.ParameterValue, StringComparison.OrdinalIgnoreCase)))
                        {
                            Logger.LogInfoMessage("Login view model", "New user. Clear up database.");

                            // Reset identity lookup...
                            IdentityLookup.currentUser = null;

                            // Next, clear up the database and initialize the session parameters...
                            Database.GetInstance().ClearDatabase();
                            // Session and sync parameters are written after ClearDatabase, the
                            // same order InvokeResetDataAction uses when it restores its backup,
                            // so the seeded values are not among what the clear removes. Passing
                            // true makes every category start with a full download.
                            InitializeSessionParameters4Login(username, sessionParameters);
                            InitializeSynchronizationParameters4Login(true);
                        }
                        else
                        {
                            // A returning user keeps the local database and all sync state. Only
                            // the reissued token, operator and names are refreshed.
                            Logger.LogInfoMessage("Login view model", "Same user. Update session parameters.");
                            UpdateSessionParameters4Login(sessionParameters);
                        }
						// The operator value is read back from the store, where both branches
						// above have just written it. The null-conditional guards against a
						// missing row.
						SessionParameter ContactSesID = SessionParameter.GetSessionParameter(ConstantData.SESSION_APPOPERATOR);
                        // The success callback is sent before firm settings, cron jobs and the
                        // synchronizer are set up, so the UI is told about the login before those
                        // later steps run.
                        IonicCallback.Login(success, sessionParameters.UserFirstLastNames, null, ContactSesID?.ParameterValue.ToString());

                        // Setup firm settings stored during successful login...
                        FirmSettings.DeleteFirmSettings();
                        // Firm settings are replaced rather than merged: the old row is deleted,
                        // then the set returned by this login is inserted.
                        FirmSettings.InsertFirmSettings(firmSettings);
                        // The settings broadcast follows the insert, so listeners that reload
                        // settings see the new firm values.
                        IonicBroadcast.Settings();

                        // Cache app version...
                        string appVersion = DependencyService.Get<IDeviceInfo>().ApplicationVersion.ToString();
                        // The app version is stored under the literal name "APP_VERSION", not
                        // under one of the SessionParameter constants used elsewhere in this
                        // class.
                        SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = "APP_VERSION", ParameterValue = appVersion });

                        // Schedule cron jobs...
                        DependencyService.Get<ICronJobsService>().ScheduleCronJobs();

                        // Enable synchronization...
                        DataSynchronizer.GetInstance()._isSyncEnabled = true;

                        // Start synchronizer and trigger initial trimmed synchronization...
                        ThreadUtils.ExecuteOnMainThreadWithWait(() =>
                        {
                            // Checking IsRunning under SynchronizerLock keeps this path,
                            // PerformSynchronization and InvokeResetDataAction from starting the
                            // synchronizer twice when they overlap.
                            lock (DataSynchronizer.GetInstance().SynchronizerLock)
                            {
                                if (!DataSynchronizer.GetInstance().IsRunning)
                                {
                                    DataSynchronizer.GetInstance().StartSynchronizer();
                                }
                            }
                            // Called without doLogout, so a failed first pass after login is
                            // logged but never forces the user back out.
                            PerformInitialSynchronization();
                        });
                    }
                }
                catch (Exception e)
                {
                    // Any exception in the login flow reports failure with a null ErrorHandler.
                    // The UI can tell this apart from a backend rejection, which always carries a
                    // populated handler.
                    Logger.LogErrorMessage("LoginViewModel: InvokeLoginAction", e.Message, e);
                    IonicCallback.Login(false, "", null, "");
                }
            });
        }

		/// <summary>
		/// Starts the synchronizer if needed and runs the conditional initial pass, the same
		/// sequence as the end of a successful login. It does not change _isSyncEnabled, so a sync
		/// turned off earlier stays off.
		/// </summary>
		public void PerformSynchronization()
		{
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
            {
                try
                {
                    ThreadUtils.ExecuteOnMainThreadWithWait(() =>
                    {
                        lock (DataSynchronizer.GetInstance().SynchronizerLock)
                        {
                            if (!DataSynchronizer.GetInstance().IsRunning)
                            {
                                DataSynchronizer.GetInstance().StartSynchronizer();
                            }
                        }
                        PerformInitialSynchronization();
                    });
                }
                catch (Exception e)
                {
                    Logger.LogErrorMessage("LoginViewModel: PerformSynchronization", e.Message, e);
                }
            });
		}

        /// <summary>
        /// Forces one synchronization pass even when sync is turned off. The current enabled flag
        /// is saved in _isSyncEnabledOnSyncNow before it is forced to true, so the earlier setting
        /// is still available after the pass.
        /// </summary>
        public void StartSyncNow()
        {
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
            {
                try
                {
                    ThreadUtils.ExecuteOnMainThreadWithWait(() =>
                    {
                        bool isSyncEnabled = DataSynchronizer.GetInstance()._isSyncEnabled;
                        DataSynchronizer.GetInstance()._isSyncEnabledOnSyncNow = isSyncEnabled;
                        DataSynchronizer.GetInstance()._isSyncEnabled = true;
                        // The processing flag marks this pass as a sync-now request, as opposed to
                        // a data refresh, which sets _isDataRefreshProcessing instead.
                        DataSynchronizer.GetInstance()._isSyncNowProcessing = true;
                        PerformSyncNow();
                    });
                }
                catch (Exception e)
                {
                    Logger.LogErrorMessage("LoginViewModel: StartSyncNow", e.Message, e);
                }
            });
        }

        /// <summary>
        /// Mirrors StartSyncNow but saves the earlier enabled flag and sets the processing flag in
        /// the data-refresh fields. Both methods run the same PerformSyncNow, so only these flags
        /// tell the two requests apart.
        /// </summary>
        public void StartDataRefresh()
        {
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
            {
                try
                {
                    ThreadUtils.ExecuteOnMainThreadWithWait(() =>
                    {
                        bool isSyncEnabled = DataSynchronizer.GetInstance()._isSyncEnabled;
                        DataSynchronizer.GetInstance()._isSyncEnabledOnDataRefresh = isSyncEnabled;
                        DataSynchronizer.GetInstance()._isSyncEnabled = true;
                        DataSynchronizer.GetInstance()._isDataRefreshProcessing = true;
                        PerformSyncNow();
                    });
                }
                catch (Exception e)
                {
                    Logger.LogErrorMessage("LoginViewModel: StartDataRefresh", e.Message, e);
                }
            });
        }

        /// <summary>
        /// Only clears the flag. A running synchronizer is not stopped and no pass is cancelled
        /// here.
        /// </summary>
        public void TurnOffSync()
        {
            DataSynchronizer.GetInstance()._isSyncEnabled = false;
        }

        /// <summary>
        /// Unlike TurnOffSync, also asks the synchronizer to schedule a pass, so data starts
        /// flowing again without waiting for another trigger.
        /// </summary>
        public void TurnOnSync()
        {
            DataSynchronizer.GetInstance()._isSyncEnabled = true;
            DataSynchronizer.GetInstance().ScheduleSynchronizeData();
        }

		/// <summary>
		/// Logs out locally first, then tells the backend. The access token is captured before it
		/// is blanked in the store, because the backend logout request needs it.
		/// </summary>
		public void InvokeLogOutAction()
		{
			string accessToken = string.Empty;
			// Any exception while reading or writing these parameters is ignored. accessToken then
			// keeps its string.Empty start value, and the local teardown below still runs.
			try
			{
				accessToken = SessionParameter.GetSessionParameter(ConstantData.SESSION_ACCESS_TOKEN).ParameterValue;
                SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_LOGGED_IN, ParameterValue = "NO" });
                SessionParameter.UpsertSessionParameter(new SessionParameter() { ParameterName = ConstantData.SESSION_ACCESS_TOKEN, ParameterValue = "" });
            }
			catch (Exception)
			{
			}

            // Reset identity lookup...
            IdentityLookup.currentUser = null;

            // Stop synchronizer...
			DataSynchronizer.GetInstance().StopSynchronizer();

            // Cancel cron jobs...
			DependencyService.Get<ICronJobsService>().CancelCronJobs();

            // Check for network connection, skip this if no network connection is available... 
			if (!DependencyService.Get<INetworkUtility>().DeviceHasNetworkConnection())
            {
                // Without a network connection the local logout is already complete, and the
                // backend is never sent the logout request.
                Logger.LogWarnMessage("LoginViewModel: InvokeLogoutAction", "Network connection not available: skipped sending logout request to mobile backend.");
				return;
			}
            // The backend request runs on a background thread with the token captured above. A
            // rejected request is logged with its error code and changes nothing locally.
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
            {
				try
				{
                    UserLogoutErrorCode error = UserLogoutErrorCode.None;
					if (!DataSynchronizer.GetInstance().BackendService.LogoutUser(accessToken, out error))
                    {
                        Logger.LogWarnMessage("LoginViewModel: InvokeLogoutAction", string.Format("Failed to logout with error code {0}.", error));
                    }
				}
				catch (Exception e)
				{
					Logger.LogErrorMessage("LoginViewModel: InvokeLogoutAction", e.Message, e);
				}
            });
		}

		/// <summary>
		/// Clears all local data but keeps the user logged in. Sync and cron jobs stop first so
		/// nothing writes to the database while it is cleared and refilled. Then both are
		/// restarted, and a forced logout follows if an initial pass runs.
		/// </summary>
		public void InvokeResetDataAction()
		{
            // Stop synchronizer...
            DataSynchronizer.GetInstance().StopSynchronizer();

            // Cancel cron jobs...
            ICronJobsService cronJobService = DependencyService.Get<ICronJobsService>();
            cronJobService.CancelCronJobs();

            // Backup relevant session parameters and firm settings...
            List<SessionParameter> oldParameters = SessionParameter.GetSessionParametersOrderedAscendingByName();
            // Session parameters and firm settings are copied into memory before ClearDatabase,
            // because they are restored from these copies afterwards.
            FirmSettings firmSettings = FirmSettings.GetFirmSettings();

            // Clear database and restore session parameters (except for the last sync timestamp) and firm settings...
            Database.GetInstance().ClearDatabase();
            FirmSettings.InsertFirmSettings(firmSettings);
            // Restores every saved parameter except the last-sync timestamp. The name check is an
            // ordinal, case-sensitive Equals. With 40 saved rows, 39 are written back, and the
            // next sync cannot rely on the old timestamp.
            for (int index = 0; index < oldParameters.Count; index++)
            {
                if (!oldParameters[index].ParameterName.Equals(ConstantData.SYNCHRONIZATION_LAST_SYNC_TIMESTAMP))
                {
                    SessionParameter.UpsertSessionParameter(oldParameters[index]);
                }
            }
            // ResetDownloadSettings runs after the restore loop, so anything it writes is not
            // overwritten by the restored old values.
            DataSynchronizer.GetInstance().ResetDownloadSettings();
            IonicBroadcast.Settings();

            // Reschedule cron jobs...
            cronJobService.ScheduleCronJobs();

            // Start synchronizer and trigger initial trimmed synchronization...
            ThreadUtils.ExecuteOnMainThreadWithWait(() =>
            {
                lock (DataSynchronizer.GetInstance().SynchronizerLock)
                {
                    if (!DataSynchronizer.GetInstance().IsRunning)
                    {
                        DataSynchronizer.GetInstance().StartSynchronizer();
                    }
                }
                // Passing true broadcasts a forced logout once the initial pass finishes, but only
                // when the database reports that a pass is needed.
                PerformInitialSynchronization(true);
            });
        }

        /// <summary>
        /// Processes cron jobs synchronously on the calling thread before the refresh is queued, so
        /// the refresh request follows their completion.
        /// </summary>
        public void InvokeDataRefresh()
        {
            CronJobs.ProcessCronJobs();
            StartDataRefresh();
        }

        public void InvokeWipeData()
        {
            // The forced logout is broadcast first. ClearDatabase then runs on a background task
            // after 1000 ms, so the broadcast goes out before the data is removed, and this method
            // returns without waiting for the clear.
            IonicBroadcast.BackendForceLogout();
            ThreadUtils.ExecuteOnBackgroundTaskWithDelay(() =>
            {
                Database.GetInstance().ClearDatabase();
            }, 1000);
        }
    }
}
