/*
 * Stores named string settings in the session_parameters table, one row per ParameterName, through
 * static calls on the shared Database instance. Row reads and writes take Database.DatabaseLock
 * around the connection call. After each insert, update or delete, the method sends a
 * MessagingCenter notification carrying the parameter and writes a debug log line. The constants
 * are the names callers use as keys and some of the values they store. CreateDatabaseStructure has
 * to run before any read or write can find the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using SQLite.Net;
using SQLite.Net.Attributes;

using VelneNia.Utilities;

namespace VelneNia.DataAccessLayer
{
	/// <summary>
	/// Maps the class to the session_parameters table; ParameterName is the primary key, so the
	/// table holds at most one value per name.
	/// </summary>
	[TableAttribute ("session_parameters")]
	public class SessionParameter
	{
		// Instantiate a new session parameter
		public SessionParameter ()
		{
			// A new instance holds "N/A" in both fields, so callers set ParameterName before
			// storing it; a second unnamed insert would hit the same primary key.
			ParameterName = "N/A";
			ParameterValue = "N/A";
		}

		// Data model constants
		public const string SESSION_PARAMETER_INSERT_NOTIFICATION_MESSAGE_ID = "SESSION_PARAMETER_INSERT_NOTIFICATION_MESSAGE";
		/// <summary>
		/// These three strings are MessagingCenter message names. A subscriber must use the same
		/// text and sender type Object to receive the SessionParameter sent after each insert,
		/// update or delete.
		/// </summary>
		public const string SESSION_PARAMETER_UPDATE_NOTIFICATION_MESSAGE_ID = "SESSION_PARAMETER_UPDATE_NOTIFICATION_MESSAGE";
		public const string SESSION_PARAMETER_DELETE_NOTIFICATION_MESSAGE_ID = "SESSION_PARAMETER_DELETE_NOTIFICATION_MESSAGE";

		// Session parameters
		public const string SESSION_USERNAME = "SESSION_USERNAME";
		/// <summary>
		/// Each name constant's text is the key stored in ParameterName, so changing a value leaves
		/// rows saved under the old text unreachable by the new name.
		/// </summary>
		public const string APP_VERSION = "APP_VERSION";
		public const string SESSION_LATEST_API_VERSION = "SESSION_LATEST_API_VERSION";
		public const string SESSION_LATEST_APP_VERSION = "SESSION_LATEST_APP_VERSION";
		public const string SESSION_TIME_ENTRY_DURATION_TYPE = "SESSION_TIME_ENTRY_DURATION_TYPE";
		public const string SESSION_TIME_ENTRY_DURATION_MINIMUM = "SESSION_TIME_ENTRY_DURATION_MINIMUM";
		public const string SESSION_TIME_ENTRY_DURATION_INCREMENT = "SESSION_TIME_ENTRY_DURATION_INCREMENT";
		public const string SESSION_TIME_ENTRY_DURATION_ROUND_UP = "SESSION_TIME_ENTRY_DURATION_ROUND_UP";
		public const string SESSION_TIME_ENTRY_CONVERSION_MINIMUM = "SESSION_TIME_ENTRY_CONVERSION_MINIMUM";
		public const string SESSION_TIME_ENTRY_CONVERSION_INCREMENT = "SESSION_TIME_ENTRY_CONVERSION_INCREMENT";
		public const string SESSION_TIME_ENTRY_CONVERSION_ROUND_UP = "SESSION_TIME_ENTRY_CONVERSION_ROUND_UP";
		public const string SESSION_ACCESS_TOKEN = "SESSION_ACCESS_TOKEN";
		public const string SESSION_USER_IDENTIFIER_HASH = "SESSION_USER_IDENTIFIER_HASH";
		public const string SESSION_USER_FIRST_LAST_NAMES = "SESSION_USER_FIRST_LAST_NAMES";
		/// <summary>
		/// BaseEntity.GetCurrentUser reads this parameter and compares its value, ignoring case,
		/// with Employee.Email.
		/// </summary>
		public const string SESSION_APPOPERATOR = "SESSION_APPOPERATOR";
		public const string SESSION_LOGGED_IN = "SESSION_LOGGED_IN";
		/// <summary>
		/// Values for SESSION_LOGGED_IN; they are the same texts as SYNCHRONIZATION_VALUE_YES and
		/// SYNCHRONIZATION_VALUE_NO.
		/// </summary>
		public const string SESSION_LOGGED_IN_VALUE_YES = "YES";
		public const string SESSION_LOGGED_IN_VALUE_NO = "NO";
		public const string SESSION_BACKEND_CODE = "SESSION_BACKEND_CODE";
		public const string SESSION_DEFAULT_OBJECT_ID_VALUE = "SESSION_DEFAULT_OBJECT_ID_VALUE";
		public const string SESSION_UTC_OFFSET_MINUTES = "SESSION_UTC_OFFSET_MINUTES";
		public const string SESSION_PHONE_CALL_DURATION_MINIMUM = "SESSION_PHONE_CALL_DURATION_MINIMUM";
		public const string SESSION_PHONE_CALL_FILE_IS_MULTISELECT = "SESSION_PHONE_CALL_FILE_IS_MULTISELECT";
		public const string SESSION_PHONE_CALL_AND_MESSAGE_ARE_MERGED = "SESSION_PHONE_CALL_AND_MESSAGE_ARE_MERGED";
		public const string SESSION_PHONE_CALL_LINK_TO_TIME_ENTRY = "SESSION_PHONE_CALL_LINK_TO_TIME_ENTRY";
		public const string SESSION_PHONE_CALL_CONTACT_IS_SINGLE = "SESSION_PHONE_CALL_CONTACT_IS_SINGLE";
		public const string SESSION_PHONE_CALL_CALLBACK_IS_SUPPORTED = "SESSION_PHONE_CALL_CALLBACK_IS_SUPPORTED";
		public const string SESSION_PHONE_CALL_FILE_OR_CONTACT_REQUIRED = "SESSION_PHONE_CALL_FILE_OR_CONTACT_REQUIRED";
		public const string SESSION_PHONE_CALL_DIRECTION_LIST = "SESSION_PHONE_CALL_DIRECTION_LIST";
		public const string SESSION_ACTIVITY_LABEL_PLACEHOLDER = "SESSION_ACTIVITY_LABEL_PLACEHOLDER";
		public const string SESSION_TASK_LABEL_PLACEHOLDER = "SESSION_TASK_LABEL_PLACEHOLDER";
		public const string SESSION_NOTE_TYPE_DEFAULT_VALUE = "SESSION_NOTE_TYPE_DEFAULT_VALUE";
		public const string SESSION_NOTE_BLOB_IS_STREAMED = "SESSION_NOTE_BLOB_IS_STREAMED";
		public const string SESSION_NOTE_LINK_TO_TIME_ENTRY = "SESSION_NOTE_LINK_TO_TIME_ENTRY";
		public const string SESSION_FILE_HAS_SUMMARY = "SESSION_FILE_HAS_SUMMARY";
		public const string SESSION_TIME_ENTRY_REQUIRES_FILE = "SESSION_TIME_ENTRY_REQUIRES_FILE";
		public const string SESSION_TIME_ENTRY_FILTER_SUPPORTS_STATUS = "SESSION_TIME_ENTRY_FILTER_SUPPORTS_STATUS";
		public const string SESSION_TIME_ENTRY_ROUNDING_INCREMENT = "SESSION_TIME_ENTRY_ROUNDING_INCREMENT";
		public const string SESSION_TIME_ENTRY_ROUNDING_IS_ENABLED = "SESSION_TIME_ENTRY_ROUNDING_IS_ENABLED";
		public const string SESSION_CALENDAR_VIEW_DISPLAY = "SESSION_CALENDAR_VIEW_DISPLAY";

		// Timer parameters
		public const string TIMER_ACCUMMULATED_TIME = "TIMER_ACCUMMULATED_TIME";
		/// <summary>
		/// Timer state is kept as plain text like every other parameter, and GetSessionParameter
		/// returns null while none is stored.
		/// </summary>
		public const string TIMER_START_TIMESTAMP = "TIMER_START_TIMESTAMP";

		// Synchronization parameters
		public const string SYNCHRONIZATION_VALUE_YES = "YES";
		public const string SYNCHRONIZATION_VALUE_NO = "NO";
		public const string SYNCHRONIZATION_EXTERNALTYPES_PERFORM_DOWNLOAD = "SYNCHRONIZATION_EXTERNALTYPES_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_EXTERNALTYPES_PERFORM_SYNC = "SYNCHRONIZATION_EXTERNALTYPES_PERFORM_SYNC";
		public const string SYNCHRONIZATION_WORKCODES_PERFORM_DOWNLOAD = "SYNCHRONIZATION_WORKCODES_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_WORKCODES_PERFORM_SYNC = "SYNCHRONIZATION_WORKCODES_PERFORM_SYNC";
		public const string SYNCHRONIZATION_MATTERS_PERFORM_DOWNLOAD = "SYNCHRONIZATION_MATTERS_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_MATTERS_PERFORM_SYNC = "SYNCHRONIZATION_MATTERS_PERFORM_SYNC";
		public const string SYNCHRONIZATION_CONTACTS_PERFORM_DOWNLOAD = "SYNCHRONIZATION_CONTACTS_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_CONTACTS_PERFORM_SYNC = "SYNCHRONIZATION_CONTACTS_PERFORM_SYNC";
		public const string SYNCHRONIZATION_CONTACTIMAGES_PERFORM_DOWNLOAD = "SYNCHRONIZATION_CONTACTIMAGES_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_CONTACTIMAGES_PERFORM_SYNC = "SYNCHRONIZATION_CONTACTIMAGES_PERFORM_SYNC";
		public const string SYNCHRONIZATION_ALTCONTACTS_PERFORM_DOWNLOAD = "SYNCHRONIZATION_ALTCONTACTS_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_ALTCONTACTS_PERFORM_SYNC = "SYNCHRONIZATION_ALTCONTACTS_PERFORM_SYNC";
		public const string SYNCHRONIZATION_DEPENDENTCONTACTS_PERFORM_DOWNLOAD = "SYNCHRONIZATION_DEPENDENTCONTACTS_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_DEPENDENTCONTACTS_PERFORM_SYNC = "SYNCHRONIZATION_DEPENDENTCONTACTS_PERFORM_SYNC";
		public const string SYNCHRONIZATION_CALENDARS_PERFORM_DOWNLOAD = "SYNCHRONIZATION_CALENDARS_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_CALENDARS_PERFORM_SYNC = "SYNCHRONIZATION_CALENDARS_PERFORM_SYNC";
		public const string SYNCHRONIZATION_EMPLOYEES_PERFORM_DOWNLOAD = "SYNCHRONIZATION_EMPLOYEES_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_EMPLOYEES_PERFORM_SYNC = "SYNCHRONIZATION_EMPLOYEES_PERFORM_SYNC";
		public const string SYNCHRONIZATION_TIMECARDS_PERFORM_DOWNLOAD = "SYNCHRONIZATION_TIMECARDS_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_TIMECARDS_PERFORM_SYNC = "SYNCHRONIZATION_TIMECARDS_PERFORM_SYNC";
		public const string SYNCHRONIZATION_PROJECTS_PERFORM_DOWNLOAD = "SYNCHRONIZATION_PROJECTS_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_PROJECTS_PERFORM_SYNC = "SYNCHRONIZATION_PROJECTS_PERFORM_SYNC";
		public const string SYNCHRONIZATION_TODOS_PERFORM_DOWNLOAD = "SYNCHRONIZATION_TODOS_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_TODOS_PERFORM_SYNC = "SYNCHRONIZATION_TODOS_PERFORM_SYNC";
		public const string SYNCHRONIZATION_NOTES_PERFORM_DOWNLOAD = "SYNCHRONIZATION_NOTES_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_NOTES_PERFORM_SYNC = "SYNCHRONIZATION_NOTES_PERFORM_SYNC";
		public const string SYNCHRONIZATION_CALLS_PERFORM_DOWNLOAD = "SYNCHRONIZATION_CALLS_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_CALLS_PERFORM_SYNC = "SYNCHRONIZATION_CALLS_PERFORM_SYNC";
		public const string SYNCHRONIZATION_BACKEND_NEEDTOREFRESH = "SYNCHRONIZATION_BACKEND_NEEDTOREFRESH";
		public const string SYNCHRONIZATION_FILE_NOTES_PERFORM_DOWNLOAD = "SYNCHRONIZATION_FILE_NOTES_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_FILE_TYPES_PERFORM_DOWNLOAD = "SYNCHRONIZATION_FILE_TYPES_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_ACTIVITIES_PERFORM_DOWNLOAD = "SYNCHRONIZATION_ACTIVITIES_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_TASKS_PERFORM_DOWNLOAD = "SYNCHRONIZATION_TASKS_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_TIME_ENTRIES_PERFORM_DOWNLOAD = "SYNCHRONIZATION_TIME_ENTRIES_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_PHONE_CALLS_PERFORM_DOWNLOAD = "SYNCHRONIZATION_PHONE_CALLS_PERFORM_DOWNLOAD";
		public const string SYNCHRONIZATION_FILE_NOTES_PERFORM_SYNC = "SYNCHRONIZATION_FILE_NOTES_PERFORM_SYNC";
		public const string SYNCHRONIZATION_FILE_TYPES_PERFORM_SYNC = "SYNCHRONIZATION_FILE_TYPES_PERFORM_SYNC";
		public const string SYNCHRONIZATION_ACTIVITIES_PERFORM_SYNC = "SYNCHRONIZATION_ACTIVITIES_PERFORM_SYNC";
		public const string SYNCHRONIZATION_TASKS_PERFORM_SYNC = "SYNCHRONIZATION_TASKS_PERFORM_SYNC";
		public const string SYNCHRONIZATION_TIME_ENTRIES_PERFORM_SYNC = "SYNCHRONIZATION_TIME_ENTRIES_PERFORM_SYNC";
		public const string SYNCHRONIZATION_PHONE_CALLS_PERFORM_SYNC = "SYNCHRONIZATION_PHONE_CALLS_PERFORM_SYNC";
		public const string SYNCHRONIZATION_TOKEN_FILE_CONTACTS = "SYNCHRONIZATION_TOKEN_FILE_CONTACTS";
		public const string SYNCHRONIZATION_TOKEN_FILE_TYPES = "SYNCHRONIZATION_TOKEN_FILE_TYPES";
		public const string SYNCHRONIZATION_TOKEN_ACTIVITIES = "SYNCHRONIZATION_TOKEN_ACTIVITIES";
		public const string SYNCHRONIZATION_TOKEN_TASKS = "SYNCHRONIZATION_TOKEN_TASKS";
		public const string SYNCHRONIZATION_LAST_SYNC_TIMESTAMP = "SYNCHRONIZATION_LAST_SYNC_TIMESTAMP";
		public const string SYNCHRONIZATION_LAST_SYNC_WAS_OK = "SYNCHRONIZATION_LAST_SYNC_WAS_OK";
		/// <summary>
		/// Read by GetSyncIntervalAsSeconds, which treats the stored text as whole minutes.
		/// </summary>
		public const string SYNCHRONIZATION_SYNC_INTERVAL = "SYNCHRONIZATION_SYNC_INTERVAL";

		// Cron jobs
		public const string CRON_JOBS_NEXT_SCHEDULE = "CRON_JOBS_NEXT_SCHEDULE";

		// Offline usage
		public const string OFFILINE_START_TIMESTAMP = "OFFILINE_START_TIMESTAMP";

		// Database methods

		// Method to create the database structure for a data type
		public static void CreateDatabaseStructure ()
		{
			// Creates the session_parameters table from this class's mapped properties; the row
			// methods below do not create it themselves.
			Database.GetInstance().DatabaseConnection.CreateTable<SessionParameter> ();
		}

		// Methods to clear the database structure for a data type
		public static void ClearDatabaseStructure ()
		{
			// Drops the table with every stored parameter, including the access token and login
			// state; CreateDatabaseStructure must run again before the next read or write.
			Database.GetInstance().DatabaseConnection.DropTable<SessionParameter> ();
		}

		// Method to migrate a data structure to a new format
		public static void MigrateDatabaseStructure ()
		{
			Database.GetInstance().DatabaseConnection.MigrateTable<SessionParameter> ();
		}	

		// Method to insert a new session parameter
		public static void InsertSessionParameter (SessionParameter sessionParameter)
		{
			// A null argument throws ArgumentNullException before the database is touched, so no
			// notification or log line is produced.
			if (sessionParameter == null) {
				throw new ArgumentNullException ("sessionParameter");
			}

			// The shared DatabaseLock serializes this write with the other locked connection calls
			// in the class. If the name is already stored, the primary key rejects the insert and
			// the exception propagates, skipping the notification and log. Use
			// UpsertSessionParameter when the row may already exist.
			lock (Database.GetInstance().DatabaseLock) {
				Database.GetInstance().DatabaseConnection.Insert (sessionParameter);
			}

			// Sent after the lock is released and the row is written, so a subscriber that reads
			// the table sees the new value; the sender is a fresh Object, so subscribers cannot
			// filter by source.
			MessagingCenter.Send<Object, SessionParameter> (
				new Object (), 
				SESSION_PARAMETER_INSERT_NOTIFICATION_MESSAGE_ID, 
				sessionParameter);

			Logger.LogDebugMessage ("Data access layer", string.Format ("Inserted session parameter: {0}", sessionParameter));
		}

		// Method to get a list of session parameters
		public static List<SessionParameter> GetSessionParametersOrderedAscendingByName ()
		{
			// Variables
			var sessionParameters = new List<SessionParameter> ();

			// Get session parameters
			lock (Database.GetInstance().DatabaseLock) {
				// Reads all rows in one query ordered by ParameterName, inside the lock. An empty
				// table yields an empty list, and exceptions propagate, unlike in
				// GetSessionParameter.
				sessionParameters = Database.GetInstance().DatabaseConnection.Table<SessionParameter>().OrderBy (sessionParameter => sessionParameter.ParameterName).ToList();
			}

			return sessionParameters;
		}

		// Method to get a specific session parameter by name
		public static SessionParameter GetSessionParameter (string sessionParameterName)
		{
			// A null name throws, while an unknown name returns null.
			if (sessionParameterName == null) {
				throw new ArgumentNullException ("sessionParameterName");
			}

			SessionParameter sessionParameter = null;

			// Any exception from the lock or the query, including a missing table, is caught and
			// leaves the result null. Callers therefore cannot tell a failed read from an absent
			// parameter, and UpsertSessionParameter takes the insert path in both cases.
			try {
				lock (Database.GetInstance().DatabaseLock) {
					// An exact string comparison on the primary key, so at most one row matches.
					var sessionParameters = Database.GetInstance().DatabaseConnection.Table<SessionParameter>().Where (
						storedSessionParameter => 
						storedSessionParameter.ParameterName == sessionParameterName);

					// FirstOrDefault tests for a match and First then fetches it, so the query
					// runs twice under the same lock.
					if (sessionParameters.FirstOrDefault () != null) {
						sessionParameter = sessionParameters.First ();
					}
				}
			} catch (Exception) {
			}

			return sessionParameter;
		}

		// Method to update a session parameter
		public static void UpdateSessionParameter (SessionParameter sessionParameter)
		{
			if (sessionParameter == null) {
				throw new ArgumentNullException ("sessionParameter");
			}

			// Update rewrites every mapped column of the row whose ParameterName equals this
			// instance's, so the name must already be stored; the whole value is replaced.
			lock (Database.GetInstance().DatabaseLock) {
				Database.GetInstance().DatabaseConnection.Update (sessionParameter);
			}

			MessagingCenter.Send<Object, SessionParameter> (
				new Object (), 
				SESSION_PARAMETER_UPDATE_NOTIFICATION_MESSAGE_ID, 
				sessionParameter);

			Logger.LogDebugMessage ("Data access layer", string.Format ("Updated session parameter: {0}", sessionParameter));
		}

		// Method to upsert a session parameter
		public static void UpsertSessionParameter (SessionParameter sessionParameter)
		{
			if (sessionParameter == null) {
				throw new ArgumentNullException ("sessionParameter");
			}

			// Absent, or a failed read that GetSessionParameter reports as null, takes the insert
			// path with its insert notification; present takes the update path with its update
			// notification. Example: a first upsert of a name with "15" inserts a row, and a
			// second with "30" updates that same row.
			if (GetSessionParameter (sessionParameter.ParameterName) == null) {
				InsertSessionParameter (sessionParameter);
			} else {
				UpdateSessionParameter (sessionParameter);
			}
		}

		// Method to delete a session parameter
		public static void DeleteSessionParameter (SessionParameter sessionParameter)
		{
			if (sessionParameter == null) {
				throw new ArgumentNullException ("sessionParameter");
			}

			// Delete finds the row by the primary key, so only ParameterName of the passed
			// instance has to match a stored row.
			lock (Database.GetInstance().DatabaseLock) {
				Database.GetInstance().DatabaseConnection.Delete (sessionParameter);
			}

			MessagingCenter.Send<Object, SessionParameter> (
				new Object (), 
				SESSION_PARAMETER_DELETE_NOTIFICATION_MESSAGE_ID, 
				sessionParameter);

			Logger.LogDebugMessage ("Data access layer", string.Format ("Deleted session parameter: {0}", sessionParameter));
		}

		// Method to delete all session parameters
		public static void DeleteSessionParameters ()
		{
			// Takes a snapshot of all rows first, then deletes them one at a time. Each deletion
			// takes the lock on its own and sends its own notification and log line, and an empty
			// table does nothing.
			var sessionParameters = GetSessionParametersOrderedAscendingByName ();

			foreach (var sessionParameter in sessionParameters) {
				DeleteSessionParameter (sessionParameter);
			}
		}

		// Convenience method to fetch sync interval as seconds
		public static int GetSyncIntervalAsSeconds ()
		{
			// Converts the stored minutes to seconds: "15" becomes 15 * 60 = 900. If the parameter
			// is absent, reading ParameterValue on the null result throws NullReferenceException;
			// non-numeric text makes Convert.ToInt32 throw FormatException.
			return Convert.ToInt32 (SessionParameter.GetSessionParameter (SYNCHRONIZATION_SYNC_INTERVAL).ParameterValue) * 60;
		}

		// Data model
		[PrimaryKey]
		public string ParameterName { get; set; }
		/// <summary>
		/// Every value is stored as text, and callers convert numbers, flags and timestamps
		/// themselves, as GetSyncIntervalAsSeconds does.
		/// </summary>
		public string ParameterValue { get; set; }

		// Method for string representation of entity
		public override string ToString ()
		{
			// Masks only the SESSION_ACCESS_TOKEN value, so the debug lines from insert, update
			// and delete print "***" for it; every other parameter prints its value as stored.
			return string.Format ("Session parameter | Name: {0} | Value: {1}", ParameterName, ParameterName == SESSION_ACCESS_TOKEN ? "***" : ParameterValue);
		}
	}
}
