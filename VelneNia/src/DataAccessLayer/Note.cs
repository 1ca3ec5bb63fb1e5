/*
 * Stores notes in a local SQLite table and offers static helpers to create, query, search, sync
 * and prune them. Every database access takes the shared Database lock, and helpers that call
 * other helpers re-enter that same lock on the same thread. Before notes go out, pending mobile
 * deltas decide which ones are returned or deleted, and results reach the web layer through
 * IonicCallback and IonicBroadcast. User lists and completion dates are kept in the row as JSON
 * text, behind typed properties that are not mapped to columns.
 */
using System;
using System.Collections.Generic;
using SQLite.Net.Attributes;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using VelneNia.Utilities;
using VelneNia.IonicRelated;
using System.Text.RegularExpressions;

namespace VelneNia.DataAccessLayer
{
	/// <summary>
	/// A note row; the Users and CompletedDate values live in the _users and _CompletedDate JSON
	/// text columns, so the SQL in SearchNote works on those raw strings.
	/// </summary>
	[Table("Note")]
	public class Note : DocketableEntity
	{
        private static String filterString;

        public static void CreateDatabaseStructure()
        {
            Database.GetInstance ().DatabaseConnection.CreateTable<Note> ();
        }

        public static void ClearDatabaseStructure()
        {
            Database.GetInstance ().DatabaseConnection.DropTable<Note> ();
        }

        public static void MigrateDatabaseStructure()
        {
            Database.GetInstance ().DatabaseConnection.MigrateTable<Note> ();
        }

        public static List<Note> GetNotes()
        {
			List<Note> notes = new List<Note> ();
            // C# lock is re-entrant on the same thread, so a caller that already holds
            // DatabaseLock can call this without deadlocking.
            lock (Database.GetInstance ().DatabaseLock) {
				// The whole table is read into memory before filtering, because Users is an
				// unmapped property deserialised from _users and the SQL layer cannot translate
				// it. Notes with a null user list count as having no users and are left out.
				notes = Database.GetInstance().DatabaseConnection.Table<Note>().ToList().Where (storedNote => 
							(storedNote.Users ?? new List<Employee>()).Any(user => user.ExternalIdentifier == IdentityLookup.currentUser)).ToList();
			}
            return notes;
        }

        /// <summary>
        /// Resolves each relation to the note on whichever side has the Note type, checking the
        /// right side first. If both sides are notes, only the right one is used.
        /// </summary>
        public static List<Note> GetNotesWithRelations(List<TangoRelation> relations)
        {
            List<Note> notes = new List<Note>();
            lock (Database.GetInstance().DatabaseLock)
            {
                foreach (var relation in relations)
                {
                    Note item = null;

                    if (relation.RightEntityType == EntityTypes.Note)
                    {
                        // A server-assigned ExternalIdentifier is preferred over the local
                        // Identifier when both are present.
                        if (relation.RightEntityExternalIdentifier != null)
                        {
                            item = GetNoteWithExternalIdentifier(relation.RightEntityExternalIdentifier);
                        }
                        else if (relation.RightEntityIdentifier != null)
                        {
                            item = GetNoteWithIdentifier(relation.RightEntityIdentifier);
                        }                       
                    } 
                    else if (relation.LeftEntityType == EntityTypes.Note)
                    {
                        if (relation.LeftEntityExternalIdentifier != null)
                        {
                            item = GetNoteWithExternalIdentifier(relation.LeftEntityExternalIdentifier);
                        }
                        else if (relation.LeftEntityIdentifier != null)
                        {
                            item = GetNoteWithIdentifier(relation.LeftEntityIdentifier);
                        }
                    }

                    // The Deleted delta list is fetched again for every relation. Notes marked
                    // deleted on the device are hidden even though their rows still exist.
                    if (item != null &&
                        !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Note, EntityMobileDelta.DeltaTypes.Deleted).Exists(noteDelta => noteDelta.Identifier == item.Identifier))
                    {
                        notes.Add(item);
                    }
                }
            }
            return notes;
        }

        /// <summary>
        /// Runs synchronously under the lock. Paging is applied after the in-memory user filter, so
        /// for example SkipCount 20 and LimitCount 10 return the 21st to 30th notes visible to the
        /// current user, not rows 21 to 30 of the table.
        /// </summary>
        public static List<Note> GetNotesAsync(int SkipCount, int LimitCount)
        {
            List<Note> notes = new List<Note>();
            lock (Database.GetInstance().DatabaseLock)
            {
                notes = Database.GetInstance().DatabaseConnection.Table<Note>().ToList().Where(storedNote =>
                    (storedNote.Users ?? new List<Employee>()).Any(user => user.ExternalIdentifier == IdentityLookup.currentUser)).Skip(SkipCount).Take(LimitCount).ToList();
            }
            return notes;
        }

        public static List<Note> GetNotesNotUploaded()
        {
            List<Note> notes = new List<Note>();
            lock (Database.GetInstance().DatabaseLock)
            {
                // A null ExternalIdentifier marks a note the server has not yet given an id to;
                // this query does not filter by user.
                notes = Database.GetInstance().DatabaseConnection.Table<Note>().Where(item => item.ExternalIdentifier == null).ToList();
            }
            return notes;
        }

        public static void InsertNote(Note note)
        {
			if (note == null) {
				throw new ArgumentNullException ("Note");
			}
            lock (Database.GetInstance ().DatabaseLock) {
				// A GUID is assigned only when the caller left Identifier empty; the caller's
				// object is changed, so it carries the new id after the call.
				if (note.Identifier == null)
                {
					note.Identifier = Guid.NewGuid().ToString();
				}
				Database.GetInstance ().DatabaseConnection.Insert (note);
			}
        }

        public static void InsertNote(List<Note> notes)
        {
            if (notes == null)
            {
                throw new ArgumentNullException("notes");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                // Unlike the single-note overload, no Identifier is generated here, so callers
                // must set one on each note beforehand.
                Database.GetInstance().DatabaseConnection.InsertAll(notes);
            }
        }

		/// <summary>
		/// Writes the whole object back to its row; values not set on the object are written as
		/// they stand.
		/// </summary>
		public static void UpdateNote(Note note)
		{
			if (note == null) {
				throw new ArgumentNullException ("Note");
			}
			lock (Database.GetInstance().DatabaseLock) {
				Database.GetInstance().DatabaseConnection.Update (note);
			}
		}

		public static void UpdateNote(Note note, bool updateLastUpdatedUTC)
		{
			if (note == null) {
				throw new ArgumentNullException ("Note");
			}
			lock (Database.GetInstance().DatabaseLock) {
				Database.GetInstance().DatabaseConnection.Update (note);
			}
		}

        public static void UpsertNote(Note note)
        {
            if (note == null)
            {
                throw new ArgumentNullException("Note");
            }

            // Looks for an existing row by local Identifier first, then by ExternalIdentifier.
            // This lets a server copy that carries only an external id match a row created on the
            // device.
            Note existingItem = (note.Identifier) != null ? GetNoteWithIdentifier(note.Identifier) : null;
            if (existingItem == null && note.ExternalIdentifier != null)
            {
                existingItem = GetNoteWithExternalIdentifier(note.ExternalIdentifier);
            }

            if (existingItem == null)
            {
                InsertNote(note);
            }
            else
            {
                // The stored row's Identifier is copied onto the incoming note so the update
                // targets that row. The lookup and the write take the lock separately, so they are
                // not one atomic step.
                note.Identifier = existingItem.Identifier;
                UpdateNote(note);
            }

        }

        public static void DeleteNote(Note note)
		{
            if (note == null)
            {
				throw new ArgumentNullException("Note");
			}
			lock (Database.GetInstance().DatabaseLock) {
                Database.GetInstance().DatabaseConnection.Delete(note);
            }
		}

		public static void DeleteNotes(List<Note> notes)
		{
			if (notes == null) {
				throw new ArgumentNullException ("notes");
			}
			lock (Database.GetInstance ().DatabaseLock) {
				foreach (var item in notes) {
					Database.GetInstance ().DatabaseConnection.Delete (item); 
				}
			}
		}

        public static void DeleteNoteWithIdentifier(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                var query = Database.GetInstance().DatabaseConnection.Table<Note>().Where(storedNote => identifier.Equals(storedNote.Identifier));
                // Finding no row is a silent no-op rather than an error.
                if (query.FirstOrDefault() != null)
                {
                    var stored = query.First();
                    Database.GetInstance().DatabaseConnection.Delete(stored);
                }
            }
        }

        public static void DeleteNoteWithExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null)
            {
                throw new ArgumentNullException("externalIdentifier");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                var query = Database.GetInstance().DatabaseConnection.Table<Note>().Where(storedNote => externalIdentifier.Equals(storedNote.ExternalIdentifier));
                if (query.FirstOrDefault() != null)
                {
                    var stored = query.First();
                    Database.GetInstance().DatabaseConnection.Delete(stored);
                }
            }
        }

		public static void DeleteAll()
		{
			lock (Database.GetInstance().DatabaseLock) {
				var query = Database.GetInstance().DatabaseConnection.Table<Note>();
				// Every row with a non-null Identifier matches, which covers all rows created
				// through InsertNote.
				query.Delete (item => item.Identifier != null);
			}
		}
			
        public static Note GetNoteWithExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null)
            {
                throw new ArgumentNullException("externalIdentifier");
            }
            Note item = null;

            lock (Database.GetInstance().DatabaseLock)
            {
                var query = Database.GetInstance().DatabaseConnection.Table<Note>().Where(storedNote => externalIdentifier.Equals(storedNote.ExternalIdentifier));
                if (query.FirstOrDefault() != null)
                {
					item = query.First();
                }
            }
            return item;
        }

        /// <summary>
        /// Looks the note up by ExternalIdentifier when that argument is non-empty, otherwise by
        /// Identifier, and returns null when neither finds a row. It then replaces embedded
        /// references with fuller stored records for display.
        /// </summary>
        public static Note GetNoteDetails(string identifier, string externalIdenfier, bool preFill = true)
        {
			Note existant = null;
			if (externalIdenfier != null && externalIdenfier.Length > 0) {
				existant = GetNoteWithExternalIdentifier (externalIdenfier);
			} else if (identifier != null && identifier.Length > 0) {
				existant = GetNoteWithIdentifier (identifier);
			}
            if (existant == null)
            {
                return null;
            }

            StringUtils.PreFillInformation<Note>(existant);

            try
            {
                if (existant.Projects != null)
                {
                    // Each embedded project is swapped for the stored Project with the same
                    // ExternalIdentifier, keeping the embedded copy when none is found. Any
                    // exception leaves Projects as loaded, because the assignment happens only
                    // after ToList completes.
                    existant.Projects = existant.Projects
                        .Select(item =>
                        {
                            Project project = null;
                            item = (project = Project.GetProjectWithExternalIdentifier(item.ExternalIdentifier)) != null ? project : item;
                            return item;
                        }
                        ).ToList();
                }
            }
            catch (Exception ex) { }

            if (existant.EventType != null) {
                // After this line, EventType holds the description that ExternalTypes returns for
                // the stored value under NoteTypes, not the stored value itself.
                existant.EventType = ExternalTypes.GetExternalTypeDescriptionWithIdAndType(existant.EventType, ExternalEntityTypes.NoteTypes);
            }

            if (existant.Users != null)
            {
                // Same swap as for projects, but without a try block, so a failing employee lookup
                // propagates to the caller. The list is assigned back because the Users getter
                // returns a fresh deserialised copy on each read.
                existant.Users = existant.Users
                    .Select(item =>
                    {
                        Employee employee = null;
                        item = (employee = Employee.GetEmployeeWithExternalIdentifier(item.ExternalIdentifier)) != null ? employee : item;
                        return item;
                    }
                    ).ToList();
            }

            return existant;
        }


        public static Note GetNoteWithIdentifier(string identifier)
		{
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }
            Note item = null;

            lock (Database.GetInstance().DatabaseLock)
            {
                var query = Database.GetInstance().DatabaseConnection.Table<Note>().Where(storedNote => identifier.Equals(storedNote.Identifier));
                if (query.FirstOrDefault() != null)
                {
                    item = query.First();
                }
            }
            return item;
		}

		public static int GetNotesCount()
        {
            int count = 0;
            lock (Database.GetInstance ().DatabaseLock) {
                count = Database.GetInstance ().DatabaseConnection.Table<Note> ().Count ();
			}
			return count;
        }

        /// <summary>
        /// Despite its name, the argument is a list of local note Identifiers. The result is null,
        /// not an empty list, when none match.
        /// </summary>
        public static List<Note> GetNotesFromRelations(List<string> relations)
        {
            if (relations == null)
            {
                throw new ArgumentNullException("relations");
            }
            List<Note> notes = null;


            lock (Database.GetInstance().DatabaseLock)
            {
                var query = Database.GetInstance().DatabaseConnection.Table<Note>().Where(storedNote => relations.Contains(storedNote.Identifier));
                if (query.FirstOrDefault() != null)
                {
                    notes = query.ToList();
                }
            }

            return notes;
        }

        /// <summary>
        /// Runs the search on a thread-pool thread and holds DatabaseLock for the whole query. When
        /// returnResults is false, the notes are pushed to IonicCallback.SearchNote and the task's
        /// result is null.
        /// </summary>
        public static Task<List<Note>> SearchNote(String text, ActivityCompletionTypes completionType, bool returnResults = true)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            return Task.Run(() =>
            {
                List<Note> notes = new List<Note>();
                StringBuilder query = new StringBuilder();
                lock (Database.GetInstance().DatabaseLock)
                {
                    try
                    {
                        // The inner union builds one searchText per note from three sources: names
                        // of linked people, fields of linked matters, and the note's own text plus
                        // its event type description. These are grouped on ExternalIdentifier, or
                        // on Identifier when that is null, and joined into one string with
                        // group_concat.
                        query.Append("SELECT n.* FROM ( ");
                            query.Append("SELECT CASE WHEN summary.ExternalIdentifier IS NULL THEN summary.Identifier ELSE summary.ExternalIdentifier END Id, group_concat(searchText) as searchText FROM ( ");
                                query.Append("SELECT n.*, IFNULL(per.FirstName,'') || IFNULL(per.LastName,'') || IFNULL(per.DisplayName,'') || IFNULL(per.CompanyName, '') searchText " );
                                    // json_each expands the JSON array in _contacts into one row
                                    // per contact. A note whose array is empty or null contributes
                                    // no row here, but the last branch still covers it.
                                    query.Append(" FROM Note n, json_each(n._contacts) n_con " );
                                    query.Append(" INNER JOIN person per " );
                                    query.Append(" ON per.ExternalIdentifier = json_extract(n_con.VALUE, '$.ExternalIdentifier') OR per.Identifier = json_extract(n_con.VALUE,'$.Identifier') ");
                                query.Append("UNION ALL ");
                                query.Append("SELECT n.*, IFNULL(mat.MatterName,'') || IFNULL(mat.MatterNumber,'') || IFNULL(mat.FileNumber,'')  searchText " );
                                    query.Append(" FROM Note n, json_each(n._matters) n_mat " );
                                    query.Append(" INNER JOIN Matter mat " );
                                    query.Append(" ON mat.ExternalIdentifier = json_extract(n_mat.VALUE,'$.ExternalIdentifier') OR mat.Identifier = json_extract(n_mat.VALUE,'$.Identifier') ");
                                query.Append("UNION ALL ");
                                query.Append("SELECT n.*, IFNULL(n._Projects,'') || IFNULL(n.DisplayName,'') || IFNULL(n.Description,'') || IFNULL(et.Description,'') || IFNULL(n.Subject,'') || IFNULL(n.Notes,'') searchText ");
                                    query.Append(" FROM Note n ");
                                    // A LEFT JOIN keeps notes whose EventType has no matching
                                    // ExternalTypes row, so every note reaches the grouping
                                    // through this branch.
                                    query.Append(" LEFT JOIN ExternalTypes et on n.EventType = et.ExternalIdentifier");
                            query.Append(") summary GROUP by CASE WHEN summary.ExternalIdentifier IS NULL THEN summary.Identifier ELSE summary.ExternalIdentifier END ");
                            query.Append(") n_summary ");
                            // The grouped id is matched against either key, because notes that
                            // have not been uploaded are grouped by their local Identifier.
                            query.Append("INNER join Note n on n.ExternalIdentifier = n_summary.ID or n.Identifier = n_summary.ID  ");
                            query.Append("WHERE ");
                            // The user filter is a text LIKE on the raw _users JSON, using
                            // userPattern below.
                            query.Append("_users like ? AND ");
                            query.Append("(AddToActivity = " + Convert.ToInt16(true) + ") AND ");
                            // Convert.ToInt16 turns each bool into 1 or 0. For incomplete the test
                            // becomes IsCompleted = 0 OR IsCompleted = 0. For complete it becomes
                            // 1 OR 1. Any other completion type gives 1 OR 0, which matches both
                            // states.
                            query.Append("(IsCompleted = " + Convert.ToInt16(completionType != ActivityCompletionTypes.incomplete) +
                            " OR IsCompleted = " + Convert.ToInt16(completionType == ActivityCompletionTypes.complete) + ") AND ");
                        query.Append("n_summary.searchText like ? ");

                        // Matches the fragment "ExternalIdentifier":"<current user>" inside the
                        // serialised user list. This relies on Json.NET's default compact output,
                        // which has no spaces around the colon.
                        var userPattern = "%\"ExternalIdentifier\":\"" + IdentityLookup.currentUser + "\"%";
                        // Words are joined by wildcards, so the words must appear in order but may
                        // be apart. For example, " Jane  Doe " becomes %jane%%doe%. SQLite LIKE
                        // ignores ASCII case by default, which is why searchText itself is not
                        // lowercased.
                        var searchPattern = "%" + text.Trim().ToLower().Replace(" ", "%") + "%";

                        var queryResult = Database.GetInstance().DatabaseConnection.Query<Note>(query.ToString(), userPattern, searchPattern);
                        notes = queryResult != null ? queryResult.ToList() : new List<Note>();

                        // Notes deleted on the device but not yet synced are taken out of the
                        // result, matching the filtering done in GetNotesWithRelations.
                        var deletedNotes = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Note, EntityMobileDelta.DeltaTypes.Deleted);
                        if (deletedNotes != null && deletedNotes.Count() > 0)
                        {
                            foreach (var deletedNoteMobileDelta in deletedNotes)
                            {
                                notes.RemoveAll(item => item.Identifier == deletedNoteMobileDelta.Identifier);
                            }
                        }
                        if(!returnResults)
                        {
                            // The first argument is true whenever notes is non-null, and on this
                            // path notes is never null.
                            IonicCallback.SearchNote(notes != null, notes);
                            notes = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        // On any failure the spinner is hidden and whatever notes held at that
                        // point is returned. That is usually the empty list from the start, and no
                        // callback is made even when returnResults is false.
                        IonicCallback.HideSpinner();
                        return notes;
                    }

                    return notes;
                }
            });
        }

        /// <summary>
        /// When the text has at least one digit, every non-digit is removed, so "+1 (20) 3-4"
        /// becomes "12034". Text with no digits is only lowercased. A null argument throws from
        /// Regex.IsMatch.
        /// </summary>
        public static String FormatTelNumber(String text)
        {
            if (Regex.IsMatch(text, @"\d"))
            {
                text = new Regex(@"[^\d]").Replace(text, "").Trim();
            }
            return text.ToLower();
        }

        public static void ApplyFilter(String filter)
        {
            filterString = filter;
        }

        /// <summary>
        /// Collects notes with an Added delta that are ready to upload. Before a note is returned,
        /// each linked matter and contact must have an ExternalIdentifier, refreshed from the local
        /// tables.
        /// </summary>
        public static List<Note> GetNotesWithAdded()
        {
            List<Note> notes = new List<Note>();
            lock (Database.GetInstance().DatabaseLock)
            {
                var noteList = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Note, EntityMobileDelta.DeltaTypes.Added);

                foreach (var deltaNote in noteList)
                {
                    List<Matter> missingExternalIdentifierMatters = new List<Matter>();
                    List<Contact> missingExternalIdentifierContacts = new List<Contact>();

                    // A delta whose note no longer exists gives null, and that delta is skipped.
                    var item = GetNoteWithIdentifier(deltaNote.Identifier);

                    if (item != null && item.Matters.Count > 0)
                    {
                        item.Matters = item.Matters
                            .Select(it =>
                            {
                                Matter matter = null;
                                // The id is read from the stored Matter with the same local
                                // Identifier, so a matter that has since been uploaded passes its
                                // server id into the note's embedded copy. If no stored matter is
                                // found, the embedded value is kept.
                                it.ExternalIdentifier = (matter = Matter.GetMatterWithIdentifier(it.Identifier)) != null ? matter.ExternalIdentifier : it.ExternalIdentifier;
                                return it;
                            }
                            ).ToList();

                        // Treats both null and empty string as "not yet on the server".
                        missingExternalIdentifierMatters = item.Matters.Where(it => it.ExternalIdentifier == null || it.ExternalIdentifier == "").ToList();
                    }

                    if (item != null && item.Contacts.Count > 0)
                    {
                        item.Contacts = item.Contacts
                            .Select(it =>
                            {
                                Contact contact = null;
                                it.ExternalIdentifier = (contact = Contact.GetContactWithIdentifier(it.Identifier)) != null ? contact.ExternalIdentifier : it.ExternalIdentifier;
                                return it;
                            }
                            ).ToList();

						// Any contact without a server id holds the whole note back, so it is
						// retried on a later call.
						missingExternalIdentifierContacts = item.Contacts.Where(it => it.ExternalIdentifier == null || it.ExternalIdentifier == "").ToList();
                    }

                    if (item != null && missingExternalIdentifierMatters.Count == 0 && missingExternalIdentifierContacts.Count == 0)
                    {
                        // The refreshed external ids are saved to the row before the note is
                        // returned. Later reads therefore see them even if the upload itself
                        // fails.
                        Note.UpdateNote(item);
                        notes.Add(item);
                    }
                }
            }
            return notes;
        }

        /// <summary>
        /// Same readiness check and id refresh as GetNotesWithAdded, applied to notes with an
        /// Updated delta.
        /// </summary>
        public static List<Note> GetNotesWithUpdated()
        {
            List<Note> notes = new List<Note>();
            lock (Database.GetInstance().DatabaseLock)
            {
                var noteList = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Note, EntityMobileDelta.DeltaTypes.Updated);
                
                foreach (var deltaNote in noteList)
                {
                    List<Matter> missingExternalIdentifierMatters = new List<Matter>();
                    List<Contact> missingExternalIdentifierContacts = new List<Contact>();

                    var item = GetNoteWithIdentifier(deltaNote.Identifier);

                    if (item != null && item.Matters.Count > 0)
                    {
                        item.Matters = item.Matters
                            .Select(it =>
                            {
                                Matter matter = null;
                                it.ExternalIdentifier = (matter = Matter.GetMatterWithIdentifier(it.Identifier)) != null ? matter.ExternalIdentifier : it.ExternalIdentifier;
                                return it;
                            }
                            ).ToList();

                        missingExternalIdentifierMatters = item.Matters.Where(it => it.ExternalIdentifier == null || it.ExternalIdentifier == "").ToList();
                    }

                    if (item != null && item.Contacts.Count > 0)
                    {
                        item.Contacts = item.Contacts
                            .Select(it =>
                            {
                                Contact contact = null;
                                it.ExternalIdentifier = (contact = Contact.GetContactWithIdentifier(it.Identifier)) != null ? contact.ExternalIdentifier : it.ExternalIdentifier;
                                return it;
                            }
                            ).ToList();

                        missingExternalIdentifierContacts = item.Contacts.Where(it => it.ExternalIdentifier == null || it.ExternalIdentifier == "").ToList();
                    }

                    if (item != null && missingExternalIdentifierMatters.Count == 0 && missingExternalIdentifierContacts.Count == 0)
                    {
                        Note.UpdateNote(item);
                        notes.Add(item);
                    }
                }
            }
            return notes;
        }

        /// <summary>
        /// Returns ExternalIdentifier values, not local Identifiers, for notes marked deleted on
        /// the device. Deltas whose row is already gone are skipped, and a note without a server id
        /// adds a null entry.
        /// </summary>
        public static List<string> GetNoteIdsWithDeleted()
		{
			List<string> noteIds = new List<string>();
			lock (Database.GetInstance().DatabaseLock)
			{
                var noteList = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Note, EntityMobileDelta.DeltaTypes.Deleted);

                foreach (var note in noteList)
				{
					var item = GetNoteWithIdentifier(note.Identifier);
					if (item != null)
					{
						noteIds.Add(item.ExternalIdentifier);
					}
				}
			}
			return noteIds;
        }

        /// <summary>
        /// Finds relations whose left side is the given identifier, for the Contact and Note types
        /// passed here. It loads the notes named by their right-side identifiers and reports them
        /// to the web layer.
        /// </summary>
        public static void GetNoteRelations(string identifier)
        {
            List<TangoRelation> relations = TangoRelation.GetRelationsWithLeftIdentifier(identifier, EntityTypes.Contact, EntityTypes.Note);
            List<Note> notes = new List<Note>();

            if (relations.Count > 0)
            {
                // GetNotesFromRelations returns null when nothing matches, so the callback can
                // receive null rather than an empty list.
                notes = GetNotesFromRelations(relations.Select(item => item.RightEntityIdentifier).ToList());
            }
            IonicCallback.GetNoteRelations(true, notes);
        }

        /// <summary>
        /// Gathers TimeCard relations pending sync in the Added, Updated and Deleted states. It
        /// keeps only those whose left side is a note and whose right side already has a non-empty
        /// server id.
        /// </summary>
        public static List<TangoRelation> GetNoteRelations()
        {
            List<TangoRelation> relations = new List<TangoRelation>();
            lock (Database.GetInstance().DatabaseLock)
            {
                relations.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType(EntityTypes.TimeCard, TangoRelation.StatusTypes.Added));
                relations.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType(EntityTypes.TimeCard, TangoRelation.StatusTypes.Updated));
                relations.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType(EntityTypes.TimeCard, TangoRelation.StatusTypes.Deleted));

                if (relations.Count > 0)
                {
                    // The filter runs only when something was gathered; otherwise the empty list
                    // is returned as is.
                    relations = relations.Where(item => item.RightEntityExternalIdentifier != null && item.RightEntityExternalIdentifier != "" && item.LeftEntityType == EntityTypes.Note).ToList();
                }
            }
            return relations;
        }

        /// <summary>
        /// Deletes local notes whose DisplayDate falls outside a retention window measured in whole
        /// months around the current UTC time. Notes with any pending delta are spared, and the web
        /// app is told which ids were removed.
        /// </summary>
        public static void CleanUp()
        {

            var noteKeepOldMonths = 1;
            var noteKeepNextMonths = 12;

            try
            {
                // Any failure while reading firm settings is logged and the defaults of 1 month
                // back and 12 months ahead stay in force.
                var firmSettings = FirmSettings.GetFirmSettings();
                noteKeepOldMonths = firmSettings.noteSettings.NoteKeepOldMonths;
                noteKeepNextMonths = firmSettings.noteSettings.NoteKeepNextMonths;
            }
            catch(Exception ex)
            {
                Logger.LogInfoMessage("Note Cleanup firmSettings failed: " + ex.Message);
                Logger.LogInfoMessage("noteKeepOldMonths default: " + noteKeepOldMonths);
                Logger.LogInfoMessage("noteKeepNextDays defuault: " + noteKeepNextMonths);
            }

            // A zero setting is treated as unset and goes back to its default.
            if (noteKeepOldMonths == 0)
            {
                noteKeepOldMonths = 1;
            }

            if (noteKeepNextMonths == 0)
            {
                noteKeepNextMonths = 12;
            }

            var dtKeepOldNote = DateTime.UtcNow.AddMonths(-noteKeepOldMonths);
            var dtKeepNextNote = DateTime.UtcNow.AddMonths(noteKeepNextMonths);

            // The window starts at midnight on the first day of the month noteKeepOldMonths back.
            // For example, with 1 month, in any day of month M the window starts on day 1 of month
            // M−1.
            DateTime thresholdOldDay = new DateTime(dtKeepOldNote.Year, dtKeepOldNote.Month, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            // The window ends at 23:59:59.099 on the last day of the month noteKeepNextMonths
            // ahead; the last argument is milliseconds. DaysInMonth handles 28-, 29-, 30- and
            // 31-day months.
            DateTime thresholdNextDay = new DateTime(dtKeepNextNote.Year, dtKeepNextNote.Month, DateTime.DaysInMonth(dtKeepNextNote.Year, dtKeepNextNote.Month), 23, 59, 59, 99, DateTimeKind.Utc);

            lock (Database.GetInstance().DatabaseLock)
            {
                // AsEnumerable pulls every row into memory so the DateTime comparison runs in C#
                // rather than being translated to SQL.
                var noteList = Database.GetInstance().DatabaseConnection.Table<Note>().AsEnumerable().Where(item => item.DisplayDate < thresholdOldDay || item.DisplayDate > thresholdNextDay).ToList();
                if (noteList.Count > 0)
                {
                    //Remove Notes By Deltas
                    List<EntityMobileDelta> deletedNoteMobileDeltaList = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Note);
                    // Deltas of every type are used here, not only Deleted. A note with unsynced
                    // local changes is never pruned, so pending work is not lost.
                    if (deletedNoteMobileDeltaList != null && deletedNoteMobileDeltaList.Count() > 0)
                    {
                        foreach (var noteDelta in deletedNoteMobileDeltaList)
                        {
                            noteList.RemoveAll(item => item.Identifier == noteDelta.Identifier);
                        }

                    }

                    // DeleteNotes takes the same lock again, which is allowed because the lock is
                    // re-entrant.
                    DeleteNotes(noteList);

                    //send clean up notification to web app
                    var delta = new NoteDeltaDto() { DeletedNoteIds = noteList.Select(item => item.Identifier).ToList() };
                    // The broadcast lists local Identifiers of the removed notes, taken from the
                    // list after the delta-protected notes were removed.
                    IonicBroadcast.NotesDelta(delta);
                }
            }
        }

        public Note()
        {
            // Goes through the CompletedDate setter, so a newly constructed note has
            // _CompletedDate holding serialised DateTime.MinValue rather than null.
            CompletedDate = DateTime.MinValue;
        }

        /// <summary>
        /// Raw JSON column behind Users; it is left out of JSON output so the note is not
        /// serialised with both forms.
        /// </summary>
        [JsonIgnore]
        public string _users { get; set; }

        [Ignore]
        public List<Employee> Users
        {
            // Each read deserialises a new list, so changes made to the returned list are lost
            // unless the list is assigned back through the setter.
            get
            {
                if (_users == null)
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<List<Employee>>(_users);
            }
            set
            {
                // Assigning null stores the text "null", which the getter then deserialises back
                // to null.
                _users = JsonConvert.SerializeObject(value);
            }
        }

        public string Subject { get; set; }

        public string EventType { get; set; }

        public string Notes { get; set; }

        public string Results { get; set; }

        public int AddToActivityListValue { get; set; }

        public int AddToActivityListEmployeeId { get; set; }

        public double Priority { get; set; }

        [JsonIgnore]
        public string _CompletedDate { get; set; }

        [Ignore]
        public DateTime? CompletedDate
        {
            get
            {
                if (_CompletedDate == null)
                {
                    return null;
                }
                // Deserialises on each read, matching the JSON that the setter writes, so this
                // column is never compared as a date in SQL.
                return JsonConvert.DeserializeObject<DateTime?>(_CompletedDate);
            }
            set
            {
                _CompletedDate = JsonConvert.SerializeObject(value);
            }
        }

        /// <summary>
        /// Builds a lowercase, space-separated text from contacts' names, the stored records of
        /// linked matters and projects, and the note's own text fields. A non-empty result starts
        /// with a leading space.
        /// </summary>
        public override string ToString()
        {
            string text = "";

            if (Contacts != null)
            {
                foreach (var contact in Contacts)
                {
                    // Null entries in the contact list are skipped rather than ending the loop.
                    if (contact == null)
                    {
                        continue;
                    }
                    if (contact.DisplayName != null)
                    {
                        text = text + " " + contact.DisplayName;
                    }
                    if (contact.FirstName != null)
                    {
                        text = text + " " + contact.FirstName;
                    }
                    if (contact.LastName != null)
                    {
                        text = text + " " + contact.LastName;
                    }
                }
            }

            if (Matters != null)
            {
                foreach (var matterItem in Matters)
                {
                    try
                    {
                        Matter matter = null;
                        // The stored matter is looked up by server id when present, otherwise by
                        // local id. A failure for one matter only drops that matter's text.
                        if (matterItem.ExternalIdentifier != null)
                        {
                            matter = Matter.GetMatterWithExternalIdentifier(matterItem.ExternalIdentifier);
                        }
                        else if (matterItem.Identifier != null)
                        {
                            matter = Matter.GetMatterWithIdentifier(matterItem.Identifier);
                        }

                        if (matter != null)
                        {
                            // Empty strings are skipped along with nulls, so a blank matter number
                            // adds no stray space.
                            if (matter.MatterName != null && !matter.MatterName.Equals(""))
                            {
                                text = text + " " + matter.MatterName;
                            }
                            if (matter.MatterNumber != null && !matter.MatterNumber.Equals(""))
                            {
                                text = text + " " + matter.MatterNumber;
                            }
                            if (matter.FileNumber != null && !matter.FileNumber.Equals(""))
                            {
                                text = text + " " + matter.FileNumber;
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }

            if (Projects != null)
            {
                foreach (var projectItem in Projects)
                {
                    try
                    {
                        Project project = null;
                        if (projectItem.ExternalIdentifier != null)
                        {
                            project = Project.GetProjectWithExternalIdentifier(projectItem.ExternalIdentifier);
                        }
                        else if (projectItem.Identifier != null)
                        {
                            project = Project.GetProjectWithIdentifier(projectItem.Identifier);
                        }

                        if (project != null)
                        {
                            // Project Description is added even when it is null or empty, which
                            // can leave an extra space in the text.
                            text = text + " " + project.Description;
                        }
                    }
                    catch (Exception) { }
                }
            }

            if (DisplayName != null)
            {
                text = text + " " + DisplayName;
            }
            if (Description != null)
            {
                text = text + " " + Description;
            }
            if (Subject != null)
            {
                text = text + " " + Subject;
            }
            if (Notes != null)
            {
                text = text + " " + Notes;
            }

            return text.ToLower();
        }
    }
}
