/*
 * Keeps one firm-wide settings record in a SQLite table through SQLite-Net, with each group of
 * settings held as a JSON string column. Static methods create, drop or migrate the table, and
 * read, insert, replace or delete the row; the row methods do their database call inside
 * Database's shared DatabaseLock. Each group pairs a stored string with an [Ignore]d typed
 * property that serializes into it on set and parses it on get, so callers work with objects while
 * the table holds text. The nested classes are the JSON shapes of those columns, and
 * ContactSettings and SyncSettings repeat the same string-backed pattern for their dictionaries.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelneNia.DataAccessLayer
{
    /// <summary>
    /// SQLite-Net maps public properties of this class to columns, skipping those marked [Ignore],
    /// so the stored columns are the underscore-prefixed strings.
    /// </summary>
    [TableAttribute("FirmSettings")]
    public class FirmSettings
    {
        /// <summary>
        /// Must run before the row methods below, since Table&lt;FirmSettings&gt;() and Insert need
        /// the table to exist.
        /// </summary>
        public static void CreateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.CreateTable<FirmSettings>();
        }
        /// <summary>
        /// Drops the table together with its row; CreateDatabaseStructure has to run again before
        /// any row method can reach a table.
        /// </summary>
        public static void ClearDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.DropTable<FirmSettings>();
        }
        /// <summary>
        /// Brings an existing table in line with this class's mapped properties, which matters when
        /// a new string-backed group is added here; a new field inside a nested settings class
        /// needs no migration because it lives inside an existing JSON column.
        /// </summary>
        public static void MigrateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.MigrateTable<FirmSettings>();
        }

        // Getters
        public static FirmSettings GetFirmSettings()
        {
            FirmSettings first = new FirmSettings();
            // Holding the shared lock keeps this read from running at the same time as the locked
            // insert, update and delete calls below.
            lock (Database.GetInstance().DatabaseLock)
            {
                // FirstOrDefault gives null when the table has no row, so callers must handle
                // null, for example on a fresh table before any insert. If several rows exist,
                // whichever the query yields first is returned.
                first = Database.GetInstance().DatabaseConnection.Table<FirmSettings>().FirstOrDefault();
            }
            return first;
        }

        // Inserters

        public static void InsertFirmSettings(FirmSettings firmSettings)
        {
            if (firmSettings == null)
                throw new System.ArgumentNullException("firmSettings");

            lock (Database.GetInstance().DatabaseLock)
            {
                // Insert adds a row without removing any existing one, so calling this twice
                // leaves two rows; UpdateFirmSettings is the path that ends with exactly one.
                Database.GetInstance().DatabaseConnection.Insert(firmSettings);
            }
        }

        // Updaters
        public static void UpdateFirmSettings(FirmSettings firmSettings)
        {
            if (firmSettings == null)
                throw new System.ArgumentNullException("firmSettings");

            // Both steps run under one hold of the lock, so a locked reader never sees the empty
            // table between them. If Insert throws, the delete has already happened and
            // GetFirmSettings returns null until a row is inserted again.
            lock (Database.GetInstance().DatabaseLock)
            {
                // The table has no primary key, so the single settings row is replaced whole.
                Database.GetInstance().DatabaseConnection.DeleteAll<FirmSettings>();
                Database.GetInstance().DatabaseConnection.Insert(firmSettings);
            }
        }

        // Removers
        public static void DeleteFirmSettings()
        {
            lock (Database.GetInstance().DatabaseLock)
            {
                // Removes every row but leaves the table in place, so inserts work straight away
                // afterwards.
                Database.GetInstance().DatabaseConnection.DeleteAll<FirmSettings>();
            }
        }
        public static void DeleteFirmSettings(FirmSettings firmSettings)
        {
            if (firmSettings == null)
                throw new System.ArgumentNullException("firmSettings");

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Delete(firmSettings);
            }
        }


        //  Product Type

        [Newtonsoft.Json.JsonIgnore]
        public string _productType { get; set; }

        /// <summary>
        /// [Ignore] stops SQLite-Net from mapping this property while Newtonsoft still serializes
        /// it; _productType is the reverse, so JSON output carries the typed value and the table
        /// carries the string.
        /// </summary>
        [Ignore]
        public BaseSettings.ProductType productType
        {
            get
            {
                // An unset column reads as ProductType.None rather than failing, so a freshly
                // constructed object still yields a value here.
                if (_productType == null)
                    return BaseSettings.ProductType.None;
                return JsonConvert.DeserializeObject<BaseSettings.ProductType>(_productType);
            }
            set
            {
                // Stores the JSON text of the value; a later read hands that same text back to
                // DeserializeObject.
                _productType = JsonConvert.SerializeObject(value);
            }
        }

        //  Matter Settings

        [Newtonsoft.Json.JsonIgnore]
        public string _matterSettings { get; set; }

        /// <summary>
        /// Same pattern as productType, except that an unset column yields null instead of a
        /// default value.
        /// </summary>
        [Ignore]
        public MatterSettings matterSettings
        {
            get
            {
                if (_matterSettings == null)
                    return null;

                // Each read parses a new object from the string, so changing a property on the
                // returned object does not change what is stored: read it, modify it, assign it
                // back through the setter, then call UpdateFirmSettings.
                return JsonConvert.DeserializeObject<MatterSettings>(_matterSettings);
            }
            set
            {
                // Assigning null stores the text null rather than a null column; reading it back
                // still gives null, because DeserializeObject turns that text into a null
                // reference.
                _matterSettings = JsonConvert.SerializeObject(value);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string _contactSettings { get; set; }

        [Ignore]
        public ContactSettings contactSettings
        {
            get
            {
                if (_contactSettings == null)
                    return null;

                return JsonConvert.DeserializeObject<ContactSettings>(_contactSettings);
            }
            set
            {
                _contactSettings = JsonConvert.SerializeObject(value);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string _calendarSettings { get; set; }

        [Ignore]
        public CalendarSettings calendarSettings
        {
            get
            {
                if (_calendarSettings == null)
                    return null;

                return JsonConvert.DeserializeObject<CalendarSettings>(_calendarSettings);
            }
            set
            {
                _calendarSettings = JsonConvert.SerializeObject(value);
            }
        }

        /// <summary>
        /// The stored column is named after this property, so giving it another name means existing
        /// rows have no value under the new column and the typed property reads null until set
        /// again.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string _timeentrySettings { get; set; }

        [Ignore]
        public TimeEntrySettings timeentrySettings
        {
            get
            {
                if (_timeentrySettings == null)
                    return null;

                return JsonConvert.DeserializeObject<TimeEntrySettings>(_timeentrySettings);
            }
            set
            {
                _timeentrySettings = JsonConvert.SerializeObject(value);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string _entityRelationSettings { get; set; }

        [Ignore]
        public EntityRelationSettings entityRelationSettings
        {
            get
            {
                if (_entityRelationSettings == null)
                    return null;

                return JsonConvert.DeserializeObject<EntityRelationSettings>(_entityRelationSettings);
            }
            set
            {
                _entityRelationSettings = JsonConvert.SerializeObject(value);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string _activitySettings { get; set; }

        [Ignore]
        public ActivitySettings activitySettings
        {
            get
            {
                if (_activitySettings == null)
                    return null;

                return JsonConvert.DeserializeObject<ActivitySettings>(_activitySettings);
            }
            set
            {
                _activitySettings = JsonConvert.SerializeObject(value);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string _callSettings { get; set; }

        [Ignore]
        public CallSettings callSettings
        {
            get
            {
                if (_callSettings == null)
                    return null;

                return JsonConvert.DeserializeObject<CallSettings>(_callSettings);
            }
            set
            {
                _callSettings = JsonConvert.SerializeObject(value);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string _taskSettings { get; set; }

        [Ignore]
        public TaskSettings taskSettings
        {
            get
            {
                if (_taskSettings == null)
                    return null;

                return JsonConvert.DeserializeObject<TaskSettings>(_taskSettings);
            }
            set
            {
                _taskSettings = JsonConvert.SerializeObject(value);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string _noteSettings { get; set; }

        [Ignore]
        public NoteSettings noteSettings
        {
            get
            {
                if (_noteSettings == null)
                    return null;

                return JsonConvert.DeserializeObject<NoteSettings>(_noteSettings);
            }
            set
            {
                _noteSettings = JsonConvert.SerializeObject(value);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string _cronSettings { get; set; }

        [Ignore]
        public CronSettings cronSettings
        {
            get
            {
                if (_cronSettings == null)
                    return null;

                return JsonConvert.DeserializeObject<CronSettings>(_cronSettings);
            }
            set
            {
                _cronSettings = JsonConvert.SerializeObject(value);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string _syncSettings { get; set; }

        [Ignore]
        public SyncSettings syncSettings
        {
            get
            {
                if (_syncSettings == null)
                    return null;

                return JsonConvert.DeserializeObject<SyncSettings>(_syncSettings);
            }
            set
            {
                _syncSettings = JsonConvert.SerializeObject(value);
            }
        }


        // FirmSettings

        public FirmSettings() { }

        /// <summary>
        /// Most parameters share their names with the string properties, so inside this body a name
        /// like _matterSettings means the parameter, and each assignment goes through the typed
        /// setter, which serializes it into the column.
        /// </summary>
        public FirmSettings(MatterSettings _matterSettings,
            ContactSettings _contactSettings,
            CalendarSettings _calendarSettings,
            TimeEntrySettings _timeEntrySettings,
            NoteSettings _noteSettings,
            EntityRelationSettings _entityRelationSettings,
            ActivitySettings _activitySettings,
            TaskSettings _taskSettings,
            CallSettings _callSettings,
            CronSettings _cronSettings,
            SyncSettings _syncSettings
            )
        {
            // Each setter writes only its own column, so the order of these assignments does not
            // matter; a null argument stores the text null, which reads back as null. productType
            // is not set here and reads as None.
            matterSettings = _matterSettings;
            timeentrySettings = _timeEntrySettings;
            calendarSettings = _calendarSettings;
            contactSettings = _contactSettings;
            entityRelationSettings = _entityRelationSettings;
            activitySettings = _activitySettings;
            taskSettings = _taskSettings;
            callSettings = _callSettings;
            noteSettings = _noteSettings;
            cronSettings = _cronSettings;
            syncSettings = _syncSettings;
        }

        /// <summary>
        /// Property names in the nested classes become JSON keys, so a field missing from the
        /// stored text (an older row, or a renamed property) reads back as its type's default:
        /// false, 0 or null.
        /// </summary>
        public class MatterSettings : BaseSettings
        {
            public bool ShowMatterTab { get; set; }
            public bool IsMatterAutoNumbered { get; set; }
            public bool CanCreateTimecard { get; set; }
            public string DefaultCaseCode { get; set; }
            public string DefaultCourt { get; set; }
            public MatterSettings() { }
        }

        /// <summary>
        /// Travels whole inside _timeentrySettings; the string-typed fields here are stored and
        /// returned exactly as given, with no parsing in this class.
        /// </summary>
        public class TimeEntrySettings : BaseSettings
        {
            public bool ShowTimecardTab { get; set; }
            public bool DoesTimeEntryRequireProject { get; set; }
            public bool RequiresProjectIfContactHas { get; set; }
            public bool AutoPopulateProjectIfExists { get; set; }
            public string DefaultWorkcode { get; set; }
            public bool CanRunMultipleTimers { get; set; }
            public bool CanTimerBePaused { get; set; }
            public bool CanTimerBeRestarted { get; set; }
            public bool ActualTimeRounding { get; set; }
            public bool BillableTimeRounding { get; set; }
            public string ShowActualTimeFormat { get; set; }
            public string ShowRoundedTimeFormat { get; set; }
            public string TimeEntryConversionIncrement { get; set; }
            public string TimeEntryConversionMinimum { get; set; }
            public string TimeEntryConversionRounding { get; set; }
            public bool CanTimeEntryHaveMultipleContacts { get; set; }
            public bool CanTimeEntryHaveMultipleProjects { get; set; }
            public bool CanTimeEntryHaveMultipleStaff { get; set; }
            /// <summary>
            /// An int field absent from older stored JSON deserializes to 0, so code reading these
            /// month counts may see 0 from rows written before the field existed.
            /// </summary>
            public int TimeEntryKeepOldMonths { get; set; }
            public int TimeEntryKeepNextMonths { get; set; }
            public bool IsAccountingEnabled { get; set; }
            public string DefaultType { get; set; }
            public string DefaultTaskCode { get; set; }
            public string DefaultActivityCode { get; set; }
            public int NoteMaxLength { get; set; }
            public TimeEntrySettings() { }
        }

        public class EntityRelationSettings : BaseSettings
        {
            public bool ShowRelationsTab { get; set; }
            public EntityRelationSettings() { }
        }

        /// <summary>
        /// Besides flat fields, holds dictionaries using the same string-plus-typed-view pattern as
        /// the outer class. Here the inner strings are hidden from JSON, so serializing the whole
        /// ContactSettings into _contactSettings writes only the typed dictionaries, and
        /// deserializing calls their setters, which rebuild the inner strings.
        /// </summary>
        public class ContactSettings : BaseSettings
        {
            public bool ShowContactsTab { get; set; }
            public bool CanCreateTimecard { get; set; }
            public bool CanMainContactAddRelation { get; set; }
            public bool CanDeleteRelatedContact { get; set; }
            public bool ShowRelatedContactImage { get; set; }
            public bool ShowContactImage { get; set; }
            public bool CanSetContactImage { get; set; }
            public bool HeaderField { get; set; }
            public bool BodyField { get; set; }
            public bool CanSelectExistingContact { get; set; }
            public bool ShowPhonenumbers { get; set; }
            public bool CanHaveMultiplePhonenumbers { get; set; }
            public bool CanHaveMultiplePhonenumbersOfSameType { get; set; }
            public bool ShowEmailAddresses { get; set; }
            public bool CanHaveMultipleEmailAddresses { get; set; }
            /// <summary>
            /// The count fields sit beside the CanHaveMultiple flags with nothing here tying them
            /// together; both are stored exactly as set.
            /// </summary>
            public int NumberOfEmailAddressesAllowed { get; set; }
            public bool ShowAddresses { get; set; }
            public bool CanHaveMultipleAddresses { get; set; }
            public int NumberOfAddressesAllowed { get; set; }
            public bool IsContactAutoNumbered { get; set; }

            [Newtonsoft.Json.JsonIgnore]
            public string _phoneLabels { get; set; }

            /// <summary>
            /// JSON object keys are text, so an int-keyed entry 1 to "A" is written as {"1":"A"}
            /// and parsed back to key 1; a stored key that is not an integer makes the getter
            /// throw.
            /// </summary>
            [Ignore]
            public Dictionary<int, string> PhoneLabels
            {
                get
                {
                    if (_phoneLabels == null)
                        return null;
                    // Returns a new dictionary on every read, so an entry added to it is lost
                    // unless the dictionary is assigned back through the setter.
                    return JsonConvert.DeserializeObject<Dictionary<int, string>>(_phoneLabels);
                }
                set
                {
                    _phoneLabels = JsonConvert.SerializeObject(value);
                }
            }

            [Newtonsoft.Json.JsonIgnore]
            public string _phoneIcons { get; set; }

            [Ignore]
            public Dictionary<string, string> PhoneIcons
            {
                get
                {
                    if (_phoneIcons == null)
                        return null;
                    return JsonConvert.DeserializeObject<Dictionary<string, string>>(_phoneIcons);
                }
                set
                {
                    _phoneIcons = JsonConvert.SerializeObject(value);
                }
            }

            [Newtonsoft.Json.JsonIgnore]
            public string _phoneExtensionTypes { get; set; }

            [Ignore]
            public Dictionary<string, bool> PhoneExtensionTypes
            {
                get
                {
                    if (_phoneExtensionTypes == null)
                        return null;
                    return JsonConvert.DeserializeObject<Dictionary<string, bool>>(_phoneExtensionTypes);
                }
                set
                {
                    _phoneExtensionTypes = JsonConvert.SerializeObject(value);
                }
            }

            [Newtonsoft.Json.JsonIgnore]
            public string _mobilePhoneTypes { get; set; }

            public Dictionary<string, bool> MobilePhoneTypes
            {
                get
                {
                    if (_mobilePhoneTypes == null)
                        return null;
                    return JsonConvert.DeserializeObject<Dictionary<string, bool>>(_mobilePhoneTypes);
                }
                set
                {
                    _mobilePhoneTypes = JsonConvert.SerializeObject(value);
                }
            }

            public string DefaultContactType { get; set; }
            public string DefaultRelationType { get; set; }
            public string DefaultTitle { get; set; }
            public string DefaultCountry { get; set; }
            public string DefaultState { get; set; }

            public ContactSettings() { }
        }

        public class CalendarSettings : BaseSettings
        {
            public bool ShowCalendarTab { get; set; }
            public bool ShowReminder { get; set; }
            public bool CanCreateReminder { get; set; }
            public bool CanCreateTimecard { get; set; }
            public string CalendarViewsToDisplay { get; set; }
            public string CalendarDefaultView { get; set; }
            public bool CanPastCalendarDatesCreateTimeEntry { get; set; }
            public bool CanFutureCalendarDatesCreateTimeEntry { get; set; }
            /// <summary>
            /// Like the other KeepOldMonths and KeepNextMonths pairs, these are plain ints with no
            /// range check here; whatever value is assigned is stored as given.
            /// </summary>
            public int CalendarKeepOldMonths { get; set; }
            public int CalendarKeepNextMonths { get; set; }
            public string DefaultEventType { get; set; }
            public string DefaultLocationName { get; set; }
            public string DefaultPriority { get; set; }
            public string DefaultStatus { get; set; }
            public string DefaultWorkcode { get; set; }
            public string DefaultType { get; set; }
            public bool CanShowCompleted { get; set; }
            public int SubjectMaxLength { get; set; }
            public int NoteMaxLength { get; set; }
            public bool CanAddToActivityList { get; set; }
            public bool CanHaveMultipleContacts { get; set; }
            public bool CanHaveMultipleMatters { get; set; }
            public CalendarSettings() { }
        }

        public class TaskSettings : BaseSettings
        {
            public bool ShowTaskTab { get; set; }
            public bool CanCreateTimecard { get; set; }
            public bool CanTaskCreateTimeEntry { get; set; }
            public string DefaultTaskType { get; set; }
            public bool CanTaskHaveMultipleFiles { get; set; }
            public bool CanTaskHaveMultipleContacts { get; set; }
            public bool DoesTaskRequireContact { get; set; }
            public bool DoesTaskRequireFile { get; set; }
            public int TaskKeepOldMonths { get; set; }
            public int TaskKeepNextMonths { get; set; }
            public string DefaultEventType { get; set; }
            public bool DoesRequireTaskCode { get; set; }
            public string DefaultWorkcode { get; set; }
            public string DefaultLocation { get; set; }
            public string DefaultStatus { get; set; }
            public string DefaultPriority { get; set; }
            public bool CanShowCompleted { get; set; }
            public int SubjectMaxLength { get; set; }
            public int NoteMaxLength { get; set; }
            public bool CanAddToActivityList { get; set; }
            public TaskSettings() { }
        }

        public class CallSettings : BaseSettings
        {
            public bool ShowCallTab { get; set; }
            public bool CanCreateTimecard { get; set; }
            /// <summary>
            /// The only double in these groups; JSON keeps it as a number, so fractional values
            /// survive the round trip through _callSettings.
            /// </summary>
            public double PhoneCallMinimumDuration { get; set; }
            public string DefaultCallType { get; set; }
            public string DefaultDirection { get; set; }
            public bool CanCallHaveMultipleFiles { get; set; }
            public bool CanCallHaveMultipleContacts { get; set; }
            public bool DoesCallRequireContact { get; set; }
            public bool DoesCallRequireFile { get; set; }
            public int CallKeepOldMonths { get; set; }
            public int CallKeepNextMonths { get; set; }
            public string DefaultEventType { get; set; }
            public string DefaultPhoneCallType { get; set; }
            /// <summary>
            /// A single string rather than a collection, so any list format inside it is up to the
            /// code that reads it.
            /// </summary>
            public string PhoneCallDirectionsList { get; set; }
            public string DefaultCallWorkcode { get; set; }
            public bool CanShowCompleted { get; set; }
            public int SubjectMaxLength { get; set; }
            public int NoteMaxLength { get; set; }
            public bool CanAddToActivityList { get; set; }
            public bool CanAddPhoneCallMessage { get; set; }
            public CallSettings() { }
        }

        public class ActivitySettings : BaseSettings
        {
            public bool ShowActivityTab { get; set; }
            public bool CanEmailCreateTimeEntry { get; set; }
            public bool CanSMSCreateTimeEntry { get; set; }
            public bool CanAllActivityCreateTimeEntry { get; set; }
            public ActivitySettings() { }
        }

        public class NoteSettings : BaseSettings
        {
            public bool ShowNoteTab { get; set; }
            public bool CanCreateTimecard { get; set; }
            public bool CanNoteCreateTimeEntry { get; set; }
            public string DefaultNoteType { get; set; }
            public bool CanNoteHaveMultipleFiles { get; set; }
            public bool CanNoteHaveMultipleContacts { get; set; }
            public bool DoesNoteRequireContact { get; set; }
            public bool DoesNoteRequireFile { get; set; }
            public int NoteKeepOldMonths { get; set; }
            public int NoteKeepNextMonths { get; set; }
            public string DefaultEventType { get; set; }
            public bool CanShowCompleted { get; set; }
            public int SubjectMaxLength { get; set; }
            public int NoteMaxLength { get; set; }
            public bool CanAddToActivityList { get; set; }
            public NoteSettings() { }
        }

        /// <summary>
        /// Stored inside _cronSettings like the other groups; neither interval is bounded or
        /// checked here.
        /// </summary>
        public class CronSettings : BaseSettings
        {
            public int CronJobsIntervalDays { get; set; }
            public int OfflineLogoutIntervalHours { get; set; }
            public CronSettings() { }
        }

        public class SyncSettings : BaseSettings
        {
            [Newtonsoft.Json.JsonIgnore]
            public string _syncIntervalsList { get; set; }

            /// <summary>
            /// Same string-backed dictionary pattern as ContactSettings: the inner string is hidden
            /// from JSON and rebuilt by this setter when the outer _syncSettings text is
            /// deserialized. For example, an entry 1 to 15 is written as {"1":15}.
            /// </summary>
            [Ignore]
            public Dictionary<int, int> SyncIntervalsList
            {
                get
                {
                    if (_syncIntervalsList == null)
                        return null;
                    // Each read parses a fresh dictionary, so changes to the returned instance
                    // need assigning back, then the whole SyncSettings must be assigned to the
                    // outer syncSettings before UpdateFirmSettings stores it.
                    return JsonConvert.DeserializeObject<Dictionary<int, int>>(_syncIntervalsList);
                }
                set
                {
                    _syncIntervalsList = JsonConvert.SerializeObject(value);
                }
            }

            /// <summary>
            /// Flags absent from stored JSON read as false. Newtonsoft matches keys to property
            /// names without regard to case by default, so changing only the casing of these names
            /// keeps old values, while a different spelling does not.
            /// </summary>
            public bool syncExternalTypes { get; set; }
            public bool syncWorkCodes { get; set; }
            public bool syncEmployees { get; set; }
            public bool syncMatters { get; set; }
            public bool syncContacts { get; set; }
            public bool syncProjects { get; set; }
            public bool syncCalendars { get; set; }
            public bool syncTimecards { get; set; }
            public bool syncTodos { get; set; }
            public bool syncNotes { get; set; }
            public bool syncCalls { get; set; }
            public bool syncContactImages { get; set; }
            public SyncSettings() { }
        }
    }
}
