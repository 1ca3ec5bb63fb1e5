using VelneNia.DependencyInterfaces;
using VelneNia.IonicRelated;
using VelneNia.Services;
using VelneNia.Utilities;
using VelneNia.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace VelneNia.DataAccessLayer
{
    /// <summary>
    /// Process-wide coordinator obtained through GetInstance. Start/stop and awake/sleep are
    /// separate switches, and a pass runs only when both are on and no other pass is in progress.
    /// </summary>
    class DataSynchronizer
    {
        #region Private Members

        /// <summary>
        /// Serializes the public lifecycle calls and ExecuteDataSynchronization on one instance.
        /// SynchronizeData does not take this lock, so passes started by the timer are kept apart
        /// by _isProcessing instead.
        /// </summary>
        private readonly object _instanceLock = new object();
        /// <summary>
        /// Master switch read by the polling tick, by StartDeviceTimer and before every entity step
        /// of a pass. Other code in the assembly can write it, and when a sync-now or data-refresh
        /// pass ends, the matching saved value below overwrites it.
        /// </summary>
        internal bool _isSyncEnabled = true;
        /// <summary>
        /// Value copied back into _isSyncEnabled in the finally block of SynchronizeData once a
        /// pass flagged by _isSyncNowProcessing ends.
        /// </summary>
        internal bool _isSyncEnabledOnSyncNow = true;
        /// <summary>
        /// Value copied back into _isSyncEnabled when a pass flagged by _isDataRefreshProcessing
        /// ends, provided that pass was not also flagged as sync-now.
        /// </summary>
        internal bool _isSyncEnabledOnDataRefresh = true;
        /// <summary>
        /// Set by StartSynchronizer and cleared by StopSynchronizer. Each entity step checks it, so
        /// a stop takes effect between the steps of a pass that is already running.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Set by AwakeSynchronizer and cleared by PutToSleepSynchronizer. It is required both for
        /// a pass to run and for the offline bookkeeping done in the polling tick.
        /// </summary>
        private bool _isAwake;
        /// <summary>
        /// Re-entry guard that is true from the start of a pass until its finally block. A call to
        /// SynchronizeData made while it is set logs "Nothing to do" and returns true.
        /// </summary>
        private bool _isProcessing;
        /// <summary>
        /// Keeps the self-rescheduling timer chain alive. Clearing it lets the tick that is already
        /// scheduled finish its work but stops that tick from arming the next one.
        /// </summary>
        private bool _deviceTimerIsRunning;
        /// <summary>
        /// Set outside this class to mark a pass as sync-now. Only the finally block of a pass that
        /// actually runs clears it.
        /// </summary>
        internal bool _isSyncNowProcessing;
        /// <summary>
        /// Marks a data-refresh pass. Besides restoring _isSyncEnabled afterward, it is the only
        /// case in which the external-types delta does any work, and it makes the calendar delta
        /// build its cron fetch request from an empty stamp.
        /// </summary>
        internal bool _isDataRefreshProcessing;
        private readonly object _synchronizerLock = new object();
        /// <summary>
        /// Every download and delta call goes through this adapter. StartSynchronizer and
        /// AwakeSynchronizer throw while it is null.
        /// </summary>
        private IBackendService _backendService;
        /// <summary>
        /// UTC time as a 17-digit yyyyMMddHHmmssfff string, passed as the since-point to every
        /// delta call that takes one. It lives only in memory and is rebuilt from the stored
        /// SYNCHRONIZATION_LAST_SYNC_TIMESTAMP ticks at the start of a pass.
        /// </summary>
        private string lastStartSynctimeStamp;
        /// <summary>
        /// Local-time text shown to the UI. It is written only when a pass reaches the end of its
        /// step chain while still running and enabled.
        /// </summary>
        private string lastCompletedSynctimeStamp;
        /// <summary>
        /// Prevents a second forced-refresh cycle from being queued while one is pending. It is set
        /// before the delayed pass is queued and cleared inside that delayed work.
        /// </summary>
        private bool _ResetDataInprogress = false;
        /// <summary>
        /// Element 0 holds an operation name that is parsed as RemoteOperation, and element 1 holds
        /// the message to show. Each delta step that receives a non-null RemoteOperation overwrites
        /// this array, so when several steps send one, only the last one reaches the finally block
        /// of SynchronizeData.
        /// </summary>
        private string[] _remoteOperation = new string[2];

        #endregion Private Members

        #region Nested Types

        /// <summary>
        /// Serialized with Newtonsoft defaults to form the first paging cursor of the paged full
        /// downloads. The field names become JSON keys, so renaming them changes the request. After
        /// the first page, the cursor is whatever string the backend returns.
        /// </summary>
        private class CurrentSequenceCode
        {
            public string segment;
            public int skipIndex;
            public int getIndex;
            /// <summary>
            /// Left at zero for matters and contacts. Calendars, time cards, to-dos, notes and
            /// calls fill these from the keep-old and keep-next month settings of their firm
            /// settings section.
            /// </summary>
            public int fromMonths;
            public int toMonths;
        }

        /// <summary>
        /// Carries only the two paging indexes, without a segment or a month window.
        /// </summary>
        private class EntitySequnceCode
        {
            public int skipIndex;
            public int getIndex;
        }

        #endregion Nested Types

        #region Singleton Constructors

        /// <summary>
        /// Guards creation and removal of the shared instance in GetInstance and DeleteInstance.
        /// </summary>
        private static readonly object _classLock = new object();
        private static DataSynchronizer _instance = null;

        /// <summary>
        /// Private, so GetInstance is the only way to get an instance. The flags set here equal the
        /// field defaults, so a recreated instance starts stopped, asleep, idle and without a
        /// backend service.
        /// </summary>
        private DataSynchronizer()
        {
            _isRunning = false;
            _isAwake = false;
            _isProcessing = false;
            _deviceTimerIsRunning = false;
        }

        /// <summary>
        /// Creates the instance under _classLock on the first call. Later calls return the same
        /// object until DeleteInstance clears it.
        /// </summary>
        public static DataSynchronizer GetInstance()
        {
            lock (_classLock)
            {
                if (_instance == null)
                {
                    _instance = new DataSynchronizer();
                }
            }
            return _instance;
        }

        /// <summary>
        /// Throws when no instance exists. A running instance is stopped first, while its awake and
        /// timer flags are left as they are. The next GetInstance builds a fresh instance whose
        /// backend service must be set again.
        /// </summary>
        public static void DeleteInstance()
        {
            lock (_classLock)
            {
                if (_instance == null)
                {
                    throw new InvalidOperationException("Cannot delete instance: instance does not exist.");
                }

                if (_instance.IsRunning)
                {
                    _instance.StopSynchronizer();
                }

                _instance = null;
            }
        }

        #endregion Singleton Constructors

        #region Public Properties

        /// <summary>
        /// Read through the property before each entity step of a pass and in the completion
        /// branch, rather than as the field.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
        }

        public bool IsAwake
        {
            get { return _isAwake; }
        }

        public bool IsProcessing
        {
            get { return _isProcessing; }
        }

        /// <summary>
        /// Must be assigned before StartSynchronizer or AwakeSynchronizer, which both throw
        /// otherwise. Replacing it later affects the next backend call that is made.
        /// </summary>
        public IBackendService BackendService
        {
            get { return _backendService; }
            set { _backendService = value; }
        }

        public object SynchronizerLock
        {
            get { return _synchronizerLock; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Only marks the synchronizer as running; no pass starts here. Passes begin once
        /// AwakeSynchronizer starts the device timer, or through ExecuteDataSynchronization. Throws
        /// when already running or when no backend service is set.
        /// </summary>
        public void StartSynchronizer()
        {
            lock (_instanceLock)
            {
                if (_isRunning)
                {
                    throw new InvalidOperationException("Cannot start synchronizer: synchronizer already running.");
                }

                if (_backendService == null)
                {
                    throw new InvalidOperationException("Cannot start synchronizer: backend service adapter not set.");
                }

                _isRunning = true;
                Logger.LogInfoMessage("Data synchronizer started.");
            }
        }

        /// <summary>
        /// Throws when already stopped. _isProcessing is cleared together with _isRunning; a pass
        /// still in flight runs no further entity steps, because each step tests IsRunning, and it
        /// clears _isProcessing again in its own finally block.
        /// </summary>
        public void StopSynchronizer()
        {
            lock (_instanceLock)
            {
                if (!_isRunning)
                {
                    throw new InvalidOperationException("Cannot stop synchronizer: synchronizer already stopped.");
                }
                _isRunning = false;
                _isProcessing = false;

                Logger.LogInfoMessage("Data synchronizer stopped.");
            }
        }

        /// <summary>
        /// Throws when already awake or when no backend service is set. Because
        /// PutToSleepSynchronizer clears _deviceTimerIsRunning, every awake call that follows
        /// construction or a sleep calls StartDeviceTimer again.
        /// </summary>
        public void AwakeSynchronizer()
        {
            lock (_instanceLock)
            {
                if (_isAwake)
                {
                    throw new InvalidOperationException("Cannot awake synchronizer: synchronizer already awaken.");
                }
                if (_backendService == null)
                {
                    throw new InvalidOperationException("Cannot awake synchronizer: backend service adapter not set.");
                }

                // StartDeviceTimer is called while _instanceLock is held and before _isAwake
                // becomes true. SynchronizeData does nothing unless _isAwake is set.
                if (!_deviceTimerIsRunning)
                {
                    StartDeviceTimer();
                    _deviceTimerIsRunning = true;
                }

                _isAwake = true;
                Logger.LogInfoMessage("Data synchronizer awaken.");
            }
        }

        /// <summary>
        /// Throws when already asleep. No timer is cancelled: the tick that is already armed still
        /// fires, finds _isAwake false so no pass runs, and then sees _deviceTimerIsRunning false
        /// and arms no further tick.
        /// </summary>
        public void PutToSleepSynchronizer()
        {
            lock (_instanceLock)
            {
                if (!_isAwake)
                {
                    throw new InvalidOperationException("Cannot put to sleep synchronizer: synchronizer already asleep.");
                }

                _deviceTimerIsRunning = false;

                _isAwake = false;
                Logger.LogInfoMessage("Data synchronizer asleep.");
            }
        }

        /// <summary>
        /// Runs one pass through ThreadUtils on a background thread and passes the result to
        /// completionCallback, which may be null. When the pass is skipped because the synchronizer
        /// is asleep, stopped or busy, the callback still receives true with BackendErrorCode.OK,
        /// because SynchronizeData sets that code before its check.
        /// </summary>
        public void ExecuteDataSynchronization(Action<bool, BackendErrorCode> completionCallback)
        {
            lock (_instanceLock)
            {
                ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
                {
                    // The initial None is always replaced, since SynchronizeData assigns errorCode
                    // on every path.
                    BackendErrorCode errorCode = BackendErrorCode.None;
                    bool retVal = SynchronizeData(out errorCode);
                    completionCallback?.Invoke(retVal, errorCode);
                });
            }
        }

        /// <summary>
        /// Forces full downloads on the following passes. The timestamp "0" sends SynchronizeData
        /// into its first-run branch, and each PERFORM_DOWNLOAD flag set to YES wins over the
        /// matching PERFORM_SYNC flag, because every Synchronize method checks the download flag
        /// first. The PERFORM_SYNC flags are not touched. Only session parameters are written here;
        /// local rows are removed when each download runs.
        /// </summary>
        public void ResetDownloadSettings()
        {
            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_LAST_SYNC_TIMESTAMP",
                ParameterValue = "0"
            });

            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_EXTERNALTYPES_PERFORM_DOWNLOAD",
                ParameterValue = "YES"
            });

            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_WORKCODES_PERFORM_DOWNLOAD",
                ParameterValue = "YES"
            });

            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_CONTACTS_PERFORM_DOWNLOAD",
                ParameterValue = "YES"
            });

            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_CONTACTIMAGES_PERFORM_DOWNLOAD",
                ParameterValue = "YES"
            });

            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_CALENDARS_PERFORM_DOWNLOAD",
                ParameterValue = "YES"
            });

            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_EMPLOYEES_PERFORM_DOWNLOAD",
                ParameterValue = "YES"
            });

            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_TIMECARDS_PERFORM_DOWNLOAD",
                ParameterValue = "YES"
            });

            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_PROJECTS_PERFORM_DOWNLOAD",
                ParameterValue = "YES"
            });

            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_TODOS_PERFORM_DOWNLOAD",
                ParameterValue = "YES"
            });

            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_NOTES_PERFORM_DOWNLOAD",
                ParameterValue = "YES"
            });

            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_CALLS_PERFORM_DOWNLOAD",
                ParameterValue = "YES"
            });

            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_MATTERS_PERFORM_DOWNLOAD",
                ParameterValue = "YES"
            });

            // Reset so that an earlier need-to-refresh request does not start another refresh
            // cycle in the finally block of SynchronizeData.
            SessionParameter.UpsertSessionParameter(new SessionParameter
            {
                ParameterName = "SYNCHRONIZATION_BACKEND_NEEDTOREFRESH",
                ParameterValue = "NO"
            });
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Fetches the whole external type list in one request and inserts it. Unlike the other
        /// full downloads, it does not clear existing rows first. A null list counts as success, so
        /// the flags still switch to delta mode and ExternalTypeReady is still broadcast. On
        /// failure the spinner is hidden and both flags keep their values, so the next pass tries
        /// the download again.
        /// </summary>
        private void PerformExternalTypesDownload(string accessToken,
                                                  out bool synchronizedExternalTypes,
                                                  out BackendErrorCode errorCode)
        {
            synchronizedExternalTypes = true;
            errorCode = BackendErrorCode.None;

            IonicBroadcast.LoadingSpinner("Downloading External Types", "Update");

            if (!_backendService.DownloadExternalTypesList(accessToken, out List<ExternalTypes> externalTypeslist, out errorCode))
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download external types list with error code {0}.", errorCode));
                IonicBroadcast.LoadingSpinner("", "Hide");
                synchronizedExternalTypes = false;
            }
            else
            {
                // A successful call that returns no list inserts nothing but still counts as
                // success.
                if (externalTypeslist != null)
                {
                    IonicBroadcast.LoadingSpinner("Saving " + externalTypeslist.Count + " External Types", "Update");
                    ExternalTypes.InsertExternalType(externalTypeslist);
                }
            }

            // If there was no error, update session settings.
            if (synchronizedExternalTypes)
            {
                // Readiness is broadcast only after a successful call; the download flag switches
                // off and the delta flag on in the same branch.
                IonicBroadcast.ExternalTypeReady();
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_EXTERNALTYPES_PERFORM_DOWNLOAD",
                    ParameterValue = "NO"
                });

                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_EXTERNALTYPES_PERFORM_SYNC",
                    ParameterValue = "YES"
                });
            }
        }

        /// <summary>
        /// Does work only during a data refresh. On ordinary passes it returns success without
        /// calling the backend. Only AddedExternalTypes is read from the delta; when it is
        /// non-empty, the whole local table is replaced with that list.
        /// </summary>
        private void PerformExternalTypesDeltaSync(string accessToken,
                                                   out bool synchronizedExternalTypes,
                                                   out BackendErrorCode errorCode)
        {
            errorCode = BackendErrorCode.None;
            synchronizedExternalTypes = true;

            if(!_isDataRefreshProcessing)
                return;

            // The since-point is lastStartSynctimeStamp, which SynchronizeData filled at the start
            // of the pass.
            if (!_backendService.DownloadExternalTypesDelta(accessToken, lastStartSynctimeStamp, out ExternalTypesDeltaDto externalTypesDelta, out errorCode))
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download External Types delta with error code {0}.", errorCode));
                synchronizedExternalTypes = false;
            }
            else
            {
                // An empty added list leaves the local table untouched, so a delta with nothing
                // added never empties it.
                if (externalTypesDelta.AddedExternalTypes.Count > 0)
                {
                    ExternalTypes.DeleteExternalTypes();
                    ExternalTypes.InsertExternalType(externalTypesDelta.AddedExternalTypes);
                    IonicBroadcast.ExternalTypeReady();
                }
            }
        }

        /// <summary>
        /// Clears every workcode before asking for the list. After a failed download the table
        /// stays empty, and the download flag is still YES, so the next pass retries. No readiness
        /// broadcast follows a success here.
        /// </summary>
        private void PerformWorkcodesDownload(string accessToken,
                                              out bool synchronizedWorkcodes,
                                              out BackendErrorCode errorCode)
        {
            synchronizedWorkcodes = true;
            errorCode = BackendErrorCode.None;

            WorkCode.DeleteAll();

            IonicBroadcast.LoadingSpinner("Downloading Workcodes", "Update");

            if (!_backendService.DownloadWorkcodesList(accessToken, out List<WorkCode> workcodeList, out errorCode))
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download workcodes list with error code {0}.", errorCode));
                IonicBroadcast.LoadingSpinner("", "Hide");
                synchronizedWorkcodes = false;
            }
            else
            {
                if (workcodeList != null)
                {
                    IonicBroadcast.LoadingSpinner("Saving " + workcodeList.Count + " Workcodes", "Update");
                    WorkCode.InsertWorkCode(workcodeList);
                }
            }

            // If there was no error, update session settings.
            if (synchronizedWorkcodes)
            {
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_WORKCODES_PERFORM_DOWNLOAD",
                    ParameterValue = "NO"
                });
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_WORKCODES_PERFORM_SYNC",
                    ParameterValue = "YES"
                });
            }
        }

        /// <summary>
        /// Applies the backend's workcode changes; no local changes are sent. Deletions run first,
        /// then updates and additions, both through upsert, so a workcode that is deleted and
        /// re-added in the same delta ends up present.
        /// </summary>
        private void PerformWorkcodesDeltaSync(string accessToken,
                                               out bool synchronizedWorkcodes,
                                               out BackendErrorCode errorCode)
        {
            synchronizedWorkcodes = true;
            errorCode = BackendErrorCode.None;

            if (!_backendService.DownloadWorkCodesDelta(accessToken, lastStartSynctimeStamp, out WorkcodeDeltaDto workcodeDelta, out errorCode))
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download workcodes delta with error code {0}.", errorCode));
                synchronizedWorkcodes = false;
            }
            else
            {
                // Deleted ids are external identifiers. An id with no matching local row is
                // skipped.
                foreach (string deleteWorkcodeId in workcodeDelta.DeletedWorkCodeIds)
                {
                    WorkCode deleteWorkcode = WorkCode.GetWorkCodeWithExternalIdentifier(deleteWorkcodeId);
                    if (deleteWorkcode != null)
                    {
                        WorkCode.DeleteWorkCode(deleteWorkcode);
                    }
                }

                foreach (WorkCode updateWorkcode in workcodeDelta.UpdatedWorkCodes)
                {
                    WorkCode.UpsertWorkCode(updateWorkcode);
                }
                foreach (WorkCode addedWorkcode in workcodeDelta.AddedWorkCodes)
                {
                    WorkCode.UpsertWorkCode(addedWorkcode);
                }
            }
        }

        /// <summary>
        /// Clears all matters and matter-to-contact relations, then pages through the list with a
        /// cursor. The first cursor is a serialized CurrentSequenceCode with segment "0", skip 0
        /// and get 500, and each call writes the next cursor back into mattersLastSequenceCode.
        /// Paging ends when the cursor comes back null, empty or "{}", or at the first failed call.
        /// </summary>
        private void PerformMattersDownload(string accessToken, out bool synchronizedMatters, out BackendErrorCode errorCode)
        {
            synchronizedMatters = true;
            errorCode = BackendErrorCode.None;

            Matter.DeleteAll();

            TangoRelation.DeleteRelationWithEntityTypes(EntityTypes.Matter, EntityTypes.Contact);

            string mattersLastSequenceCode = JsonConvert.SerializeObject(new CurrentSequenceCode
            {
                segment = "0",
                skipIndex = 0,
                getIndex = 500
            });

            // The matter terminology from the firm settings is used only in the spinner texts.
            FirmSettings.MatterSettings matterSettings = FirmSettings.GetFirmSettings().matterSettings;

            IonicBroadcast.LoadingSpinner("Downloading " + matterSettings.Terminology, "Update");

            int downloadedCount = 0;
            int downloadedRelationCount = 0;

            // Each comparison with a null cursor is a plain reference comparison, so evaluating
            // all three with & raises no exception.
            while (mattersLastSequenceCode != null & mattersLastSequenceCode != "" & mattersLastSequenceCode != "{}")
            {
                // The spinner shows the total from earlier pages. downloadedCount is reset to 0
                // whenever a page carries relations, so the text switches to the relation total.
                // For example, after a page of 500 matters it reads 500 matters; after a later
                // page with 200 relations it reads 200 relations, until a page adds matters again.
                if (downloadedCount > 0)
                {
                    IonicBroadcast.LoadingSpinner("Downloaded " + downloadedCount + " " + matterSettings.Terminology, "Update");
                }
                else if (downloadedRelationCount > 0)
                {
                    IonicBroadcast.LoadingSpinner("Downloaded " + downloadedRelationCount + " " + matterSettings.Terminology + " relations", "Update");
                }
                // The fifth argument receives the next cursor and overwrites the one just sent,
                // and that value drives the loop condition.
                if (!_backendService.DownloadMattersList(accessToken, mattersLastSequenceCode, out List<Matter> mattersList, out List<TangoRelation> tangoRelationList, out mattersLastSequenceCode, out errorCode))
                {
                    Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download Matters list with error code {0}.", errorCode));
                    IonicBroadcast.LoadingSpinner("", "Hide");
                    synchronizedMatters = false;
                    break;
                }
                else
                {
                    // Pages whose matter or relation lists are null or empty are skipped, but
                    // paging still continues while the cursor is non-empty.
                    if (mattersList != null && mattersList.Count > 0)
                    {
                        downloadedCount += mattersList.Count;
                        IonicBroadcast.LoadingSpinner("Saving " + mattersList.Count + " " + matterSettings.Terminology, "Update");
                        Matter.InsertMatter(mattersList);
                    }
                    if (tangoRelationList != null && tangoRelationList.Count > 0)
                    {
                        downloadedCount = 0;
                        downloadedRelationCount += tangoRelationList.Count;
                        IonicBroadcast.LoadingSpinner("Saving " + tangoRelationList.Count + " " + matterSettings.Terminology + " relations", "Update");
                        TangoRelation.InsertRelation(tangoRelationList);
                    }
                }
            }

            // If there was no error, update session settings.
            if (synchronizedMatters)
            {
                // Matters is broadcast only when every page succeeded; a failed page leaves the
                // download flag at YES for the next pass.
                IonicBroadcast.Matters();
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_MATTERS_PERFORM_DOWNLOAD",
                    ParameterValue = "NO"
                });
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_MATTERS_PERFORM_SYNC",
                    ParameterValue = "YES"
                });
            }
        }

        /// <summary>
        /// Two-way exchange. Local matters marked added, updated or deleted, together with the
        /// relations returned by GetMatterRelationsForSync, are serialized and sent with the
        /// since-point. The backend's answer is then applied locally and broadcast. The remote
        /// operation, the work-log results and the need-to-refresh flag are taken from any answer
        /// object before syncStatus is checked, so they are applied even when the call reports
        /// failure.
        /// </summary>
        private void PerformMattersDeltaSync(string accessToken, out bool SynchronizeMatters, out BackendErrorCode errorCode)
        {
            SynchronizeMatters = true;
            errorCode = BackendErrorCode.None;

            // Response from backend of sync delta
            MatterDeltaDto matterDeltaDto;

            // Response for local updated matters
            MatterDeltaDto matterDeltaDtoLocal = new MatterDeltaDto
            {
                AddedMatters = Matter.GetMattersWithAdded(),
                UpdatedMatters = Matter.GetMattersWithUpdated(),
                DeletedMatterIds = Matter.GetMatterIdsWithDeleted(),
                RelatedMatters = Matter.GetMatterRelationsForSync(),
                WorkLogsItems = new List<WorkLog>()
            };

            List<EntityMobileDelta> EntityMobileDeltalist = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Matter);

            bool syncStatus = _backendService.DownloadMattersDelta(accessToken, lastStartSynctimeStamp, JsonConvert.SerializeObject(matterDeltaDtoLocal), out matterDeltaDto, out errorCode);
            if (matterDeltaDto != null && matterDeltaDto.RemoteOperation != null)
            {
                _remoteOperation = matterDeltaDto.RemoteOperation;
            }
            // Work-log results settle the outgoing queue before the rest of the answer is applied.
            if (matterDeltaDto != null && matterDeltaDto.WorkLogsItems != null && matterDeltaDto.WorkLogsItems.Count > 0)
            {
                ProcessMattersWorklogItems(matterDeltaDto.WorkLogsItems);
            }

            // Update settings to make a complete cycle of sync using backend [require a refresh]
            if (matterDeltaDto != null && matterDeltaDto.NeedToRefresh)
            {
                // This only sets a session flag. The refresh cycle itself is started from the
                // finally block of SynchronizeData after the whole pass.
                SessionParameter.UpsertSessionParameter(new SessionParameter()
                {
                    ParameterName = "SYNCHRONIZATION_BACKEND_NEEDTOREFRESH",
                    ParameterValue = "YES"
                });
            }

            // On failure, none of the answer's matter or relation lists are applied.
            if (!syncStatus)
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download matters delta with error code {0}.", errorCode));
                SynchronizeMatters = false;
                return;
            }

            // Records whether anything changed locally; the closing broadcast is sent only when it
            // is true.
            bool EventsAvailable = false;

            List<string> deletedMatterIds = new List<string>();
            // The backend lists external identifiers. The list is rebuilt from the local
            // identifiers of matters that were found and deleted, so the broadcast carries local
            // ids and leaves out unknown ones; three external ids of which one is unknown give a
            // two-entry list.
            foreach (string deletedMatterId in matterDeltaDto.DeletedMatterIds)
            {
                Matter deleteMatter = Matter.GetMatterWithExternalIdentifier(deletedMatterId);
                if (deleteMatter != null)
                {
                    Matter.DeleteMatter(deleteMatter);
                    // Relations that have this matter on their right side are removed along with
                    // it.
                    TangoRelation.DeleteRelationWithRightIdentifier(deleteMatter.Identifier);

                    deletedMatterIds.Add(deleteMatter.Identifier);
                    EventsAvailable = true;
                }
            }
            matterDeltaDto.DeletedMatterIds = deletedMatterIds;

            // Updated matters are upserted without an existence check, and each one counts as a
            // change.
            foreach (Matter updateMatter in matterDeltaDto.UpdatedMatters)
            {
                Matter.UpsertMatter(updateMatter);
                EventsAvailable = true;
            }

            List<Matter> addedMatters = new List<Matter>();
            // An added matter that already exists locally under the same external identifier is
            // skipped and left out of the broadcast, so a repeated addition is neither stored
            // twice nor reported again.
            foreach (Matter addedMatter in matterDeltaDto.AddedMatters)
            {
                Matter matter = Matter.GetMatterWithExternalIdentifier(addedMatter.ExternalIdentifier);
                if (matter == null)
                {
                    Matter.UpsertMatter(addedMatter);
                    addedMatters.Add(addedMatter);
                    EventsAvailable = true;
                }
            }
            matterDeltaDto.AddedMatters = addedMatters;

            // Relation errors are logged and swallowed. The step continues and can still report
            // success for matters.
            try
            {
                foreach (TangoRelation relatedMatter in matterDeltaDto.RelatedMatters)
                {
                    // Only None and Deleted statuses are handled, and any other status leaves the
                    // relation alone. A None relation is stored only when its left external
                    // identifier matches a local matter, and it takes that matter's local
                    // identifier.
                    switch (relatedMatter.RelationStatus)
                    {
                        case TangoRelation.StatusTypes.None:
                            Matter tempmatter = Matter.GetMatterWithExternalIdentifier(relatedMatter.LeftEntityExternalIdentifier);
                            if (tempmatter != null)
                            {
                                relatedMatter.LeftEntityIdentifier = tempmatter.Identifier;
                                TangoRelation.UpsertRelation(relatedMatter);
                            }
                            break;
                        case TangoRelation.StatusTypes.Deleted:
                            TangoRelation.DeleteRelationWithExternalIdentifier(relatedMatter.ExternalIdentifier);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogErrorMessage("Related Matters Error", "Failed to synchronize data due to exception.", ex);
            }

            // Work-log items are matched by local Identifier. Each matching matter gets the
            // backend's error fields written and saved, and its entry in UpdatedMatters is
            // replaced with the full record from GetMatterDetails.
            foreach (WorkLog workLogItem in matterDeltaDto.WorkLogsItems)
            {
                Matter matterError = Matter.GetMatterWithIdentifier(workLogItem.Identifier);
                if (matterError != null)
                {
                    matterError.ErrorType = workLogItem.ErrorType;
                    matterError.HasError = workLogItem.HasError;
                    matterError.ErrorMessage = workLogItem.ErrorMessage;
                    EventsAvailable = true;
                    Matter.UpdateMatter(matterError);

                    Matter CombinedMatter = Matter.GetMatterDetails(matterError.Identifier, matterError.ExternalIdentifier);
                    matterDeltaDto.UpdatedMatters.RemoveAll(item => item.Identifier == matterError.Identifier);
                    matterDeltaDto.UpdatedMatters.Add(CombinedMatter);
                }
            }

            // Every updated entry is then reloaded through GetMatterDetails by local identifier,
            // and entries it cannot resolve are dropped from the broadcast list.
            List<Matter> filteredMatters = new List<Matter>();
            foreach (Matter combinemdcontact in matterDeltaDto.UpdatedMatters)
            {
                Matter CombinedMatter = Matter.GetMatterDetails(combinemdcontact.Identifier, null);
                if (CombinedMatter != null)
                {
                    filteredMatters.Add(CombinedMatter);
                }
            }
            matterDeltaDto.UpdatedMatters = filteredMatters;

            // Notify Ionic when synchronized matters
            if (EventsAvailable)
            {
                IonicBroadcast.MattersDelta(matterDeltaDto);
            }

        }

        /// <summary>
        /// Settles the outgoing change queue (EntityMobileDelta) from the backend's per-record
        /// results, before the rest of the answer is applied. Only items whose EntityTypeName is
        /// "MatterDto" or "TangoRelation" are read, each group in its own loop; items with any
        /// other type name are ignored.
        /// </summary>
        private void ProcessMattersWorklogItems(List<WorkLog> workLogItems)
        {
            // A snapshot taken before any item is handled. A delete result is acted on only when
            // its ExternalIdentifier appears in this list, so a delete for a matter no longer
            // marked as deleted is ignored.
            List<string> deletedMattersIds = Matter.GetMatterIdsWithDeleted();
            List<WorkLog> filteredmatters = new List<WorkLog>();

            foreach (WorkLog workLogItem in workLogItems.Where(item => item.EntityTypeName.Equals("MatterDto")).ToList())
            {
                switch (workLogItem.errorCode)
                {
                    // OK for an add or update removes the queue entry by local identifier. OK for
                    // a delete removes the queue entry, found through the matter's local
                    // identifier, and then removes the matter row.
                    case BackendErrorCode.OK:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Add:
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedMattersIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Matter.GetMatterWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Matter.DeleteMatterWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    // When the backend reports that the record does not exist, an update leaves
                    // the queue and a pending delete is completed locally just as for OK. An add
                    // with this code stays in the queue.
                    case BackendErrorCode.FailedWithRecordDoNotExist:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedMattersIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Matter.GetMatterWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Matter.DeleteMatterWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    // On access denied or conflict removal the local matter stays. A pending
                    // delete only loses its queue entry, and every other task loses its queue
                    // entry by local identifier.
                    case BackendErrorCode.AccessDeined:
                    case BackendErrorCode.RemovedByConflictResolution:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Delete:
                                if (deletedMattersIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Matter.GetMatterWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                }
                                break;
                            default:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                        }
                        break;
                    // These codes, and any code not listed, leave the queue entry where it is.
                    case BackendErrorCode.ErrorWithInformation:
                        break;
                    case BackendErrorCode.ResponseWithEmpty:
                        break;
                    case BackendErrorCode.ResourceNotFound:
                        break;
                    case BackendErrorCode.BackendNotProcess:
                        break;
                    default:
                        break;
                }
            }

            // Relation results never touch EntityMobileDelta. A successful add or update, a
            // not-found update and any refused task reset RelationStatus to None. Successful and
            // not-found deletes remove the relation row by local identifier.
            List<WorkLog> filteredRelations = new List<WorkLog>();
            foreach (WorkLog workLogItem in workLogItems.Where(item => item.EntityTypeName.Equals("TangoRelation")).ToList())
            {
                switch (workLogItem.errorCode)
                {
                    case BackendErrorCode.OK:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Add:
                            case OperationActions.Update:
                                TangoRelation tangoRelation = TangoRelation.GetRelationWithIdentifier(workLogItem.Identifier);
                                if (tangoRelation != null)
                                {
                                    tangoRelation.RelationStatus = TangoRelation.StatusTypes.None;
                                    TangoRelation.UpdateRelation(tangoRelation);
                                }
                                break;
                            case OperationActions.Delete:
                                TangoRelation.DeleteRelationWithIdentifier(workLogItem.Identifier);
                                break;
                        }
                        break;
                    case BackendErrorCode.FailedWithRecordDoNotExist:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Update:
                                TangoRelation relationUpdateError = TangoRelation.GetRelationWithIdentifier(workLogItem.Identifier);
                                if (relationUpdateError != null)
                                {
                                    relationUpdateError.RelationStatus = TangoRelation.StatusTypes.None;
                                    TangoRelation.UpdateRelation(relationUpdateError);
                                }
                                break;
                            case OperationActions.Delete:
                                TangoRelation.DeleteRelationWithIdentifier(workLogItem.Identifier);
                                break;
                        }
                        break;
                    case BackendErrorCode.AccessDeined:
                    case BackendErrorCode.RemovedByConflictResolution:
                        TangoRelation accessDeniedRelation = TangoRelation.GetRelationWithIdentifier(workLogItem.Identifier);
                        if (accessDeniedRelation != null)
                        {
                            accessDeniedRelation.RelationStatus = TangoRelation.StatusTypes.None;
                            TangoRelation.UpdateRelation(accessDeniedRelation);
                        }
                        break;
                    case BackendErrorCode.ErrorWithInformation:
                        break;
                    case BackendErrorCode.ResponseWithEmpty:
                        break;
                    case BackendErrorCode.ResourceNotFound:
                        break;
                    case BackendErrorCode.BackendNotProcess:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Same paging scheme as matters, starting from segment "0", skip 0 and get 500. Paging
        /// stops only when the cursor comes back null or empty. Contact-to-contact relations are
        /// cleared first and reinserted page by page. A failed page ends the loop.
        /// </summary>
        private void PerformContactsDownload(string accessToken, out bool synchronizedContacts, out BackendErrorCode errorCode)
        {
            synchronizedContacts = true;
            errorCode = BackendErrorCode.None;

            Contact.DeleteAll();
            TangoRelation.DeleteRelationWithEntityTypes(EntityTypes.Contact, EntityTypes.Contact);

            // The local is named EntitySequnceCode but holds a CurrentSequenceCode, so its JSON
            // also carries segment and month fields.
            var EntitySequnceCode = new CurrentSequenceCode();
            EntitySequnceCode.segment = "0";
            EntitySequnceCode.skipIndex = 0;
            EntitySequnceCode.getIndex = 500;

            string contactsLastSequenceCode = JsonConvert.SerializeObject(EntitySequnceCode);

            FirmSettings.ContactSettings contactSettings = FirmSettings.GetFirmSettings().contactSettings;

            IonicBroadcast.LoadingSpinner("Downloading " + contactSettings.Terminology, "Update");

            int downloadedCount = 0;

            while (contactsLastSequenceCode != null & contactsLastSequenceCode != "")
            {
                if (downloadedCount > 0)
                {
                    IonicBroadcast.LoadingSpinner("Downloaded " + downloadedCount + " " + contactSettings.Terminology, "Update");
                }
                if (!_backendService.DownloadContactsList(accessToken, contactsLastSequenceCode, out List<Contact> contactsList, out List<TangoRelation> tangoRelationList, out contactsLastSequenceCode, out errorCode))
                {
                    Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download contacts list with error code {0}.", errorCode));
                    IonicBroadcast.LoadingSpinner("", "Hide");
                    synchronizedContacts = false;
                    break;
                }
                else
                {
                    // The running total grows by each page's size even when the page is empty, and
                    // relations are inserted whenever the list is non-null.
                    if (contactsList != null)
                    {
                        downloadedCount += contactsList.Count;

                        IonicBroadcast.LoadingSpinner("Saving " + contactsList.Count + " " + contactSettings.Terminology, "Update");
                        Contact.InsertContact(contactsList);
                    }
                    if (tangoRelationList != null)
                    {
                        TangoRelation.InsertRelation(tangoRelationList);
                    }
                }
            } // while (contactsLastSequenceCode != null & contactsLastSequenceCode != "")

            // If there was no error, update session settings.
            if (synchronizedContacts)
            {
                // Contacts is broadcast, and the flags switch to delta mode, only after every page
                // succeeded.
                IonicBroadcast.Contacts();
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_CONTACTS_PERFORM_DOWNLOAD",
                    ParameterValue = "NO"
                });

                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_CONTACTS_PERFORM_SYNC",
                    ParameterValue = "YES"
                });
            }
        }

        /// <summary>
        /// Same exchange as PerformMattersDeltaSync, using the contact lists. The differences:
        /// relations are stored whatever their status, after both ends are resolved to local
        /// identifiers where possible, and a work-log entry replaces the updated entry with the
        /// contact object itself before all updated entries are reloaded through GetContactDetails.
        /// </summary>
        private void PerformContactsDeltaSync(string accessToken, out bool synchronizedContacts, out BackendErrorCode errorCode)
        {
            synchronizedContacts = true;
            errorCode = BackendErrorCode.None;

            // Response from backend of sync delta
            ContactDeltaDto contactDeltaDto;

            // Response for local updated contacts
            ContactDeltaDto contactDeltaDtoLocal = new ContactDeltaDto
            {
                AddedContacts = Contact.GetContactsWithAdded(),
                UpdatedContacts = Contact.GetContactsWithUpdated(),
                DeletedContactIds = Contact.GetContactIdsWithDeleted(),
                RelatedContacts = Contact.GetContactRelationsForSync(),
                WorkLogsItems = new List<WorkLog>()
            };

            List<EntityMobileDelta> EntityMobileDeltalist = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Contact);

            // The local changes travel as one JSON string built from contactDeltaDtoLocal, next to
            // the since-point.
            bool syncStatus = _backendService.DownloadContactsDelta(accessToken, lastStartSynctimeStamp, JsonConvert.SerializeObject(contactDeltaDtoLocal), out contactDeltaDto, out errorCode);
            if (contactDeltaDto != null && contactDeltaDto.RemoteOperation != null)
            {
                _remoteOperation = contactDeltaDto.RemoteOperation;
            }
            if (contactDeltaDto != null && contactDeltaDto.WorkLogsItems != null && contactDeltaDto.WorkLogsItems.Count > 0)
            {
                ProcessContactsWorklogItems(contactDeltaDto.WorkLogsItems);
            }

            // Update settings to make a complete cycle of sync using backend [require a refresh]
            if (contactDeltaDto != null && contactDeltaDto.NeedToRefresh)
            {
                SessionParameter.UpsertSessionParameter(new SessionParameter()
                {
                    ParameterName = "SYNCHRONIZATION_BACKEND_NEEDTOREFRESH",
                    ParameterValue = "YES"
                });
            }

            // An answer that reports failure still had its remote operation, work-log results and
            // refresh flag applied above.
            if (!syncStatus)
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download contacts delta with error code {0}.", errorCode));
                synchronizedContacts = false;
                return;
            }

            bool EventsAvailable = false;

            List<string> deletedContactIds = new List<string>();
            // Deleted contacts are reported by local identifier, and right-side relations go with
            // each contact, as for matters.
            foreach (string deletedContactId in contactDeltaDto.DeletedContactIds)
            {
                Contact deleteContact = Contact.GetContactWithExternalIdentifier(deletedContactId);
                if (deleteContact != null)
                {
                    Contact.DeleteContact(deleteContact);
                    TangoRelation.DeleteRelationWithRightIdentifier(deleteContact.Identifier);

                    deletedContactIds.Add(deleteContact.Identifier);
                    EventsAvailable = true;
                }
            }
            contactDeltaDto.DeletedContactIds = deletedContactIds;

            foreach (Contact updateContact in contactDeltaDto.UpdatedContacts)
            {
                Contact.UpsertContact(updateContact);
                EventsAvailable = true;
            }

            List<Contact> addedContacts = new List<Contact>();
            // A contact that already exists under the added external identifier is neither stored
            // again nor reported.
            foreach (Contact addedContact in contactDeltaDto.AddedContacts)
            {
                Contact contact = Contact.GetContactWithExternalIdentifier(addedContact.ExternalIdentifier);
                if (contact == null)
                {
                    Contact.UpsertContact(addedContact);
                    addedContacts.Add(addedContact);
                    EventsAvailable = true;
                }
            }
            contactDeltaDto.AddedContacts = addedContacts;

            try
            {
                // Each end is looked up separately by external identifier. An end with no local
                // contact keeps the identifier value it arrived with, and the relation is upserted
                // either way.
                foreach (TangoRelation relatedContact in contactDeltaDto.RelatedContacts)
                {
                    Contact LetContact = Contact.GetContactWithExternalIdentifier(relatedContact.LeftEntityExternalIdentifier);
                    if (LetContact != null)
                    {
                        relatedContact.LeftEntityIdentifier = LetContact.Identifier;
                    }
                    Contact RightContact = Contact.GetContactWithExternalIdentifier(relatedContact.RightEntityExternalIdentifier);
                    if (RightContact != null)
                    {
                        relatedContact.RightEntityIdentifier = RightContact.Identifier;
                    }
                    TangoRelation.UpsertRelation(relatedContact);
                }
            }
            catch (Exception ex)
            {
                Logger.LogErrorMessage("Contact Relations Error", "Failed to synchronize data due to exception.", ex);
            }

            foreach (WorkLog workLogItem in contactDeltaDto.WorkLogsItems)
            {

                // Work-log items are matched by local identifier, and the error fields are saved
                // on the contact.
                Contact contact = Contact.GetContactWithIdentifier(workLogItem.Identifier);
                if (contact != null)
                {
                    contact.ErrorType = workLogItem.ErrorType;
                    contact.HasError = workLogItem.HasError;
                    contact.ErrorMessage = workLogItem.ErrorMessage;
                    EventsAvailable = true;
                    Contact.UpdateContact(contact);

                    // Any earlier entry for this contact is removed before the updated contact is
                    // added, so it appears once in the list.
                    contactDeltaDto.UpdatedContacts.RemoveAll(item => item.Identifier == contact.Identifier);
                    contactDeltaDto.UpdatedContacts.Add(contact);
                }
            }

            // Every updated entry is reloaded through GetContactDetails by local identifier, and
            // entries it cannot find are dropped.
            List<Contact> filteredContacts = new List<Contact>();
            foreach (Contact combinemdcontact in contactDeltaDto.UpdatedContacts)
            {
                Contact CombinedContact = Contact.GetContactDetails(combinemdcontact.Identifier, null);
                if (CombinedContact != null)
                {
                    filteredContacts.Add(CombinedContact);
                }
            }
            contactDeltaDto.UpdatedContacts = filteredContacts;

            // Notify Ionic when synchronized contacts
            if (EventsAvailable)
            {
                IonicBroadcast.ContactsDelta(contactDeltaDto);
            }

        }

        /// <summary>
        /// Unlike the matters version, every work-log item is handled as a contact, because
        /// EntityTypeName is not checked. Completed deletes also remove the relations that have the
        /// contact's external identifier on their right side.
        /// </summary>
        private void ProcessContactsWorklogItems(List<WorkLog> workLogItems)
        {
            // Delete results are acted on only for external identifiers in this snapshot of
            // pending deletes.
            List<string> deletedContactsIds = Contact.GetContactIdsWithDeleted();
            foreach (WorkLog workLogItem in workLogItems)
            {
                switch (workLogItem.errorCode)
                {
                    case BackendErrorCode.OK:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Add:
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedContactsIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Contact.GetContactWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Contact.DeleteContactWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    // A not-found update leaves the queue, and a not-found pending delete is
                    // completed locally just as for OK.
                    case BackendErrorCode.FailedWithRecordDoNotExist:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedContactsIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Contact.GetContactWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Contact.DeleteContactWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.AccessDeined:
                    case BackendErrorCode.RemovedByConflictResolution:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Delete:
                                // No pending-delete check here. The queue entry is dropped only
                                // when the contact still exists locally.
                                Contact deniedContact = Contact.GetContactWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                if (deniedContact != null)
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(deniedContact.Identifier);
                                }
                                break;
                            default:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                        }
                        break;
                    // These codes and any other code leave the queue entry in place.
                    case BackendErrorCode.ErrorWithInformation:
                        break;
                    case BackendErrorCode.ResponseWithEmpty:
                        break;
                    case BackendErrorCode.ResourceNotFound:
                        break;
                    case BackendErrorCode.BackendNotProcess:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fetches all images in one request and attaches each non-null image to its contact;
        /// nothing is cleared first. The flags change only when a list came back, so a successful
        /// call with a null list leaves them as they were, and the download runs again next time
        /// while this step still reports success. After the images are applied, the contacts
        /// returned by GetContactsAsync(0, 50) are broadcast as updated.
        /// </summary>
        private void PerformContactImagesDownload(string accessToken, out bool synchronizedContactImages, out BackendErrorCode errorCode)
        {
            synchronizedContactImages = true;
            errorCode = BackendErrorCode.None;

            if (!_backendService.DownloadContactImagesList(accessToken, out List<ContactImage> contactsimageList, out errorCode))
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download contact images with error code {0}.", errorCode));
                synchronizedContactImages = false;
            }
            else
            {
                if (contactsimageList != null)
                {
                    foreach (ContactImage image in contactsimageList)
                    {
                        // Entries without image data are skipped.
                        if (image.Image != null)
                        {
                            Contact.UpdateContactWithImage(image);
                        }
                    }
                    IonicBroadcast.ContactsDelta(new ContactDeltaDto { UpdatedContacts = Contact.GetContactsAsync(0, 50) });
                    SessionParameter.UpsertSessionParameter(new SessionParameter
                    {
                        ParameterName = "SYNCHRONIZATION_CONTACTIMAGES_PERFORM_DOWNLOAD",
                        ParameterValue = "NO"
                    });
                    SessionParameter.UpsertSessionParameter(new SessionParameter
                    {
                        ParameterName = "SYNCHRONIZATION_CONTACTIMAGES_PERFORM_SYNC",
                        ParameterValue = "YES"
                    });
                }
            }


        }
        /// <summary>
        /// Sends locally added, updated and deleted images and applies the image changes in the
        /// answer. Unlike the other delta steps it reads no RemoteOperation or need-to-refresh
        /// flag, and it sends no broadcast.
        /// </summary>
        private void PerformContactImagesDeltaSync(string accessToken, out bool synchronizedContactImages, out BackendErrorCode errorCode)
        {
            synchronizedContactImages = true;
            errorCode = BackendErrorCode.None;

            // Response from backend of sync delta
            ContactImageDeltaDto contactDeltaDto;

            // Response for local updated contacts
            ContactImageDeltaDto contactDeltaDtoLocal = new ContactImageDeltaDto
            {
                AddedContactImages = ContactImage.GetContactImagesWithAdded(),
                UpdatedContactImages = ContactImage.GetContactImagesWithUpdated(),
                DeletedContactImageIds = ContactImage.GetContactImageIdsWithDeleted(),
                WorkLogsItems = new List<WorkLog>()
            };

            List<EntityMobileDelta> EntityMobileDeltalist = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Contact);

            bool syncStatus = _backendService.DownloadContactImagesDelta(accessToken, lastStartSynctimeStamp, JsonConvert.SerializeObject(contactDeltaDtoLocal), out contactDeltaDto, out errorCode);
            // Queue results are settled before syncStatus is checked, as in the other delta steps.
            if (contactDeltaDto != null && contactDeltaDto.WorkLogsItems != null && contactDeltaDto.WorkLogsItems.Count > 0)
            {
                ProcessContactImagesWorklogItems(contactDeltaDto.WorkLogsItems);
            }

            if (!syncStatus)
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download contact images delta with error code {0}.", errorCode));
                synchronizedContactImages = false;
                return;
            }

            bool EventsAvailable = false;
            List<Contact> removeContact = new List<Contact>();
            // Deleted ids are external identifiers shared by the image and its contact. The image
            // is deleted when it is found, and the contact lookup result is added to removeContact
            // whether or not it is null.
            foreach (string deletedContactId in contactDeltaDto.DeletedContactImageIds)
            {
                ContactImage deleteContactImage = ContactImage.GetContactImageWithExternalIdentifier(deletedContactId);
                if (deleteContactImage != null)
                {
                    ContactImage.DeleteContactImage(deleteContactImage);
                }
                Contact deleteContact = Contact.GetContactWithExternalIdentifier(deletedContactId);
                removeContact.Add(deleteContact);
                EventsAvailable = true;
            }

            // Updated and added images are both upserted, and their contacts are collected the
            // same way as for deletions.
            foreach (ContactImage updateContactImage in contactDeltaDto.UpdatedContactImages)
            {
                ContactImage.UpsertContactImage(updateContactImage);
                Contact contactOnContactimage = Contact.GetContactWithExternalIdentifier(updateContactImage.ExternalIdentifier);
                removeContact.Add(contactOnContactimage);
                EventsAvailable = true;
            }

            foreach (ContactImage addedContactImage in contactDeltaDto.AddedContactImages)
            {
                ContactImage.UpsertContactImage(addedContactImage);
                Contact contact = Contact.GetContactWithExternalIdentifier(addedContactImage.ExternalIdentifier);
                removeContact.Add(contact);
                EventsAvailable = true;
            }

            if (EventsAvailable)
            {
                ContactDeltaDto contactDelta = new ContactDeltaDto();
                contactDelta.UpdatedContacts = removeContact;
            }
        }

        /// <summary>
        /// Uses the overload that also takes EntityTypes.ContactImage, so it removes only image
        /// entries from the queue. OK clears the entry for every task, not-found clears it for
        /// updates and deletes, and access denied or conflict removal clears it for any task. No
        /// image rows change here.
        /// </summary>
        private void ProcessContactImagesWorklogItems(List<WorkLog> workLogItems)
        {
            List<string> deletedContactImageIds = ContactImage.GetContactImageIdsWithDeleted();
            foreach (WorkLog workLogItem in workLogItems)
            {
                switch (workLogItem.errorCode)
                {
                    case BackendErrorCode.OK:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Add:
                            case OperationActions.Update:
                            case OperationActions.Delete:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(EntityTypes.ContactImage, workLogItem.Identifier);
                                break;
                        }
                        break;
                    case BackendErrorCode.FailedWithRecordDoNotExist:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Update:
                            case OperationActions.Delete:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(EntityTypes.ContactImage, workLogItem.Identifier);
                                break;
                        }
                        break;
                    case BackendErrorCode.AccessDeined:
                    case BackendErrorCode.RemovedByConflictResolution:
                        EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(EntityTypes.ContactImage, workLogItem.Identifier);
                        break;
                    case BackendErrorCode.ErrorWithInformation:
                        break;
                    case BackendErrorCode.ResponseWithEmpty:
                        break;
                    case BackendErrorCode.ResourceNotFound:
                        break;
                    case BackendErrorCode.BackendNotProcess:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Pages like matters, but with get 100 and a month window (fromMonths, toMonths) taken
        /// from the calendar settings. Paging stops only when the cursor comes back null or empty.
        /// Contact-to-calendar relations are cleared first.
        /// </summary>
        private void PerformCalendarsDownload(string accessToken, out bool synchronizedCalendars, out BackendErrorCode errorCode)
        {
            synchronizedCalendars = true;
            errorCode = BackendErrorCode.None;

            Calendar.DeleteAll();
            TangoRelation.DeleteRelationWithEntityTypes(EntityTypes.Contact, EntityTypes.Calendar);

            FirmSettings.CalendarSettings calendarSettings = FirmSettings.GetFirmSettings().calendarSettings;
            string calendarLastSequenceCode = JsonConvert.SerializeObject(new CurrentSequenceCode
            {
                segment = "0",
                skipIndex = 0,
                getIndex = 100,
                fromMonths = calendarSettings.CalendarKeepOldMonths,
                toMonths = calendarSettings.CalendarKeepNextMonths
            });

            IonicBroadcast.LoadingSpinner("Downloading " + calendarSettings.Terminology, "Update");

            int downloadedCount = 0;

            // The failure branch does not leave the loop. Whether another request follows depends
            // on the cursor that the failed call wrote back.
            while (calendarLastSequenceCode != null & calendarLastSequenceCode != "")
            {
                if (downloadedCount > 0)
                {
                    IonicBroadcast.LoadingSpinner("Downloaded " + downloadedCount + " " + calendarSettings.Terminology, "Update");
                }
                if (!_backendService.DownloadCalendarsList(accessToken, calendarLastSequenceCode, out List<Calendar> calendarsList, out List<TangoRelation> tangoRelationList, out calendarLastSequenceCode, out errorCode))
                {
                    Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download calendars list with error code {0}.", errorCode));
                    IonicBroadcast.LoadingSpinner("", "Hide");
                    synchronizedCalendars = false;
                }
                else
                {
                    if (calendarsList != null)
                    {
                        downloadedCount += calendarsList.Count;

                        IonicBroadcast.LoadingSpinner("Saving " + calendarsList.Count + " " + calendarSettings.Terminology, "Update");
                        Calendar.InsertCalendar(calendarsList);
                    }
                    if (tangoRelationList != null)
                    {
                        TangoRelation.InsertRelation(tangoRelationList);
                    }
                }
            } // while (calendarLastSequenceCode != null & calendarLastSequenceCode != "")

            // If there was no error, update session settings.
            if (synchronizedCalendars)
            {
                // Calendars is broadcast and the flags switch to delta mode only when no page
                // failed during the loop.
                IonicBroadcast.Calendars();
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_CALENDARS_PERFORM_DOWNLOAD",
                    ParameterValue = "NO"
                });
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_CALENDARS_PERFORM_SYNC",
                    ParameterValue = "YES"
                });
            }
        }

        /// <summary>
        /// Sends local calendar changes together with a serialized CronJobs fetch request, then
        /// applies the answer like the other delta steps.
        /// </summary>
        private void PerformCalendarsDeltaSync(string accessToken, out bool synchronizedCalendars, out BackendErrorCode errorCode)
        {
            synchronizedCalendars = true;
            errorCode = BackendErrorCode.None;

            CronJobs.FetchNewData cronJobsFetchNewData;

            // On ordinary passes the fetch request is built from lastStartSynctimeStamp. During a
            // data refresh it is built from an empty string instead.
            if (!_isDataRefreshProcessing)
            {
                cronJobsFetchNewData = CronJobs.ScheduleFetchNewData(lastStartSynctimeStamp);
            }
            else
            {
                cronJobsFetchNewData = CronJobs.ScheduleFetchNewData("");
            }
            // Response for local updated calendars
            CalendarDeltaDto calendarDeltaDtoLocal = new CalendarDeltaDto
            {
                AddedCalendars = Calendar.GetCalendarsWithAdded(),
                UpdatedCalendars = Calendar.GetCalendarsWithUpdated(),
                DeletedCalendarIds = Calendar.GetCalendarIdsWithDeleted(),
                RelatedCalendars = Calendar.GetCalendarRelations(),
                WorkLogsItems = new List<WorkLog>()
            };

            // Response from backend of sync delta
            CalendarDeltaDto calendarDeltaDto;

            List<EntityMobileDelta> EntityMobileDeltalist = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Calendar);

            // Two JSON strings go to the backend here: the cron fetch request and the local
            // calendar changes.
            bool syncStatus = _backendService.DownloadCalendarsDelta(accessToken, lastStartSynctimeStamp, JsonConvert.SerializeObject(cronJobsFetchNewData), JsonConvert.SerializeObject(calendarDeltaDtoLocal), out calendarDeltaDto, out errorCode);

            if (calendarDeltaDto != null && calendarDeltaDto.RemoteOperation != null)
            {
                _remoteOperation = calendarDeltaDto.RemoteOperation;
            }
            if (calendarDeltaDto != null && calendarDeltaDto.WorkLogsItems != null && calendarDeltaDto.WorkLogsItems.Count > 0)
            {
                ProcessCalendarsWorklogItems(calendarDeltaDto.WorkLogsItems);
            }

            // Update settings to make a complete cycle of sync using backend [require a refresh]
            if (calendarDeltaDto != null && calendarDeltaDto.NeedToRefresh)
            {
                SessionParameter.UpsertSessionParameter(new SessionParameter()
                {
                    ParameterName = "SYNCHRONIZATION_BACKEND_NEEDTOREFRESH",
                    ParameterValue = "YES"
                });
            }

            if (!syncStatus)
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download calendars delta with error code {0}.", errorCode));
                synchronizedCalendars = false;
                return;
            }

            bool EventsAvailable = false;

            List<string> deletedCalendarIds = new List<string>();
            foreach (string deletedCalendarId in calendarDeltaDto.DeletedCalendarIds)
            {
                // One external identifier can map to several local calendars. All of them are
                // deleted, each one's local identifier is reported, and each one's right-side
                // relations are removed.
                foreach (Calendar deleteCalendar in Calendar.GetCalendarListWithExternalIdentifier(deletedCalendarId))
                {
                    if (deleteCalendar != null)
                    {
                        Calendar.DeleteCalendar(deleteCalendar);
                        TangoRelation.DeleteRelationWithRightIdentifier(deleteCalendar.Identifier);
                        deletedCalendarIds.Add(deleteCalendar.Identifier);
                        EventsAvailable = true;
                    }
                }
            }
            calendarDeltaDto.DeletedCalendarIds = deletedCalendarIds;

            // Each updated calendar is upserted, and then UpdateRelationWithRight is called with
            // its local and external identifiers.
            foreach (Calendar updateCalendar in calendarDeltaDto.UpdatedCalendars)
            {
                Calendar.UpsertCalendar(updateCalendar);
                TangoRelation.UpdateRelationWithRight(updateCalendar.Identifier, updateCalendar.ExternalIdentifier);
                EventsAvailable = true;
            }

            // Added calendars are upserted without an existence check, and the added list is
            // broadcast as received, unlike matters or to-dos.
            foreach (Calendar addedCalendar in calendarDeltaDto.AddedCalendars)
            {
                Calendar.UpsertCalendar(addedCalendar);
                EventsAvailable = true;
            }

            // When relations are present, the whole list is upserted in one call, whatever each
            // relation's status.
            if (calendarDeltaDto.RelatedCalendars != null)
            {
                TangoRelation.UpsertRelation(calendarDeltaDto.RelatedCalendars);
            }

            foreach (WorkLog workLogItem in calendarDeltaDto.WorkLogsItems)
            {

                // The error fields from the work log are saved on the local calendar, and it
                // replaces any earlier entry in UpdatedCalendars.
                Calendar calendar = Calendar.GetCalendarWithIdentifier(workLogItem.Identifier);
                if (calendar != null)
                {
                    calendar.ErrorType = workLogItem.ErrorType;
                    calendar.HasError = workLogItem.HasError;
                    calendar.ErrorMessage = workLogItem.ErrorMessage;
                    EventsAvailable = true;
                    Calendar.UpdateCalendar(calendar);

                    calendarDeltaDto.UpdatedCalendars.RemoveAll(item => item.Identifier == calendar.Identifier);
                    calendarDeltaDto.UpdatedCalendars.Add(calendar);
                }
            }

            // Notify Ionic when synchronized calendars
            if (EventsAvailable)
            {
                IonicBroadcast.CalendarsDelta(calendarDeltaDto);
            }

        }

        /// <summary>
        /// Same rules as the contact version, except that ResponseWithEmpty also completes a
        /// pending delete. There is no default branch, so any code not listed leaves the queue
        /// entry in place.
        /// </summary>
        private void ProcessCalendarsWorklogItems(List<WorkLog> workLogItems)
        {
            List<string> deletedCalendarIds = Calendar.GetCalendarIdsWithDeleted();
            foreach (WorkLog workLogItem in workLogItems)
            {
                switch (workLogItem.errorCode)
                {
                    case BackendErrorCode.OK:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Add:
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedCalendarIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Calendar.GetCalendarWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Calendar.DeleteCalendarWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.FailedWithRecordDoNotExist:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedCalendarIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Calendar.GetCalendarWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Calendar.DeleteCalendarWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.ResponseWithEmpty:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Delete:
                                if (deletedCalendarIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Calendar.GetCalendarWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Calendar.DeleteCalendarWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.AccessDeined:
                    case BackendErrorCode.RemovedByConflictResolution:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Delete:
                                // Looked up by external identifier without the pending-delete
                                // check. The queue entry is dropped only when the calendar exists
                                // locally.
                                Calendar deniedCalendar = Calendar.GetCalendarWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                if (deniedCalendar != null)
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(deniedCalendar.Identifier);
                                }
                                break;
                            default:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                        }
                        break;
                    case BackendErrorCode.ErrorWithInformation:
                        break;
                    case BackendErrorCode.ResourceNotFound:
                    case BackendErrorCode.BackendNotProcess:
                        break;
                }
            }
        }
        /// <summary>
        /// A single request with no paging. Employees and user-to-user relations are cleared first,
        /// then the returned employees and relations are stored. After a failure the table stays
        /// empty and the download flag stays on, so the next pass retries.
        /// </summary>
        private void PerformEmployeesDownload(string accessToken, out bool synchronizedEmployees, out BackendErrorCode errorCode)
        {
            synchronizedEmployees = true;
            errorCode = BackendErrorCode.None;

            Employee.DeleteAll();
            TangoRelation.DeleteRelationWithEntityTypes(EntityTypes.Users, EntityTypes.Users);

            IonicBroadcast.LoadingSpinner("Downloading Employees", "Update");

            if (!_backendService.DownloadEmployeesList(accessToken, out List<Employee> employeesList, out List<TangoRelation> tangoRelationList, out errorCode))
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download employees list with error code {0}.", errorCode));
                IonicBroadcast.LoadingSpinner("", "Hide");
                synchronizedEmployees = false;
            }
            else
            {
                if (employeesList != null)
                {
                    IonicBroadcast.LoadingSpinner("Saving " + employeesList.Count + " Employees", "Update");
                    Employee.InsertEmployee(employeesList);
                }
                if (tangoRelationList != null)
                {
                    TangoRelation.InsertRelation(tangoRelationList);
                }
            }

            // If there was no error, update session settings.
            if (synchronizedEmployees)
            {
                IonicBroadcast.Employees();
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_EMPLOYEES_PERFORM_DOWNLOAD",
                    ParameterValue = "NO"
                });
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_EMPLOYEES_PERFORM_SYNC",
                    ParameterValue = "YES"
                });
            }
        }

        /// <summary>
        /// A read-only exchange: nothing local is sent, and there is no work-log or need-to-refresh
        /// handling. A RemoteOperation in the answer is still recorded, even when the call reports
        /// failure.
        /// </summary>
        private void PerformEmployeesDeltaSync(string accessToken, out bool synchronizedEmployees, out BackendErrorCode errorCode)
        {
            synchronizedEmployees = true;
            errorCode = BackendErrorCode.None;

            // Response from backend of sync delta
            EmployeeDeltaDto employeeDeltaDto;

            bool syncStatus = _backendService.DownloadEmployeesDelta(accessToken, lastStartSynctimeStamp, out employeeDeltaDto, out errorCode);

            if (employeeDeltaDto != null && employeeDeltaDto.RemoteOperation != null)
            {
                _remoteOperation = employeeDeltaDto.RemoteOperation;
            }

            if (!syncStatus)
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download employees delta with error code {0}.", errorCode));
                synchronizedEmployees = false;
                return;
            }

            bool EventsAvailable = false;

            List<string> deletedEmployeeIds = new List<string>();
            foreach (string deletedEmployeeId in employeeDeltaDto.DeletedEmployeeIds)
            {
                Employee deleteEmployee = Employee.GetEmployeeWithExternalIdentifier(deletedEmployeeId);
                if (deleteEmployee != null)
                {
                    // Relations that name the employee's external identifier on either side are
                    // removed.
                    Employee.DeleteEmployee(deleteEmployee);
                    TangoRelation.DeleteRelationWithRightExternalIdentifier(deleteEmployee.ExternalIdentifier);
                    TangoRelation.DeleteRelationWithLeftExternalIdentifier(deleteEmployee.ExternalIdentifier);
                    deletedEmployeeIds.Add(deleteEmployee.Identifier);
                    EventsAvailable = true;
                }
            }
            employeeDeltaDto.DeletedEmployeeIds = deletedEmployeeIds;

            // Updates and additions are both plain upserts, and each counts as a change for the
            // broadcast.
            foreach (Employee updateEmployee in employeeDeltaDto.UpdatedEmployees)
            {
                Employee.UpsertEmployee(updateEmployee);
                EventsAvailable = true;
            }

            foreach (Employee addedEmployee in employeeDeltaDto.AddedEmployees)
            {
                Employee.UpsertEmployee(addedEmployee);
                EventsAvailable = true;
            }

            try
            {
                foreach (TangoRelation relatedEmployee in employeeDeltaDto.RelatedEmployees)
                {
                    // None, Added and Updated relations are stored with their left side switched
                    // to the local employee's identifier, and are skipped when that employee is
                    // unknown. Deleted relations are removed by the relation's external
                    // identifier.
                    switch (relatedEmployee.RelationStatus)
                    {
                        case TangoRelation.StatusTypes.None:
                        case TangoRelation.StatusTypes.Added:
                        case TangoRelation.StatusTypes.Updated:
                            Employee tempemployee = Employee.GetEmployeeWithExternalIdentifier(relatedEmployee.LeftEntityExternalIdentifier);
                            if (tempemployee != null)
                            {
                                relatedEmployee.LeftEntityIdentifier = tempemployee.Identifier;
                                TangoRelation.UpsertRelation(relatedEmployee);
                            }
                            break;
                        case TangoRelation.StatusTypes.Deleted:
                            TangoRelation.DeleteRelationWithExternalIdentifier(relatedEmployee.ExternalIdentifier);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogErrorMessage("Related Matters Error", "Failed to synchronize data due to exception.", ex);
            }

            // Notify Ionic when synchronized employees
            if (EventsAvailable)
            {
                IonicBroadcast.EmployeesDelta(employeeDeltaDto);
            }
        }

        /// <summary>
        /// Pages with get 500 and a month window from the time-entry settings, after clearing time
        /// cards and their contact relations. A failed page ends the loop, and the flags stay as
        /// they were.
        /// </summary>
        private void PerformTimeCardsDownload(string accessToken, out bool synchronizedTimeCards, out BackendErrorCode errorCode)
        {
            synchronizedTimeCards = true;
            errorCode = BackendErrorCode.None;

            TimeCard.DeleteAll();
            TangoRelation.DeleteRelationWithEntityTypes(EntityTypes.Contact, EntityTypes.TimeCard);

            FirmSettings.TimeEntrySettings timeentrySettings = FirmSettings.GetFirmSettings().timeentrySettings;
            string ttimecardLastSequenceCode = JsonConvert.SerializeObject(new CurrentSequenceCode
            {
                segment = "0",
                skipIndex = 0,
                getIndex = 500,
                fromMonths = timeentrySettings.TimeEntryKeepOldMonths,
                toMonths = timeentrySettings.TimeEntryKeepNextMonths
            });

            IonicBroadcast.LoadingSpinner("Downloading " + timeentrySettings.Terminology, "Update");

            int downloadedCount = 0;
            while (ttimecardLastSequenceCode != null & ttimecardLastSequenceCode != "")
            {
                if (downloadedCount > 0)
                {
                    IonicBroadcast.LoadingSpinner("Downloaded " + downloadedCount + " " + timeentrySettings.Terminology, "Update");
                }
                if (!_backendService.DownloadTimeCardsList(accessToken, ttimecardLastSequenceCode, out List<TimeCard> timecardsList, out List<TangoRelation> tangoRelationList, out ttimecardLastSequenceCode, out errorCode))
                {
                    Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download timecards list with error code {0}.", errorCode));
                    IonicBroadcast.LoadingSpinner("", "Hide");
                    synchronizedTimeCards = false;
                    break;
                }
                else
                {
                    if (timecardsList != null)
                    {
                        downloadedCount += timecardsList.Count;

                        IonicBroadcast.LoadingSpinner("Saving " + timecardsList.Count + " " + timeentrySettings.Terminology, "Update");
                        TimeCard.InsertTimeCard(timecardsList);
                    }
                    if (tangoRelationList != null)
                    {
                        TangoRelation.InsertRelation(tangoRelationList);
                    }
                }
            }

            // If there was no error, update session settings.
            if (synchronizedTimeCards)
            {
                IonicBroadcast.TimeCards();
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_TIMECARDS_PERFORM_DOWNLOAD",
                    ParameterValue = "NO"
                });
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_TIMECARDS_PERFORM_SYNC",
                    ParameterValue = "YES"
                });
            }
        }

        /// <summary>
        /// Works like the other delta steps, but keeps only the current user's time cards locally:
        /// a card whose Employee external identifier differs from IdentityLookup.currentUser is
        /// skipped or removed. The broadcast is sent when any added, updated or deleted list is
        /// non-empty; there is no events flag here.
        /// </summary>
        private void PerformTimeCardsDeltaSync(string accessToken, out bool synchronizedTimeCards, out BackendErrorCode errorCode)
        {
            synchronizedTimeCards = true;
            errorCode = BackendErrorCode.None;

            // Response from backend of sync delta
            TimeCardDeltaDto timecardDeltaDto;

            // Response for local updated timecards
            TimeCardDeltaDto timecardDeltaDtoLocal = new TimeCardDeltaDto
            {
                AddedTimeCards = TimeCard.GetTimeCardsWithAdded(),
                UpdatedTimeCards = TimeCard.GetTimeCardsWithUpdated(),
                DeletedTimeCardIds = TimeCard.GetTimeCardIdsWithDeleted(),
                RelatedTimeCards = TimeCard.GetTimeCardRelationsForSync(),
                WorkLogsItems = new List<WorkLog>()
            };

            bool syncStatus = _backendService.DownloadTimeCardsDelta(accessToken, lastStartSynctimeStamp, JsonConvert.SerializeObject(timecardDeltaDtoLocal), out timecardDeltaDto, out errorCode);
            if (timecardDeltaDto != null && timecardDeltaDto.RemoteOperation != null)
            {
                _remoteOperation = timecardDeltaDto.RemoteOperation;
            }
            if (timecardDeltaDto != null && timecardDeltaDto.WorkLogsItems != null && timecardDeltaDto.WorkLogsItems.Count > 0)
            {
                ProcessTimeCardsWorklogItems(timecardDeltaDto.WorkLogsItems);
            }

            // Update settings to make a complete cycle of sync using backend [require a refresh]
            if (timecardDeltaDto != null && timecardDeltaDto.NeedToRefresh)
            {
                SessionParameter.UpsertSessionParameter(new SessionParameter()
                {
                    ParameterName = "SYNCHRONIZATION_BACKEND_NEEDTOREFRESH",
                    ParameterValue = "YES"
                });
            }

            if (!syncStatus)
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download timecards delta with error code {0}.", errorCode));
                synchronizedTimeCards = false;
                return;
            }

            // Deletions are reported by local identifier. Cards removed later because they belong
            // to another user are appended to this same list.
            List<string> deletedTimeCardIds = new List<string>();
            foreach (string deletedTimeCardId in timecardDeltaDto.DeletedTimeCardIds)
            {
                TimeCard deleteTimeCard = TimeCard.GetTimeCardWithExternalIdentifier(deletedTimeCardId);
                if (deleteTimeCard != null)
                {
                    TimeCard.DeleteTimeCard(deleteTimeCard);
                    TangoRelation.DeleteRelationWithRightIdentifier(deleteTimeCard.Identifier);
                    deletedTimeCardIds.Add(deleteTimeCard.Identifier);
                }
            }
            timecardDeltaDto.DeletedTimeCardIds = deletedTimeCardIds;

            List<TimeCard> addedTimecards = new List<TimeCard>();
            // An added card is stored only when it belongs to the current user and no card with
            // its external identifier is present yet.
            foreach (TimeCard addedTimeCard in timecardDeltaDto.AddedTimeCards)
            {
                if (addedTimeCard.Employee.ExternalIdentifier == IdentityLookup.currentUser)
                {

                    if (TimeCard.GetTimeCardWithExternalIdentifier(addedTimeCard.ExternalIdentifier) == null)
                    {

                        addedTimecards.Add(addedTimeCard);
                        TimeCard.UpsertTimeCard(addedTimeCard);
                    }
                }
            }
            timecardDeltaDto.AddedTimeCards = addedTimecards;

            List<TimeCard> updatedTimecards = new List<TimeCard>();
            // Each updated card is routed by whether a local card with the same external
            // identifier exists and whose card it is. Existing and someone else's: deleted with
            // its right-side relations and reported as deleted. Existing and the user's: upserted
            // and reported as updated. Missing and the user's: upserted and reported as added.
            // Missing and someone else's: ignored.
            foreach (TimeCard updateTimeCard in timecardDeltaDto.UpdatedTimeCards)
            {
                TimeCard ExistCard = TimeCard.GetTimeCardWithExternalIdentifier(updateTimeCard.ExternalIdentifier);
                if (ExistCard != null)
                {
                    if (updateTimeCard.Employee.ExternalIdentifier != IdentityLookup.currentUser)
                    {
                        timecardDeltaDto.DeletedTimeCardIds.Add(ExistCard.Identifier);
                        TimeCard.DeleteTimeCard(ExistCard);
                        TangoRelation.DeleteRelationWithRightIdentifier(ExistCard.Identifier);
                    }
                    else
                    {
                        updatedTimecards.Add(updateTimeCard);
                        TimeCard.UpsertTimeCard(updateTimeCard);
                    }
                }
                else
                {
                    if (updateTimeCard.Employee.ExternalIdentifier == IdentityLookup.currentUser)
                    {
                        timecardDeltaDto.AddedTimeCards.Add(updateTimeCard);
                        TimeCard.UpsertTimeCard(updateTimeCard);
                    }
                }
                // Runs for every updated card, whichever branch was taken above.
                TangoRelation.UpdateRelationWithRight(updateTimeCard.Identifier, updateTimeCard.ExternalIdentifier);
            }
            timecardDeltaDto.UpdatedTimeCards = updatedTimecards;

            try
            {
                foreach (TangoRelation relatedTimeCard in timecardDeltaDto.RelatedTimeCards)
                {
                    switch (relatedTimeCard.RelationStatus)
                    {
                        // None relations are stored as they arrive. Added and Updated ones are
                        // reset to None before they are stored, and Deleted ones are removed by
                        // external identifier.
                        case TangoRelation.StatusTypes.None:
                            TangoRelation.UpsertRelation(relatedTimeCard);
                            break;
                        case TangoRelation.StatusTypes.Added:
                        case TangoRelation.StatusTypes.Updated:
                            relatedTimeCard.RelationStatus = TangoRelation.StatusTypes.None;
                            TangoRelation.UpsertRelation(relatedTimeCard);
                            break;
                        case TangoRelation.StatusTypes.Deleted:
                            TangoRelation.DeleteRelationWithExternalIdentifier(relatedTimeCard.ExternalIdentifier);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogErrorMessage("Related Timecards Error", "Failed to synchronize data due to exception.", ex);
            }

            // The error fields are saved on the card, which then replaces any entry with the same
            // local identifier in UpdatedTimeCards. That is enough to make the broadcast condition
            // below true.
            foreach (WorkLog workLogItem in timecardDeltaDto.WorkLogsItems)
            {
                TimeCard tempTimeCard = TimeCard.GetTimeCardWithIdentifier(workLogItem.Identifier);
                if (tempTimeCard != null)
                {
                    tempTimeCard.ErrorType = workLogItem.ErrorType;
                    tempTimeCard.HasError = workLogItem.HasError;
                    tempTimeCard.ErrorMessage = workLogItem.ErrorMessage;
                    TimeCard.UpdateTimeCard(tempTimeCard);

                    timecardDeltaDto.UpdatedTimeCards.RemoveAll(item => item.Identifier == tempTimeCard.Identifier);
                    timecardDeltaDto.UpdatedTimeCards.Add(tempTimeCard);

                }
            }

            if (timecardDeltaDto.AddedTimeCards.Count > 0 || timecardDeltaDto.UpdatedTimeCards.Count > 0 || timecardDeltaDto.DeletedTimeCardIds.Count > 0)
            {
                IonicBroadcast.TimeCardsDelta(timecardDeltaDto);
            }
        }

        /// <summary>
        /// Same as ProcessCalendarsWorklogItems, except that access denied or conflict removal
        /// drops the queue entry by local identifier for every task, deletes included.
        /// </summary>
        private void ProcessTimeCardsWorklogItems(List<WorkLog> workLogItems)
        {
            List<string> deletedTimeCardsIds = TimeCard.GetTimeCardIdsWithDeleted();
            foreach (WorkLog workLogItem in workLogItems)
            {
                switch (workLogItem.errorCode)
                {
                    case BackendErrorCode.OK:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Add:
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedTimeCardsIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(TimeCard.GetTimeCardWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    TimeCard.DeleteTimeCardWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.FailedWithRecordDoNotExist:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedTimeCardsIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(TimeCard.GetTimeCardWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    TimeCard.DeleteTimeCardWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.ResponseWithEmpty:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Delete:
                                if (deletedTimeCardsIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(TimeCard.GetTimeCardWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    TimeCard.DeleteTimeCardWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.AccessDeined:
                    case BackendErrorCode.RemovedByConflictResolution:
                        EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                        break;
                    case BackendErrorCode.ErrorWithInformation:
                        break;
                    case BackendErrorCode.ResourceNotFound:
                    case BackendErrorCode.BackendNotProcess:
                        break;
                }
            }
        }

        /// <summary>
        /// A single request with no paging, after clearing projects and contact-to-project
        /// relations. Unlike most downloads, nothing is broadcast on success.
        /// </summary>
        private void PerformProjectsDownload(string accessToken, out bool synchronizedProjects, out BackendErrorCode errorCode)
        {
            synchronizedProjects = true;
            errorCode = BackendErrorCode.None;

            Project.DeleteAll();
            TangoRelation.DeleteRelationWithEntityTypes(EntityTypes.Contact, EntityTypes.Project);

            IonicBroadcast.LoadingSpinner("Downloading Projects", "Update");

            if (!_backendService.DownloadProjectList(accessToken, out List<Project> projectsList, out List<TangoRelation> tangoRelationList, out errorCode))
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download projects list with error code {0}.", errorCode));
                IonicBroadcast.LoadingSpinner("", "Hide");
                synchronizedProjects = false;
            }
            else
            {
                if (projectsList != null)
                {
                    IonicBroadcast.LoadingSpinner("Saving " + projectsList.Count + " Projects", "Update");
                    Project.InsertProject(projectsList);
                }
                if (tangoRelationList != null)
                {
                    TangoRelation.InsertRelation(tangoRelationList);
                }
            }

            // If there was no error, update session settings.
            if (synchronizedProjects)
            {
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_PROJECTS_PERFORM_DOWNLOAD",
                    ParameterValue = "NO"
                });
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_PROJECTS_PERFORM_SYNC",
                    ParameterValue = "YES"
                });
            }
        }

        /// <summary>
        /// Applies the backend's project changes only. Nothing local is sent, and nothing is
        /// broadcast.
        /// </summary>
        private void PerformProjectsDeltaSync(string accessToken, out bool synchronizedProjects, out BackendErrorCode errorCode)
        {
            synchronizedProjects = true;
            errorCode = BackendErrorCode.None;

            if (!_backendService.DownloadProjectsDelta(accessToken, lastStartSynctimeStamp, out ProjectsDeltaDto projectsDelta, out errorCode))
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download projects delta with error code {0}.", errorCode));
                synchronizedProjects = false;
            }
            else
            {
                foreach (string deletedProjectsId in projectsDelta.DeletedProjects)
                {
                    Project deleteProject = Project.GetProjectWithExternalIdentifier(deletedProjectsId);
                    if (deleteProject != null)
                    {
                        Project.DeleteProject(deleteProject);
                        TangoRelation.DeleteRelationWithRightIdentifier(deleteProject.Identifier);
                    }
                }
                foreach (Project updateProject in projectsDelta.UpdatedProjects)
                {
                    Project.UpsertProject(updateProject);
                    // For every updated project, relations with that project on their right side
                    // are removed, so afterwards its relations are only those that RelatedProjects
                    // upserts below.
                    TangoRelation.DeleteRelationWithRightExternalIdentifier(updateProject.ExternalIdentifier);
                }
                // Added projects are upserted without an existence check.
                foreach (Project addedProject in projectsDelta.AddedProjects)
                {
                    Project.UpsertProject(addedProject);
                }
                if (projectsDelta.RelatedProjects != null)
                {
                    TangoRelation.UpsertRelation(projectsDelta.RelatedProjects);
                }
            }
        }

        /// <summary>
        /// Pages with get 100 and a month window from the task settings, after clearing to-dos and
        /// their contact relations. Paging stops only when the cursor comes back null or empty.
        /// </summary>
        private void PerformToDosDownload(string accessToken, out bool synchronizedToDos, out BackendErrorCode errorCode)
        {
            synchronizedToDos = true;
            errorCode = BackendErrorCode.None;

            ToDos.DeleteAll();
            TangoRelation.DeleteRelationWithEntityTypes(EntityTypes.Contact, EntityTypes.ToDos);

            FirmSettings.TaskSettings taskSettings = FirmSettings.GetFirmSettings().taskSettings;
            string todoLastSequenceCode = JsonConvert.SerializeObject(new CurrentSequenceCode
            {
                segment = "0",
                skipIndex = 0,
                getIndex = 100,
                fromMonths = taskSettings.TaskKeepOldMonths,
                toMonths = taskSettings.TaskKeepNextMonths
            });

            IonicBroadcast.LoadingSpinner("Downloading " + taskSettings.Terminology, "Update");

            int downloadedCount = 0;
            while (todoLastSequenceCode != null & todoLastSequenceCode != "")
            {
                if (downloadedCount > 0)
                {
                    IonicBroadcast.LoadingSpinner("Downloaded " + downloadedCount + " " + taskSettings.Terminology, "Update");
                }
                // As for calendars, the failure branch does not break out of the loop; the cursor
                // written back decides whether another request follows.
                if (!_backendService.DownloadToDosList(accessToken, todoLastSequenceCode, out List<ToDos> todosLists, out List<TangoRelation> tangoRelationList, out todoLastSequenceCode, out errorCode))
                {
                    Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download todos list with error code {0}.", errorCode));
                    IonicBroadcast.LoadingSpinner("", "Hide");
                    synchronizedToDos = false;
                }
                else
                {
                    if (todosLists != null)
                    {
                        downloadedCount += todosLists.Count;

                        IonicBroadcast.LoadingSpinner("Saving " + todosLists.Count + " " + taskSettings.Terminology, "Update");
                        ToDos.InsertToDos(todosLists);
                    }
                    if (tangoRelationList != null)
                    {
                        TangoRelation.InsertRelation(tangoRelationList);
                    }
                }
            }

            // If there was no error, update session settings.
            if (synchronizedToDos)
            {
                IonicBroadcast.ToDos();
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_TODOS_PERFORM_DOWNLOAD",
                    ParameterValue = "NO"
                });
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_TODOS_PERFORM_SYNC",
                    ParameterValue = "YES"
                });
            }
        }

        /// <summary>
        /// Combines the calendar rules for deletions and updates (several local rows per external
        /// identifier, relation refresh on update) with the matter rule for additions (skip ones
        /// already present).
        /// </summary>
        private void PerformToDosDeltaSync(string accessToken, out bool synchronizedToDos, out BackendErrorCode errorCode)
        {
            synchronizedToDos = true;
            errorCode = BackendErrorCode.None;

            // Response from backend of sync delta
            ToDosDeltaDto todoDeltaDto;

            // Response for local updated todos
            ToDosDeltaDto todoDeltaDtoLocal = new ToDosDeltaDto
            {
                AddedToDos = ToDos.GetToDosWithAdded(),
                UpdatedToDos = ToDos.GetToDosWithUpdated(),
                DeletedToDoIds = ToDos.GetToDoIdsWithDeleted(),
                RelatedToDos = ToDos.GetTodoRelations(),
                WorkLogsItems = new List<WorkLog>()
            };

            List<EntityMobileDelta> EntityMobileDeltalist = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ToDos);

            bool syncStatus = _backendService.DownloadToDosDelta(accessToken, lastStartSynctimeStamp, JsonConvert.SerializeObject(todoDeltaDtoLocal), out todoDeltaDto, out errorCode);

            if (todoDeltaDto != null && todoDeltaDto.RemoteOperation != null)
            {
                _remoteOperation = todoDeltaDto.RemoteOperation;
            }
            if (todoDeltaDto != null && todoDeltaDto.WorkLogsItems != null && todoDeltaDto.WorkLogsItems.Count > 0)
            {
                ProcessToDosWorklogItems(todoDeltaDto.WorkLogsItems);
            }

            // Update settings to make a complete cycle of sync using backend [require a refresh]
            if (todoDeltaDto != null && todoDeltaDto.NeedToRefresh)
            {
                SessionParameter.UpsertSessionParameter(new SessionParameter()
                {
                    ParameterName = "SYNCHRONIZATION_BACKEND_NEEDTOREFRESH",
                    ParameterValue = "YES"
                });
            }

            if (!syncStatus)
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download todos delta with error code {0}.", errorCode));
                synchronizedToDos = false;
                return;
            }

            bool EventsAvailable = false;

            List<string> deletedTodoIds = new List<string>();
            foreach (string deletedToDoId in todoDeltaDto.DeletedToDoIds)
            {
                // Every local to-do sharing the deleted external identifier is removed and
                // reported by its local identifier.
                foreach (ToDos deleteTodo in ToDos.GetToDosListWithExternalIdentifier(deletedToDoId))
                {
                    if (deleteTodo != null)
                    {
                        ToDos.DeleteToDos(deleteTodo);
                        TangoRelation.DeleteRelationWithRightIdentifier(deleteTodo.Identifier);

                        deletedTodoIds.Add(deleteTodo.Identifier);
                        EventsAvailable = true;
                    }
                }
            }
            todoDeltaDto.DeletedToDoIds = deletedTodoIds;

            foreach (ToDos updateToDo in todoDeltaDto.UpdatedToDos)
            {
                ToDos.UpsertToDos(updateToDo);
                TangoRelation.UpdateRelationWithRight(updateToDo.Identifier, updateToDo.ExternalIdentifier);
                EventsAvailable = true;
            }

            List<ToDos> addedTodos = new List<ToDos>();
            foreach (ToDos addedToDo in todoDeltaDto.AddedToDos)
            {
                // An added to-do already present under its external identifier is neither stored
                // again nor reported.
                ToDos todos = ToDos.GetToDosWithExternalIdentifier(addedToDo.ExternalIdentifier);
                if (todos == null)
                {
                    ToDos.UpsertToDos(addedToDo);
                    addedTodos.Add(addedToDo);
                    EventsAvailable = true;
                }
            }
            todoDeltaDto.AddedToDos = addedTodos;

            // When relations are present, the whole list is upserted in one call.
            if (todoDeltaDto.RelatedToDos != null)
            {
                TangoRelation.UpsertRelation(todoDeltaDto.RelatedToDos);
            }

            foreach (WorkLog workLogItem in todoDeltaDto.WorkLogsItems)
            {
                // The error fields are saved on the to-do, which then replaces any earlier entry
                // in UpdatedToDos.
                ToDos todo = ToDos.GetToDosWithIdentifier(workLogItem.Identifier);
                if (todo != null)
                {
                    todo.ErrorType = workLogItem.ErrorType;
                    todo.HasError = workLogItem.HasError;
                    todo.ErrorMessage = workLogItem.ErrorMessage;
                    EventsAvailable = true;
                    ToDos.UpdateToDos(todo);
                    todoDeltaDto.UpdatedToDos.RemoveAll(item => item.Identifier == todo.Identifier);
                    todoDeltaDto.UpdatedToDos.Add(todo);
                }
            }

            // Notify Ionic when synchronized todos
            if (EventsAvailable)
            {
                IonicBroadcast.ToDosDelta(todoDeltaDto);
            }

        }

        /// <summary>
        /// Same rules as ProcessTimeCardsWorklogItems, applied to to-dos and their right-side
        /// relations.
        /// </summary>
        private void ProcessToDosWorklogItems(List<WorkLog> workLogItems)
        {
            List<string> deletedToDosIds = ToDos.GetToDoIdsWithDeleted();
            foreach (WorkLog workLogItem in workLogItems)
            {
                switch (workLogItem.errorCode)
                {
                    case BackendErrorCode.OK:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Add:
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedToDosIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(ToDos.GetToDosWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    ToDos.DeleteToDosWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.FailedWithRecordDoNotExist:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedToDosIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(ToDos.GetToDosWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    ToDos.DeleteToDosWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.ResponseWithEmpty:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Delete:
                                if (deletedToDosIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(ToDos.GetToDosWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    ToDos.DeleteToDosWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.AccessDeined:
                    case BackendErrorCode.RemovedByConflictResolution:
                        EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                        break;
                    case BackendErrorCode.ErrorWithInformation:
                        break;
                    case BackendErrorCode.ResourceNotFound:
                    case BackendErrorCode.BackendNotProcess:
                        break;
                }
            }
        }

        /// <summary>
        /// Pages with get 100 and a month window from the note settings, after clearing notes and
        /// contact-to-note relations. A failed page does not leave the loop.
        /// </summary>
        private void PerformNotesDownload(string accessToken, out bool synchronizedNotes, out BackendErrorCode errorCode)
        {
            synchronizedNotes = true;
            errorCode = BackendErrorCode.None;

            Note.DeleteAll();

            TangoRelation.DeleteRelationWithEntityTypes(EntityTypes.Contact, EntityTypes.Note);

            FirmSettings.NoteSettings noteSettings = FirmSettings.GetFirmSettings().noteSettings;
            string noteLastSequenceCode = JsonConvert.SerializeObject(new CurrentSequenceCode
            {
                segment = "0",
                skipIndex = 0,
                getIndex = 100,
                fromMonths = noteSettings.NoteKeepOldMonths,
                toMonths = noteSettings.NoteKeepNextMonths
            });

            IonicBroadcast.LoadingSpinner("Downloading " + noteSettings.Terminology, "Update");

            int downloadedCount = 0;
            while (noteLastSequenceCode != null & noteLastSequenceCode != "")
            {
                if (downloadedCount > 0)
                {
                    IonicBroadcast.LoadingSpinner("Downloaded " + downloadedCount + " " + noteSettings.Terminology, "Update");
                }
                if (!_backendService.DownloadNotesList(accessToken, noteLastSequenceCode, out List<Note> notesList, out List<TangoRelation> tangoRelationList, out noteLastSequenceCode, out errorCode))
                {
                    Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download notes list with error code {0}.", errorCode));
                    IonicBroadcast.LoadingSpinner("", "Hide");
                    synchronizedNotes = false;
                }
                else
                {
                    if (notesList != null)
                    {
                        downloadedCount += notesList.Count;

                        IonicBroadcast.LoadingSpinner("Saving " + notesList.Count + " " + noteSettings.Terminology, "Update");
                        Note.InsertNote(notesList);
                    }
                    if (tangoRelationList != null)
                    {
                        TangoRelation.InsertRelation(tangoRelationList);
                    }
                }
            }

            // If there was no error, update session settings.
            if (synchronizedNotes)
            {
                IonicBroadcast.Notes();
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_NOTES_PERFORM_DOWNLOAD",
                    ParameterValue = "NO"
                });
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_NOTES_PERFORM_SYNC",
                    ParameterValue = "YES"
                });
            }
        }

        /// <summary>
        /// Same exchange as PerformCallsDeltaSync below, using the note lists. Additions already
        /// present by external identifier are skipped, and updates refresh right-side relations.
        /// </summary>
        private void PerformNotesDeltaSync(string accessToken, out bool synchronizedNotes, out BackendErrorCode errorCode)
        {
            synchronizedNotes = true;
            errorCode = BackendErrorCode.None;

            // Response for local updated notes
            NoteDeltaDto noteDeltaDtoLocal = new NoteDeltaDto
            {
                AddedNotes = Note.GetNotesWithAdded(),
                UpdatedNotes = Note.GetNotesWithUpdated(),
                DeletedNoteIds = Note.GetNoteIdsWithDeleted(),
                RelatedNotes = Note.GetNoteRelations(),
                WorkLogsItems = new List<WorkLog>()
            };

            // Response from backend of sync delta
            NoteDeltaDto noteDeltaDto;

            List<EntityMobileDelta> EntityMobileDeltalist = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Note);

            bool syncStatus = _backendService.DownloadNotesDelta(accessToken, lastStartSynctimeStamp, JsonConvert.SerializeObject(noteDeltaDtoLocal), out noteDeltaDto, out errorCode);

            if (noteDeltaDto != null && noteDeltaDto.RemoteOperation != null)
            {
                _remoteOperation = noteDeltaDto.RemoteOperation;
            }

            if (noteDeltaDto != null && noteDeltaDto.WorkLogsItems != null && noteDeltaDto.WorkLogsItems.Count > 0)
            {
                ProcessNotesWorklogItems(noteDeltaDto.WorkLogsItems);
            }

            // Update settings to make a complete cycle of sync using backend [require a refresh]
            if (noteDeltaDto != null && noteDeltaDto.NeedToRefresh)
            {
                SessionParameter.UpsertSessionParameter(new SessionParameter()
                {
                    ParameterName = "SYNCHRONIZATION_BACKEND_NEEDTOREFRESH",
                    ParameterValue = "YES"
                });
            }

            if (!syncStatus)
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download notes delta with error code {0}.", errorCode));
                synchronizedNotes = false;
                return;
            }

            bool EventsAvailable = false;

            List<string> deletedNoteIds = new List<string>();
            // Deleted notes are looked up one per external identifier and reported by local
            // identifier.
            foreach (string deletedNoteId in noteDeltaDto.DeletedNoteIds)
            {
                Note deleteNote = Note.GetNoteWithExternalIdentifier(deletedNoteId);
                if (deleteNote != null)
                {
                    Note.DeleteNote(deleteNote);
                    TangoRelation.DeleteRelationWithRightIdentifier(deleteNote.Identifier);

                    deletedNoteIds.Add(deleteNote.Identifier);
                    EventsAvailable = true;
                }
            }
            noteDeltaDto.DeletedNoteIds = deletedNoteIds;

            foreach (Note updateNote in noteDeltaDto.UpdatedNotes)
            {
                Note.UpsertNote(updateNote);
                TangoRelation.UpdateRelationWithRight(updateNote.Identifier, updateNote.ExternalIdentifier);
                EventsAvailable = true;
            }

            List<Note> addedNotes = new List<Note>();
            // A note that already exists under the added external identifier is skipped and left
            // out of the broadcast.
            foreach (Note addedNote in noteDeltaDto.AddedNotes)
            {
                Note note = Note.GetNoteWithExternalIdentifier(addedNote.ExternalIdentifier);
                if (note == null)
                {

                    Note.UpsertNote(addedNote);
                    addedNotes.Add(addedNote);
                    EventsAvailable = true;
                }
            }
            noteDeltaDto.AddedNotes = addedNotes;

            // When relations are present, the whole list is upserted in one call, whatever each
            // relation's status.
            if (noteDeltaDto.RelatedNotes != null)
            {
                TangoRelation.UpsertRelation(noteDeltaDto.RelatedNotes);
            }

            foreach (WorkLog workLogItem in noteDeltaDto.WorkLogsItems)
            {

                Note note = Note.GetNoteWithIdentifier(workLogItem.Identifier);
                if (note != null)
                {
                    note.ErrorType = workLogItem.ErrorType;
                    note.HasError = workLogItem.HasError;
                    note.ErrorMessage = workLogItem.ErrorMessage;
                    EventsAvailable = true;
                    Note.UpdateNote(note);
                    noteDeltaDto.UpdatedNotes.RemoveAll(item => item.Identifier == note.Identifier);
                    noteDeltaDto.UpdatedNotes.Add(note);
                }
            }

            // Notify Ionic when synchronized notes
            if (EventsAvailable)
            {
                IonicBroadcast.NotesDelta(noteDeltaDto);
            }

        }

        /// <summary>
        /// Same rules as ProcessTimeCardsWorklogItems, applied to notes.
        /// </summary>
        private void ProcessNotesWorklogItems(List<WorkLog> workLogItems)
        {
            List<string> deletedNotesIds = Note.GetNoteIdsWithDeleted();
            foreach (WorkLog workLogItem in workLogItems)
            {
                switch (workLogItem.errorCode)
                {
                    case BackendErrorCode.OK:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Add:
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedNotesIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Note.GetNoteWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Note.DeleteNoteWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.FailedWithRecordDoNotExist:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedNotesIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Note.GetNoteWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Note.DeleteNoteWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.ResponseWithEmpty:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Delete:
                                if (deletedNotesIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Note.GetNoteWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Note.DeleteNoteWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.AccessDeined:
                    case BackendErrorCode.RemovedByConflictResolution:
                        EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                        break;
                    case BackendErrorCode.ErrorWithInformation:
                        break;
                    case BackendErrorCode.ResourceNotFound:
                    case BackendErrorCode.BackendNotProcess:
                        break;
                }
            }
        }

        /// <summary>
        /// Pages with get 100 and a month window from the call settings, after clearing calls and
        /// contact-to-call relations. It is the only full download that hides the spinner whatever
        /// the outcome.
        /// </summary>
        private void PerformCallsDownload(string accessToken, out bool synchronizedCalls, out BackendErrorCode errorCode)
        {
            synchronizedCalls = true;
            errorCode = BackendErrorCode.None;

            Call.DeleteAll();

            TangoRelation.DeleteRelationWithEntityTypes(EntityTypes.Contact, EntityTypes.Call);

            FirmSettings.CallSettings callSettings = FirmSettings.GetFirmSettings().callSettings;
            string callLastSequenceCode = JsonConvert.SerializeObject(new CurrentSequenceCode
            {
                segment = "0",
                skipIndex = 0,
                getIndex = 100,
                fromMonths = callSettings.CallKeepOldMonths,
                toMonths = callSettings.CallKeepNextMonths
            });

            IonicBroadcast.LoadingSpinner("Downloading " + callSettings.Terminology, "Update");

            int downloadedCount = 0;
            while (callLastSequenceCode != null & callLastSequenceCode != "")
            {
                if (downloadedCount > 0)
                {
                    IonicBroadcast.LoadingSpinner("Downloaded " + downloadedCount + " " + callSettings.Terminology, "Update");
                }
                // As in the other month-window downloads, a failed request leaves the loop running
                // as long as the returned cursor is non-empty.
                if (!_backendService.DownloadCallsList(accessToken, callLastSequenceCode, out List<Call> callslists, out List<TangoRelation> tangoRelationList, out callLastSequenceCode, out errorCode))
                {
                    Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download calls list with error code {0}.", errorCode));
                    IonicBroadcast.LoadingSpinner("", "Hide");
                    synchronizedCalls = false;
                }
                else
                {
                    if (callslists != null)
                    {
                        downloadedCount += callslists.Count;

                        IonicBroadcast.LoadingSpinner("Saving " + callslists.Count + " " + callSettings.Terminology, "Update");
                        Call.InsertCall(callslists);
                    }
                    if (tangoRelationList != null)
                    {
                        TangoRelation.InsertRelation(tangoRelationList);
                    }
                }
            }

            // If there was no error, update session settings.
            if (synchronizedCalls)
            {
                IonicBroadcast.Calls();
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_CALLS_PERFORM_DOWNLOAD",
                    ParameterValue = "NO"
                });
                SessionParameter.UpsertSessionParameter(new SessionParameter
                {
                    ParameterName = "SYNCHRONIZATION_CALLS_PERFORM_SYNC",
                    ParameterValue = "YES"
                });
            }
            // Runs whether or not the download succeeded.
            IonicBroadcast.LoadingSpinner("", "Hide");
        }

        /// <summary>
        /// Sends locally added, updated and deleted calls with their relations, then applies the
        /// answer. The remote operation, work-log results and refresh flag are taken before
        /// syncStatus is checked. After that come deletions reported by local id, upserts with
        /// relation refresh, additions not yet present, the relation list, and error fields from
        /// the work log.
        /// </summary>
        private void PerformCallsDeltaSync(string accessToken, out bool synchronizedCalls, out BackendErrorCode errorCode)
        {
            synchronizedCalls = true;
            errorCode = BackendErrorCode.None;

            // Response for local updated calls
            CallDeltaDto callDeltaDtoLocal = new CallDeltaDto
            {
                AddedCalls = Call.GetCallsWithAdded(),
                UpdatedCalls = Call.GetCallsWithUpdated(),
                DeletedCallIds = Call.GetCallIdsWithDeleted(),
                RelatedCalls = Call.GetCallRelations(),
                WorkLogsItems = new List<WorkLog>()
            };

            // Response from backend of sync delta
            CallDeltaDto callDeltaDto;

            List<EntityMobileDelta> EntityMobileDeltalist = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Call);

            bool syncStatus = _backendService.DownloadCallsDelta(accessToken, lastStartSynctimeStamp, JsonConvert.SerializeObject(callDeltaDtoLocal), out callDeltaDto, out errorCode);

            if (callDeltaDto != null && callDeltaDto.RemoteOperation != null)
            {
                _remoteOperation = callDeltaDto.RemoteOperation;
            }

            if (callDeltaDto != null && callDeltaDto.WorkLogsItems != null && callDeltaDto.WorkLogsItems.Count > 0)
            {
                ProcessCallsWorklogItems(callDeltaDto.WorkLogsItems);
            }

            // Update settings to make a complete cycle of sync using backend [require a refresh]
            if (callDeltaDto != null && callDeltaDto.NeedToRefresh)
            {
                SessionParameter.UpsertSessionParameter(new SessionParameter()
                {
                    ParameterName = "SYNCHRONIZATION_BACKEND_NEEDTOREFRESH",
                    ParameterValue = "YES"
                });
            }

            if (!syncStatus)
            {
                Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to download calls delta with error code {0}.", errorCode));
                synchronizedCalls = false;
                return;
            }

            bool EventsAvailable = false;

            List<string> deletedCallIds = new List<string>();
            // Calls unknown locally are skipped and do not count as a change.
            foreach (string deletedCallId in callDeltaDto.DeletedCallIds)
            {
                Call deleteCall = Call.GetCallWithExternalIdentifier(deletedCallId);
                if (deleteCall != null)
                {
                    Call.DeleteCall(deleteCall);
                    TangoRelation.DeleteRelationWithRightIdentifier(deleteCall.Identifier);
                    deletedCallIds.Add(deleteCall.Identifier);
                    EventsAvailable = true;
                }
            }
            callDeltaDto.DeletedCallIds = deletedCallIds;

            // Each updated call is upserted, and its right-side relations are updated with its
            // local and external identifiers.
            foreach (Call updateCall in callDeltaDto.UpdatedCalls)
            {
                Call.UpsertCall(updateCall);
                TangoRelation.UpdateRelationWithRight(updateCall.Identifier, updateCall.ExternalIdentifier);
                EventsAvailable = true;
            }

            List<Call> addedCalls = new List<Call>();
            foreach (Call addedCall in callDeltaDto.AddedCalls)
            {
                Call call = Call.GetCallWithExternalIdentifier(addedCall.ExternalIdentifier);
                if (call == null)
                {

                    Call.UpsertCall(addedCall);
                    addedCalls.Add(addedCall);
                    EventsAvailable = true;
                }
            }
            callDeltaDto.AddedCalls = addedCalls;

            if (callDeltaDto.RelatedCalls != null)
            {
                TangoRelation.UpsertRelation(callDeltaDto.RelatedCalls);
            }

            // The error fields are saved on the call, which then replaces any earlier entry in
            // UpdatedCalls and counts as a change.
            foreach (WorkLog workLogItem in callDeltaDto.WorkLogsItems)
            {

                Call call = Call.GetCallWithIdentifier(workLogItem.Identifier);
                if (call != null)
                {
                    call.ErrorType = workLogItem.ErrorType;
                    call.HasError = workLogItem.HasError;
                    call.ErrorMessage = workLogItem.ErrorMessage;
                    EventsAvailable = true;
                    Call.UpdateCall(call);
                    callDeltaDto.UpdatedCalls.RemoveAll(item => item.Identifier == call.Identifier);
                    callDeltaDto.UpdatedCalls.Add(call);
                }
            }

            // Notify Ionic when synchronized calls
            if (EventsAvailable)
            {
                IonicBroadcast.CallsDelta(callDeltaDto);
            }

        }

        /// <summary>
        /// Same rules as ProcessTimeCardsWorklogItems, applied to calls and their right-side
        /// relations.
        /// </summary>
        private void ProcessCallsWorklogItems(List<WorkLog> workLogItems)
        {
            List<string> deletedCallsIds = Call.GetCallIdsWithDeleted();
            foreach (WorkLog workLogItem in workLogItems)
            {
                switch (workLogItem.errorCode)
                {
                    case BackendErrorCode.OK:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Add:
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedCallsIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Call.GetCallWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Call.DeleteCallWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.FailedWithRecordDoNotExist:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Update:
                                EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                                break;
                            case OperationActions.Delete:
                                if (deletedCallsIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Call.GetCallWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Call.DeleteCallWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.ResponseWithEmpty:
                        switch (workLogItem.TaskName)
                        {
                            case OperationActions.Delete:
                                if (deletedCallsIds.Exists(item => item.Equals(workLogItem.ExternalIdentifier)))
                                {
                                    EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(Call.GetCallWithExternalIdentifier(workLogItem.ExternalIdentifier).Identifier);
                                    Call.DeleteCallWithExternalIdentifier(workLogItem.ExternalIdentifier);
                                    TangoRelation.DeleteRelationWithRightExternalIdentifier(workLogItem.ExternalIdentifier);
                                }
                                break;
                        }
                        break;
                    case BackendErrorCode.AccessDeined:
                    case BackendErrorCode.RemovedByConflictResolution:
                        EntityMobileDelta.DeleteEntityMobileDeltaWithIdentifier(workLogItem.Identifier);
                        break;
                    case BackendErrorCode.ErrorWithInformation:
                        break;
                    case BackendErrorCode.ResourceNotFound:
                    case BackendErrorCode.BackendNotProcess:
                        break;
                }
            }
        }

        /// <summary>
        /// Chooses the external-types action from two session flags. A YES download flag picks the
        /// full download even when the sync flag is also YES; otherwise a YES sync flag picks the
        /// delta; with neither, the step counts as done. errorCode starts at OK and then takes
        /// whatever the chosen method reports.
        /// </summary>
        private bool SynchronizeExternalTypes(string accessToken, out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            Logger.LogInfoMessage("Data synchronizer", "Starting synchronization for External Types...");
            if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_EXTERNALTYPES_PERFORM_DOWNLOAD").ParameterValue == "YES")
            {
                PerformExternalTypesDownload(accessToken, out success, out errorCode);
            }
            else if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_EXTERNALTYPES_PERFORM_SYNC").ParameterValue == "YES")
            {
                PerformExternalTypesDeltaSync(accessToken, out success, out errorCode);
            }
            else
            {
                success = true;
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do for  External Types...");
            }

            return success;
        }

        /// <summary>
        /// Same choice for workcodes. After a successful full download the delta flag is YES, so
        /// later passes take the delta branch.
        /// </summary>
        private bool SynchronizeWorkCodes(string accessToken, out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            Logger.LogInfoMessage("Data synchronizer", "Starting synchronization for workcodes...");
            if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_WORKCODES_PERFORM_DOWNLOAD").ParameterValue == "YES")
            {
                PerformWorkcodesDownload(accessToken, out success, out errorCode);
            }
            else if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_WORKCODES_PERFORM_SYNC").ParameterValue == "YES")
            {
                PerformWorkcodesDeltaSync(accessToken, out success, out errorCode);
            }
            else
            {
                success = true;
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do for Workcodes...");
            }

            return success;
        }

        /// <summary>
        /// Same choice for matters. A failed download leaves the download flag at YES, so the full
        /// download is tried again on the next pass.
        /// </summary>
        private bool SynchronizeMatters(string accessToken, out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            Logger.LogInfoMessage("Data synchronizer", "Starting synchronization for Matters...");
            if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_MATTERS_PERFORM_DOWNLOAD").ParameterValue == "YES")
            {
                PerformMattersDownload(accessToken, out success, out errorCode);
            }
            else if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_MATTERS_PERFORM_SYNC").ParameterValue == "YES")
            {
                PerformMattersDeltaSync(accessToken, out success, out errorCode);
            }
            else
            {
                success = true;
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do for  Matters...");
            }

            return success;
        }

        /// <summary>
        /// Same choice for contacts.
        /// </summary>
        private bool SynchronizeContacts(string accessToken, out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            Logger.LogInfoMessage("Data synchronizer", "Starting synchronization for main contacts...");
            if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_CONTACTS_PERFORM_DOWNLOAD").ParameterValue == "YES")
            {
                PerformContactsDownload(accessToken, out success, out errorCode);
            }
            else if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_CONTACTS_PERFORM_SYNC").ParameterValue == "YES")
            {
                PerformContactsDeltaSync(accessToken, out success, out errorCode);
            }
            else
            {
                success = true;
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do for main contacts...");
            }

            return success;
        }

        /// <summary>
        /// Same choice for calendars.
        /// </summary>
        private bool SynchronizeCalendars(string accessToken, out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            Logger.LogInfoMessage("Data synchronizer", "Starting synchronization for calendars...");
            if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_CALENDARS_PERFORM_DOWNLOAD").ParameterValue == "YES")
            {
                PerformCalendarsDownload(accessToken, out success, out errorCode);
            }
            else if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_CALENDARS_PERFORM_SYNC").ParameterValue == "YES")
            {
                PerformCalendarsDeltaSync(accessToken, out success, out errorCode);
            }
            else
            {
                success = true;
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do for calendars...");
            }

            return success;
        }

        /// <summary>
        /// Same choice for employees.
        /// </summary>
        private bool SynchronizeEmployees(string accessToken, out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            Logger.LogInfoMessage("Data synchronizer", "Starting synchronization for employees...");
            if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_EMPLOYEES_PERFORM_DOWNLOAD").ParameterValue == "YES")
            {
                PerformEmployeesDownload(accessToken, out success, out errorCode);
            }
            else if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_EMPLOYEES_PERFORM_SYNC").ParameterValue == "YES")
            {
                PerformEmployeesDeltaSync(accessToken, out success, out errorCode);
            }
            else
            {
                success = true;
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do for employees...");
            }

            return success;
        }

        /// <summary>
        /// Same choice for time cards.
        /// </summary>
        private bool SynchronizeTimeCards(string accessToken, out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            Logger.LogInfoMessage("Data synchronizer", "Starting synchronization for timecards...");
            if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_TIMECARDS_PERFORM_DOWNLOAD").ParameterValue == "YES")
            {
                PerformTimeCardsDownload(accessToken, out success, out errorCode);
            }
            else if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_TIMECARDS_PERFORM_SYNC").ParameterValue == "YES")
            {
                PerformTimeCardsDeltaSync(accessToken, out success, out errorCode);
            }
            else
            {
                success = true;
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do for timecards...");
            }

            return success;
        }

        /// <summary>
        /// Same choice for projects.
        /// </summary>
        private bool SynchronizeProjects(string accessToken, out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            Logger.LogInfoMessage("Data synchronizer", "Starting synchronization for projects...");
            if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_PROJECTS_PERFORM_DOWNLOAD").ParameterValue == "YES")
            {
                PerformProjectsDownload(accessToken, out success, out errorCode);
            }
            else if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_PROJECTS_PERFORM_SYNC").ParameterValue == "YES")
            {
                PerformProjectsDeltaSync(accessToken, out success, out errorCode);
            }
            else
            {
                success = true;
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do for projects...");
            }

            return success;
        }

        /// <summary>
        /// Same choice for to-dos.
        /// </summary>
        private bool SynchronizeToDos(string accessToken, out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            Logger.LogInfoMessage("Data synchronizer", "Starting synchronization for todos...");
            if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_TODOS_PERFORM_DOWNLOAD").ParameterValue == "YES")
            {
                PerformToDosDownload(accessToken, out success, out errorCode);
            }
            else if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_TODOS_PERFORM_SYNC").ParameterValue == "YES")
            {
                PerformToDosDeltaSync(accessToken, out success, out errorCode);
            }
            else
            {
                success = true;
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do for todos...");
            }

            return success;
        }

        /// <summary>
        /// Same choice for notes.
        /// </summary>
        private bool SynchronizeNotes(string accessToken, out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            Logger.LogInfoMessage("Data synchronizer", "Starting synchronization for notes...");
            if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_NOTES_PERFORM_DOWNLOAD").ParameterValue == "YES")
            {
                PerformNotesDownload(accessToken, out success, out errorCode);
            }
            else if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_NOTES_PERFORM_SYNC").ParameterValue == "YES")
            {
                PerformNotesDeltaSync(accessToken, out success, out errorCode);
            }
            else
            {
                success = true;
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do for notes...");
            }

            return success;
        }

        /// <summary>
        /// Same choice for calls.
        /// </summary>
        private bool SynchronizeCalls(string accessToken, out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            Logger.LogInfoMessage("Data synchronizer", "Starting synchronization for calls...");
            if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_CALLS_PERFORM_DOWNLOAD").ParameterValue == "YES")
            {
                PerformCallsDownload(accessToken, out success, out errorCode);
            }
            else if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_CALLS_PERFORM_SYNC").ParameterValue == "YES")
            {
                PerformCallsDeltaSync(accessToken, out success, out errorCode);
            }
            else
            {
                success = true;
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do for calls...");
            }

            return success;
        }

        /// <summary>
        /// Same choice for contact images, using the CONTACTIMAGES flags that ResetDownloadSettings
        /// sets.
        /// </summary>
        private bool SynchronizeContactImages(string accessToken, out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            Logger.LogInfoMessage("Data synchronizer", "Starting synchronization for contact images...");
            if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_CONTACTIMAGES_PERFORM_DOWNLOAD").ParameterValue == "YES")
            {
                PerformContactImagesDownload(accessToken, out success, out errorCode);
            }
            else if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_CONTACTIMAGES_PERFORM_SYNC").ParameterValue == "YES")
            {
                PerformContactImagesDeltaSync(accessToken, out success, out errorCode);
            }
            else
            {
                success = true;
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do for contact images...");
            }

            return success;
        }
        /// <summary>
        /// Runs one pass when the synchronizer is awake, running and idle, and returns true both
        /// for a finished pass and for a skipped one. A pass sets up its timestamps, runs the
        /// entity steps in order until one fails, and records whether the pass succeeded. Its
        /// finally block then restores flags, runs any remote operation and may queue a forced
        /// refresh.
        /// </summary>
        private bool SynchronizeData(out BackendErrorCode errorCode)
        {
            bool success = true;
            errorCode = BackendErrorCode.OK;

            if (_isAwake && _isRunning && (!_isProcessing))
            {
                _isProcessing = true;

                try
                {
                    Logger.LogInfoMessage("Data synchronizer", "Starting synchronization pass...");
                    IonicBroadcast.SyncStarted();
                    // Tells Xamarin.Forms subscribers that a pass has begun. This method sends no
                    // matching false message.
                    MessagingCenter.Send<object, bool>(new object(), "DATA_SYNCHRONIZER_STATUS_MESSAGE", true);

                    // Read once and used for every backend call in the pass.
                    string accessToken = SessionParameter.GetSessionParameter("SESSION_ACCESS_TOKEN").ParameterValue;

                    FirmSettings firmsettings = FirmSettings.GetFirmSettings();

                    // A stored timestamp of "0" marks a first run, or the first run after
                    // ResetDownloadSettings. The current UTC ticks are stored, the next cron
                    // schedule is set to now plus CronJobsIntervalDays days (also in ticks), and
                    // the long-download message is shown.
                    if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_LAST_SYNC_TIMESTAMP").ParameterValue == "0")
                    {
                        SessionParameter session;
                        session = new SessionParameter
                        {
                            ParameterName = "SYNCHRONIZATION_LAST_SYNC_TIMESTAMP",
                            ParameterValue = string.Format("{0}", DateTime.UtcNow.Ticks)
                        };
                        SessionParameter.UpsertSessionParameter(session);
                        int  cronjobsIntervalDays = firmsettings.cronSettings.CronJobsIntervalDays;
                        session = new SessionParameter
                        {
                            ParameterName = "CRON_JOBS_NEXT_SCHEDULE",
                            ParameterValue = string.Format("{0}", DateTime.UtcNow.AddDays(cronjobsIntervalDays).Ticks)
                        };
                        SessionParameter.UpsertSessionParameter(session);

                        IonicBroadcast.LoadingSpinner("Downloading data from server. It may take a few minutes.", "Update"); // Only for initial download
                    }

                    long timemilliseconds;
                    // Fills the in-memory since-point only while it is still null, turning the
                    // stored UTC ticks into the yyyyMMddHHmmssfff form the delta calls take. On a
                    // first run this is the moment just stored above.
                    if (lastStartSynctimeStamp == null && long.TryParse(SessionParameter.GetSessionParameter("SYNCHRONIZATION_LAST_SYNC_TIMESTAMP").ParameterValue, out timemilliseconds))
                    {
                        // Save last Sync
                        DateTime dateTimenew = new DateTime(timemilliseconds, DateTimeKind.Utc);
                        lastStartSynctimeStamp = dateTimenew.ToString("yyyyMMddHHmmssfff");
                    }

                    // When the previous pass was marked OK, the since-point moves to the stamp
                    // that pass stored, and the stored stamp advances to now. Trace: pass A stores
                    // T1 and ends OK; pass B asks for changes since T1 and stores T2; if B fails,
                    // pass C still asks from T1 and the stored stamp stays T2 until a pass is
                    // marked OK again. AddMinutes(0) leaves the time unchanged.
                    if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_LAST_SYNC_TIMESTAMP").ParameterValue != "0" && SessionParameter.GetSessionParameter("SYNCHRONIZATION_LAST_SYNC_WAS_OK").ParameterValue == "YES")
                    {
                        long timemilliseconds2;
                        if (long.TryParse(SessionParameter.GetSessionParameter("SYNCHRONIZATION_LAST_SYNC_TIMESTAMP").ParameterValue, out timemilliseconds2))
                        {
                            // Save last Sync
                            DateTime dateTimenew = new DateTime(timemilliseconds2, DateTimeKind.Utc);
                            this.lastStartSynctimeStamp = dateTimenew.AddMinutes(0).ToString("yyyyMMddHHmmssfff");
                        }

                        SessionParameter.UpsertSessionParameter(new SessionParameter
                        {
                            ParameterName = "SYNCHRONIZATION_LAST_SYNC_TIMESTAMP",
                            ParameterValue = string.Format("{0}", DateTime.UtcNow.Ticks)
                        });
                    }

                    // The steps form one else-if chain in a fixed order. When IsRunning is false,
                    // _isSyncEnabled is cleared or a type's setting is off, that condition is
                    // false and the chain moves on without calling the step. A step that returns
                    // false sets success to false and ends the chain, so later types wait for the
                    // next pass. errorCode keeps the value from the last step actually called.
                    if (IsRunning && _isSyncEnabled && firmsettings.syncSettings.syncExternalTypes && !SynchronizeExternalTypes(accessToken, out errorCode))
                    {
                        success = false;
                    }
                    else if (IsRunning && _isSyncEnabled && firmsettings.syncSettings.syncWorkCodes && !SynchronizeWorkCodes(accessToken, out errorCode))
                    {
                        success = false;
                    }
                    else if (IsRunning && _isSyncEnabled && firmsettings.syncSettings.syncEmployees && !SynchronizeEmployees(accessToken, out errorCode))
                    {
                        success = false;
                    }
                    else if (IsRunning && _isSyncEnabled && firmsettings.syncSettings.syncMatters && !SynchronizeMatters(accessToken, out errorCode))
                    {
                        success = false;
                    }
                    else if (IsRunning && _isSyncEnabled && firmsettings.syncSettings.syncContacts && !SynchronizeContacts(accessToken, out errorCode))
                    {
                        success = false;
                    }
                    else if (IsRunning && _isSyncEnabled && firmsettings.syncSettings.syncProjects && !SynchronizeProjects(accessToken, out errorCode))
                    {
                        success = false;
                    }
                    else if (IsRunning && _isSyncEnabled && firmsettings.syncSettings.syncTimecards && !SynchronizeTimeCards(accessToken, out errorCode))
                    {
                        success = false;
                    }
                    else if (IsRunning && _isSyncEnabled && firmsettings.syncSettings.syncCalendars && !SynchronizeCalendars(accessToken, out errorCode))
                    {
                        success = false;
                    }
                    else if (IsRunning && _isSyncEnabled && firmsettings.syncSettings.syncTodos && !SynchronizeToDos(accessToken, out errorCode))
                    {
                        success = false;
                    }
                    else if (IsRunning && _isSyncEnabled && firmsettings.syncSettings.syncNotes && !SynchronizeNotes(accessToken, out errorCode))
                    {
                        success = false;
                    }
                    else if (IsRunning && _isSyncEnabled && firmsettings.syncSettings.syncCalls && !SynchronizeCalls(accessToken, out errorCode))
                    {
                        success = false;
                    }
                    else
                    {
                        // Reached when no step failed, including when every step was skipped. The
                        // pass is recorded as OK, and the completion time shown, only if the
                        // synchronizer is still running and sync is still enabled.
                        IonicBroadcast.LoadingSpinner("", "Hide");
                        Logger.LogInfoMessage("Data synchronizer", "Finished synchronization pass.");
                        if (IsRunning && _isSyncEnabled)
                        {
                            SessionParameter.UpsertSessionParameter(new SessionParameter
                            {
                                ParameterName = "SYNCHRONIZATION_LAST_SYNC_WAS_OK",
                                ParameterValue = "YES"
                            });

                            // Save last Sync
                            lastCompletedSynctimeStamp = DateTime.Now.ToString("MM/dd/yyyy") + " " + DateTime.Now.ToString("h:mm tt");
                            // The display text uses local time in MM/dd/yyyy h:mm tt form,
                            // separate from the UTC ticks used for deltas.
                            IonicBroadcast.LastSync(lastCompletedSynctimeStamp);
                        }
                    }

                    //endof all syncs
                    if (!success)
                    {
                        // A pass that is not marked OK keeps the next pass from advancing the
                        // stored timestamp, so the same since-point is asked for again.
                        SessionParameter.UpsertSessionParameter(new SessionParameter
                        {
                            ParameterName = "SYNCHRONIZATION_LAST_SYNC_WAS_OK",
                            ParameterValue = "NO"
                        });
                    }
                }
                catch (Exception ex)
                {
                    // An exception from any step ends the pass with BackendErrorCode.Unknown,
                    // reports it to the UI and marks the pass as not OK. Steps after the one that
                    // threw do not run.
                    IonicBroadcast.LoadingSpinner("", "Hide");
                    Logger.LogErrorMessage("Data synchronizer", "Failed to synchronize data due to exception.", ex);
                    success = false;
                    errorCode = BackendErrorCode.Unknown;

                    IonicBroadcast.BackendErrorMessage(errorCode, "Failed to synchronize data due to exception", true, "");

                    SessionParameter.UpsertSessionParameter(new SessionParameter
                    {
                        ParameterName = "SYNCHRONIZATION_LAST_SYNC_WAS_OK",
                        ParameterValue = "NO"
                    });
                }
                finally
                {
                    // Cleared first, so the delayed refresh pass queued below is not blocked by
                    // this pass.
                    _isProcessing = false;
                    // Restores _isSyncEnabled from the value saved for a sync-now pass, or
                    // otherwise from the value saved for a data-refresh pass. When both flags are
                    // set, only the sync-now flag is cleared here.
                    if (_isSyncNowProcessing)
                    {
                        _isSyncEnabled = _isSyncEnabledOnSyncNow;
                        _isSyncNowProcessing = false;
                    }
                    else if (_isDataRefreshProcessing)
                    {
                        //set back the value
                        _isSyncEnabled = _isSyncEnabledOnDataRefresh;
                        _isDataRefreshProcessing = false;
                    }

                    // Assignments to _remoteOperation only ever store non-null arrays, so this
                    // runs after every pass. With the empty array that RemoteServerOperation
                    // leaves behind, Enum.TryParse fails and the switch receives
                    // default(RemoteOperation).
                    if (_remoteOperation != null)
                    {
                        RemoteServerOperation(_remoteOperation[0], _remoteOperation[1]);
                    }

                    // A need-to-refresh request from any delta step is handled once: the flag goes
                    // back to NO, the UI is warned, and after the delay given to ThreadUtils
                    // another pass runs, followed by the refresh and forced-logout broadcasts.
                    // While this wait lasts, _ResetDataInprogress stops further passes from
                    // queuing another cycle.
                    if (SessionParameter.GetSessionParameter("SYNCHRONIZATION_BACKEND_NEEDTOREFRESH").ParameterValue == "YES" && !_ResetDataInprogress)
                    {
                        _ResetDataInprogress = true;
                        IonicBroadcast.BackendNeedToRefreshWarning();
                        SessionParameter.UpsertSessionParameter(new SessionParameter()
                        {
                            ParameterName = "SYNCHRONIZATION_BACKEND_NEEDTOREFRESH",
                            ParameterValue = "NO"
                        });
                        ThreadUtils.ExecuteOnBackgroundThreadWithDelay(new Action(() =>
                        {
                            BackendErrorCode errorCode1 = BackendErrorCode.OK;

                            // This nested pass still needs the synchronizer to be awake, running
                            // and idle. If it is skipped, the refresh and logout broadcasts are
                            // sent anyway.
                            SynchronizeData(out errorCode1);

                            IonicBroadcast.BackendNeedToRefresh();
                            _ResetDataInprogress = false;
                            IonicBroadcast.BackendForceLogout();
                        }) , 120000);
                    }
                }
            }
            else
            {
                Logger.LogInfoMessage("Data synchronizer", "Nothing to do...");
            }

            return success;
        }

        #endregion Private Methods

        #region Device Polling

        /// <summary>
        /// Arms a single ten-second timer on the main thread. The callback returns false, so
        /// Device.StartTimer does not repeat it; instead, the next tick is armed by calling this
        /// method again at the end of the background work. Ticks are therefore spaced ten seconds
        /// plus the time that work took.
        /// </summary>
        internal void ScheduleSynchronizeData()
        {
            ThreadUtils.ExecuteOnMainThreadWithWait(() =>
            {
                Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                    {
                        ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
                        {
                            // With no network while awake and running, the first offline tick
                            // records the current UTC ticks in OFFILINE_START_TIMESTAMP, and later
                            // offline ticks call CronJobs.ProcessOfflineLogout. This check does
                            // not return, so the interval check below runs with or without a
                            // connection.
                            if (!DependencyService.Get<INetworkUtility>().DeviceHasNetworkConnection())
                            {
                                // Network connection is not available, abort the process
                                if (_isAwake && _isRunning)
                                {
                                    Logger.LogWarnMessage("Data synchronizer", "Network connection not available: skipped data synchronization.");
                                    if (SessionParameter.GetSessionParameter("OFFILINE_START_TIMESTAMP").ParameterValue == "0")
                                    {
                                        SessionParameter session;
                                        session = new SessionParameter
                                        {
                                            ParameterName = "OFFILINE_START_TIMESTAMP",
                                            ParameterValue = string.Format("{0}", DateTime.UtcNow.Ticks)
                                        };
                                        SessionParameter.UpsertSessionParameter(session);
                                    }
                                    else
                                    {
                                        CronJobs.ProcessOfflineLogout();
                                    }
                                }
                            }

                            if (_isAwake && _isRunning & _isSyncEnabled)
                            {
                                // cancel stays true, meaning a pass runs, unless the stored
                                // timestamp parses and is newer than the sync interval. Example
                                // with a 300-second interval: a stamp 120 seconds old gives 120 <
                                // 300 and this tick is skipped; at 310 seconds the pass runs. A
                                // missing or non-numeric stamp also lets the pass run.
                                bool cancel = true;
                                int syncIntervalSeconds = SessionParameter.GetSyncIntervalAsSeconds();

                                SessionParameter session = SessionParameter.GetSessionParameter("SYNCHRONIZATION_LAST_SYNC_TIMESTAMP");
                                if (session != null)
                                {
                                    long timemilliseconds;
                                    if (long.TryParse(session.ParameterValue, out timemilliseconds))
                                    {
                                        // The stored ticks are UTC. Converting them to local time
                                        // before subtracting them from DateTime.Now puts both
                                        // sides in the same time zone.
                                        DateTime lastSynctimeStamp = new DateTime(timemilliseconds, DateTimeKind.Utc).ToLocalTime();
                                        if ((DateTime.Now - lastSynctimeStamp).TotalSeconds < syncIntervalSeconds)
                                        {
                                            cancel = false;
                                        }
                                    }
                                }

                                if (cancel)
                                {
                                    // Starting a pass clears the offline marker, so the next
                                    // offline tick begins a new offline period rather than calling
                                    // ProcessOfflineLogout.
                                    SessionParameter.UpsertSessionParameter(new SessionParameter
                                    {
                                        ParameterName = "OFFILINE_START_TIMESTAMP",
                                        ParameterValue = "0"
                                    });

                                    BackendErrorCode errorCode = BackendErrorCode.None;

                                    if (!SynchronizeData(out errorCode))
                                    {
                                        Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to synchronize data with error code {0}.", errorCode));
                                    }
                                }
                            }

                            // Only this flag decides whether polling continues. A tick that ran no
                            // pass still arms the next one.
                            if (_deviceTimerIsRunning)
                            {
                                ScheduleSynchronizeData();
                            }
                        });

                        return false;
                    });
            });
        }

        /// <summary>
        /// On a background thread, unless sync is disabled, runs one pass at once, schedules the
        /// cron jobs and then starts the polling chain. When _isSyncEnabled is false it returns
        /// before any of this, so no polling chain starts even though AwakeSynchronizer marks the
        /// timer as running.
        /// </summary>
        private void StartDeviceTimer()
        {
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
            {
                if (!_isSyncEnabled)
                {
                    return;
                }

                BackendErrorCode errorCode = BackendErrorCode.None;

                if (!SynchronizeData(out errorCode))
                {
                    Logger.LogWarnMessage("Data synchronizer", string.Format("Failed to synchronize data with error code {0}.", errorCode));
                }

                CronJobs.ScheduleCronJobs();

                ScheduleSynchronizeData();
            });
        }

        #endregion Device Polling

        #region Remote Operation

        /// <summary>
        /// Turns an operation requested by the backend into a UI prompt. Each prompt carries the
        /// button action for the wipe, logout or data reset, so nothing is wiped or reset directly
        /// here. An operation name that does not parse leaves remoteOp at default(RemoteOperation).
        /// </summary>
        internal void RemoteServerOperation(string operation, string message)
        {
            RemoteOperation remoteOp;
            Enum.TryParse(operation, out remoteOp);
            LoginViewModel loginViewModel = new LoginViewModel();

            switch (remoteOp)
            {
                case RemoteOperation.Wipe:
                    IonicBroadcast.WarningAndAction("Data wipe", message, new ErrorButton { Text = "Ok", Action = ButtonAction.Wipe }, null);
                    break;
                case RemoteOperation.ForceLogout:
                    // ForceLogout also marks the last pass as not OK, so the next pass does not
                    // advance the stored sync timestamp.
                    SessionParameter.UpsertSessionParameter(new SessionParameter
                    {
                        ParameterName = "SYNCHRONIZATION_LAST_SYNC_WAS_OK",
                        ParameterValue = "NO"
                    });
                    IonicBroadcast.WarningAndAction("Remote logout", message, new ErrorButton { Text = "Ok", Action = ButtonAction.Logout }, null);
                    break;
                case RemoteOperation.PromptErrorandWipe:
                    IonicBroadcast.WarningAndAction("Warning!", message, new ErrorButton { Text = "Ok", Action = ButtonAction.Wipe }, null);
                    break;
                case RemoteOperation.PromptWarning:
                    // PromptWarning shows a plain alert with no follow-up button action.
                    IonicBroadcast.BackendErrorMessage(BackendErrorCode.None, message, true, "Alert!");
                    break;
                case RemoteOperation.RedownloadData:
                    IonicBroadcast.WarningAndAction("Alert!", message, new ErrorButton { Text = "Ok", Action = ButtonAction.ResetData }, null);
                    break;

            }

            // Clears the request so that it is handled once. A new empty array is stored rather
            // than null, so the finally block of SynchronizeData still calls this method after
            // later passes.
            _remoteOperation = new string[2];
        }

        #endregion Remote Operation
    }
}
