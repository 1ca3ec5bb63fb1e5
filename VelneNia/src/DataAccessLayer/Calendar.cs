/*
 * Stores calendar events in a local SQLite table and serves them to the app's UI layer. Lists,
 * links and participants are kept as JSON text columns and turned into typed properties on each
 * read. Almost every query first loads rows, then narrows them in memory to events that involve
 * the current user or users related to them, and drops events with a pending "Deleted" mobile
 * delta. Sync helpers gather added, updated and deleted events and hold an event back while a
 * linked matter or contact has no external identifier. CleanUp deletes events outside a window of
 * months around now and broadcasts their identifiers. Every database access holds the shared
 * DatabaseLock.
 */
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using VelneNia.Utilities;
using VelneNia.IonicRelated;
using Newtonsoft.Json;
using System.Text;

namespace VelneNia.DataAccessLayer
{
	/// <summary>
	/// Maps the entity to the table named "Calender"; the raw SQL in SearchCalendar uses that same
	/// table name, so renaming one means renaming the other.
	/// </summary>
	[Table("Calender")]
	public class Calendar : DocketableEntity
	{
		public enum EventTypes
		{
			InternalMeeting = 0,
			Appointment = 1,
			Conference = 2,
			ClientMeeting = 3,
			Unknown = 4,
			ClientinOffice = 5
		};

		public enum CalendarModes
		{
			agenda,
			threedays,
			day,
			month,
			week,
			workweek
		};
		 
		/// <summary>
		/// Creates the table from the entity's public properties; members marked Ignore get no
		/// column, so only their underscore-prefixed JSON strings are stored.
		/// </summary>
		public static void CreateDatabaseStructure()
		{
			Database.GetInstance().DatabaseConnection.CreateTable<Calendar>(CreateFlags.None);
		}

		public static void ClearDatabaseStructure()
		{
			Database.GetInstance().DatabaseConnection.DropTable<Calendar>();
		}

		/// <summary>
		/// Changes the existing table to match the current properties without dropping its rows,
		/// which makes it the step to run after adding a column.
		/// </summary>
		public static void MigrateDatabaseStructure()
		{
			Database.GetInstance().DatabaseConnection.MigrateTable<Calendar>();
		}

		//Utility
		public static int GetCalendarsCount()
		{
			// Counts every stored row, including events of other users and events with a pending
			// "Deleted" delta.
			lock (Database.GetInstance().DatabaseLock)
			{
				return Database.GetInstance().DatabaseConnection.Table<Calendar>().Count();
			}
		}

		public static int GetMyCalendarsCount()
		{
			lock(Database.GetInstance().DatabaseLock)
			{
				var userIdentifier = IdentityLookup.GetIdentifier(EntityTypes.Users, IdentityLookup.currentUser);
				TangoRelation.GetRelationsWithRightIdentifier(userIdentifier, EntityTypes.Users, EntityTypes.Users);

				// Cast to IEnumerable, the table is read in full and filtered in memory, because
				// the filter reads the JSON-backed Users and AssociatedUsers properties, which
				// have no columns.
				return filterToMyAppointments(Database.GetInstance().DatabaseConnection.Table<Calendar>()).Count();
			}
		}

		public class PhoneNumber
		{
			public String Identifier { get; set; }

			public String Extension { get; set; }

			public String Type { get; set; }

			public String ContactNumber { get; set; }

			public String Label { get; set; }

			public String LabelIcon { get; set; }

			public Boolean IsPrimary { get; set; }

			public Boolean IsMobile { get; set; }

			public Boolean AllowExtension { get; set; }
		}

		public string Duration { get; set; }

		/// <summary>
		/// The JSON text is the stored column and the typed property below is rebuilt from it on
		/// each get; JsonIgnore keeps this raw string out of the serialized object sent to the UI.
		/// </summary>
		[JsonIgnore]
		public string _EndTime { get; set; }
		[Ignore]
		public DateTime? EndTime
		{
			get
			{
				// A null column gives null. A null assigned through the setter is serialized as
				// the JSON literal null, which deserializes back to null.
				if (_EndTime == null)
				{
					return null;
				}
				// Each get builds a new value from the text, so callers must assign the property
				// again for a change to reach the stored column.
				return JsonConvert.DeserializeObject<DateTime?>(_EndTime);
			}
			set
			{
				_EndTime = JsonConvert.SerializeObject(value);
			}
		}

		[JsonIgnore]
		public string _StartTime { get; set; }
		[Ignore]
		public DateTime? StartTime
		{
			get
			{
				if (_StartTime == null)
				{
					return null;
				}
				// StartTime has no column of its own, so queries that compare it must run in
				// memory. The SQL text in SearchCalendar can only sort by the serialized string
				// _StartTime.
				return JsonConvert.DeserializeObject<DateTime?>(_StartTime);
			}
			set
			{
				_StartTime = JsonConvert.SerializeObject(value);
			}
		}

		public string EventType { get; set; }

		public string LocationGPSCordination { get; set; }

		public string LocationName { get; set; }

		public string TimeZone { get; set; }

		[JsonIgnore]
		public string _workCodes { get; set; }
		[Ignore]
		public WorkCode WorkCode
		{
			get
			{
				// Because the getter returns a fresh object each time, editing a field of WorkCode
				// in place changes nothing; the whole object must be set again.
				if (_workCodes == null) {
					return null;
				}
				return JsonConvert.DeserializeObject<WorkCode>(_workCodes);
			}
			set
			{
				_workCodes = JsonConvert.SerializeObject(value);
			}
		}

		public string ExternalTypeDesc { get; set; }

		public string ExternalWorkCodeDesc { get; set; }

		[JsonIgnore]
		public string _users { get; set; }
		[Ignore]
		public List<Employee> Users
		{
			get
			{
				if (_users == null) {
					return null;
				}
				// Users and AssociatedUsers are the lists that filterToMyAppointments checks to
				// decide whether an event belongs to the current user.
				return JsonConvert.DeserializeObject<List<Employee>>(_users);
			}
			set
			{
				_users = JsonConvert.SerializeObject(value);
			}
		}

		[JsonIgnore]
		public string _associatedUsers { get; set; }
		[Ignore]
		public List<Employee> AssociatedUsers {
			get {
				if (_associatedUsers == null) {
					return null;
				}
				return JsonConvert.DeserializeObject<List<Employee>>(_associatedUsers);
			}
			set {
				_associatedUsers = JsonConvert.SerializeObject(value);
			}
		}

		public Boolean IsMultiAppointment { get; set; }

		public Boolean IsRepeatingAppointment { get; set; }

		public Boolean IsAllDay { get; set; }
		
		public string Subject { get; set; }

		public string Note { get; set; }

		public string Status { get; set; }

		public string Priority { get; set;}

		public Boolean IsReminder { get; set; }

		public int ReminderDiffDays { get; set; }

		/// <summary>
		/// Starting both times at DateTime.MinValue means a new event always stores a serialized
		/// date rather than null, so StartTime only reads as null for rows whose column is null.
		/// </summary>
		public Calendar() {
			this.StartTime = DateTime.MinValue;
			this.EndTime = DateTime.MinValue;
		}
		
		/// <summary>
		/// Builds lowercase search text from the names of linked contacts, the names and numbers of
		/// linked matters, and the event's own text fields, each part starting with a space. Linked
		/// items are looked up in storage, by external identifier first and by identifier
		/// otherwise.
		/// </summary>
		public override string ToString()
		{
			string returnString = "";

			//Searching By Contact.
			if (Contacts != null)
			{
				foreach (Contact contactItem in Contacts)
				{
					Contact storedContact = null;
					if(contactItem.ExternalIdentifier != null)
					{
						storedContact = Contact.GetContactWithExternalIdentifier(contactItem.ExternalIdentifier);
					}
					else if(contactItem.Identifier != null)
					{
						storedContact = Contact.GetContactWithIdentifier(contactItem.Identifier);
					}
					if (storedContact != null)
					{
						if (storedContact.DisplayName != null)
						{
							returnString += " " + storedContact.DisplayName;
						}

						if (storedContact.FirstName != null)
						{
							returnString += " " + storedContact.FirstName;
						}

						if (storedContact.LastName != null)
						{
							returnString += " " + storedContact.LastName;
						}
					}
				}
			}
			//Searching by Associate Matter
			if (Matters != null)
			{
				foreach (Matter matter in Matters)
				{
					// A failed matter lookup is skipped, so the search text simply leaves out that
					// matter and the loop goes on with the rest.
					try
					{    
						Matter storedMatter = null;
						if(matter.ExternalIdentifier != null)
						{
							storedMatter = Matter.GetMatterWithExternalIdentifier(matter.ExternalIdentifier);
						}
						else if(matter.Identifier != null)
						{
							storedMatter = Matter.GetMatterWithIdentifier(matter.Identifier);
						}
						if (storedMatter != null)
						{
							if (storedMatter.MatterName != null && !storedMatter.MatterName.Equals(""))
							{
								returnString += " " + storedMatter.MatterName;
							}

							if (storedMatter.MatterNumber != null && !storedMatter.MatterNumber.Equals(""))
							{
								returnString += " " + storedMatter.MatterNumber;
							}

							if (storedMatter.FileNumber != null && !storedMatter.FileNumber.Equals(""))
							{
								returnString += " " + storedMatter.FileNumber;
							}
						}
					}
					catch (Exception ex)
					{

					}
				}
			}

			if (DisplayName != null)
			{
				returnString += " " + DisplayName;
			}

			if (Description != null)
			{
				returnString += " " + Description;
			}

			if (Subject != null)
			{
				returnString += " " + Subject;
			}

			if (this.Note != null)
			{
				returnString += " " + this.Note;
			}

			if (LocationName != null)
			{
				returnString += " " + LocationName;
			}

			// Lowercasing lets callers compare this text against a lowercased search term with a
			// plain substring check.
			return returnString.ToLower();
		}

		/// <summary>
		/// Returns every stored event that passes the current-user filter, in storage order, and
		/// leaves in events that have a pending "Deleted" delta.
		/// </summary>
		public static List<Calendar> GetCalendars()
		{
			List<Calendar> calendars = new List<Calendar>();
			lock (Database.GetInstance().DatabaseLock)
			{
				TangoRelation.GetRelationsWithRightIdentifier(IdentityLookup.GetIdentifier(EntityTypes.Users, IdentityLookup.currentUser), EntityTypes.Users, EntityTypes.Users);
				calendars = filterToMyAppointments(Database.GetInstance().DatabaseConnection.Table<Calendar>()).ToList();
			}

			return calendars;
		}

		/// <summary>
		/// Returns one page of the user's events sorted by start time, skipping SkipCount and
		/// taking LimitCount. The deleted-delta filter runs after Take, so a page can hold fewer
		/// than LimitCount events even when more exist.
		/// </summary>
		public static List<Calendar> GetCalendarsAsync(int SkipCount, int LimitCount)
		{
			List<Calendar> calendars = new List<Calendar>();

			lock (Database.GetInstance().DatabaseLock)
			{
				TangoRelation.GetRelationsWithRightIdentifier(IdentityLookup.GetIdentifier(EntityTypes.Users, IdentityLookup.currentUser), EntityTypes.Users, EntityTypes.Users);
				calendars = filterToMyAppointments(Database.GetInstance().DatabaseConnection.Table<Calendar>())
								.OrderBy(item => item.StartTime)
								.Skip(SkipCount)
								.Take(LimitCount)
								.Where(item => !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Calendar, EntityMobileDelta.DeltaTypes.Deleted).Exists(entityItem => entityItem.Identifier == item.Identifier))
								.ToList();
			}

			StringUtils.PreFillInformation(calendars);
			return calendars;
		}

        /// <summary>
        /// Returns the user's events whose start falls between startDate and startDate plus
        /// offsetFromCurrent days, with both ends included. For example, startDate at midnight of
        /// day D with offset 7 gives D through midnight of D+7. A negative offset makes the end
        /// earlier than the start, so nothing matches.
        /// </summary>
        public static List<Calendar> GetCalendarsByDateRangeAsync(string unit, DateTime startDate, int offsetFromCurrent)
        {
            List<Calendar> calendars = new List<Calendar>();
            var endTime = startDate;
            endTime = endTime.AddDays(offsetFromCurrent);
            lock (Database.GetInstance().DatabaseLock)
            {
                TangoRelation.GetRelationsWithRightIdentifier(IdentityLookup.GetIdentifier(EntityTypes.Users, IdentityLookup.currentUser), EntityTypes.Users, EntityTypes.Users);
                // The explicit IEnumerable cast makes the date comparison run in memory, because
                // StartTime has no column that a SQL translation could use.
                calendars = filterToMyAppointments(((IEnumerable<Calendar>)Database.GetInstance().DatabaseConnection.Table<Calendar>())
                                .Where(item => item.StartTime >= startDate && item.StartTime <= endTime))
                                .OrderBy(item => item.StartTime)
                                .Where(item => !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Calendar, EntityMobileDelta.DeltaTypes.Deleted).Exists(entityItem => entityItem.Identifier == item.Identifier))
                                .ToList();
            }

            StringUtils.PreFillInformation(calendars);
            return calendars;
        }

        /// <summary>
        /// Returns the user's events that start no later than ten days after the current UTC time.
        /// There is no lower bound, so all past events are included, sorted by start. An event with
        /// a null start fails the lifted comparison and is left out.
        /// </summary>
        public static List<Calendar> GetCalendarsInitialRange()
		{
			List<Calendar> calendars = new List<Calendar>();

			// Any exception here leaves the result empty, or partly filled if it comes after the
			// first assignment, and the method still runs PreFillInformation on that list and
			// returns it.
			try
			{
				lock (Database.GetInstance().DatabaseLock)
				{
					var query = Database.GetInstance().DatabaseConnection.Table<Calendar>();

					TangoRelation.GetRelationsWithRightIdentifier(IdentityLookup.GetIdentifier(EntityTypes.Users, IdentityLookup.currentUser), EntityTypes.Users, EntityTypes.Users);
					calendars = filterToMyAppointments(query)
									.Where(item => item.StartTime <= DateTime.UtcNow.AddDays(10))
									.OrderBy(item => item.StartTime)
									.ToList();
									
					calendars = calendars.Where(item => !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Calendar, EntityMobileDelta.DeltaTypes.Deleted).Exists(entityItem => entityItem.Identifier == item.Identifier)).ToList();
				}
			}
			catch (Exception ex)
			{

			}
			StringUtils.PreFillInformation(calendars);
			return calendars;

		}

		/// <summary>
		/// Returns the user's events that start within days days before or after the local time
		/// now, sorted by start. For days = 3, the window is now minus 3 days through now plus 3
		/// days.
		/// </summary>
		public static List<Calendar> GetCalendarsRangeForDays(int days)
		{
			List<Calendar> calendars = new List<Calendar>();

			lock (Database.GetInstance().DatabaseLock)
			{
				calendars = filterToMyAppointments(Database.GetInstance().DatabaseConnection.Table<Calendar>())
	                                .Where(item => item.StartTime >= DateTime.Now.AddDays(-days) && item.StartTime <= DateTime.Now.AddDays(days))
	                                .OrderBy(item => item.StartTime)
	                                .ToList();
			}

			StringUtils.PreFillInformation(calendars);
			return calendars;
		}

		/// <summary>
		/// Resolves each relation to the side typed Calendar, checking the right side first. Each
		/// event is loaded with GetCalendarDetails, so its participants, type labels and work code
		/// are resolved, and events not found or with a pending "Deleted" delta are left out.
		/// </summary>
		public static List<Calendar> GetCalendarsWithRelations(List<TangoRelation> relations)
		{
			List<Calendar> calendars = new List<Calendar>();

			lock (Database.GetInstance().DatabaseLock)
			{
				foreach (TangoRelation item in relations)
				{
					Calendar calendar = null;
					if (item.RightEntityType == EntityTypes.Calendar)
					{
						calendar = Calendar.GetCalendarDetails(item.RightEntityIdentifier, item.RightEntityExternalIdentifier);
					}
					else if (item.LeftEntityType == EntityTypes.Calendar)
					{
						calendar = Calendar.GetCalendarDetails(item.LeftEntityIdentifier, item.LeftEntityExternalIdentifier);
					}

					if (calendar != null && !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Calendar, EntityMobileDelta.DeltaTypes.Deleted).Exists(delta => delta.Identifier == calendar.Identifier))
					{
						calendars.Add(calendar);
					}
				}
			}

			return calendars;
		}

		public static void InsertCalendar(Calendar calendar)
		{
			if (calendar == null)
			{
				throw new ArgumentNullException("calendar");
			}

			lock (Database.GetInstance().DatabaseLock)
			{
				// Only a missing identifier is replaced with a new GUID; an identifier that is
				// already set is kept, even an empty one.
				if (calendar.Identifier == null)
				{
					calendar.Identifier = Guid.NewGuid().ToString();
				}
				Database.GetInstance().DatabaseConnection.Insert(calendar);
			}
		}

		public static void InsertCalendar(List<Calendar> calendars)
		{
			if (calendars == null)
			{
				throw new ArgumentNullException("calendars");
			}

			lock (Database.GetInstance().DatabaseLock)
			{
				// The second argument runs the whole batch in one transaction, so a failure
				// inserts none of the list. Unlike the single-item overload, no identifiers are
				// filled in here.
				Database.GetInstance().DatabaseConnection.InsertAll(calendars, true);
			}
		}

		public static void UpdateCalendar(Calendar calendar)
		{
			if (calendar == null)
			{
				throw new ArgumentNullException("calendar");
			}

			lock (Database.GetInstance().DatabaseLock)
			{
				Database.GetInstance().DatabaseConnection.Update(calendar);
			}
		}

		/// <summary>
		/// Looks for a stored event by identifier, then by external identifier, and inserts the
		/// event when neither matches. On a match, the stored identifier is copied onto the
		/// incoming object so the update overwrites the stored row rather than adding another one.
		/// </summary>
		public static void UpsertCalendar(Calendar calendar)
		{
			if (calendar == null)
			{
				throw new ArgumentNullException("calendar");
			}

			// A missing identifier skips the first lookup, because GetCalendarWithIdentifier
			// throws on null.
			var foundCalendar = calendar.Identifier != null ? Calendar.GetCalendarWithIdentifier(calendar.Identifier) : null;

			if (foundCalendar == null && calendar.ExternalIdentifier != null)
			{
				foundCalendar = GetCalendarWithExternalIdentifier(calendar.ExternalIdentifier);
			}

			if (foundCalendar == null)
			{
				InsertCalendar(calendar);
			}
			else
			{
				calendar.Identifier = foundCalendar.Identifier;
				UpdateCalendar(calendar);
			}
		}

			

		public static void DeleteCalendar(Calendar calendar)
		{
			if (calendar == null)
			{
				throw new ArgumentNullException("calendar");
			}

			lock (Database.GetInstance().DatabaseLock)
			{
				Database.GetInstance().DatabaseConnection.Delete(calendar);
			}
		}

		public static void DeleteCalendarWithIdentifier(string identifier)
		{
			if (identifier == null)
			{
				throw new ArgumentNullException("identifier");
			}

			lock (Database.GetInstance().DatabaseLock)
			{
				// The Where on a table query is turned into SQL on the Identifier column.
				// FirstOrDefault checks for a row, then First reads it again for the delete; when
				// nothing matches, nothing happens.
				var selectCalendar = Database.GetInstance().DatabaseConnection.Table<Calendar>().Where(storedCalendar => storedCalendar.Identifier.Equals(identifier));
				if (selectCalendar.FirstOrDefault() != null)
				{
					var foundCalendar = selectCalendar.First();
					Database.GetInstance().DatabaseConnection.Delete(foundCalendar);
				}
			}
		}

		public static void DeleteCalendarWithExternalIdentifier(string externalIdentifier)
		{
			if (externalIdentifier == null)
			{
				throw new ArgumentNullException("externalIdentifier");
			}
			lock (Database.GetInstance().DatabaseLock)
			{
				var selectCalendar = Database.GetInstance().DatabaseConnection.Table<Calendar>().Where(storedCalendar => storedCalendar.ExternalIdentifier.Equals(externalIdentifier));
				if (selectCalendar.FirstOrDefault() != null)
				{
					var foundCalendar = selectCalendar.First();
					Database.GetInstance().DatabaseConnection.Delete(foundCalendar);
				}
			}
		}

		public static void DeleteCalendars(List<Calendar> calendars)
		{
			if (calendars == null)
			{
				throw new ArgumentNullException("calendars");
			}

			lock (Database.GetInstance().DatabaseLock)
			{
				foreach (Calendar calendarItem in calendars)
				{
					Database.GetInstance().DatabaseConnection.Delete(calendarItem);
				}
			}
		}

		/// <summary>
		/// Returns the stored events whose Identifier is in the given list. It returns null, not an
		/// empty list, when none match, so callers must check for null.
		/// </summary>
		public static List<Calendar> GetCalendarFromRelations(List<string> relations)
		{
			if (relations == null)
			{
				throw new ArgumentNullException("relations");
			}

			List<Calendar> storedCalendarsItems = null;
			lock (Database.GetInstance().DatabaseLock)
			{
				var selectedCalendar = Database.GetInstance().DatabaseConnection.Table<Calendar>().Where(storedCalendar => relations.Contains(storedCalendar.Identifier));
				if (selectedCalendar.FirstOrDefault() != null)
				{
					storedCalendarsItems = selectedCalendar.ToList();
				}
			}
			return storedCalendarsItems;
		}

		/// <summary>
		/// Exact-match lookup by local identifier. It throws on a null argument and returns null
		/// when no row matches; with duplicate identifiers the first row found wins.
		/// </summary>
		public static Calendar GetCalendarWithIdentifier(string Identifier)
		{
			if (Identifier == null)
			{
				throw new ArgumentNullException("Id");
			}

			Calendar calendar = null;
			lock (Database.GetInstance().DatabaseLock)
			{
				var selectCalendar = Database.GetInstance().DatabaseConnection.Table<Calendar>().Where(storedCalendar => storedCalendar.Identifier.Equals(Identifier + ""));
				if (selectCalendar.FirstOrDefault() != null)
				{
					calendar = selectCalendar.First();
				}
			}

			return calendar;
		}

		public static Calendar GetCalendarWithExternalIdentifier(string ExternalIdentifier)
		{
			if (ExternalIdentifier == null)
			{
				throw new ArgumentNullException("Id");
			}

			Calendar calendar = null;
			lock (Database.GetInstance().DatabaseLock)
			{
				var selectCalendar = Database.GetInstance().DatabaseConnection.Table<Calendar>().Where(storedCalendar => storedCalendar.ExternalIdentifier.Equals(ExternalIdentifier + ""));
				if (selectCalendar.FirstOrDefault() != null)
				{
					calendar = selectCalendar.First();
				}
			}

			return calendar;
		}

		/// <summary>
		/// On the Premium product type the external identifier is matched as a prefix, so "X1" also
		/// finds "X1-2" and "X10". Other product types need an exact match. An empty list comes
		/// back when nothing matches.
		/// </summary>
		public static List<Calendar> GetCalendarListWithExternalIdentifier(string ExternalIdentifier)
		{
			if (ExternalIdentifier == null)
			{
				throw new ArgumentNullException("Id");
			}

			List<Calendar> calendarList = new List<Calendar>();
			lock (Database.GetInstance().DatabaseLock)
			{
				var selectCalendar = Database.GetInstance().DatabaseConnection.Table<Calendar>();

				if(FirmSettings.GetFirmSettings().productType == BaseSettings.ProductType.Premium)
				{
					selectCalendar = Database.GetInstance().DatabaseConnection.Table<Calendar>().Where(storedCalendar => storedCalendar.ExternalIdentifier.StartsWith(ExternalIdentifier));
				}
				else
				{
					selectCalendar = Database.GetInstance().DatabaseConnection.Table<Calendar>().Where(storedCalendar => storedCalendar.ExternalIdentifier.Equals(ExternalIdentifier+""));
				}
				if (selectCalendar.FirstOrDefault() != null)
				{
					calendarList = selectCalendar.ToList();
				}
			}

			return calendarList;
		}

		/// <summary>
		/// Loads one event, preferring the external identifier when both are given; empty strings
		/// count as absent, and when neither is usable the result is null. The preFill argument
		/// does not change any step here, so prefill always runs.
		/// </summary>
		public static Calendar GetCalendarDetails(string identifier, string externalIdentifier, bool preFill = true)
		{
			Calendar calendar = null;

			if (externalIdentifier != null && externalIdentifier.Length > 0)
			{
				calendar = GetCalendarWithExternalIdentifier(externalIdentifier);
			}
			else if (identifier != null && identifier.Length > 0) 
			{
				calendar = GetCalendarWithIdentifier(identifier);
			}

			if (calendar == null) {
				return null;
			}
			StringUtils.PreFillInformation(calendar);

			if(calendar.Users != null)
			{
				Employee user = null;
				// Each participant is replaced with the stored Employee that has the same external
				// identifier. A participant with no stored match stays as it was in the JSON.
				calendar.Users = calendar.Users.Select(staff => { staff = (user = Employee.GetEmployeeWithExternalIdentifier(staff.ExternalIdentifier)) != null ? user : staff; return staff; }).ToList();
			}

			if(calendar.AssociatedUsers != null)
			{
				Employee user = null;
				calendar.AssociatedUsers = calendar.AssociatedUsers.Select(staff => { staff = (user = Employee.GetEmployeeWithExternalIdentifier(staff.ExternalIdentifier)) != null ? user : staff; return staff; }).ToList();
			}

			if(calendar.EventType != null)
			{
				// EventType, Status, Priority and LocationName are replaced with their description
				// text. After this they no longer hold ids, so writing this object back stores the
				// descriptions in their place.
				calendar.EventType = ExternalTypes.GetExternalTypeDescriptionWithIdAndType(calendar.EventType, ExternalEntityTypes.EventTypes);
			}

			if(calendar.Status != null)
			{
				calendar.Status = ExternalTypes.GetExternalTypeDescriptionWithIdAndType(calendar.Status, ExternalEntityTypes.Status);
			}

			if(calendar.Priority != null)
			{
				calendar.Priority = ExternalTypes.GetExternalTypeDescriptionWithIdAndType(calendar.Priority, ExternalEntityTypes.Priority);
			}

			if (calendar.LocationName != null)
			{
				calendar.LocationName = ExternalTypes.GetExternalTypeDescriptionWithIdAndType(calendar.LocationName, ExternalEntityTypes.LocationTypes);
			}

			if (calendar.WorkCode != null)
			{
				WorkCode chargeCode = null;
				// The stored work code is found by external identifier, or else by identifier.
				// When neither is set or nothing is found, WorkCode becomes null.
				if (calendar.WorkCode.ExternalIdentifier != null && !calendar.WorkCode.ExternalIdentifier.Equals(""))
				{
					chargeCode = WorkCode.GetWorkCodeWithExternalIdentifier(calendar.WorkCode.ExternalIdentifier);
				}
				else if (calendar.WorkCode.Identifier != null && !calendar.WorkCode.Identifier.Equals(""))
				{
					chargeCode = WorkCode.GetWorkCodeWithIdentifier(calendar.WorkCode.Identifier);
				}
				calendar.WorkCode = chargeCode;
			}

			return calendar;
		}

		/// <summary>
		/// Runs a text search on a worker thread under the database lock and returns the results
		/// through the task. When returnResults is false, the results go to the UI callback instead
		/// and the task's result is null.
		/// </summary>
		public static Task<List<Calendar>> SearchCalendar(string text, ActivityCompletionTypes completionType, Boolean onlyAddToActivity = false, Boolean returnResults = true)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			List<Calendar> calendars = new List<Calendar>();
			StringBuilder sqlQuery = new StringBuilder();

			return Task.Run(() =>
			{
				lock (Database.GetInstance().DatabaseLock)
				{
					try
					{
						var queryArguments = new List<object>();
						sqlQuery.Append("SELECT cal.* FROM ( ");
						// The inner union gives one searchText row per linked person, per linked
						// matter, and per event's own fields plus its event-type description.
						// group_concat then joins them per event, keyed by external identifier or,
						// if there is none, by identifier.
						sqlQuery.Append("SELECT CASE WHEN summary.ExternalIdentifier IS NULL THEN summary.Identifier ELSE summary.ExternalIdentifier END Id, group_concat(searchText) as searchText FROM ( ");
						// json_each expands the JSON array stored in _contacts into one row per
						// element, and json_extract reads each element's identifiers. This needs
						// SQLite's JSON functions.
						sqlQuery.Append("SELECT cal.*, IFNULL(per.FirstName,'') || IFNULL(per.LastName,'') || IFNULL(per.DisplayName,'') || IFNULL(per.CompanyName, '') searchText  FROM Calender cal, json_each(cal._contacts) cal_con INNER JOIN person per  ON per.ExternalIdentifier = json_extract(cal_con.VALUE, '$.ExternalIdentifier') OR per.Identifier = json_extract(cal_con.VALUE,'$.Identifier') ");
						sqlQuery.Append("UNION ALL ");
						sqlQuery.Append("SELECT cal.*, IFNULL(mat.MatterName,'') || IFNULL(mat.MatterNumber,'') || IFNULL(mat.FileNumber,'')  searchText  FROM Calender cal, json_each(cal._matters) cal_mat INNER JOIN Matter mat ON mat.ExternalIdentifier = json_extract(cal_mat.VALUE,'$.ExternalIdentifier') OR mat.Identifier = json_extract(cal_mat.VALUE,'$.Identifier') ");
						sqlQuery.Append("UNION ALL ");
						sqlQuery.Append("SELECT cal.*, IFNULL(cal.DisplayName,'') || IFNULL(cal.Description,'') || IFNULL(cal.Subject,'') || IFNULL(cal.Note,'') || IFNULL(cal.LocationName,'') || IFNULL(et.Description,'')  searchText FROM Calender cal LEFT JOIN ExternalTypes et on cal.EventType = et.ExternalIdentifier");
						sqlQuery.Append(") summary GROUP by CASE WHEN summary.ExternalIdentifier IS NULL THEN summary.Identifier ELSE summary.ExternalIdentifier END ) cal_summary ");
						sqlQuery.Append("INNER join Calender cal on cal.ExternalIdentifier = cal_summary.Id OR cal.Identifier = cal_summary.Id ");
						sqlQuery.Append("WHERE ");
						// Each ? placeholder takes the next entry of queryArguments in order, so
						// any new clause must add its argument at the same point in the sequence.
						sqlQuery.Append("((cal._users like ? OR ");
						// Participants are matched by a LIKE on the raw JSON text, so the pattern
						// depends on how the serializer writes that key: no space after the colon
						// and the key spelled exactly as shown.
						queryArguments.Add("%\"ExternalIdentifier\":\"" + IdentityLookup.currentUser + "\"%");
						sqlQuery.Append("(cal._users like ? AND (select COUNT(*) from TangoRelation tr where tr.LeftEntityExternalIdentifier = cal._users) > 0 )) OR ");
						queryArguments.Add("%\"ExternalIdentifier\":\"" + text.Trim().ToLower() + "\"%");
						sqlQuery.Append("(cal._associatedUsers like ? OR ");
						queryArguments.Add("%\"ExternalIdentifier\":\"" + IdentityLookup.currentUser + "\"%");
						sqlQuery.Append("(cal._associatedUsers like ? AND (select COUNT(*) from TangoRelation tr where tr.LeftEntityExternalIdentifier = cal._associatedUsers) > 0 ))) AND ");
						queryArguments.Add("%\"ExternalIdentifier\":\"" + text.Trim().ToLower() + "\"%");
						// With onlyAddToActivity false this reads "= 1 OR = 0" and accepts every
						// row; with true it reads "= 1 OR = 1" and keeps only rows with
						// AddToActivity set.
						sqlQuery.Append("(AddToActivity = "+ Convert.ToInt16(true)+" OR AddToActivity = "+Convert.ToInt16(onlyAddToActivity)+") AND ");
						// complete gives "= 1 OR = 1", only completed events. incomplete gives "=
						// 0 OR = 0", only open events. Any other value gives "= 1 OR = 0", both.
						sqlQuery.Append("(cal.IsCompleted = "+ Convert.ToInt16(completionType != ActivityCompletionTypes.incomplete)+ " OR cal.IsCompleted = " +  Convert.ToInt16(completionType == ActivityCompletionTypes.complete) +") AND ");
						sqlQuery.Append("cal_summary.searchText like ? ");
						// Inner spaces become wildcards, so the search text "  John Smith "
						// becomes "%john%smith%" and matches both words in that order with
						// anything between them.
						queryArguments.Add("%" + text.Trim().ToLower().Replace(" ", "%") + "%");
						// This sorts by the serialized start text, not by a date value, so the
						// order follows the text of the JSON date strings.
						sqlQuery.Append(" ORDER BY _StartTime");
						var calendarQuery = Database.GetInstance().DatabaseConnection.Query<Calendar>(sqlQuery.ToString(), queryArguments.ToArray());
						calendars = calendarQuery != null ?
						calendarQuery.ToList() : new List<Calendar>();
						var storedDeletedCalendarItems = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Calendar, EntityMobileDelta.DeltaTypes.Deleted);
						if (storedDeletedCalendarItems != null && storedDeletedCalendarItems.Count() > 0)
						{
							foreach (var deletedCalendarMobileDelta in storedDeletedCalendarItems)
							{
								// Each pass removes events whose identifier matches one deleted
								// delta, so events with a pending "Deleted" delta never reach the
								// results.
								calendars = calendars.Where(item => item.Identifier != deletedCalendarMobileDelta.Identifier).ToList();
							}
						}

						StringUtils.PreFillInformation(calendars);
						if (!returnResults)
						{
							IonicCallback.SearchCalendar(calendars != null, calendars);
							calendars = null;
						}
					}
					catch(Exception ex)
					{
						// On failure the spinner is hidden and the task returns whatever list
						// calendars held at that point, which may be empty.
						IonicCallback.HideSpinner();
					}

					return calendars;
				}
			});
		}

		/// <summary>
		/// Checks whether the staff member has another non-reminder event that overlaps the given
		/// time, and reports the result and a contact name through the UI callback. Overlap is
		/// start &lt; other end and other start &lt; end, so 10:00–11:00 against 11:00–12:00 does
		/// not collide, because the boundaries only touch.
		/// </summary>
		public static void GetCalendarCollisions(string identifier, string externalIdentifier, DateTime startTime, DateTime endTime, string staffId = null)
		{
			if(staffId == null || staffId.Length == 0)
			{
				staffId = IdentityLookup.currentUser;
			}
			
			lock (Database.GetInstance().DatabaseLock)
			{
				IEnumerable<Calendar> storedCalendars = Database.GetInstance().DatabaseConnection.Table<Calendar>();

				storedCalendars = storedCalendars.Where(storedCalendar => storedCalendar.IsReminder == false && storedCalendar.StartTime < endTime && startTime < storedCalendar.EndTime);
				// The staff override is passed so the participant filter is checked against that
				// staff member rather than the current user.
				storedCalendars = Calendar.filterToMyAppointments(storedCalendars, staffId);

				// The event being edited is excluded by its external identifier when one is given,
				// otherwise by its identifier, so it does not collide with itself.
				if (externalIdentifier != null && externalIdentifier.Length > 0)
				{
					storedCalendars = storedCalendars.Where(storedCalendar => !externalIdentifier.Equals(storedCalendar.ExternalIdentifier));
				}
				else if (identifier != null && identifier.Length > 0) 
				{
					storedCalendars = storedCalendars.Where(storedCalendar => !storedCalendar.Identifier.Equals(identifier));
				}

				bool hasCollisions = (storedCalendars.Count() > 0);
				string contactName = "";
				if (hasCollisions && storedCalendars.First().Contacts.Count > 0)
				{
					var identifierId = storedCalendars.First().Contacts[0].Identifier;
					var externalId = storedCalendars.First().Contacts[0].ExternalIdentifier;

					Contact contact = null;
					if (externalId != null && externalId.Length > 0) {
						contact = Contact.GetContactWithExternalIdentifier(externalId);
					}
					else if (identifierId != null && identifierId.Length > 0) {
						contact = Contact.GetContactWithIdentifier(identifierId);
					}

					if(contact != null) {
						bool hasFirtsName = contact.FirstName != null && contact.FirstName.Length > 0;
						bool hasLastName = contact.LastName != null && contact.LastName.Length > 0;
						// Joins the first collision's first contact's names with a space only when
						// both exist, so "First" + "Last" gives "First Last" and a first name
						// alone gives "First".
						contactName = (hasFirtsName ? contact.FirstName : "") + (hasFirtsName && hasLastName ? " " : "") + (hasLastName ? contact.LastName : "");
					}
				}
				IonicCallback.GetCalendarCollisions(hasCollisions, contactName);
			}
		}

		/// <summary>
		/// Collects events with a pending "Added" delta that are ready to upload. Linked matters
		/// and contacts get their external identifiers from stored records. An event is returned,
		/// and saved with those identifiers, only when every linked item has one; otherwise it
		/// waits for a later pass.
		/// </summary>
		public static List<Calendar> GetCalendarsWithAdded()
		{
			List<Calendar> changedCalendars = new List<Calendar>();

			lock (Database.GetInstance().DatabaseLock)
			{
				var storedCalendarMobileAddedUpdatedDeltas = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Calendar, EntityMobileDelta.DeltaTypes.Added);
				foreach (var calendarMobileAddedUpdatedDelta in storedCalendarMobileAddedUpdatedDeltas)
				{
					var uploadableMatters = new List<Matter>();
					var uploadableContacts = new List<Contact>();
					var storedCalendar = Calendar.GetCalendarWithIdentifier(calendarMobileAddedUpdatedDelta.Identifier);
					if (storedCalendar != null)
					{
						// Matters and Contacts are read without a null check, so each stored event
						// needs non-null lists here.
						if(storedCalendar.Matters.Count > 0)
						{
							Matter matter = null;
							storedCalendar.Matters = storedCalendar.Matters.Select(item => { item.ExternalIdentifier = (matter = Matter.GetMatterWithIdentifier(item.Identifier)) != null ? matter.ExternalIdentifier : item.ExternalIdentifier; return item;}).ToList();
							uploadableMatters = storedCalendar.Matters.Where(item => item.ExternalIdentifier == null || item.ExternalIdentifier == "").ToList();
						}

						if(storedCalendar.Contacts.Count > 0){
							Contact contact = null;
							storedCalendar.Contacts = storedCalendar.Contacts.Select(item => { item.ExternalIdentifier = (contact = Contact.GetContactWithIdentifier(item.Identifier)) != null ? contact.ExternalIdentifier : item.ExternalIdentifier; return item;}).ToList();
							uploadableContacts = storedCalendar.Contacts.Where(item => item.ExternalIdentifier == null || item.ExternalIdentifier == "").ToList();
						}
						if (uploadableMatters.Count == 0 && uploadableContacts.Count == 0)
						{
							Calendar.UpdateCalendar(storedCalendar);
							changedCalendars.Add(storedCalendar);
						}
					}
					else
					{
						// A delta whose event no longer exists is removed so it is not looked at
						// again.
						EntityMobileDelta.DeleteEntityMobileDelta(calendarMobileAddedUpdatedDelta);
					}
				}
			}

			return changedCalendars;
		}

		/// <summary>
		/// Same readiness rule as GetCalendarsWithAdded, applied to events with a pending "Updated"
		/// delta.
		/// </summary>
		public static List<Calendar> GetCalendarsWithUpdated()
		{
			List<Calendar> changedCalendars = new List<Calendar>();

			lock (Database.GetInstance().DatabaseLock)
			{
				var storedCalendarMobileAddedUpdatedDeltas = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Calendar, EntityMobileDelta.DeltaTypes.Updated);
				foreach (var calendarMobileAddedUpdatedDelta in storedCalendarMobileAddedUpdatedDeltas)
				{
					var uploadableMatters = new List<Matter>();
					var uploadableContacts = new List<Contact>();
					var storedCalendar = Calendar.GetCalendarWithIdentifier(calendarMobileAddedUpdatedDelta.Identifier);
					if (storedCalendar != null)
					{
						if(storedCalendar.Matters.Count > 0)
						{
							Matter matter = null;
							storedCalendar.Matters = storedCalendar.Matters.Select(item => { item.ExternalIdentifier = (matter = Matter.GetMatterWithIdentifier(item.Identifier)) != null ? matter.ExternalIdentifier : item.ExternalIdentifier; return item;}).ToList();
							uploadableMatters = storedCalendar.Matters.Where(item => item.ExternalIdentifier == null || item.ExternalIdentifier == "").ToList();
						}

						if(storedCalendar.Contacts.Count > 0){
							Contact contact = null;
							storedCalendar.Contacts = storedCalendar.Contacts.Select(item => { item.ExternalIdentifier = (contact = Contact.GetContactWithIdentifier(item.Identifier)) != null ? contact.ExternalIdentifier : item.ExternalIdentifier; return item;}).ToList();
							uploadableContacts = storedCalendar.Contacts.Where(item => item.ExternalIdentifier == null || item.ExternalIdentifier == "").ToList();
						}
						if (uploadableMatters.Count == 0 && uploadableContacts.Count == 0)
						{
							Calendar.UpdateCalendar(storedCalendar);
							changedCalendars.Add(storedCalendar);
						}
					}
					else
					{
						EntityMobileDelta.DeleteEntityMobileDelta(calendarMobileAddedUpdatedDelta);
					}
				}
			}

			return changedCalendars;
		}

		/// <summary>
		/// Returns the external identifiers of events that have a "Deleted" delta and are still
		/// stored. An event already removed from the table adds nothing, and an event with no
		/// external identifier adds a null.
		/// </summary>
		public static List<string> GetCalendarIdsWithDeleted()
		{
			List<String> changedCalendarIds = new List<string>();

			lock (Database.GetInstance().DatabaseLock)
			{
				var storedCalendarMobileAddedUpdatedDeltas = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Calendar, EntityMobileDelta.DeltaTypes.Deleted);
				foreach (var calendarMobileAddedUpdatedDelta in storedCalendarMobileAddedUpdatedDeltas)
				{
					var calendar = Calendar.GetCalendarWithIdentifier(calendarMobileAddedUpdatedDelta.Identifier);
					if (calendar != null)
					{
						changedCalendarIds.Add(calendar.ExternalIdentifier);
					}
				}
			}

			return changedCalendarIds;
		}

		/// <summary>
		/// Runs on the background search thread with no delay and finds events linked to a contact,
		/// where the contact is the left side and the event the right. It always reports success to
		/// the UI, with an empty list when there are no relations.
		/// </summary>
		public static void GetCalendarRelations(string identifier)
		{
			ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(() =>
			{
				List<TangoRelation> relations = TangoRelation.GetRelationsWithLeftIdentifier(identifier, EntityTypes.Contact, EntityTypes.Calendar);
				List<Calendar> calendars = new List<Calendar>();
				if (relations.Count > 0) { 
					// GetCalendarFromRelations returns null when none of the ids are stored, so
					// the callback can get null instead of a list.
					calendars = Calendar.GetCalendarFromRelations(relations.Select(item => item.RightEntityIdentifier ).ToList());
				}

				IonicCallback.GetCalendarRelations(true, calendars);
			}, 0);
		}

		/// <summary>
		/// Keeps an event when the user, a user on the right of a relation where the user is the
		/// left, or a user on the left of a relation where the user is the right, appears in Users
		/// or in AssociatedUsers. That makes six checks in all. The relations are fetched at once,
		/// but the Where runs lazily, so the caller must enumerate the result while still holding
		/// the lock.
		/// </summary>
		public static IEnumerable<Calendar> filterToMyAppointments(IEnumerable<Calendar> storedCalendars, string overrideCurrentUser = null)
		{
			var currentUser = overrideCurrentUser != null ? overrideCurrentUser : IdentityLookup.currentUser;
			var currentIdentity = IdentityLookup.GetIdentifier(EntityTypes.Users, currentUser);
			var userGroupRelations = TangoRelation.GetRelationsWithRightIdentifier(currentIdentity, EntityTypes.Users, EntityTypes.Users);
			var userRelations = TangoRelation.GetRelationsWithLeftIdentifier(currentIdentity, EntityTypes.Users, EntityTypes.Users);
	
			storedCalendars = storedCalendars.Where(storedCalendar =>
				{
					// A missing Users or AssociatedUsers list counts as empty, so an event with
					// neither list is dropped.
					if(!(storedCalendar.Users ?? new List<Employee>()).Any(user => user.ExternalIdentifier == currentUser))
					{
						if(!(storedCalendar.Users ?? new List<Employee>()).Any(user => userRelations.Any(group => group.RightEntityExternalIdentifier == user.ExternalIdentifier)))
						{
							if(!(storedCalendar.Users ?? new List<Employee>()).Any(user => userGroupRelations.Any(group => group.LeftEntityExternalIdentifier == user.ExternalIdentifier)))
							{
								if(!(storedCalendar.AssociatedUsers ?? new List<Employee>()).Any(associated => associated.ExternalIdentifier == currentUser))
								{
									if(!(storedCalendar.AssociatedUsers ?? new List<Employee>()).Any(associated => userRelations.Any(group => group.RightEntityExternalIdentifier == associated.ExternalIdentifier)))
									{
										return (storedCalendar.AssociatedUsers ?? new List<Employee>()).Any(associated => userGroupRelations.Any(group => group.LeftEntityExternalIdentifier == associated.ExternalIdentifier));
									}
								}
							}
						}
					}
					// Reached when any of the first five checks matches; the sixth check's result
					// is returned directly above.
					return true;
				});

			return storedCalendars;
		}

		/// <summary>
		/// Same six-check rule as the IEnumerable overload, but evaluated at once into a new list
		/// and always for the current user.
		/// </summary>
		public static List<Calendar> filterToMyAppointments(List<Calendar> storedCalendars)
		{
			var CurrentUser = IdentityLookup.currentUser;
			var currentIdentity = IdentityLookup.GetIdentifier(EntityTypes.Users, CurrentUser);
			var userGroupRelations = TangoRelation.GetRelationsWithRightIdentifier(currentIdentity, EntityTypes.Users, EntityTypes.Users);
			var userRelations = TangoRelation.GetRelationsWithLeftIdentifier(currentIdentity, EntityTypes.Users, EntityTypes.Users);

			storedCalendars = storedCalendars.Where(storedCalendar =>
				{
					if(!(storedCalendar.Users ?? new List<Employee>()).Any(user => user.ExternalIdentifier == CurrentUser))
					{
						if(!(storedCalendar.Users ?? new List<Employee>()).Any(user => userRelations.Any(group => group.RightEntityExternalIdentifier == user.ExternalIdentifier)))
						{
							if(!(storedCalendar.Users ?? new List<Employee>()).Any(user => userGroupRelations.Any(group => group.LeftEntityExternalIdentifier == user.ExternalIdentifier)))
							{
								if(!(storedCalendar.AssociatedUsers ?? new List<Employee>()).Any(associated => associated.ExternalIdentifier == CurrentUser))
								{
									if(!(storedCalendar.AssociatedUsers ?? new List<Employee>()).Any(associated => userRelations.Any(group => group.RightEntityExternalIdentifier == associated.ExternalIdentifier)))
									{
										return (storedCalendar.AssociatedUsers ?? new List<Employee>()).Any(associated => userGroupRelations.Any(group => group.LeftEntityExternalIdentifier == associated.ExternalIdentifier));
									}
								}
							}
						}
					}
					return true;
				}).ToList();

			return storedCalendars;
		}

		public static void DeleteAll()
		{
			lock (Database.GetInstance().DatabaseLock)
			{
				// Deletes every row whose identifier is not null; rows with a null identifier
				// stay.
				Database.GetInstance().DatabaseConnection.Table<Calendar>().Delete(item => (item.Identifier != null));
			}
		}

		/// <summary>
		/// Gathers relations pending sync in the Added, Updated or Deleted state whose right side
		/// is a time card. It keeps those whose left side is an event and whose time card already
		/// has an external identifier.
		/// </summary>
		public static List<TangoRelation> GetCalendarRelations()
		{
			List<TangoRelation> relations = new List<TangoRelation>();

			lock (Database.GetInstance().DatabaseLock)
			{
				relations.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType(EntityTypes.TimeCard, TangoRelation.StatusTypes.Added));
				relations.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType(EntityTypes.TimeCard, TangoRelation.StatusTypes.Updated));
				relations.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType(EntityTypes.TimeCard, TangoRelation.StatusTypes.Deleted));
				if (relations.Count > 0)
				{
					relations = relations.Where(item => item.RightEntityExternalIdentifier != null && item.RightEntityExternalIdentifier != "" && item.LeftEntityType == EntityTypes.Calendar).ToList();
				}
			}

			return relations;
		}

		/// <summary>
		/// Deletes stored events that start outside a window of whole months around the current UTC
		/// time. The window defaults to one month back and twelve ahead, and a zero in the settings
		/// also falls back to those defaults.
		/// </summary>
		public static void CleanUp()
		{
			int calendarKeepOldMonths = 1;
			int calendarKeepNextMonths = 12;

			try
			{

				FirmSettings firmSettings = FirmSettings.GetFirmSettings();
				calendarKeepOldMonths = firmSettings.calendarSettings.CalendarKeepOldMonths;
				calendarKeepNextMonths = firmSettings.calendarSettings.CalendarKeepNextMonths;

			}
			catch (Exception ex)
			{
				Logger.LogInfoMessage("Calendar Cleanup firmSettings failed: " + ex.Message);
				Logger.LogInfoMessage("calendarKeepOldMonths default: " + calendarKeepOldMonths.ToString());
				Logger.LogInfoMessage("calendarKeepNextMonths default: " + calendarKeepNextMonths.ToString());
				calendarKeepOldMonths = 1;
				calendarKeepNextMonths = 12;
			}


			if (calendarKeepOldMonths == 0)
			{
				calendarKeepOldMonths = 1;
			}

			if (calendarKeepNextMonths == 0)
			{
				calendarKeepNextMonths = 12;
			}

			// Example with 1 and 12: if now is in month M, the window runs from the first day of
			// M-1 at 00:00:00.000 UTC to the last day of M+12 at 23:59:59.999 UTC.
			var thresholdOldDate = DateTime.UtcNow.AddMonths(-calendarKeepOldMonths);
			var thresholdNextDate = DateTime.UtcNow.AddMonths(calendarKeepNextMonths);
			var thresholdOldDay = new DateTime(thresholdOldDate.Year, thresholdOldDate.Month, 1,0,0,0,0,DateTimeKind.Utc);
			var thresholdNextDay = new DateTime(thresholdNextDate.Year, thresholdNextDate.Month, DateTime.DaysInMonth(thresholdNextDate.Year, thresholdNextDate.Month), 23, 59, 59, 999, DateTimeKind.Utc);

			lock(Database.GetInstance().DatabaseLock)
			{
				// An event with a null start fails both comparisons and is kept.
				var oldCalendars = ((IEnumerable<Calendar>)Database.GetInstance().DatabaseConnection.Table<Calendar>()).Where(item => item.StartTime < thresholdOldDay || item.StartTime > thresholdNextDay).ToList();
				if (oldCalendars.Count > 0)
				{
					var deltas = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Calendar);
					if (deltas != null && deltas.Count() > 0)
					{
						foreach (var calendarDelta in deltas)
						{
							// Events with any pending mobile delta are kept, so local changes that
							// have not been uploaded are never cleaned away.
							oldCalendars.RemoveAll(item => item.Identifier == calendarDelta.Identifier);
						}
					}

					Calendar.DeleteCalendars(oldCalendars);
					// The UI is told the identifiers of exactly the events just deleted, so it can
					// drop them from its view.
					IonicBroadcast.CalendarsDelta(new CalendarDeltaDto{DeletedCalendarIds = oldCalendars.Select(item => item.Identifier).ToList()});
				}
			}
		}
	}
}
