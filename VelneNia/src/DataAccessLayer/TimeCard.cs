/*
 * Maps time-entry records to a local SQLite table and provides static helpers to read, write,
 * search, sync and prune them. Employee, work code, tasks and the dates are kept as JSON text
 * columns behind typed properties. Every database touch runs under the shared Database lock, and
 * helpers that call each other re-enter it on the same thread. Reads are limited to the signed-in
 * user through IdentityLookup.currentUser. Pending EntityMobileDelta records decide which cards
 * are reported for sync, hidden after a local delete, or protected from cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System.Text;
using VelneNia.Utilities;
using VelneNia.IonicRelated;

namespace VelneNia.DataAccessLayer
{
	/// <summary>
	/// Every property not marked Ignore becomes a column, so the typed Employee, WorkCode, Tasks
	/// and date properties are saved only through their underscore-prefixed JSON strings.
	/// </summary>
	[Table("TimeCard")]
	public class TimeCard : DocketableEntity
	{
		/// <summary>
		/// Creates the table from the class mapping, and must run before any other method here
		/// touches the database.
		/// </summary>
		public static void CreateDatabaseStructure ()
		{
		    Database.GetInstance().DatabaseConnection.CreateTable<TimeCard>();
		}

	    /// <summary>
	    /// Drops the table along with every stored card, for all users; CreateDatabaseStructure
	    /// must run again before the table can be used.
	    /// </summary>
	    public static void ClearDatabaseStructure ()
	    {
		    Database.GetInstance().DatabaseConnection.DropTable<TimeCard>();
	    }

	    public static void MigrateDatabaseStructure ()
		{
            Database.GetInstance().DatabaseConnection.MigrateTable<TimeCard>();
		}

	    /// <summary>
	    /// The whole table is read and filtered in memory because Employee is an Ignore property
	    /// rebuilt from JSON, which the SQL translation cannot see. A card with no stored employee
	    /// fails the match unless currentUser is itself null.
	    /// </summary>
	    public static List<TimeCard> GetTimeCards ()
	    {
		    var timecards = new List<TimeCard>();

		    lock (Database.GetInstance ().DatabaseLock) {
			    timecards = Database.GetInstance ().DatabaseConnection.Table<TimeCard>().AsEnumerable ()
			    .Where (storedTimeCard => storedTimeCard.Employee?.ExternalIdentifier == IdentityLookup.currentUser).ToList ();
                // Pre-fill runs while the lock is still held, so any database work it does stays
                // serialized with the query.
                StringUtils.PreFillInformation (timecards);
	        }

	        return timecards;
	    }

        /// <summary>
        /// Keeps the current user's cards whose Date is strictly later than dateThreshold, so a
        /// card dated exactly at the threshold is left out. Unlike GetTimeCards, the result is not
        /// passed through PreFillInformation.
        /// </summary>
        public static List<TimeCard> GetTimeCardsOlderThandDate (DateTime dateThreshold)
        {
            var timecards = new List<TimeCard>();

            lock (Database.GetInstance ().DatabaseLock) {
                var queryiedList = Database.GetInstance ().DatabaseConnection.Table<TimeCard>().AsEnumerable ()
                    .Where (storedTimeCard => storedTimeCard.Employee?.ExternalIdentifier == IdentityLookup.currentUser).ToList ();
                foreach (var item in queryiedList) {
                    // Date.Value needs a stored date. The constructor seeds Date with
                    // DateTime.MinValue, so cards left at that default fall before any later
                    // threshold.
                    if(DateTime.Compare(item.Date.Value, dateThreshold) > 0)
                        timecards.Add (item);
                }
            }

            return timecards;
        }

        /// <summary>
        /// For each relation, the side typed as TimeCard is resolved to a stored card, with the
        /// external identifier preferred over the local one. When both sides are TimeCard, the
        /// right side wins. A card referenced by several relations appears once per relation.
        /// </summary>
        public static List<TimeCard> GetTimeCardsWithRelations (List<TangoRelation> relations)
        {
            var timecards = new List<TimeCard>();

            // The lookups called inside take this same lock again; a C# lock can be re-entered by
            // the thread that holds it, so the nesting does not block.
            lock (Database.GetInstance().DatabaseLock)
            {
                foreach (TangoRelation relation in relations)
                {
                    TimeCard timecard = null;
                    if (relation.RightEntityType == EntityTypes.TimeCard) {
                        if (relation.RightEntityExternalIdentifier != null) {
                            timecard = GetTimeCardWithExternalIdentifier(relation.RightEntityExternalIdentifier);
                        } else if (relation.RightEntityIdentifier != null) {
                            timecard = GetTimeCardWithIdentifier(relation.RightEntityIdentifier);
                        }
                    } else if (relation.LeftEntityType == EntityTypes.TimeCard) {
                        if (relation.LeftEntityExternalIdentifier != null) {
                            timecard = GetTimeCardWithExternalIdentifier(relation.LeftEntityExternalIdentifier);
                        } else if (relation.LeftEntityIdentifier != null) {
                            timecard = GetTimeCardWithIdentifier(relation.LeftEntityIdentifier);
                        }
                    }

                    // A card with a pending Deleted mobile delta still has its row but counts as
                    // gone, so it is not returned.
                    if (timecard != null && !(EntityMobileDelta.GetEntityMobileDelta(EntityTypes.TimeCard, EntityMobileDelta.DeltaTypes.Deleted).Exists((EntityMobileDelta item) => item.Identifier == timecard.Identifier)))
                    {
                        timecards.Add(timecard);
                    }
                }
            }

            return timecards;
        }

        /// <summary>
        /// A null Identifier is replaced with a new GUID string, so a card created on the device
        /// has a unique local key before it gets an external one. An empty string is kept as it is.
        /// </summary>
        public static void InsertTimeCard (TimeCard timecard)
        {
            if (timecard == null)
                throw new ArgumentNullException("timecard");

            lock (Database.GetInstance().DatabaseLock)
            {
                //First, make sure identifier has a value
                if (timecard.Identifier == null)
                {
                    timecard.Identifier = Guid.NewGuid().ToString();
                }
                Database.GetInstance().DatabaseConnection.Insert(timecard);
            }
        }

        /// <summary>
        /// No Identifier is generated here, unlike the single-card overload, so each card is
        /// inserted with whatever Identifier it already carries.
        /// </summary>
        public static void InsertTimeCard (List<TimeCard> timecards)
        {
            if (timecards == null)
                throw new ArgumentNullException("timecards");

            lock (Database.GetInstance ().DatabaseLock) {
                // The true argument is SQLite.Net's runInTransaction flag, so the whole list is
                // inserted as one transaction.
                Database.GetInstance().DatabaseConnection.InsertAll(timecards, true);
            }
        }

        /// <summary>
        /// Update writes the row matching the card's primary key and inserts nothing when no row
        /// matches, which is why UpsertTimeCard checks for an existing row first.
        /// </summary>
        public static void UpdateTimeCard (TimeCard timecard)
        {
            if (timecard == null)
                throw new ArgumentNullException("timecard");

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Update(timecard);
            }
        }

        /// <summary>
        /// Looks for a stored card by Identifier first, then by ExternalIdentifier, and inserts
        /// when neither matches. Example: an incoming card with a null Identifier and an
        /// ExternalIdentifier matching a stored row takes that row's Identifier and is then
        /// updated.
        /// </summary>
        public static void UpsertTimeCard (TimeCard timecard)
        {
            if (timecard == null)
                throw new ArgumentNullException("timecard");

            TimeCard existedtimecarddata = timecard.Identifier != null ? GetTimeCardWithIdentifier(timecard.Identifier) : null;

            if (existedtimecarddata == null && timecard.ExternalIdentifier != null) 
            {
                existedtimecarddata = GetTimeCardWithExternalIdentifier (timecard.ExternalIdentifier);
            }

            if (existedtimecarddata == null)
            {
                InsertTimeCard (timecard);
            } 
            else 
            {
                // Copying the stored Identifier onto the incoming card points Update at the
                // existing row, even when the match was found only by external identifier.
                timecard.Identifier = existedtimecarddata.Identifier;
                UpdateTimeCard (timecard);
            }
        }

        /// <summary>
        /// The row is removed by the card's primary key; other fields on the passed card play no
        /// part.
        /// </summary>
        public static void DeleteTimeCard (TimeCard timecard)
        {
            if (timecard == null)
                throw new ArgumentNullException("timecard");

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Delete(timecard);
            }
        }

        /// <summary>
        /// Deletes the cards one by one while holding the lock once, and an empty list does
        /// nothing. CleanUp calls this while it already holds the lock.
        /// </summary>
        public static void DeleteTimeCards (List<TimeCard> timecards)
        {
            if (timecards == null)
                throw new ArgumentNullException ("timecards");

            lock (Database.GetInstance ().DatabaseLock) {
                foreach (TimeCard decary in timecards) {
                    Database.GetInstance().DatabaseConnection.Delete (decary);
                }

            }
        }

        /// <summary>
        /// Only the first row with this Identifier is deleted, and an identifier with no row is a
        /// silent no-op.
        /// </summary>
        public static  void DeleteTimeCardWithIdentifier (string identifier)
        {
            if (identifier == null)
                throw new ArgumentNullException("identifier");
        
            lock (Database.GetInstance().DatabaseLock)
            {
                // This Where runs on the table query, so Equals is translated into an SQL equality
                // test rather than called in memory.
                var timecard = Database.GetInstance().DatabaseConnection.Table<TimeCard>().Where(storedTimeCard => storedTimeCard.Identifier.Equals(identifier));
                if (timecard.FirstOrDefault() != null)
                    Database.GetInstance().DatabaseConnection.Delete(timecard.First());
            }

        }

        /// <summary>
        /// Same behaviour as DeleteTimeCardWithIdentifier, but matched on ExternalIdentifier.
        /// </summary>
        public static void DeleteTimeCardWithExternalIdentifier (string externalIdentifier)
        {
            if (externalIdentifier == null)
                throw new ArgumentNullException("ExternalIdentifier");

            lock (Database.GetInstance().DatabaseLock)
            {
                var timecard = Database.GetInstance().DatabaseConnection.Table<TimeCard>().Where(storedTimeCard => storedTimeCard.ExternalIdentifier.Equals(externalIdentifier));
                if (timecard.FirstOrDefault() != null)
                    Database.GetInstance().DatabaseConnection.Delete(timecard.First());
            }
        }



        /// <summary>
        /// The predicate limits the delete to rows with a non-null Identifier, so rows whose
        /// Identifier is null remain. Cards of every user are removed, not only the current user's.
        /// </summary>
        public static void DeleteAll ()
        {
            lock (Database.GetInstance ().DatabaseLock) {
                Database.GetInstance ().DatabaseConnection.Table<TimeCard> ().Delete(item => item.Identifier != null);
            }
        }

        /// <summary>
        /// Returns the first stored card with this local Identifier, or null, with no user filter
        /// and no pre-fill applied.
        /// </summary>
        public static TimeCard GetTimeCardWithIdentifier (string identifier)
        {
            if (identifier == null)
                throw new ArgumentNullException("identifier");

            TimeCard timecardData = null;

            lock (Database.GetInstance().DatabaseLock)
            {
                var timecard = Database.GetInstance().DatabaseConnection.Table<TimeCard>().Where(storedTimeCard => storedTimeCard.Identifier.Equals(identifier));
                if (timecard.FirstOrDefault() != null)
                    timecardData = timecard.First();
            }

            return timecardData;
        }

        /// <summary>
        /// Returns the first stored card with this ExternalIdentifier, or null, with no user filter
        /// and no pre-fill applied.
        /// </summary>
        public static TimeCard GetTimeCardWithExternalIdentifier (string externalIdentifier)
        {
            if (externalIdentifier == null)
                throw new ArgumentNullException("externalIdentifier");

            TimeCard timecardData = null;

            lock (Database.GetInstance().DatabaseLock)
            {
                var timecard = Database.GetInstance().DatabaseConnection.Table<TimeCard>().Where(storedTimeCard => storedTimeCard.ExternalIdentifier.Equals(externalIdentifier));
                if (timecard.FirstOrDefault() != null)
                    timecardData = timecard.First();
            }

            return timecardData;
        }

        /// <summary>
        /// The external identifier wins when it is non-empty; otherwise the local one is used.
        /// Example: ("abc", "") looks up by "abc" because an empty external identifier counts as
        /// absent. If both are null or empty, or no row matches, the result is null.
        /// </summary>
        public static TimeCard GetTimeCardDetails (string identifier, string externalIdentifier, bool preFill = true)
        {
            TimeCard timecardData = null;
            if ((externalIdentifier != null) && (externalIdentifier.Length > 0)) {
                timecardData = TimeCard.GetTimeCardWithExternalIdentifier (externalIdentifier);
            } else if ((identifier != null) && (identifier.Length > 0)) {
                timecardData = TimeCard.GetTimeCardWithIdentifier (identifier);
            }
            if (timecardData == null)
                return null;
            
            // Pre-fill runs on the stored card before the linked Employee, WorkCode and Projects
            // are swapped for their full local records.
            StringUtils.PreFillInformation (timecardData);

            // The stored employee snapshot is replaced by the local Employee record, found by
            // external identifier first, then by local identifier. If neither finds one, Employee
            // becomes null rather than keeping the snapshot. Only assigning through the setter
            // changes the card, because each read returns a fresh copy.
            if (timecardData.Employee != null) {
                Employee employee = null;
                if ((timecardData.Employee.ExternalIdentifier != null) && !timecardData.Employee.ExternalIdentifier.Equals("")) {
                    employee = Employee.GetEmployeeWithExternalIdentifier(timecardData.Employee.ExternalIdentifier);
                }
                else if ((timecardData.Employee.Identifier != null) && !timecardData.Employee.Identifier.Equals("")) {
                    employee = Employee.GetEmployeeWithIdentifier(timecardData.Employee.Identifier);
                }
                timecardData.Employee = employee;
            }

            // Same rule as for Employee: a WorkCode that cannot be found locally leaves the card
            // with a null WorkCode.
            if (timecardData.WorkCode != null) {
                WorkCode workcode = null;
                if ((timecardData.WorkCode.ExternalIdentifier != null) && !timecardData.WorkCode.ExternalIdentifier.Equals("")) {
                    workcode = WorkCode.GetWorkCodeWithExternalIdentifier(timecardData.WorkCode.ExternalIdentifier);
                }
                else if ((timecardData.WorkCode.Identifier != null) && !timecardData.WorkCode.Identifier.Equals("")) {
                    workcode = WorkCode.GetWorkCodeWithIdentifier(timecardData.WorkCode.Identifier);
                }
                timecardData.WorkCode = workcode;
            }

            // Any exception abandons the whole project swap and leaves Projects as stored, because
            // the assignment only happens after ToList has finished.
            try {
                if (timecardData.Projects != null) {
                    Project project = null;
                    timecardData.Projects = timecardData.Projects.Select(item => {
                        // project is captured outside the lambda and reset for every item, so the
                        // next line reads the lookup made here for the same item. An entry not
                        // found locally is kept with its own Identifier.
                        item.Identifier = (project = Project.GetProjectWithExternalIdentifier(item.ExternalIdentifier)) != null ? project.Identifier : item.Identifier;
                        item = project != null ? project : item;
                        return item;
                    }).ToList();
                }
            } catch(Exception) { }

            return timecardData;
        }

        /// <summary>
        /// Returns the current user's cards whose linked contacts, matters, work code, projects or
        /// description contain the search words, minus cards with a pending local delete. text must
        /// not be null.
        /// </summary>
        public static List<TimeCard> SearchTimeCard (string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            var matchingTimeCards = new List<TimeCard>();

            var queryStringbuilder = new StringBuilder ();
            lock (Database.GetInstance ().DatabaseLock) {
                try {
                    // Build sqlite query
                    queryStringbuilder.Append ("SELECT tc.* FROM ( ");
                    // The inner query gathers search text per card and groups it by the card's
                    // external identifier, falling back to the local one. The outer query joins
                    // each group back to TimeCard to return full rows.
                    queryStringbuilder.Append ("SELECT CASE WHEN summary.ExternalIdentifier IS NULL THEN summary.Identifier ELSE summary.ExternalIdentifier END Id, group_concat(searchText) as searchText FROM ( ");

                    // First branch: one row per contact in the _contacts JSON array, joined to the
                    // person table by external or local identifier. Its text is the person's names
                    // run together without separators. json_each and json_extract need SQLite's
                    // JSON1 functions.
                    queryStringbuilder.Append ("SELECT tc.*, IFNULL(per.FirstName,'') || IFNULL(per.LastName,'') || IFNULL(per.DisplayName,'') || IFNULL(per.CompanyName, '') searchText  FROM TimeCard tc, json_each(tc._contacts) tc_con INNER JOIN person per  ON per.ExternalIdentifier = json_extract(tc_con.VALUE, '$.ExternalIdentifier') OR per.Identifier = json_extract(tc_con.VALUE,'$.Identifier') ");
                    queryStringbuilder.Append ("UNION ALL ");
                    // Second branch does the same for the _matters array against the Matter table,
                    // using name, number and file number.
                    queryStringbuilder.Append ("SELECT tc.*, IFNULL(mat.MatterName,'') || IFNULL(mat.MatterNumber,'') || IFNULL(mat.FileNumber,'')  searchText  FROM TimeCard tc, json_each(tc._matters) tc_mat INNER JOIN Matter mat ON mat.ExternalIdentifier = json_extract(tc_mat.VALUE,'$.ExternalIdentifier') OR mat.Identifier = json_extract(tc_mat.VALUE,'$.Identifier') ");
                    queryStringbuilder.Append ("UNION ALL ");
                    // Third branch covers every card, including those with no contacts or matters,
                    // so raw work code and project JSON and the description can match on their
                    // own.
                    queryStringbuilder.Append ("SELECT tc.*, IFNULL(tc._workcode,'') || IFNULL(tc._Projects,'') || IFNULL(tc.Description,'') searchText FROM TimeCard tc ");

                    // group_concat joins all branch rows of one card into one comma-separated
                    // searchText. A card therefore matches if the words appear anywhere in that
                    // combined text.
                    queryStringbuilder.Append (") summary GROUP by CASE WHEN summary.ExternalIdentifier IS NULL THEN summary.Identifier ELSE summary.ExternalIdentifier END ) tc_summary ");
                    queryStringbuilder.Append ("INNER join TimeCard tc on tc.ExternalIdentifier = tc_summary.Id or tc.Identifier = tc_summary.Id ");
                    queryStringbuilder.Append ("WHERE ");
                    // The two placeholders are bound in order: first the employee pattern, then
                    // the search pattern.
                    queryStringbuilder.Append ("_Employee like ? AND ");
                    queryStringbuilder.Append ("tc_summary.searchText like ? ");

                    // Finds the current user's external identifier inside the raw _Employee JSON.
                    // This relies on the compact "key":"value" form that the Employee setter
                    // writes with Newtonsoft's default settings.
                    var employeePattern = "%\"ExternalIdentifier\":\"" + IdentityLookup.currentUser + "\"%";
                    // Spaces become wildcards, so the words must appear in the given order with
                    // anything between them. Example: " Jane Doe " becomes "%jane%doe%", which
                    // matches a person stored as Jane and Doe through the joined text "JaneDoe".
                    // SQLite's LIKE ignores ASCII case.
                    var searchPattern = "%" + text.Trim ().ToLower ().Replace (" ", "%") + "%";

                    var queriedTimeCards = Database.GetInstance ().DatabaseConnection.Query<TimeCard> (queryStringbuilder.ToString(), employeePattern, searchPattern);
                    matchingTimeCards = queriedTimeCards != null ? queriedTimeCards.ToList () : new List<TimeCard> ();

                    // Cards deleted on the device but not yet synced still have rows, so their
                    // Deleted deltas are used to drop them here.
                    var deletedTimeCardMobileDeltas = EntityMobileDelta.GetEntityMobileDelta (EntityTypes.TimeCard, EntityMobileDelta.DeltaTypes.Deleted);
                    if ((deletedTimeCardMobileDeltas != null) && (deletedTimeCardMobileDeltas.Count() > 0)) {
                        foreach (var deletedTimeCardMobileDelta in deletedTimeCardMobileDeltas) {
                            matchingTimeCards.RemoveAll (item => item.Identifier == deletedTimeCardMobileDelta.Identifier);
                        }
                    }
                 
                    StringUtils.PreFillInformation (matchingTimeCards);

                } catch (Exception) {
                    // On any failure the spinner is hidden and the list is returned as it stood.
                    // It is empty if the query itself failed, or unfiltered and not pre-filled if
                    // a later step failed.
                    IonicCallback.HideSpinner ();
                }

                return matchingTimeCards;
            }
        }

        /// <summary>
        /// Collects cards with an Added mobile delta that are ready to send. A card is held back
        /// while any linked matter or contact still lacks an external identifier, or while it is
        /// linked from an activity that lacks one.
        /// </summary>
        public static List<TimeCard> GetTimeCardsWithAdded ()
        {
            var timecardAdded = new List<TimeCard> ();
            lock (Database.GetInstance().DatabaseLock)
            {
                var timecardDeltas = EntityMobileDelta.GetEntityMobileDelta (EntityTypes.TimeCard, EntityMobileDelta.DeltaTypes.Added);
                foreach (var timecardDelta in timecardDeltas) {

                    var matters = new List<Matter>();
                    var contacts = new List<Contact>();

                    // A delta whose card no longer exists yields null here and is skipped by the
                    // checks below.
                    var timecard = GetTimeCardWithIdentifier (timecardDelta.Identifier);
                    if (timecard != null && timecard.Matters.Count > 0) {
                        Matter matter = null;
                        // Each linked matter gets the external identifier from its local Matter
                        // record, so one synced since the card was saved is picked up. ToList runs
                        // the lambda at once, and a matter not found locally keeps its old value.
                        timecard.Matters = timecard.Matters.Select(item => {
                            item.ExternalIdentifier = (matter = Matter.GetMatterWithIdentifier(item.Identifier)) != null ? matter.ExternalIdentifier : item.ExternalIdentifier;
                            return item; 
                        }).ToList();

                        // Any matter still without an external identifier is collected, and a
                        // non-empty collection keeps this card out of the result.
                        matters = timecard.Matters.Where (item => item.ExternalIdentifier == null || item.ExternalIdentifier == "").ToList ();
                    }

                    if (timecard != null && timecard.Contacts.Count > 0) {
                        Contact contact = null;
                        // Same refresh for contacts: each takes the external identifier from its
                        // local Contact record when one exists.
                        timecard.Contacts = timecard.Contacts.Select(item => {
                                item.ExternalIdentifier = (contact = Contact.GetContactWithIdentifier(item.Identifier)) != null ? contact.ExternalIdentifier : item.ExternalIdentifier;
                            return item; 
                        }).ToList();

                        contacts = timecard.Contacts.Where (item => item.ExternalIdentifier == null || item.ExternalIdentifier == "").ToList ();
                    }

                    // Only ready cards are written back, which saves the refreshed external
                    // identifiers, and then returned.
                    if (timecard != null && matters.Count == 0 && contacts.Count == 0) {
                        UpdateTimeCard (timecard);
                        timecardAdded.Add (timecard);
                    }
                }

                List<TangoRelation> relations = TangoRelation.GetRelationsForSyncWithRightEntityType (EntityTypes.TimeCard, TangoRelation.StatusTypes.Added);
                relations = relations.Where (item => 
                    item.LeftEntityType == EntityTypes.Calendar ||
                    item.LeftEntityType == EntityTypes.ToDos ||
                    item.LeftEntityType == EntityTypes.Note ||
                    item.LeftEntityType == EntityTypes.Call).ToList ();
                if (relations.Count > 0) {
                    // Drops a ready card when such a relation names it on the right and its
                    // left-side activity has no external identifier yet. Example: a card linked
                    // from a note created on the device is held until the note has an external
                    // identifier.
                    timecardAdded = timecardAdded.Where (item => !relations.Exists (relation => item.Identifier == relation.RightEntityIdentifier && ((relation.LeftEntityExternalIdentifier == null) || (relation.LeftEntityExternalIdentifier == "")))).ToList ();
                }

            }

            return timecardAdded;
        }

        /// <summary>
        /// Follows the same rules as GetTimeCardsWithAdded, using Updated mobile deltas and Updated
        /// relations instead of Added ones.
        /// </summary>
        public static List<TimeCard> GetTimeCardsWithUpdated ()
        {
            var timecardUpdated = new List<TimeCard> ();
            lock (Database.GetInstance().DatabaseLock)
            {

                var timecardDeltas = EntityMobileDelta.GetEntityMobileDelta (EntityTypes.TimeCard, EntityMobileDelta.DeltaTypes.Updated);
                foreach (var timecardDelta in timecardDeltas) {

                    var matters = new List<Matter>();
                    var contacts = new List<Contact>();

                    var timecard = GetTimeCardWithIdentifier (timecardDelta.Identifier);
                    if (timecard != null && timecard.Matters.Count > 0) {
                        Matter matter = null;
                        timecard.Matters = timecard.Matters.Select(item => {
                            item.ExternalIdentifier = (matter = Matter.GetMatterWithIdentifier(item.Identifier)) != null ? matter.ExternalIdentifier : item.ExternalIdentifier;
                            return item; 
                        }).ToList();

                        matters = timecard.Matters.Where (item => item.ExternalIdentifier == null || item.ExternalIdentifier == "").ToList ();
                    }

                    if (timecard != null && timecard.Contacts.Count > 0) {
                        Contact contact = null;
                        timecard.Contacts = timecard.Contacts.Select(item => {
                            item.ExternalIdentifier = (contact = Contact.GetContactWithIdentifier(item.Identifier)) != null ? contact.ExternalIdentifier : item.ExternalIdentifier;
                            return item; 
                        }).ToList();
                    
                        contacts = timecard.Contacts.Where (item => item.ExternalIdentifier == null || item.ExternalIdentifier == "").ToList ();
                    }

                    if (timecard != null && matters.Count == 0 && contacts.Count == 0) {
                        UpdateTimeCard (timecard);
                        timecardUpdated.Add (timecard);
                    }
                }

                List<TangoRelation> relations = TangoRelation.GetRelationsForSyncWithRightEntityType (EntityTypes.TimeCard, TangoRelation.StatusTypes.Updated);
                relations = relations.Where (item => 
                    item.LeftEntityType == EntityTypes.Calendar ||
                    item.LeftEntityType == EntityTypes.ToDos ||
                    item.LeftEntityType == EntityTypes.Note ||
                    item.LeftEntityType == EntityTypes.Call).ToList ();
                if (relations.Count > 0) {
                    timecardUpdated = timecardUpdated.Where (item => !relations.Exists (relation => item.Identifier == relation.RightEntityIdentifier && ((relation.LeftEntityExternalIdentifier == null) || (relation.LeftEntityExternalIdentifier == "")))).ToList ();
                }

            }

            return timecardUpdated;
        }

        /// <summary>
        /// Maps each Deleted delta to the external identifier of the card row that still exists.
        /// Deltas with no stored card are skipped, and a card that never received an external
        /// identifier contributes null or an empty string.
        /// </summary>
        public static List<string> GetTimeCardIdsWithDeleted ()
        {
            var timecardDeleted = new List<string> ();
            lock (Database.GetInstance().DatabaseLock)
            {
                var timecardDeltas = EntityMobileDelta.GetEntityMobileDelta (EntityTypes.TimeCard, EntityMobileDelta.DeltaTypes.Deleted);
                foreach (var timecardDelta in timecardDeltas) {
                    var timecard = GetTimeCardWithIdentifier (timecardDelta.Identifier);
                    if (timecard != null) {
                        timecardDeleted.Add (timecard.ExternalIdentifier);
                    }
                }
            }

            return timecardDeleted;
        }

        public static List<TangoRelation> GetTimeCardRelationsForSync ()
        {
            var timecardRelations = new List<TangoRelation> ();
            lock (Database.GetInstance().DatabaseLock)
            {

                timecardRelations.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType (EntityTypes.TimeCard, TangoRelation.StatusTypes.Added));
                timecardRelations.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType (EntityTypes.TimeCard, TangoRelation.StatusTypes.Updated));
                timecardRelations.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType (EntityTypes.TimeCard, TangoRelation.StatusTypes.Deleted));
                if (timecardRelations.Count > 0) {
                    timecardRelations = timecardRelations.Where (item => 
                        item.LeftEntityExternalIdentifier!=null &&  item.LeftEntityExternalIdentifier != "" &&
                        (item.LeftEntityType == EntityTypes.Calendar ||
                        item.LeftEntityType == EntityTypes.ToDos ||
                        item.LeftEntityType == EntityTypes.Note ||
                        item.LeftEntityType == EntityTypes.Call)).ToList ();
                }

            }

            return timecardRelations;
        }

        public static TangoRelation GetTimeCardRelationWithActivities (string identifier)
        {
            TangoRelation tangoRelation = null;
            lock (Database.GetInstance().DatabaseLock)
            {

                var relations = new List<TangoRelation>();
                relations.AddRange (TangoRelation.GetRelationsWithRightIdentifier (identifier, EntityTypes.Calendar, EntityTypes.TimeCard));
                relations.AddRange (TangoRelation.GetRelationsWithRightIdentifier (identifier, EntityTypes.ToDos, EntityTypes.TimeCard));
                relations.AddRange (TangoRelation.GetRelationsWithRightIdentifier (identifier, EntityTypes.Note, EntityTypes.TimeCard));
                relations.AddRange (TangoRelation.GetRelationsWithRightIdentifier (identifier, EntityTypes.Call, EntityTypes.TimeCard));

                if (relations.FirstOrDefault () != null) {
                    tangoRelation = relations.First ();
                }
            }

            return tangoRelation;
        }

        /// <summary>
        /// Deletes cards whose StartTime falls outside a window of whole months around now. The
        /// window is set by firm settings, with defaults of 1 month back and 12 months ahead. Cards
        /// with any pending mobile delta are kept.
        /// </summary>
        public static void CleanUp()
        {
            var timecardKeepOldMonths = 1;
            var timecardKeepNextMonths = 12;
            DateTime oldRange;
            DateTime nextRange;
            try{
                // If reading the settings throws, the defaults stay in effect and the failure is
                // only logged.
                var firmSettings = FirmSettings.GetFirmSettings ();
                timecardKeepOldMonths = firmSettings.timeentrySettings.TimeEntryKeepOldMonths;
                timecardKeepNextMonths = firmSettings.timeentrySettings.TimeEntryKeepNextMonths;
            }catch (Exception e){
                Logger.LogInfoMessage ("TimeEntry Cleanup firmSettings failed: "+e.Message);
                Logger.LogInfoMessage ("timecardKeepOldMonths default: " + timecardKeepOldMonths);
                Logger.LogInfoMessage ("timecardKeepNextMonths default: " + timecardKeepNextMonths);
            }

            // A zero from settings is treated as unset and falls back to the default, so zero can
            // never mean keeping no months.
            if (timecardKeepOldMonths == 0) {
                timecardKeepOldMonths = 1;
            }
            if (timecardKeepNextMonths == 0) {
                timecardKeepNextMonths = 12;
            }

            oldRange = DateTime.UtcNow.AddMonths (-timecardKeepOldMonths);
            nextRange = DateTime.UtcNow.AddMonths (timecardKeepNextMonths);

            // The window starts at midnight on the first day of the month. Example: a run in
            // mid-June with 1 old month starts the window on 1 May at 00:00 UTC. With 12 next
            // months, the window ends on 30 June a year on at 23:59:59 and 99 ms.
            DateTime thresholdOldDay = new DateTime (oldRange.Year, oldRange.Month, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            DateTime thresholdNextDay = new DateTime (nextRange.Year, nextRange.Month, DateTime.DaysInMonth(nextRange.Year,nextRange.Month), 23, 59, 59, 99, DateTimeKind.Utc);

            lock (Database.GetInstance ().DatabaseLock) {
                // The filter runs in memory because StartTime is rebuilt from JSON. A null
                // StartTime compares false both ways, so such cards are never deleted here.
                var tempTimecard = Database.GetInstance()
                    .DatabaseConnection.Table<TimeCard>().AsEnumerable ()
                    .Where (item => item.StartTime < thresholdOldDay || item.StartTime > thresholdNextDay).ToList ();

                if (tempTimecard.Count > 0) {
                    // Deltas of every type are fetched, so a card with any unsynced added, updated
                    // or deleted change is removed from the delete list.
                    var timecardDeltas = EntityMobileDelta.GetEntityMobileDelta (EntityTypes.TimeCard);
                    if ((timecardDeltas != null) && (timecardDeltas.Count() > 0)) {
                        foreach (var timecardDelta in timecardDeltas) {
                            tempTimecard.RemoveAll (item => item.Identifier == timecardDelta.Identifier);
                        }
                    }
                 

                    // The delete happens first, and the same identifiers are then broadcast so the
                    // UI can drop those cards.
                    DeleteTimeCards (tempTimecard);
                    IonicBroadcast.TimeCardsDelta (new TimeCardDeltaDto { 
                        DeletedTimeCardIds = tempTimecard.Select(item => item.Identifier).ToList()
                    });
                }

            }
        }

        /// <summary>
        /// Date starts at DateTime.MinValue rather than null, and both times start at the current
        /// UTC time. All three go through their setters, so the JSON columns are filled from the
        /// start.
        /// </summary>
        public TimeCard ()
        {
            Date = DateTime.MinValue;
            StartTime = DateTime.UtcNow;
            EndTime = DateTime.UtcNow;
        }

        /// <summary>
        /// This raw JSON text is the stored column. JsonIgnore keeps it out when the card itself is
        /// serialized, and the typed property below is what appears there instead.
        /// </summary>
        [JsonIgnore]
        public string _Employee { get; set; }

        [Ignore]
        public Employee Employee {
            get {
                if (_Employee == null)
                    return null;
                return JsonConvert.DeserializeObject<Employee> (_Employee);
            }
            set {
                _Employee = JsonConvert.SerializeObject (value);
            }
        }

        [JsonIgnore]
        public string _WorkCode { get; set; }

        [Ignore]
        public WorkCode WorkCode {
            get {
                if (_WorkCode == null)
                    return null;
                return JsonConvert.DeserializeObject<WorkCode> (_WorkCode);
            }
            set {
                _WorkCode = JsonConvert.SerializeObject (value);
            }
        }

        [JsonIgnore]
        public string _Tasks { get; set; }

        [Ignore]
        public List<TaskDto> Tasks {
            get {
                if (_Tasks == null)
                    return null;
                return JsonConvert.DeserializeObject<List<TaskDto>> (_Tasks);
            }
            set {
                _Tasks = JsonConvert.SerializeObject (value);
            }
        }

        [JsonIgnore]
        public string _Date { get; set; }

        [Ignore]
        public DateTime? Date {
            get {
                if (_Date == null)
                    return null;
                return JsonConvert.DeserializeObject<DateTime?> (_Date);
            }
            set {
                _Date = JsonConvert.SerializeObject (value);
            }
        }

        [JsonIgnore]
        public string _StartTime { get; set; }

        [Ignore]
        public DateTime? StartTime {
            get {
                if (_StartTime == null)
                    return null;
                return JsonConvert.DeserializeObject<DateTime?> (_StartTime);
            }
            set {
                _StartTime = JsonConvert.SerializeObject (value);
            }
        }

        [JsonIgnore]
        public string _EndTime { get; set; }

        [Ignore]
        public DateTime? EndTime {
            get {
                if (_EndTime == null)
                    return null;
                return JsonConvert.DeserializeObject<DateTime?> (_EndTime);
            }
            set {
                _EndTime = JsonConvert.SerializeObject (value);
            }
        }

        /// <summary>
        /// These totals and flags are plain columns, and nothing in this class derives them from
        /// StartTime and EndTime or checks them against those times.
        /// </summary>
        public double TotalHrs { get; set; }

        public double ExactDurationInSecs { get; set; }

        public double BillableHrs { get; set; }

        public double BillableRate { get; set; }

        public bool Billable { get; set; }

        public bool Billed { get; set; }

        public string TicketType { get; set; }

        /// <summary>
        /// Builds a lowercase text for matching by appending, after DisplayName, the work code
        /// description, contact names, project descriptions, matter name, number and file number,
        /// and the card's own description. Each linked item is looked up in the database, so this
        /// does one query per link.
        /// </summary>
        public override string ToString ()
        {
            string searchText = DisplayName;

            if (this.WorkCode != null && this.WorkCode.ExternalIdentifier != null) {
                // Only work codes with an external identifier are looked up, so one known only
                // locally adds nothing.
                WorkCode workcode = WorkCode.GetWorkCodeWithExternalIdentifier (this.WorkCode.ExternalIdentifier);
                if (workcode != null)
                    searchText = searchText + " " + workcode.Description;
            }

            if (Contacts != null) {
                foreach (Contact item in Contacts) {
                    Contact contact = null;
                    // The contact's display name, first name and last name are each appended when
                    // not null.
                    contact = Contact.GetFullContact (item);
                    if (contact != null) {
                        if (contact.DisplayName != null)
                            searchText = searchText + " " + contact.DisplayName;
                        if (contact.FirstName != null)
                            searchText = searchText + " " + contact.FirstName;
                        if (contact.LastName != null)
                            searchText = searchText + " " + contact.LastName;
                    }
                }
            }

            if (Projects != null) {
                foreach (Project item in Projects) {
                    // A failed project lookup is swallowed, and that project simply adds nothing.
                    try {
                        Project project = null;
                        if (item.ExternalIdentifier != null) {
                            project = Project.GetProjectWithExternalIdentifier (item.ExternalIdentifier);
                        } else if (item.Identifier != null) {
                            project = Project.GetProjectWithIdentifier (item.Identifier);
                        }
                        if (project != null)
                            searchText = searchText + " " + project.Description;
                    } catch (Exception) { }
                }
            }

            if (Matters != null) {
                foreach (Matter item in Matters) {
                    try {
                        Matter matter = null;
                        if (item.ExternalIdentifier != null) {
                            matter = Matter.GetMatterWithExternalIdentifier (item.ExternalIdentifier);
                        } else if (item.Identifier != null) {
                            matter = Matter.GetMatterWithIdentifier (item.Identifier);
                        }
                        if (matter != null) {
                            // Matter fields are skipped when null or empty, so no stray spaces are
                            // added for them.
                            if (matter.MatterName != null && !matter.MatterName.Equals (""))
                                searchText = searchText + " " + matter.MatterName;
                            if (matter.MatterNumber != null && !matter.MatterNumber.Equals (""))
                                searchText = searchText + " " + matter.MatterNumber;
                            if (matter.FileNumber != null && !matter.FileNumber.Equals (""))
                                searchText = searchText + " " + matter.FileNumber;
                        }
                    } catch (Exception) { }
                }
            }

            if (Description != null)
                searchText = searchText + " " + Description;

            return searchText.ToLower ();
        }
	}
}
