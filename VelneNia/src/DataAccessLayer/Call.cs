/*
 * Stores phone call records in a local SQLite table and supplies static helpers to read, write,
 * search, sync and prune them. Most helpers reach the table through the shared Database singleton
 * under its DatabaseLock; several take that lock and then call other helpers that take it again,
 * which works because a C# lock can be re-entered by the same thread. List and date fields are
 * kept as JSON text in underscore-prefixed columns and exposed through typed properties that
 * SQLite ignores and Json.NET serializes. The listing and search helpers keep only calls whose
 * Users include the current user, and the relation and search helpers drop calls that have a
 * pending Deleted mobile delta. The sync helpers use Added, Updated and Deleted mobile deltas to
 * choose what to send, and CleanUp trims stored calls to a date window taken from firm settings.
 */
using VelneNia.IonicRelated;
using VelneNia.Utilities;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static VelneNia.Utilities.StringUtils;

namespace VelneNia.DataAccessLayer
{
    /// <summary>
    /// Identifier, ExternalIdentifier, DisplayName, Description, DisplayDate, Contacts, Matters and
    /// Projects are used below but not declared here, so they come from DocketableEntity.
    /// Identifier is the local key, and ExternalIdentifier stays null until the call has a
    /// server-side id.
    /// </summary>
    [Table("Call")]
    public class Call : DocketableEntity
    {
        /// <summary>
        /// Builds the Call table from the mapped properties. Unlike the query helpers, the three
        /// schema methods run without DatabaseLock.
        /// </summary>
        public static void CreateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.CreateTable<Call>();

        }

        public static void ClearDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.DropTable<Call>();
        }

        public static void MigrateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.MigrateTable<Call>();
        }

        public static List<Call> GetCalls()
        {
            List<Call> calls = new List<Call>();

            lock (Database.GetInstance().DatabaseLock)
            {

                // The cast to IEnumerable makes the Where run in memory on every loaded row rather
                // than as SQL. Only in memory can the Users property be deserialized from _users.
                // A row whose _users is null counts as having no users and is left out.
                calls = ((IEnumerable<Call>)Database.GetInstance().DatabaseConnection.Table<Call>()).Where(storedCall =>
                 
                (storedCall.Users ?? new List<Employee>()).Any(user => user.ExternalIdentifier == IdentityLookup.currentUser)
                ).ToList();


            }
            return calls;
        }

        /// <summary>
        /// Runs the same in-memory user filter as GetCalls, then pages the matches in table order.
        /// For example, SkipCount 20 and LimitCount 10 return the 21st to 30th matching calls, or
        /// fewer if fewer match. The work runs synchronously on the caller's thread.
        /// </summary>
        public static List<Call> GetCallsAsync(int SkipCount, int LimitCount)
        {
            List<Call> calls = new List<Call>();

            lock (Database.GetInstance().DatabaseLock)
            {

                calls = ((IEnumerable<Call>)Database.GetInstance().DatabaseConnection.Table<Call>()).Where(storedCall =>

                (storedCall.Users ?? new List<Employee>()).Any(user => user.ExternalIdentifier == IdentityLookup.currentUser)
                ).Skip(SkipCount).Take(LimitCount).ToList();


            }
            return calls;
        }
        /// <summary>
        /// Turns a list of relations into the stored calls they point to. A relation can hold the
        /// call on either side. Each side prefers its external id and falls back to its local id.
        /// Relations that resolve to no stored call add nothing.
        /// </summary>
        public static List<Call> GetCallsWithRelations(List<TangoRelation> relations)
        {
            List<Call> calls = new List<Call>();
            lock (Database.GetInstance().DatabaseLock)
            {
                foreach (TangoRelation relation in relations)
                {
                    Call call = null;
                    // The right side is checked first, so a relation with Call on both sides
                    // resolves through its right entity only.
                    if (relation.RightEntityType == EntityTypes.Call)
                    {
                        if (relation.RightEntityExternalIdentifier != null)
                        {
                            call = Call.GetCallWithExternalIdentifier(relation.RightEntityExternalIdentifier);
                        }
                        else if (relation.RightEntityIdentifier != null)
                        {
                            call = Call.GetCallWithIdentifier(relation.RightEntityIdentifier);
                        }
                    }
                    else if (relation.LeftEntityType == EntityTypes.Call)
                    {
                        if (relation.LeftEntityExternalIdentifier != null)
                        {
                            call = Call.GetCallWithExternalIdentifier(relation.LeftEntityExternalIdentifier);
                        }
                        else if (relation.LeftEntityIdentifier != null)
                        {
                            call = Call.GetCallWithIdentifier(relation.LeftEntityIdentifier);
                        }
                    }
                    if (call != null)
                    {
            
                        // A call whose local Identifier has a pending Deleted mobile delta still
                        // exists in the table. It is left out here so callers do not see it again.
                        List<EntityMobileDelta> mobileDeltas = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Call, EntityMobileDelta.DeltaTypes.Deleted);
                        if (!mobileDeltas.Exists(item => item.Identifier == call.Identifier))
                        {
                            calls.Add(call);
                        }

                    }

                }
            }

            return calls;
        }

        /// <summary>
        /// A null ExternalIdentifier marks a call that exists only locally. The query returns
        /// exactly those rows.
        /// </summary>
        public static List<Call> GetCallsNotUploaded() {

            List<Call> calls = new List<Call>();
            lock (Database.GetInstance().DatabaseLock)
            {
                // This Where has no cast to IEnumerable, so SQLite.Net can run the test on the
                // stored column itself.
                calls = Database.GetInstance().DatabaseConnection.Table<Call>().Where(item => item.ExternalIdentifier == null).ToList(); 
            }
            return calls;
        }

        public static void InsertCall(Call call)
        {
            if (call == null)
            {
                throw new ArgumentNullException("call");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                // A missing Identifier is filled with a new GUID string before the insert. The
                // caller's object therefore carries the key after the call returns.
                if (call.Identifier == null)
                {
                    call.Identifier = Guid.NewGuid().ToString();
                }
                Database.GetInstance().DatabaseConnection.Insert(call);
            }
        }

        public static void InsertCall(List<Call> calls)
        {
            if (calls == null)
            {
                throw new ArgumentNullException("calls");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                // This overload does not generate Identifiers. Each call is inserted with whatever
                // Identifier it already holds, and all rows are written in one InsertAll call.
                Database.GetInstance().DatabaseConnection.InsertAll(calls);
            }
        }

        public static void UpdateCall(Call Call)
        {
            if (Call == null)
            {
                throw new ArgumentNullException("Call");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Update(Call);
            }
        }

        public static void UpdateCall(Call Call, bool updateLastUpdatedUTC)
        {
            if (Call == null)
            {
                throw new ArgumentNullException("Call");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Update(Call);
            }
        }

        /// <summary>
        /// Matches an incoming call to a stored one, first by local Identifier and then by
        /// ExternalIdentifier, and inserts it when neither matches. The lookups and the write each
        /// take DatabaseLock separately rather than under one lock.
        /// </summary>
        public static void UpsertCall(Call call)
        {
            if (call == null)
            {
                throw new ArgumentNullException("Call");
            }
            Call existingCall =
                (call.Identifier != null ? GetCallWithIdentifier(call.Identifier) : null);
            // if we don't find by identifier (either because we don't have one or we didn't find it), search by external identifier
            if (existingCall == null && call.ExternalIdentifier != null)
            {
                existingCall = GetCallWithExternalIdentifier(call.ExternalIdentifier);
            }

            if (existingCall == null)
            {
                InsertCall(call);
            }
            else
            {
                // A server record found by ExternalIdentifier may come with no local id or a
                // different one. Copying the stored Identifier makes UpdateCall write over the
                // existing row instead of a different one.
                call.Identifier = existingCall.Identifier;
                UpdateCall(call);
            }
        }

        public static void DeleteCall(Call Call)
        {
            if (Call == null)
            {
                throw new ArgumentNullException("Call");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Delete(Call);
            }
        }


        public static void DeleteCalls(List<Call> calls)
        {
            if (calls == null)
            {
                throw new ArgumentNullException("calls");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                foreach(Call call in calls)
                {
                    // Rows are deleted one at a time inside a single lock, so no other locked
                    // access runs between them.
                    Database.GetInstance().DatabaseConnection.Delete(call);
                }
            }
        }

        public static void DeleteCallWithIdentifier(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                // Identifiers are GUID strings assigned on insert, so at most one row should
                // match. Only the first match is deleted.
                var Calls = Database.GetInstance().DatabaseConnection.Table<Call>().Where(storedCall => storedCall.Identifier.Equals(identifier));
                if(Calls.FirstOrDefault()!=null)
                {
                    Call call1 = Calls.First();
                    Database.GetInstance().DatabaseConnection.Delete(call1);
                }
            }
        }

        public static void DeleteCallWithExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null)
            {
                throw new ArgumentNullException("externalIdentifier");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                // Matches on the server id rather than the local one. When no row has that
                // external id, nothing happens.
                var Calls = Database.GetInstance().DatabaseConnection.Table<Call>().Where(storedCall => storedCall.ExternalIdentifier.Equals(externalIdentifier));
                if (Calls.FirstOrDefault() != null)
                {
                    Call call1 = Calls.First();
                    Database.GetInstance().DatabaseConnection.Delete(call1);
                }
            }
        }

        public static void DeleteAll()
        {
            lock (Database.GetInstance().DatabaseLock)
            {
                // The predicate keeps out only rows with a null Identifier. Rows saved through
                // InsertCall always have one, so in practice this empties the table.
                Database.GetInstance().DatabaseConnection.Table<Call>().Delete(item => item.Identifier != null);
            }
        }

        /// <summary>
        /// Returns the first stored call with this external id, or null when none matches. A null
        /// argument throws before the lock is taken.
        /// </summary>
        public static Call GetCallWithExternalIdentifier(String externalIdentifier)
        {
            if (externalIdentifier == null)
            {
                throw new ArgumentNullException("externalIdentifier");
            }

            Call foundCall = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                var Calls = Database.GetInstance().DatabaseConnection.Table<Call>().Where(storedCall => storedCall.ExternalIdentifier.Equals(externalIdentifier));

                if (Calls.FirstOrDefault() != null)
                {
                    foundCall = Calls.First();
                }
            }
            return foundCall;
        }

        /// <summary>
        /// Loads one call and replaces its linked references with fuller stored data for display. A
        /// non-empty external id wins over the local id when both are given. Null or empty values
        /// for both return null.
        /// </summary>
        public static Call GetCallDetails(string identifier, string externalIdentifier, bool preFill = true)
        {
            Call foundCall = null;
            if (externalIdentifier != null && externalIdentifier.Length > 0)
            {
                foundCall = GetCallWithExternalIdentifier(externalIdentifier);
            }
            else if (identifier != null && identifier.Length > 0)
            {
                foundCall = GetCallWithIdentifier(identifier);
            }

            if (foundCall == null)
            {
                return null;
            }

            PreFillInformation(foundCall);


            #region project information

            try
            {
                if (foundCall.Projects != null)
                {
                    Project project = null;
                    // Each project is looked up by its external id and swapped for the stored
                    // project when one is found; otherwise the original entry is kept. Any
                    // exception here, such as an entry without an external id, leaves Projects in
                    // whatever state it had reached, and the method goes on.
                    foundCall.Projects = foundCall.Projects.Select(item => {
                        item = (project = Project.GetProjectWithExternalIdentifier(item.ExternalIdentifier)) != null ? project : item;
                       return item;
                    }).ToList();
                }
            }
            catch (Exception)
            {

            }

            #endregion
            #region employee information
            if (foundCall.Users != null)
            {
                Employee employee = null;
                // Reading Users deserializes a new list, and assigning the result writes it back
                // into _users. Employees that are not found locally keep their original entries.
                // This block has no try, so a failure here propagates to the caller.
                foundCall.Users = foundCall.Users.Select(item => {
                    item = (employee = Employee.GetEmployeeWithExternalIdentifier(item.ExternalIdentifier)) != null ? employee : item;
                    return item;
                }).ToList();
            }

            #region event type

            if (foundCall.EventType != null)
            {
                // After these two lookups, EventType and Direction hold whatever
                // GetExternalTypeDescriptionWithIdAndType returns instead of the stored ids. The
                // returned object therefore differs from its table row in those fields.
                foundCall.EventType = ExternalTypes.GetExternalTypeDescriptionWithIdAndType(foundCall.EventType, ExternalEntityTypes.PhoneTypes);
            }

            if (foundCall.Direction != null)
            {
                foundCall.Direction = ExternalTypes.GetExternalTypeDescriptionWithIdAndType(foundCall.Direction, ExternalEntityTypes.Direction);
            }

            #endregion
            #endregion

            return foundCall;
        }

        /// <summary>
        /// Fetches calls whose local Identifier is in the list, translated by SQLite.Net into an
        /// IN-style test. When no row matches, the result is null rather than an empty list.
        /// </summary>
        public static List<Call> GetCallsFromRelations(List<string> relations)
        {

            if (relations == null)
            {
                throw new ArgumentNullException("relations");
            }

            List<Call> foundCalls = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                var Calls = Database.GetInstance().DatabaseConnection.Table<Call>().Where(storedCall => relations.Contains(storedCall.Identifier));

                if (Calls.FirstOrDefault() != null)
                {
                    foundCalls = Calls.ToList();

                }
            }
            return foundCalls;
        }

        // Calls
        
        public static void GetCallRelations(string identifier)
        {
            // Finds relations whose left entity is this contact and whose right entity is a call,
            // then loads those calls by their right-side local ids. The list goes to the Ionic
            // layer with a success flag of true. It is empty when there are no relations, and it
            // becomes null when relations exist but none of their calls are stored.
            List<TangoRelation> callRelations = TangoRelation.GetRelationsWithLeftIdentifier(identifier, EntityTypes.Contact, EntityTypes.Call);
            List<Call> relatedCalls = new List<Call>();
            if (callRelations.Count > 0)
            {
                relatedCalls = Call.GetCallsFromRelations(callRelations.Select(item => item.RightEntityIdentifier).ToList());
            }

            IonicCallback.GetCallRelations(true, relatedCalls);
        }

        public static Call GetCallWithIdentifier(String identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            Call foundCall = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                var Calls = Database.GetInstance().DatabaseConnection.Table<Call>().Where(storedCall => storedCall.Identifier.Equals(identifier));

                if (Calls.FirstOrDefault() != null)
                {
                    foundCall = Calls.First();
                }
            }
            return foundCall;
        }
        /// <summary>
        /// Counts every stored call, including ones for other users and ones with pending Deleted
        /// deltas.
        /// </summary>
        public static int GetCallsCount()
        {
            int callsCount = 0;
            lock (Database.GetInstance().DatabaseLock)
            {
                callsCount = Database.GetInstance().DatabaseConnection.Table<Call>().Count();
            }

            return callsCount;
        }


        /// <summary>
        /// Runs a full-text style search on a background task under DatabaseLock. The search covers
        /// linked contact names, linked matter fields and the call's own text. When returnResults
        /// is false, the results go through IonicCallback.SearchCall and the task itself yields
        /// null.
        /// </summary>
        public static Task<List<Call>> SearchCall(string text, ActivityCompletionTypes completionType, bool returnResults = true)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            List<Call> calls = new List<Call>();
            #region complex sqlquery
            StringBuilder sqlQuery = new StringBuilder();
            #endregion
            return Task.Run(() =>
            {
                lock (Database.GetInstance().DatabaseLock)
                {
                    try
                    {
                        #region complex sqlquery execution
                        // The outer SELECT returns complete Call rows. The subquery only gathers a
                        // combined search string per call, keyed by the call's id.
                        sqlQuery.Append("SELECT c.* FROM ( ");
                        // Each call is keyed by ExternalIdentifier, or by Identifier when it has
                        // not been uploaded. group_concat joins the text pieces from all three
                        // UNION branches into one searchText per call.
                        sqlQuery.Append("SELECT CASE WHEN summary.ExternalIdentifier IS NULL THEN summary.Identifier ELSE summary.ExternalIdentifier END Id, group_concat(searchText) as searchText FROM ( ");
                        // json_each expands the _contacts JSON array into one row per contact.
                        // Each contact matches a person row by external id or by local id, and the
                        // person's name fields are joined with no separator.
                        sqlQuery.Append("SELECT c.*, IFNULL(per.FirstName,'') || IFNULL(per.LastName,'') || IFNULL(per.DisplayName,'') || IFNULL(per.CompanyName, '') searchText  FROM Call c, json_each(c._contacts) c_con  INNER JOIN person per  ON per.ExternalIdentifier = json_extract(c_con.VALUE, '$.ExternalIdentifier') OR per.Identifier = json_extract(c_con.VALUE,'$.Identifier') ");
                        sqlQuery.Append("UNION ALL ");
                        // Works like the contact branch: each linked matter in _matters
                        // contributes its name, number and file number.
                        sqlQuery.Append("SELECT c.*, IFNULL(mat.MatterName,'') || IFNULL(mat.MatterNumber,'') || IFNULL(mat.FileNumber,'')  searchText  FROM Call c, json_each(c._matters) c_mat INNER JOIN Matter mat ON mat.ExternalIdentifier = json_extract(c_mat.VALUE,'$.ExternalIdentifier') OR mat.Identifier = json_extract(c_mat.VALUE,'$.Identifier') ");
                        sqlQuery.Append("UNION ALL ");
                        // This branch yields a row for every call even without contacts or
                        // matters, so calls can still match on their own fields. The left join
                        // adds the event type's description text.
                        sqlQuery.Append("SELECT c.*, IFNULL(c._Projects,'') || IFNULL(c.DisplayName,'') || IFNULL(c.Description,'') || IFNULL(et.Description,'') || IFNULL(c.Subject,'') || IFNULL(c.Notes,'') searchText FROM Call c LEFT JOIN ExternalTypes et on c.EventType = et.ExternalIdentifier");
                        sqlQuery.Append(") summary GROUP by CASE WHEN summary.ExternalIdentifier IS NULL THEN summary.Identifier ELSE summary.ExternalIdentifier END ) c_summary ");
                        // Joining back on either id turns each grouped key into the full stored
                        // row, whether or not the call has been uploaded.
                        sqlQuery.Append("INNER join call c on c.ExternalIdentifier = c_summary.Id OR c.Identifier = c_summary.Id ");
                        sqlQuery.Append("WHERE ");
                        // The first parameter matches the compact JSON text JsonConvert writes for
                        // Users. Only calls that list the current user's external identifier pass.
                        sqlQuery.Append("_users like ? AND ");
                        // Convert.ToInt16(true) is 1, so only calls flagged AddToActivity are
                        // returned.
                        sqlQuery.Append("(AddToActivity = " + Convert.ToInt16(true) + ") AND ");
                        // incomplete gives IsCompleted = 0 OR IsCompleted = 0, so only open calls.
                        // complete gives 1 OR 1, so only completed calls. Any other type gives 1
                        // OR 0, so both.
                        sqlQuery.Append("(IsCompleted = " + Convert.ToInt16(completionType != ActivityCompletionTypes.incomplete) + " OR IsCompleted = " + Convert.ToInt16((completionType == ActivityCompletionTypes.complete)) + ") AND ");
                        sqlQuery.Append("c_summary.searchText like ? ");
                        // The search text is trimmed and lower-cased, and its spaces become
                        // wildcards. For example, " Ann  Lee " becomes %ann%%lee%, which matches
                        // searchText containing ann followed later by lee. SQLite's LIKE ignores
                        // ASCII case, so mixed-case stored names still match.
                        var dataResult = Database.GetInstance().DatabaseConnection.Query<Call>(sqlQuery.ToString(),
                            "%\"ExternalIdentifier\":\"" + IdentityLookup.currentUser + "\"%",
                            "%" + text.Trim().ToLower().Replace(" ", "%") + "%");
                        calls = dataResult != null ? dataResult.ToList() : new List<Call>();
                        #endregion
                        // Calls already deleted on the device still exist in the table until their
                        // delta is synced. Their local Identifiers are removed from the results
                        // here.
                        List<EntityMobileDelta> mobileDeltas = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Call, EntityMobileDelta.DeltaTypes.Deleted);
                        if (mobileDeltas != null && mobileDeltas.Count() > 0)
                        {
                            foreach (EntityMobileDelta deletedCallMobileDelta in mobileDeltas)
                            {
                                calls.RemoveAll(item => item.Identifier == deletedCallMobileDelta.Identifier);
                            }
                        }
                        PreFillInformation(calls);
                        // In callback mode the Ionic layer receives the list, with a success flag
                        // of true whenever the list is non-null.
                        if (!returnResults)
                        {
                            IonicCallback.SearchCall(calls != null, calls);
                            calls = null;
                        }
                    }
                    catch (Exception e)
                    {
                        // On any failure the spinner is hidden and no callback is made. The task
                        // returns whatever calls held at that point, which may be empty or only
                        // partly filtered.
                        IonicCallback.HideSpinner();
                    }
                    return calls;
                }
            });
        }

        public static void ApplyFilter(string filter)
        {
            filterString = filter;
        }

        private static string filterString;

        /// <summary>
        /// Collects calls with a pending Added mobile delta that are ready for upload. A call is
        /// ready only when every linked matter and contact already has an external id. Calls not
        /// yet ready are neither saved nor returned, and they are checked again on the next run.
        /// </summary>
        public static List<Call> GetCallsWithAdded()
        {
            List<Call> savedCalls = new List<Call>();
            lock (Database.GetInstance().DatabaseLock)
            {
                List<EntityMobileDelta> callMobileDeltas = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Call, EntityMobileDelta.DeltaTypes.Added);
                foreach (EntityMobileDelta callDelta in callMobileDeltas)
                {
                    List<Matter> matters = new List<Matter>();
                    List<Contact> contacts = new List<Contact>();
                    // A delta whose call is no longer stored yields null and is skipped by the
                    // null checks below.
                    Call call = GetCallWithIdentifier(callDelta.Identifier);
                    if (call != null && call.Matters.Count > 0)
                    {
                        Matter matter = null;
                        // Each linked matter's ExternalIdentifier is refreshed from the stored
                        // matter with the same local Identifier. A matter that has been uploaded
                        // since the call was linked then carries its server id.
                        call.Matters = call.Matters.Select(item => {
                            item.ExternalIdentifier = (matter = Matter.GetMatterWithIdentifier(item.Identifier)) != null ? matter.ExternalIdentifier : item.ExternalIdentifier;
                            return item;
                        }).ToList();
                        // Matters still without an external id block the call. For example, with
                        // two linked matters of which only one has been uploaded, this list holds
                        // one entry and the call is held back.
                        matters = call.Matters.Where(item => item.ExternalIdentifier == null || item.ExternalIdentifier == "").ToList() ;
                    }
                    if (call != null && call.Contacts.Count > 0)
                    {
                        Contact contact = null;
                        call.Contacts = call.Contacts.Select(item => {
                            item.ExternalIdentifier = (contact = Contact.GetContactWithIdentifier(item.Identifier)) != null ? contact.ExternalIdentifier : item.ExternalIdentifier;
                            return item;
                        }).ToList();
                        contacts = call.Contacts.Where(item => item.ExternalIdentifier == null || item.ExternalIdentifier == "").ToList();
                    }
                    // If ExternalId is set for all of the linked objects, then export it
                    if (call != null && matters.Count == 0 && contacts.Count == 0)
                    {
                        // Saving writes the refreshed external ids of the linked matters and
                        // contacts back into the call's row before it is returned for upload.
                        UpdateCall(call);
                        savedCalls.Add(call);
                    }
                }
            }

            return savedCalls;
        }

        /// <summary>
        /// Works like GetCallsWithAdded, but for calls with a pending Updated mobile delta. A call
        /// is returned and saved only when all of its linked matters and contacts resolve to
        /// external ids.
        /// </summary>
        public static List<Call> GetCallsWithUpdated()
        {
            List<Call> savedCalls = new List<Call>();
            lock (Database.GetInstance().DatabaseLock)
            {
                List<EntityMobileDelta> callMobileDeltas = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Call, EntityMobileDelta.DeltaTypes.Updated);
                foreach (EntityMobileDelta callDelta in callMobileDeltas)
                {
                    List<Matter> matters = new List<Matter>();
                    List<Contact> contacts = new List<Contact>();
                    Call call = GetCallWithIdentifier(callDelta.Identifier);
                    if (call != null && call.Matters.Count > 0)
                    {
                        Matter matter = null;
                        call.Matters = call.Matters.Select(item => {
                            item.ExternalIdentifier = (matter = Matter.GetMatterWithIdentifier(item.Identifier)) != null ? matter.ExternalIdentifier : item.ExternalIdentifier;
                            return item;
                        }).ToList();
                        matters = call.Matters.Where(item => item.ExternalIdentifier == null || item.ExternalIdentifier == "").ToList();
                    }
                    if (call != null && call.Contacts.Count > 0)
                    {
                        Contact contact = null;
                        call.Contacts = call.Contacts.Select(item => {
                            item.ExternalIdentifier = (contact = Contact.GetContactWithIdentifier(item.Identifier)) != null ? contact.ExternalIdentifier : item.ExternalIdentifier;
                            return item;
                        }).ToList();
                        contacts = call.Contacts.Where(item=> item.ExternalIdentifier == null || item.ExternalIdentifier == "").ToList();
                    }
                    // If ExternalId is set for all of the linked objects, then export it
                    if (call != null && matters.Count == 0 && contacts.Count == 0)
                    {
                        UpdateCall(call);
                        savedCalls.Add(call);
                    }
                }
            }

            return savedCalls;
        }

        /// <summary>
        /// Returns the server ids of calls with a pending Deleted delta that are still stored. A
        /// call that was never uploaded adds a null entry, and a delta whose call is no longer
        /// stored adds nothing.
        /// </summary>
        public static List<string> GetCallIdsWithDeleted()
        {
            List<string> deletedCallIds = new List<string>();
            lock (Database.GetInstance().DatabaseLock)
            {
                List<EntityMobileDelta> callMobileDeltas = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Call, EntityMobileDelta.DeltaTypes.Deleted);
                foreach (EntityMobileDelta callDelta in callMobileDeltas)
                {
                    Call call = GetCallWithIdentifier(callDelta.Identifier);
                    if (call != null)
                    {
                        deletedCallIds.Add(call.ExternalIdentifier);
                    }
                }
            }
            return deletedCallIds;
        }

        /// <summary>
        /// Gathers relations queued for sync in the Added, Updated and Deleted states whose right
        /// entity type is TimeCard. It keeps only those whose left entity is a call and whose right
        /// entity already has a non-empty external id.
        /// </summary>
        public static List<TangoRelation> GetCallRelations()
        {
            List<TangoRelation> callRelations = new List<TangoRelation>();
            lock(Database.GetInstance().DatabaseLock)
            {
                callRelations.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType(EntityTypes.TimeCard, TangoRelation.StatusTypes.Added));
                callRelations.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType(EntityTypes.TimeCard, TangoRelation.StatusTypes.Updated));
                callRelations.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType(EntityTypes.TimeCard, TangoRelation.StatusTypes.Deleted));

                if (callRelations.Count > 0)
                {
                    callRelations = callRelations.Where(item => item.RightEntityExternalIdentifier != null && item.RightEntityExternalIdentifier != "" && item.LeftEntityType == EntityTypes.Call).ToList();
                }
            }

            return callRelations;
        }

        /// <summary>
        /// Deletes stored calls whose DisplayDate falls outside a window of whole months around
        /// now, then broadcasts the deleted Identifiers. The window runs from CallKeepOldMonths
        /// back to CallKeepNextMonths ahead, taken from firm settings with defaults of 1 and 12.
        /// </summary>
        public static void CleanUp()
        {
            int callKeepOldMonths = 1;
            int callKeepNextMonths = 12;

            try {
                FirmSettings firmSettings = FirmSettings.GetFirmSettings();
                callKeepOldMonths = firmSettings.callSettings.CallKeepOldMonths;
                callKeepNextMonths = firmSettings.callSettings.CallKeepNextMonths;
            } catch(Exception e) {
                Logger.LogInfoMessage("Call Cleanup firmSettings failed: " + e.Message);
                Logger.LogInfoMessage("callKeepOldMonths default: " + callKeepOldMonths);
                Logger.LogInfoMessage("callKeepNextMonths default: " + callKeepNextMonths);
            }
            // A setting of 0 is treated as unset and replaced by the default. Otherwise a
            // zero-month window could remove calls in the current month.
            if(callKeepOldMonths == 0) {
                callKeepOldMonths = 1;
            }
            if(callKeepNextMonths == 0) {
                callKeepNextMonths = 12;
            }

            // These dates are widened to whole months below. With the defaults, a run on the 15th
            // of a month keeps calls from the first of the previous month through the last day of
            // the same month twelve months ahead.
            var thresholdOldDate = DateTime.UtcNow.AddMonths(-callKeepOldMonths);
            var thresholdNextDate = DateTime.UtcNow.AddMonths(callKeepNextMonths);

            // Set display date to first day 00:00:00.000 of the threshold old month
            var thresholdOldDay = new DateTime(thresholdOldDate.Year, thresholdOldDate.Month, 1, 0, 0, 0, 0, DateTimeKind.Utc);

            // Set display date to last day 23:59:59:999 of the threshold next month
            var thresholdNextDay = new DateTime(thresholdNextDate.Year, thresholdNextDate.Month, DateTime.DaysInMonth(thresholdNextDate.Year, thresholdNextDate.Month), 23, 59, 59, 999, DateTimeKind.Utc);

            // Calls are loaded and filtered in memory because DisplayDate belongs to the base
            // class. Every row is read to find those outside the window.
            lock (Database.GetInstance().DatabaseLock)
            {
                // Get calls outside of window if outside of keep period
                List<Call> calls = ((IEnumerable<Call>)Database.GetInstance().DatabaseConnection.Table<Call>()).Where(item => item.DisplayDate < thresholdOldDay || item.DisplayDate > thresholdNextDay).ToList();

                if (calls.Count > 0)
                {
                    // Don't delete calls with mobile deltas
                    List<EntityMobileDelta> mobileDeltas = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Call);
                    // Any pending mobile delta, whatever its type, protects a call, so local
                    // changes are not lost before they sync. If every candidate is protected, the
                    // broadcast still goes out with an empty list.
                    if (mobileDeltas != null && mobileDeltas.Count() > 0)
                    {
                        foreach (EntityMobileDelta callDelta in mobileDeltas)
                        {
                            calls.RemoveAll(item => item.Identifier == callDelta.Identifier);
                        }
                    }

                    DeleteCalls(calls);
                    // The Ionic layer is told which local Identifiers were removed so it can drop
                    // them from its lists.
                    IonicBroadcast.CallsDelta(new CallDeltaDto() { DeletedCallIds = calls.Select(item => item.Identifier).ToList() });
                }
            }
        }

        /// <summary>
        /// Through the setters, each date below starts as the JSON for DateTime.MinValue, not null.
        /// A new call therefore has non-null date columns even before real values are set.
        /// </summary>
        public Call()
        {
            CompletedDate = DateTime.MinValue;
            CallDateTime = DateTime.MinValue;
            DueDateTime = DateTime.MinValue;
        }

        /// <summary>
        /// _users holds the JSON array stored in the Users column, and SearchCall matches against
        /// its text directly. JsonIgnore keeps this raw text out of JSON output, where the typed
        /// Users property appears instead.
        /// </summary>
        [JsonIgnore]
        public string _users { get; set; }

        /// <summary>
        /// Ignore keeps this property out of the table, and its value lives in _users. Each read
        /// deserializes a new list, so changes to the returned list are lost unless the list is
        /// assigned back.
        /// </summary>
        [Ignore]
        public List<Employee> Users {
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
                // Assigning null stores the text "null" rather than a null column. The getter then
                // still returns null, but SearchCall's user LIKE pattern no longer matches the
                // row.
                _users = JsonConvert.SerializeObject(value);
            }
        }

        [JsonIgnore]
        public string _CallDateTime { get; set; }

        /// <summary>
        /// Stored as JSON text in _CallDateTime, like the other date pairs below. A null backing
        /// value reads as null, and assigning null stores the text "null", which also reads back as
        /// null.
        /// </summary>
        [Ignore]
        public DateTime? CallDateTime
        {
            get
            {
                if (_CallDateTime == null)
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<DateTime?>(_CallDateTime);
            }
            set
            {
                _CallDateTime = JsonConvert.SerializeObject(value);
            }
        }

        public string Duration { get; set; }

        public int Companies { get; set; }

        public string Direction { get; set; }

        public string Subject { get; set; }

        public string EventType { get; set; }

        public string Notes { get; set; }

        public string Results { get; set; }

        [JsonIgnore]
        public string _DueDateTime { get; set; }

        [Ignore]
        public DateTime? DueDateTime
        {
            get
            {
                if (_DueDateTime == null)
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<DateTime?>(_DueDateTime);
            }
            set
            {
                _DueDateTime = JsonConvert.SerializeObject(value);
            }
        }

        public int AddToActivityListValue { get; set; }

        public int AddToActivityListUnitType { get; set; }

        public int PopUpReminderValue { get; set; }

        public int PopUpReminderUnitType { get; set; }

        public double BudgetHours { get; set; }

        public double ActualHours { get; set; }

        public int Priority { get; set; }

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

                return JsonConvert.DeserializeObject<DateTime?>(_CompletedDate);
            }
            set
            {
                _CompletedDate = JsonConvert.SerializeObject(value);
            }
        }

        [JsonIgnore]
        public string _PhoneNumber { get; set; }

        [Ignore]
        public Contact.PhoneNumber PhoneNumber { get; set; }

        public bool IsPhoneMessage { get; set; }

        public bool CallBackRequired { get; set; }
        /// <summary>
        /// Builds one lower-cased text of the call's linked contact names, linked matter details,
        /// project descriptions and own text fields. Each piece is preceded by a space, so a
        /// non-empty result starts with one. For example, a contact Ann Lee and Subject Budget give
        /// " ann lee budget".
        /// </summary>
        public override string ToString()
        {
            string returnString = "";
            if (Contacts != null)
            {
                foreach (Contact contact in Contacts)
                {
                    if (contact != null)
                    {
                        if (contact.DisplayName != null)
                        {
                            returnString += " " + contact.DisplayName;
                        }
                        if (contact.FirstName != null)
                        {
                            returnString += " " + contact.FirstName;
                        }
                        if (contact.LastName != null)
                        {
                            returnString += " " + contact.LastName;
                        }
                    }
                }
            }
            if (Matters != null)
            {
                foreach (Matter matter in Matters)
                {
                    try
                    {
                        Matter linkedMatter = null;
                        // Matter entries may hold only ids, so the stored matter is looked up, by
                        // external id when there is one and otherwise by local id. A failed lookup
                        // skips that matter and does not abort the string.
                        if (matter.ExternalIdentifier != null)
                        {
                            linkedMatter = Matter.GetMatterWithExternalIdentifier(matter.ExternalIdentifier);
                        }
                        else if (matter.Identifier != null)
                        {
                            linkedMatter = Matter.GetMatterWithIdentifier(matter.Identifier);
                        }
                        if (linkedMatter != null)
                        {
                            if (linkedMatter.MatterName != null && !linkedMatter.MatterName.Equals(""))
                            {
                                returnString += " " + linkedMatter.MatterName;
                            }
                            if (linkedMatter.MatterNumber != null && !linkedMatter.MatterNumber.Equals(""))
                            {
                                returnString += " " + linkedMatter.MatterNumber;
                            }
                            if (linkedMatter.FileNumber != null && !linkedMatter.FileNumber.Equals(""))
                            {
                                returnString += " " + linkedMatter.FileNumber;
                            }
                        }
                    }
                    catch (Exception e)
                    {

                    }

                }
            }
            if (Projects != null)
            {
                foreach (Project project in Projects)
                {
                    try
                    {
                        Project linkedproj = null;
                        if (project.ExternalIdentifier != null)
                        {
                            linkedproj = Project.GetProjectWithExternalIdentifier(project.ExternalIdentifier);
                        }
                        else if (project.Identifier != null)
                        {
                            linkedproj = Project.GetProjectWithIdentifier(project.Identifier);
                        }
                        if (linkedproj != null)
                        {
                            returnString += " " + linkedproj.Description;
                        }
                    }
                    catch (Exception e)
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
            if (Notes != null)
            {
                returnString += " " + Notes;
            }
            // Lower-casing the whole result lets callers compare it against lower-cased search
            // text without caring about case.
            return returnString.ToLower();
        }
        
    }
}
