/*
 * Supplies the string keys for the app's captions, one public static field per key, each value
 * spelled exactly like its field name. A key holds no display text: passed to
 * AppLexicon.GetCaption, it gets the device prefix put in front and is looked up in the Lexicon
 * resources, and GetString falls back to returning the key itself when nothing matches. Field
 * names are grouped by screen or feature prefix. No initializer reads another field, so reordering
 * the fields changes nothing.
 */
namespace VelneNia.Resources {
    /// <summary>
    /// The values are plain strings checked only at run time. A misspelled value, or a resource
    /// entry missing for one, still compiles and yields the raw prefixed key as the caption. A
    /// field renamed without its value keeps looking up the old key.
    /// </summary>
    public static class AppCaptionId {
        /// <summary>
        /// Worked example: with device prefix P, GetCaption(ACTIVITY_CODES_TITLE) calls GetString
        /// on P followed by ACTIVITY_CODES_TITLE, so a resource file needs one entry per prefix and
        /// key pair.
        /// </summary>
        public static string ACTIVITY_CODES_TITLE = "ACTIVITY_CODES_TITLE";
        public static string ACTIVITY_CODES_SEARCHBAR_PLACEHOLDER = "ACTIVITY_CODES_SEARCHBAR_PLACEHOLDER";
        /// <summary>
        /// CONTACT_ and CONTACTS_ are separate families: CONTACT_TITLE_CONTACT and
        /// CONTACTS_TITLE_CONTACT_LIST resolve to different resource entries despite the similar
        /// names.
        /// </summary>
        public static string CONTACT_TITLE_CONTACT = "CONTACT_TITLE_CONTACT";
        public static string CONTACT_ACTION_SHEET_TITLE = "CONTACT_ACTION_SHEET_TITLE";
        /// <summary>
        /// The email and phone sets have the same four-key shape (title, action, error message,
        /// action sheet title), so a further channel would need all four keys and four resource
        /// entries.
        /// </summary>
        public static string CONTACT_EMAIL_CONTACT_TITLE = "CONTACT_EMAIL_CONTACT_TITLE";
        public static string CONTACT_EMAIL_CONTACT_ACTION = "CONTACT_EMAIL_CONTACT_ACTION";
        public static string CONTACT_EMAIL_CONTACT_ERROR_MESSAGE = "CONTACT_EMAIL_CONTACT_ERROR_MESSAGE";
        public static string CONTACT_EMAIL_CONTACT_ACTION_SHEET_TITLE = "CONTACT_EMAIL_CONTACT_ACTION_SHEET_TITLE";
        public static string CONTACT_PHONE_CONTACT_TITLE = "CONTACT_PHONE_CONTACT_TITLE";
        public static string CONTACT_PHONE_CONTACT_ACTION = "CONTACT_PHONE_CONTACT_ACTION";
        public static string CONTACT_PHONE_CONTACT_ERROR_MESSAGE = "CONTACT_PHONE_CONTACT_ERROR_MESSAGE";
        public static string CONTACT_PHONE_CONTACT_ACTION_SHEET_TITLE = "CONTACT_PHONE_CONTACT_ACTION_SHEET_TITLE";
        public static string CONTACTS_TITLE_CONTACT_LIST = "CONTACTS_TITLE_CONTACT_LIST";
        public static string CONTACTS_TITLE_SEARCH_RESULTS = "CONTACTS_TITLE_SEARCH_RESULTS";
        public static string CONTACTS_SEARCHBAR_PLACEHOLDER = "CONTACTS_SEARCHBAR_PLACEHOLDER";
        /// <summary>
        /// The three download error keys split failures by source (API server, backend server, or
        /// unknown), the same API and backend split the LOGIN_ERROR_ connection keys use.
        /// </summary>
        public static string DATA_DOWNLOAD_API_SERVER_ERROR = "DATA_DOWNLOAD_API_SERVER_ERROR";
        public static string DATA_DOWNLOAD_BACKEND_SERVER_ERROR = "DATA_DOWNLOAD_BACKEND_SERVER_ERROR";
        public static string DATA_DOWNLOAD_UNKNOWN_SERVER_ERROR = "DATA_DOWNLOAD_UNKNOWN_SERVER_ERROR";
        /// <summary>
        /// There are four FILES_ title variants: file list, recent files, search results and select
        /// file. FILES_SEARCH_PLACEHOLDER has no BAR segment, unlike the SEARCHBAR_PLACEHOLDER keys
        /// elsewhere. Because value and resource name must match letter for letter, changing that
        /// spelling means changing both.
        /// </summary>
        public static string FILES_TITLE_FILE_LIST = "FILES_TITLE_FILE_LIST";
        public static string FILES_TITLE_RECENT_FILES = "FILES_TITLE_RECENT_FILES";
        public static string FILES_TITLE_SEARCH_RESULTS = "FILES_TITLE_SEARCH_RESULTS";
        public static string FILES_TITLE_SELECT_FILE = "FILES_TITLE_SELECT_FILE";
        public static string FILES_SEARCH_PLACEHOLDER = "FILES_SEARCH_PLACEHOLDER";
        public static string FILE_DETAILS_TITLE = "FILE_DETAILS_TITLE";
        public static string FILE_DETAILS_CLIENT_ID = "FILE_DETAILS_CLIENT_ID";
        public static string FILE_DETAILS_MATTER_ID = "FILE_DETAILS_MATTER_ID";
        public static string FILE_DETAILS_FILE_TYPE = "FILE_DETAILS_FILE_TYPE";
        public static string FILE_DETAILS_CLIENT = "FILE_DETAILS_CLIENT";
        public static string FILE_DETAILS_OTHER_CONTACTS = "FILE_DETAILS_OTHER_CONTACTS";
        public static string FILE_DETAILS_OPENED_DATE = "FILE_DETAILS_OPENED_DATE";
        public static string FILE_DETAILS_STATUS = "FILE_DETAILS_STATUS";
        public static string FILE_DETAILS_SUMMARY = "FILE_DETAILS_SUMMARY";
        /// <summary>
        /// FILE_DETAILS_ACTIONS_TITLE uses the plural ACTIONS, while the three create keys after it
        /// use ACTION_CREATE_. Each spelling is its own resource entry.
        /// </summary>
        public static string FILE_DETAILS_ACTIONS_TITLE = "FILE_DETAILS_ACTIONS_TITLE";
        public static string FILE_DETAILS_ACTION_CREATE_TIME_ENTRY = "FILE_DETAILS_ACTION_CREATE_TIME_ENTRY";
        public static string FILE_DETAILS_ACTION_CREATE_PHONE_CALL = "FILE_DETAILS_ACTION_CREATE_PHONE_CALL";
        public static string FILE_DETAILS_ACTION_CREATE_NOTE = "FILE_DETAILS_ACTION_CREATE_NOTE";
        /// <summary>
        /// FILE_TYPES_, ACTIVITY_CODES_ and TASK_CODES_ share one two-key shape: a TITLE plus a
        /// SEARCHBAR_PLACEHOLDER.
        /// </summary>
        public static string FILE_TYPES_TITLE = "FILE_TYPES_TITLE";
        public static string FILE_TYPES_SEARCHBAR_PLACEHOLDER = "FILE_TYPES_SEARCHBAR_PLACEHOLDER";
        /// <summary>
        /// There are nine LOGIN_ERROR_ keys, one per failure kind, with connection failures split
        /// between the API server and the backend server.
        /// </summary>
        public static string LOGIN_ERROR_ACCESS_DENIED = "LOGIN_ERROR_ACCESS_DENIED";
        public static string LOGIN_ERROR_INVALID_CREDENTIALS = "LOGIN_ERROR_INVALID_CREDENTIALS";
        public static string LOGIN_ERROR_INTERNAL_ERROR = "LOGIN_ERROR_INTERNAL_ERROR";
        public static string LOGIN_ERROR_NOT_TIMEKEEPER = "LOGIN_ERROR_NOT_TIMEKEEPER";
        public static string LOGIN_ERROR_RIGHTS_REVOKED = "LOGIN_ERROR_RIGHTS_REVOKED";
        public static string LOGIN_ERROR_UNABLE_TO_CONNECT_TO_API_SERVER = "LOGIN_ERROR_UNABLE_TO_CONNECT_TO_API_SERVER";
        public static string LOGIN_ERROR_UNABLE_TO_CONNECT_TO_BACKEND_SERVER = "LOGIN_ERROR_UNABLE_TO_CONNECT_TO_BACKEND_SERVER";
        public static string LOGIN_ERROR_UNABLE_TO_COMMUNICATE = "LOGIN_ERROR_UNABLE_TO_COMMUNICATE";
        public static string LOGIN_ERROR_UNKNOWN = "LOGIN_ERROR_UNKNOWN";
        public static string LOGIN_LABEL_USERNAME_PLACEHOLDER = "LOGIN_LABEL_USERNAME_PLACEHOLDER";
        public static string LOGIN_LABEL_PASSWORD_PLACEHOLDER = "LOGIN_LABEL_PASSWORD_PLACEHOLDER";
        public static string LOGIN_LABEL_LOGIN = "LOGIN_LABEL_LOGIN";
        /// <summary>
        /// This key and LOGIN_SYNCHRONIZATION_FAILED further down form one family. A field's
        /// position in this class has no effect on lookup.
        /// </summary>
        public static string LOGIN_SYNCHRONIZATION_WILL_BE_RESTARTED = "LOGIN_SYNCHRONIZATION_WILL_BE_RESTARTED";
        /// <summary>
        /// MENU_ITEM_ has six keys. Sign out appears both as a menu item here and as the
        /// MENU_MESSAGE_SIGN_OUT_ confirmation and error sets below.
        /// </summary>
        public static string MENU_ITEM_FILES = "MENU_ITEM_FILES";
        public static string MENU_ITEM_TIMESHEET = "MENU_ITEM_TIMESHEET";
        public static string MENU_ITEM_PHONE_CALLS = "MENU_ITEM_PHONE_CALLS";
        public static string MENU_ITEM_NOTES = "MENU_ITEM_NOTES";
        public static string MENU_ITEM_SETTINGS = "MENU_ITEM_SETTINGS";
        public static string MENU_ITEM_SIGN_OUT = "MENU_ITEM_SIGN_OUT";
        public static string MENU_MESSAGE_UPDATE_REQUIRED = "MENU_MESSAGE_UPDATE_REQUIRED";
        public static string MENU_MESSAGE_SYNC_PENDING = "MENU_MESSAGE_SYNC_PENDING";
        /// <summary>
        /// SYNCED_TODAY and SYNCED_NOT_TODAY are alternatives for the same status text, and nothing
        /// in this class chooses between them.
        /// </summary>
        public static string MENU_MESSAGE_SYNCED_TODAY = "MENU_MESSAGE_SYNCED_TODAY";
        public static string MENU_MESSAGE_SYNCED_NOT_TODAY = "MENU_MESSAGE_SYNCED_NOT_TODAY";
        /// <summary>
        /// The sign-out confirmation and the lose-data warning each have TITLE, MESSAGE, OPTION_YES
        /// and OPTION_NO keys. The sign-out error set instead ends in a single DISMISS key.
        /// </summary>
        public static string MENU_MESSAGE_SIGN_OUT_TITLE = "MENU_MESSAGE_SIGN_OUT_TITLE";
        public static string MENU_MESSAGE_SIGN_OUT_MESSAGE = "MENU_MESSAGE_SIGN_OUT_MESSAGE";
        public static string MENU_MESSAGE_SIGN_OUT_OPTION_YES = "MENU_MESSAGE_SIGN_OUT_OPTION_YES";
        public static string MENU_MESSAGE_SIGN_OUT_OPTION_NO = "MENU_MESSAGE_SIGN_OUT_OPTION_NO";
        public static string MENU_MESSAGE_LOSE_DATA_TITLE = "MENU_MESSAGE_LOSE_DATA_TITLE";
        public static string MENU_MESSAGE_LOSE_DATA_MESSAGE = "MENU_MESSAGE_LOSE_DATA_MESSAGE";
        public static string MENU_MESSAGE_LOSE_DATA_OPTION_YES = "MENU_MESSAGE_LOSE_DATA_OPTION_YES";
        public static string MENU_MESSAGE_LOSE_DATA_OPTION_NO = "MENU_MESSAGE_LOSE_DATA_OPTION_NO";
        public static string MENU_MESSAGE_SIGN_OUT_ERROR_TITLE = "MENU_MESSAGE_SIGN_OUT_ERROR_TITLE";
        public static string MENU_MESSAGE_SIGN_OUT_ERROR_MESSAGE = "MENU_MESSAGE_SIGN_OUT_ERROR_MESSAGE";
        public static string MENU_MESSAGE_SIGN_OUT_ERROR_DISMISS = "MENU_MESSAGE_SIGN_OUT_ERROR_DISMISS";
        /// <summary>
        /// MESSAGE_ALERT_ keys carry no screen name, unlike the screen-specific OPTION_YES and
        /// OPTION_NO keys, so one resource entry each serves any caller.
        /// </summary>
        public static string MESSAGE_ALERT_TITLE = "MESSAGE_ALERT_TITLE";
        public static string MESSAGE_ALERT_YES = "MESSAGE_ALERT_YES";
        public static string MESSAGE_ALERT_NO = "MESSAGE_ALERT_NO";
        public static string MESSAGE_ALERT_OK = "MESSAGE_ALERT_OK";
        public static string MESSAGE_ALERT_CANCEL = "MESSAGE_ALERT_CANCEL";
        public static string MESSAGE_ALERT_DISMISS = "MESSAGE_ALERT_DISMISS";
        public static string NOTES_TITLE_NOTES = "NOTES_TITLE_NOTES";
        public static string NOTES_SEARCHBAR_PLACEHOLDER = "NOTES_SEARCHBAR_PLACEHOLDER";
        /// <summary>
        /// The SAVE_AS_ keys and the SELECT_FILE_FOR_ keys below come in matching triples: phone
        /// call, phone message and time entry.
        /// </summary>
        public static string NOTE_DETAILS_ACTION_LIST_TITLE = "NOTE_DETAILS_ACTION_LIST_TITLE";
        public static string NOTE_DETAILS_ACTION_SAVE_AS_PHONE_CALL = "NOTE_DETAILS_ACTION_SAVE_AS_PHONE_CALL";
        public static string NOTE_DETAILS_ACTION_SAVE_AS_PHONE_MESSAGE = "NOTE_DETAILS_ACTION_SAVE_AS_PHONE_MESSAGE";
        public static string NOTE_DETAILS_ACTION_SAVE_AS_TIME_ENTRY = "NOTE_DETAILS_ACTION_SAVE_AS_TIME_ENTRY";
        public static string NOTE_DETAILS_ERROR_NEEDS_FILE = "NOTE_DETAILS_ERROR_NEEDS_FILE";
        public static string NOTE_DETAILS_FILE = "NOTE_DETAILS_FILE";
        public static string NOTE_DETAILS_DESCRIPTION = "NOTE_DETAILS_DESCRIPTION";
        public static string NOTE_DETAILS_PLACEHOLDER_SELECT_FILE = "NOTE_DETAILS_PLACEHOLDER_SELECT_FILE";
        public static string NOTE_DETAILS_PLACEHOLDER_ADD_DETAILS = "NOTE_DETAILS_PLACEHOLDER_ADD_DETAILS";
        public static string NOTE_DETAILS_SAVE = "NOTE_DETAILS_SAVE";
        public static string NOTE_DETAILS_SELECT_FILE_FOR_PHONE_CALL = "NOTE_DETAILS_SELECT_FILE_FOR_PHONE_CALL";
        public static string NOTE_DETAILS_SELECT_FILE_FOR_PHONE_MESSAGE = "NOTE_DETAILS_SELECT_FILE_FOR_PHONE_MESSAGE";
        public static string NOTE_DETAILS_SELECT_FILE_FOR_TIME_ENTRY = "NOTE_DETAILS_SELECT_FILE_FOR_TIME_ENTRY";
        public static string NOTE_DETAILS_SELECT_OTHER_FILE = "NOTE_DETAILS_SELECT_OTHER_FILE";
        /// <summary>
        /// There are four NOTE_DETAILS_TITLE_ variants: note, edit note, new note and note
        /// description.
        /// </summary>
        public static string NOTE_DETAILS_TITLE_NOTE = "NOTE_DETAILS_TITLE_NOTE";
        public static string NOTE_DETAILS_TITLE_EDIT_NOTE = "NOTE_DETAILS_TITLE_EDIT_NOTE";
        public static string NOTE_DETAILS_TITLE_NEW_NOTE = "NOTE_DETAILS_TITLE_NEW_NOTE";
        public static string NOTE_DETAILS_TITLE_NOTE_DESCRIPTION = "NOTE_DETAILS_TITLE_NOTE_DESCRIPTION";
        /// <summary>
        /// NOTES_FILTERS_, PHONE_CALLS_FILTERS_ and TIME_ENTRIES_FILTERS_ each have a DATE_RANGE, a
        /// RESET_TO_DEFAULTS and a SAVE key. The phone call and time entry sets add their own
        /// filter fields on top.
        /// </summary>
        public static string NOTES_FILTERS_TITLE = "NOTES_FILTERS_TITLE";
        public static string NOTES_FILTERS_DATE_RANGE = "NOTES_FILTERS_DATE_RANGE";
        public static string NOTES_FILTERS_RESET_TO_DEFAULTS = "NOTES_FILTERS_RESET_TO_DEFAULTS";
        public static string NOTES_FILTERS_SAVE = "NOTES_FILTERS_SAVE";
        public static string PHONE_CALLS_TITLE_PHONE_CALLS = "PHONE_CALLS_TITLE_PHONE_CALLS";
        public static string PHONE_CALLS_SEARCHBAR_PLACEHOLDER = "PHONE_CALLS_SEARCHBAR_PLACEHOLDER";
        /// <summary>
        /// This set has five keys (title, message, yes, no, description), the same shape as
        /// TIME_ENTRY_CREATE_FROM_EMAIL_.
        /// </summary>
        public static string PHONE_CALL_CREATE_FROM_PHONE_TITLE = "PHONE_CALL_CREATE_FROM_PHONE_TITLE";
        public static string PHONE_CALL_CREATE_FROM_PHONE_MESSAGE = "PHONE_CALL_CREATE_FROM_PHONE_MESSAGE";
        public static string PHONE_CALL_CREATE_FROM_PHONE_OPTION_YES = "PHONE_CALL_CREATE_FROM_PHONE_OPTION_YES";
        public static string PHONE_CALL_CREATE_FROM_PHONE_OPTION_NO = "PHONE_CALL_CREATE_FROM_PHONE_OPTION_NO";
        public static string PHONE_CALL_CREATE_FROM_PHONE_DESCRIPTION = "PHONE_CALL_CREATE_FROM_PHONE_DESCRIPTION";
        /// <summary>
        /// Nine title keys cover three record kinds (phone call, callback, phone message) in three
        /// states each: existing, LOCKED and NEW. NEW comes before the kind in the name, while
        /// LOCKED comes after it.
        /// </summary>
        public static string PHONE_CALL_DETAILS_TITLE_PHONE_CALL = "PHONE_CALL_DETAILS_TITLE_PHONE_CALL";
        public static string PHONE_CALL_DETAILS_TITLE_PHONE_CALL_LOCKED = "PHONE_CALL_DETAILS_TITLE_PHONE_CALL_LOCKED";
        public static string PHONE_CALL_DETAILS_TITLE_NEW_PHONE_CALL = "PHONE_CALL_DETAILS_TITLE_NEW_PHONE_CALL";
        public static string PHONE_CALL_DETAILS_TITLE_CALLBACK = "PHONE_CALL_DETAILS_TITLE_CALLBACK";
        public static string PHONE_CALL_DETAILS_TITLE_CALLBACK_LOCKED = "PHONE_CALL_DETAILS_TITLE_CALLBACK_LOCKED";
        public static string PHONE_CALL_DETAILS_TITLE_NEW_CALLBACK = "PHONE_CALL_DETAILS_TITLE_NEW_CALLBACK";
        public static string PHONE_CALL_DETAILS_TITLE_PHONE_MESSAGE = "PHONE_CALL_DETAILS_TITLE_PHONE_MESSAGE";
        public static string PHONE_CALL_DETAILS_TITLE_PHONE_MESSAGE_LOCKED = "PHONE_CALL_DETAILS_TITLE_PHONE_MESSAGE_LOCKED";
        public static string PHONE_CALL_DETAILS_TITLE_NEW_PHONE_MESSAGE = "PHONE_CALL_DETAILS_TITLE_NEW_PHONE_MESSAGE";
        public static string PHONE_CALL_DETAILS_TITLE_PHONE_DETAILS = "PHONE_CALL_DETAILS_TITLE_PHONE_DETAILS";
        public static string PHONE_CALL_DETAILS_PLACEHOLDER_SELECT_FILE = "PHONE_CALL_DETAILS_PLACEHOLDER_SELECT_FILE";
        public static string PHONE_CALL_DETAILS_PLACEHOLDER_ADD_CONTACTS = "PHONE_CALL_DETAILS_PLACEHOLDER_ADD_CONTACTS";
        public static string PHONE_CALL_DETAILS_PLACEHOLDER_SELECT_PHONE_NUMBER = "PHONE_CALL_DETAILS_PLACEHOLDER_SELECT_PHONE_NUMBER";
        public static string PHONE_CALL_DETAILS_PLACEHOLDER_ADD_DESCRIPTION = "PHONE_CALL_DETAILS_PLACEHOLDER_ADD_DESCRIPTION";
        public static string PHONE_CALL_DETAILS_FILE = "PHONE_CALL_DETAILS_FILE";
        public static string PHONE_CALL_DETAILS_CONTACT = "PHONE_CALL_DETAILS_CONTACT";
        public static string PHONE_CALL_DETAILS_PHONE_NUMBERS_TITLE = "PHONE_CALL_DETAILS_PHONE_NUMBERS_TITLE";
        public static string PHONE_CALL_DETAILS_DIRECTION = "PHONE_CALL_DETAILS_DIRECTION";
        public static string PHONE_CALL_DETAILS_CALLBACK_REQUIRED = "PHONE_CALL_DETAILS_CALLBACK_REQUIRED";
        public static string PHONE_CALL_DETAILS_ACTION = "PHONE_CALL_DETAILS_ACTION";
        public static string PHONE_CALL_DETAILS_DATE_AND_TIME = "PHONE_CALL_DETAILS_DATE_AND_TIME";
        public static string PHONE_CALL_DETAILS_DURATION = "PHONE_CALL_DETAILS_DURATION";
        public static string PHONE_CALL_DETAILS_DESCRIPTION = "PHONE_CALL_DETAILS_DESCRIPTION";
        /// <summary>
        /// The generic description title has three kind-specific siblings: callback, phone call and
        /// phone message.
        /// </summary>
        public static string PHONE_CALL_DETAILS_DESCRIPTION_TITLE = "PHONE_CALL_DETAILS_DESCRIPTION_TITLE";
        public static string PHONE_CALL_DETAILS_DESCRIPTION_CALLBACK_TITLE = "PHONE_CALL_DETAILS_DESCRIPTION_CALLBACK_TITLE";
        public static string PHONE_CALL_DETAILS_DESCRIPTION_PHONE_CALL_TITLE = "PHONE_CALL_DETAILS_DESCRIPTION_PHONE_CALL_TITLE";
        public static string PHONE_CALL_DETAILS_DESCRIPTION_PHONE_MESSAGE_TITLE = "PHONE_CALL_DETAILS_DESCRIPTION_PHONE_MESSAGE_TITLE";
        /// <summary>
        /// CREATE_TIME_ENTRY and VIEW_TIME_ENTRY are alternative captions for one slot, and nothing
        /// here picks between them.
        /// </summary>
        public static string PHONE_CALL_DETAILS_CREATE_TIME_ENTRY = "PHONE_CALL_DETAILS_CREATE_TIME_ENTRY";
        public static string PHONE_CALL_DETAILS_VIEW_TIME_ENTRY = "PHONE_CALL_DETAILS_VIEW_TIME_ENTRY";
        /// <summary>
        /// PHONE_CALL_ERROR_UNKNOWN lacks the DETAILS_ segment its neighbours carry, so its
        /// resource entry must be named without it.
        /// </summary>
        public static string PHONE_CALL_ERROR_UNKNOWN = "PHONE_CALL_ERROR_UNKNOWN";
        public static string PHONE_CALL_DETAILS_SAVE = "PHONE_CALL_DETAILS_SAVE";
        /// <summary>
        /// The two validation keys name their checks: a zero duration, and neither a file nor a
        /// contact chosen.
        /// </summary>
        public static string PHONE_CALL_DETAILS_ERROR_DURATION_ZERO = "PHONE_CALL_DETAILS_ERROR_DURATION_ZERO";
        public static string PHONE_CALL_DETAILS_ERROR_FILE_OR_CONTACT_REQUIRED = "PHONE_CALL_DETAILS_ERROR_FILE_OR_CONTACT_REQUIRED";
        public static string PHONE_CALLS_FILTERS_TITLE = "PHONE_CALLS_FILTERS_TITLE";
        public static string PHONE_CALLS_FILTERS_DIRECTION = "PHONE_CALLS_FILTERS_DIRECTION";
        public static string PHONE_CALLS_FILTERS_CALLBACK_REQUIRED = "PHONE_CALLS_FILTERS_CALLBACK_REQUIRED";
        public static string PHONE_CALLS_FILTERS_DATE_RANGE = "PHONE_CALLS_FILTERS_DATE_RANGE";
        public static string PHONE_CALLS_FILTERS_RESET_TO_DEFAULTS = "PHONE_CALLS_FILTERS_RESET_TO_DEFAULTS";
        public static string PHONE_CALLS_FILTERS_SAVE = "PHONE_CALLS_FILTERS_SAVE";
        /// <summary>
        /// SESSION_EXPIRED_ has the same title, message and dismiss shape as the
        /// MENU_MESSAGE_SIGN_OUT_ERROR_ set.
        /// </summary>
        public static string SESSION_EXPIRED_TITLE = "SESSION_EXPIRED_TITLE";
        public static string SESSION_EXPIRED_MESSAGE = "SESSION_EXPIRED_MESSAGE";
        public static string SESSION_EXPIRED_DISMISS = "SESSION_EXPIRED_DISMISS";
        public static string SETTINGS_TITLE = "SETTINGS_TITLE";
        public static string SETTINGS_DATA_ENCRYPTION = "SETTINGS_DATA_ENCRYPTION";
        public static string SETTINGS_SYNC_INTERVAL = "SETTINGS_SYNC_INTERVAL";
        public static string SETTINGS_ACCOUNT_LOGIN = "SETTINGS_ACCOUNT_LOGIN";
        public static string SETTINGS_PERSIST_LOGIN = "SETTINGS_PERSIST_LOGIN";
        public static string SETTINGS_RESET_TO_DEFAULTS = "SETTINGS_RESET_TO_DEFAULTS";
        public static string TASK_CODES_TITLE = "TASK_CODES_TITLE";
        public static string TASK_CODES_SEARCHBAR_PLACEHOLDER = "TASK_CODES_SEARCHBAR_PLACEHOLDER";
        public static string TIMESHEET_TITLE_TIME_ENTRIES = "TIMESHEET_TITLE_TIME_ENTRIES";
        public static string TIMESHEET_SEARCHBAR_PLACEHOLDER = "TIMESHEET_SEARCHBAR_PLACEHOLDER";
        public static string TIMESHEET_TOTAL = "TIMESHEET_TOTAL";
        /// <summary>
        /// Time entry titles cover three states (EDIT, LOCKED, NEW), against nine for phone calls,
        /// because only one record kind is involved.
        /// </summary>
        public static string TIME_ENTRY_DETAILS_TITLE_EDIT = "TIME_ENTRY_DETAILS_TITLE_EDIT";
        public static string TIME_ENTRY_DETAILS_TITLE_LOCKED = "TIME_ENTRY_DETAILS_TITLE_LOCKED";
        public static string TIME_ENTRY_DETAILS_TITLE_NEW = "TIME_ENTRY_DETAILS_TITLE_NEW";
        public static string TIME_ENTRY_DETAILS_PLACEHOLDER_SELECT_FILE = "TIME_ENTRY_DETAILS_PLACEHOLDER_SELECT_FILE";
        public static string TIME_ENTRY_DETAILS_PLACEHOLDER_ADD_DESCRIPTION = "TIME_ENTRY_DETAILS_PLACEHOLDER_ADD_DESCRIPTION";
        public static string TIME_ENTRY_DETAILS_FILE = "TIME_ENTRY_DETAILS_FILE";
        public static string TIME_ENTRY_DETAILS_DURATION = "TIME_ENTRY_DETAILS_DURATION";
        public static string TIME_ENTRY_DETAILS_DATE = "TIME_ENTRY_DETAILS_DATE";
        public static string TIME_ENTRY_DETAILS_TASK_CODE = "TIME_ENTRY_DETAILS_TASK_CODE";
        public static string TIME_ENTRY_DETAILS_ACTIVITY_CODE = "TIME_ENTRY_DETAILS_ACTIVITY_CODE";
        public static string TIME_ENTRY_DETAILS_DESCRIPTION = "TIME_ENTRY_DETAILS_DESCRIPTION";
        public static string TIME_ENTRY_DETAILS_DESCRIPTION_TITLE = "TIME_ENTRY_DETAILS_DESCRIPTION_TITLE";
        public static string TIME_ENTRY_DETAILS_SAVE = "TIME_ENTRY_DETAILS_SAVE";
        /// <summary>
        /// There are three NEEDS_ error keys, one per required field: file, task code and activity
        /// code.
        /// </summary>
        public static string TIME_ENTRY_DETAILS_ERROR_NEEDS_FILE = "TIME_ENTRY_DETAILS_ERROR_NEEDS_FILE";
        public static string TIME_ENTRY_DETAILS_ERROR_NEEDS_TASK_CODE = "TIME_ENTRY_DETAILS_ERROR_NEEDS_TASK_CODE";
        public static string TIME_ENTRY_DETAILS_ERROR_NEEDS_ACTIVITY_CODE = "TIME_ENTRY_DETAILS_ERROR_NEEDS_ACTIVITY_CODE";
        public static string TIME_ENTRY_CREATE_FROM_EMAIL_TITLE = "TIME_ENTRY_CREATE_FROM_EMAIL_TITLE";
        public static string TIME_ENTRY_CREATE_FROM_EMAIL_MESSAGE = "TIME_ENTRY_CREATE_FROM_EMAIL_MESSAGE";
        public static string TIME_ENTRY_CREATE_FROM_EMAIL_OPTION_YES = "TIME_ENTRY_CREATE_FROM_EMAIL_OPTION_YES";
        public static string TIME_ENTRY_CREATE_FROM_EMAIL_OPTION_NO = "TIME_ENTRY_CREATE_FROM_EMAIL_OPTION_NO";
        public static string TIME_ENTRY_CREATE_FROM_EMAIL_DESCRIPTION = "TIME_ENTRY_CREATE_FROM_EMAIL_DESCRIPTION";
        /// <summary>
        /// Unlike the email set above, this phone set has four keys and no DESCRIPTION.
        /// </summary>
        public static string TIME_ENTRY_CREATE_FROM_PHONE_TITLE = "TIME_ENTRY_CREATE_FROM_PHONE_TITLE";
        public static string TIME_ENTRY_CREATE_FROM_PHONE_MESSAGE = "TIME_ENTRY_CREATE_FROM_PHONE_MESSAGE";
        public static string TIME_ENTRY_CREATE_FROM_PHONE_OPTION_YES = "TIME_ENTRY_CREATE_FROM_PHONE_OPTION_YES";
        public static string TIME_ENTRY_CREATE_FROM_PHONE_OPTION_NO = "TIME_ENTRY_CREATE_FROM_PHONE_OPTION_NO";
        public static string TIME_ENTRIES_FILTERS_TITLE = "TIME_ENTRIES_FILTERS_TITLE";
        public static string TIME_ENTRIES_FILTERS_STATUS = "TIME_ENTRIES_FILTERS_STATUS";
        public static string TIME_ENTRIES_FILTERS_DATE_RANGE = "TIME_ENTRIES_FILTERS_DATE_RANGE";
        public static string TIME_ENTRIES_FILTERS_FILE_TYPE = "TIME_ENTRIES_FILTERS_FILE_TYPE";
        public static string TIME_ENTRIES_FILTERS_RESET_TO_DEFAULTS = "TIME_ENTRIES_FILTERS_RESET_TO_DEFAULTS";
        public static string TIME_ENTRIES_FILTERS_SAVE = "TIME_ENTRIES_FILTERS_SAVE";
        /// <summary>
        /// BACKEND_ERROR_ has one title, two alternative messages (server unreachable, or no
        /// wireless connection) and two buttons, OK and LOGOUT.
        /// </summary>
        public static string BACKEND_ERROR_TITLE_DATA_CONNECTIVITY = "BACKEND_ERROR_TITLE_DATA_CONNECTIVITY";
        public static string BACKEND_ERROR_MESSAGE_UNABLE_TO_CONNECT = "BACKEND_ERROR_MESSAGE_UNABLE_TO_CONNECT";
        public static string BACKEND_ERROR_MESSAGE_NO_WIRELESS_CONNECTION = "BACKEND_ERROR_MESSAGE_NO_WIRELESS_CONNECTION";
        public static string BACKEND_ERROR_BUTTON_OK = "BACKEND_ERROR_BUTTON_OK";
        public static string BACKEND_ERROR_BUTTON_LOGOUT = "BACKEND_ERROR_BUTTON_LOGOUT";
        public static string LOGIN_SYNCHRONIZATION_FAILED = "LOGIN_SYNCHRONIZATION_FAILED";
        /// <summary>
        /// The subject and message resolve like every other key, so their text exists only in the
        /// resource entries under the device prefix.
        /// </summary>
        public static string RECOMMEND_APP_SUBJECT = "RECOMMEND_APP_SUBJECT";
        public static string RECOMMEND_APP_MESSAGE = "RECOMMEND_APP_MESSAGE";
    }
}
