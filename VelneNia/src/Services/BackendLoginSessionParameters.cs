/*
 * Carries the settings bundle for a logged-in session as plain auto-properties grouped by region,
 * with no logic, validation or defaults of its own. Until something assigns them, Boolean flags
 * read false, Int32 values read 0, and strings and dictionaries read null, so an unset flag cannot
 * be told apart from one explicitly set to false. Several numeric-looking or yes/no settings are
 * typed as String, so any parsing is left to whatever code reads them.
 */
using System;
using System.Collections.Generic;

namespace VelneNia.Services
{
	public class BackendLoginSessionParameters
	{
		#region Security Stuff

		/// <summary>
		/// Stored exactly as assigned; nothing in this class checks, refreshes or clears it, so its
		/// lifetime is whatever the owner of the instance decides.
		/// </summary>
		public string AccessToken { get; set; }

		public string UserIdentifierHash { get; set; }

		public string UserFirstLastNames { get; set; }

		public string AppOperator { get; set; }

		public string BackendCode { get; set; }

		public string DefaultObjectIdValue { get; set; }

		#endregion

		#region DateTime

		/// <summary>
		/// Whole minutes with no range check, so half-hour and quarter-hour offsets fit (five and a
		/// half hours is 330 minutes).
		/// </summary>
		public int UtcOffsetMinutes { get; set; }

		#endregion

		#region Contact.Defaults

		/// <summary>
		/// Each Edited/Added/Deleted trio in this region reads false for all three actions until it
		/// is assigned, and no flag is derived from another.
		/// </summary>
		public Boolean CanContactBeEdited { get; set; }

		public Boolean CanContactBeAdded { get; set; }

		public Boolean CanContactBeDeleted { get; set; }	

		public Boolean CanTimeEntryBeEdited { get; set; }

		public Boolean CanTimeEntryBeAdded { get; set; }

		public Boolean CanTimeEntryBeDeleted { get; set; }

		public Boolean CanCalendarBeEdited { get; set; }

		public Boolean CanCalendarBeAdded { get; set; }

		public Boolean CanCalendarBeDeleted { get; set; }

		public Boolean CanPhoneCallBeEdited { get; set; }

		public Boolean CanPhoneCallBeAdded { get; set; }

		public Boolean CanPhoneCallBeDeleted { get; set; }

		public Boolean CanNoteBeEdited { get; set; }

		public Boolean CanNoteBeAdded { get; set; }

		public Boolean CanNoteBeDeleted { get; set; }

		public Boolean CanToDoBeEdited { get; set; }

		public Boolean CanToDoBeAdded { get; set; }

		public Boolean CanToDoBeDeleted { get; set; }

		public Boolean CanMatterBeEdited { get; set; }

		public Boolean CanMatterBeAdded { get; set; }

		public Boolean CanMatterBeDeleted { get; set; }


		#endregion

		#region Contact.Order

		/// <summary>
		/// The tab flags also default to false, so a tab whose flag was never set reads as hidden
		/// through these properties.
		/// </summary>
		public Boolean ShowMatterTab { get; set; }

		public Boolean ShowContactTab { get; set; }

		public Boolean ShowCalendarTab { get; set; }

		public Boolean ShowTimecardTab { get; set; }

		public Boolean ShowActivityTab { get; set; }

		public Boolean ShowNoteTab { get; set; }

		#endregion

		#region Activity.Session.Time.Capture

		public Boolean CanMatterCreateTimecard { get; set; }

		public Boolean CanNoteCreateTimecard { get; set; }

		public Boolean CanPhoneCallCreateTimeEntry { get; set; }

		public Boolean CanEmailCreateTimeEntry { get; set; }

		public Boolean CanSMSCreateTimeEntry { get; set; }

		/// <summary>
		/// Independent of the per-type flags above; setting it true leaves
		/// CanPhoneCallCreateTimeEntry and the others unchanged, because this class computes
		/// nothing from one flag to another.
		/// </summary>
		public Boolean CanAllActivityCreateTimeEntry { get; set; }

		// Create time entry
		public Boolean CanContactCreateTimecard { get; set; }

		public Boolean CanCalendarCreateTimecard { get; set; }

		// Conversion Settings
		public Boolean DoesTimeentryRequireProject { get; set; }

		public Boolean RequiresProjectIfContactHas { get; set; }

		public Boolean AutoPopulateProjectIfExists { get; set; }

		//Defaults
		public String DefaultWorkcode { get; set; }

		public Boolean CanRunMultipleTimers { get; set; }

		public Boolean CanTimerBePaused { get; set; }

		public Boolean CanTimerBeRestarted { get; set; }

		// Time Entry Cards Settings
		public Boolean ActualTimeRounding { get; set; }

		public Boolean BillableTimeRounding { get; set; }

		public String ShowActualTimeFormat { get; set; }

		public String ShowRoundedTimeFormat { get; set; }

		/// <summary>
		/// Increment, minimum and rounding are held as text, so a value such as "6" must be parsed
		/// by its reader; no format or unit is enforced here.
		/// </summary>
		public String TimeEntryConversionIncrement { get; set; }

		public String TimeEntryConversionMinimum { get; set; }

		public String TimeEntryConversionRounding { get; set; }

		public Boolean CanTimeEntryHaveMultipleContacts { get; set; }

		public Boolean CanTimeEntryHaveMultipleProjects { get; set; }

		public Boolean CanTimeEntryHaveMultipleStaff { get; set; }

		/// <summary>
		/// Every Keep*Months pair in this class is a plain Int32 with no lower or upper bound; 0 is
		/// the unset value and negative numbers are accepted.
		/// </summary>
		public Int32 TimeEntryKeepOldMonths { get; set; }

		public Int32 TimeEntryKeepNextMonths { get; set; }

		public String DefaultTimeCardType { get; set; }

		public String DefaultTimeCardTaskCode { get; set; }

		public String DefaultTimeCardActivityCode { get; set; }
		#endregion

		#region Contact.Create

		public Boolean IsContactAutoNumbered { get; set; }

		public Boolean ShowRelationsTab { get; set; }

		public Boolean CanMainContactAddRelation { get; set; }

		public Boolean CanDeleteRelatedContact { get; set; }

		public Boolean ShowRelatedContactImage { get; set; }

		//Contact Image
		public Boolean ShowContactImage { get; set; }

		public Boolean CanSetContactImage { get; set; }

		//Note
		public Boolean HeaderField { get; set; }

		public Boolean BodyField { get; set; }
		//Phone Number Settings
		public Boolean ShowPhonenumbers { get; set; }

		public Boolean CanHaveMultiplePhonenumbers { get; set; }

		public Boolean CanHaveMultiplePhonenumbersOfSameType { get; set; }

		//Email Settings
		public Boolean ShowEmailAddresses { get; set; }

		public Boolean CanHaveMultipleEmailAddresses { get; set; }

		/// <summary>
		/// Not tied to CanHaveMultipleEmailAddresses by this class, so the two can hold values such
		/// as false and 3 at once; the same holds for the address pair below.
		/// </summary>
		public Int32 NumberOfEmailAddressesAllowed { get; set; }

		//Address Settings
		public Boolean ShowAddresses { get; set; }

		public Boolean CanHaveMultipleAddresses { get; set; }

		public Int32 NumberOfAddressesAllowed { get; set; }

		/// <summary>
		/// Null until assigned, not empty; keys are Int32, so two labels cannot share a key, and
		/// writing through the indexer replaces an entry while Add with an existing key throws.
		/// </summary>
		public Dictionary<Int32, String> PhoneLabels { get; set; }

		/// <summary>
		/// Lookup behaviour depends on the comparer the assigned dictionary was built with; with
		/// the default one, keys that differ only in letter case are distinct.
		/// </summary>
		public Dictionary<String, String> PhoneIcons { get; set; }

		public Dictionary<String, Boolean> PhoneExtensionTypes { get; set; }

		public Dictionary<String, Boolean> MobilePhoneTypes { get; set; }

		public String DefaultContactType { get; set; }

		public String DefaultContactRelationType { get; set; }

		public String DefaultContactTitle { get; set; }

		public String DefaultContactCountry { get; set; }

		public String DefaultContactState { get; set; }

		#endregion

		#region Calender.ScreenSettings

		public String CalendarViewsToDisplay { get; set; }

		public String CalendarDefaultView { get; set; }

		//Conversion Settings
		public Boolean CanPastCalendarDatesCreateTimeEntry { get; set; }

		public Boolean CanFutureCalendarDatesCreateTimeEntry { get; set; }

		//time settings
		public Int32 CalendarKeepOldMonths { get; set; }

		public Int32 CalendarKeepNextMonths { get; set; }

		//Default Work Code
		public String DefaultTodoWorkcode { get; set; }

		public String DefaultCallWorkcode { get; set; }

		public String DefaultAppointmentWorkcode { get; set; }

		public String DefaultAppointmentType { get; set; }

		public String DefaultAppointmentEventType { get; set; }

		public String DefaultAppointmentLocationName { get; set; }

		public String DefaultAppointmentPriority { get; set; }

		public String DefaultAppointmentStatus { get; set; }

		#endregion

		#region Phone Call Settings

		//Can add to Activity list
		public Boolean CanAddToActivityList { get; set; }

		public String PhoneCallMinimumDuration { get; set; }

		//Cardinality and Requirement
		public Boolean CanPhoneCallHaveMultipleFiles { get; set; }

		/// <summary>
		/// Typed as String despite the Can prefix, unlike CanPhoneCallHaveMultipleFiles above;
		/// CanNoteHaveMultipleContacts is likewise a String.
		/// </summary>
		public String CanPhoneCallHaveMultipleContacts { get; set; }

		public Boolean DoesPhoneCallRequireContact { get; set; }

		public Boolean DoesPhoneCallRequireFile { get; set; }

		//Directions
		public String PhoneCallDirectionsList { get; set; }

		public String DefaultPhoneCallType { get; set; }

		public Boolean DoesTaskRequireTaskCode { get; set; }

		public String DefaultCallEventType { get; set; }

		#endregion

		#region Note Settings

		/// <summary>
		/// A string, so no length is enforced by this property; a reader must convert it before
		/// comparing it with a note's length.
		/// </summary>
		public String NoteMaxLength { get; set; }

		public String DefaultNoteType { get; set; }

		public Boolean CanNoteHaveMultipleFiles { get; set; }

		public String CanNoteHaveMultipleContacts { get; set; }

		public Boolean DoesNoteRequireContact { get; set; }

		public Boolean DoesNoteRequireFile { get; set; }

		public Int32 NoteKeepOldMonths { get; set; }

		public Int32 NoteKeepNextMonths { get; set; }

		public String DefaultNoteEventType { get; set; }

		#endregion

		#region Call Settings

		public Int32 CallKeepOldMonths { get; set; }

		public Int32 CallKeepNextMonths { get; set; }

		#endregion

		#region ToDo Settings

		public Int32 TodoKeepOldMonths { get; set; }

		public Int32 TodoKeepNextMonths { get; set; }

		public Boolean CanToDoHaveMultipleContacts { get; set; }

		public String DefaultTodoEventType { get; set; }

		#endregion

		#region Cron Settings

		public Int32 CronJobsIntervalDays { get; set; }

		#endregion

		#region Admin Settings

		public Int32 OfflineLogoutIntervalHours { get; set; }

		/// <summary>
		/// Despite the name this is a dictionary of Int32 to Int32, so each key appears once and
		/// the type does not promise any enumeration order.
		/// </summary>
		public Dictionary<Int32, Int32> SyncIntervalsList { get; set; }

		#endregion

		#region Matter Settings
		public Boolean IsMatterAutoNumbered { get; set; }

		public String TimeZone { get; set; }

		public String DateFormat { get; set; }

		public Boolean IsAccountingInstalled { get; set; }

		public String DefaultMatterCaseCode { get; set; }

		public String DefaultMatterCourt { get; set; }
		#endregion
	}
}
