/*
 * Stores matter records in a local SQLite table through SQLite.Net and provides static methods to
 * read, write, search and gather sync data for them. Every database call takes the shared
 * Database.GetInstance().DatabaseLock. Some methods call the single-record lookups while already
 * holding that lock, which works because a C# lock is reentrant on the same thread. Dates and the
 * user list are kept as JSON strings in real columns and exposed through [Ignore] properties that
 * deserialize on each read. The paged list, the relation lookup and the search drop matters that
 * EntityMobileDelta marks as deleted, while the Added, Updated and Deleted deltas and
 * TangoRelation records are turned into the sets a sync sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using SQLite.Net;
using SQLite.Net.Attributes;
using VelneNia.Utilities;
using VelneNia.IonicRelated;
using Newtonsoft.Json;

namespace VelneNia.DataAccessLayer
{ 
    /// <summary>
    /// Maps the class to the table named Matter, which is also the name written into the raw SQL
    /// strings in GetMattersAsync and SearchMatter, so the two must stay in step.
    /// </summary>
    [Table("Matter")]
    public class Matter : BaseEntity
    {
        public Matter()
        {
        }

        public string MatterName { get; set; }

        public string MatterNumber { get; set; }

        public string FileNumber { get; set; }

        public string CaseCode { get; set; }

        public string CourtCaseNumber { get; set; }

        public string Court { get; set; }

        public bool IsBillable { get; set; }

		public bool CollectActivity { get; set; }

        public bool CollectActivityCode { get; set; }

		public bool RequireActivity { get; set; }

		public string ActivityGroupId { get; set; }

		public bool CollectTask { get; set; }

		public bool CollectTaskCode { get; set; }

		public bool RequireTask { get; set; }

		public string TaskGroupId { get; set; }

		public string MatterId { get; set; }

        public string FileType { get; set; }

        /// <summary>
        /// Holds the JSON text of Opened and is the column actually stored; [JsonIgnore] keeps it
        /// out of JSON output, where only Opened appears.
        /// </summary>
        [JsonIgnore]
        public string _opened { get; set; }
        [Ignore]
        public DateTime? Opened {
            // A null column reads as DateTime.MinValue, but the setter stores the JSON text null
            // for a null value, and that deserializes back to null. So a never-set date reads as
            // MinValue while an explicitly cleared one reads as null.
            get { return _opened == null
                    ? (DateTime?)DateTime.MinValue
                    : JsonConvert.DeserializeObject<DateTime?>(_opened); }
            set { _opened = JsonConvert.SerializeObject(value); }
        }

        /// <summary>
        /// Same storage scheme as _opened: an unset column makes Closed read as DateTime.MinValue,
        /// and a Closed set to null reads back as null.
        /// </summary>
        [JsonIgnore]
        public string _closed { get; set; }
        [Ignore]
        public DateTime? Closed {
            get { return _closed == null
                    ? (DateTime?)DateTime.MinValue
                    : JsonConvert.DeserializeObject<DateTime?>(_closed); }
            set { _closed = JsonConvert.SerializeObject(value); }
        }

        public string Status { get; set; }

        public bool HasBillableClient { get; set; }

        public string tag { get; set; }

		public string hash { get; set; }

        /// <summary>
        /// Holds the JSON list of employees. Users deserializes a fresh list on every get, so
        /// changes made to the returned list or its items are kept only if the list is assigned
        /// back through the setter, as GetMatterDetails does.
        /// </summary>
        [JsonIgnore]
        public string _users { get; set; }
        [Ignore]
        public List<Employee> Users
        {
            get { return _users == null
                    ? null
                    : JsonConvert.DeserializeObject<List<Employee>>(_users); }
            set { _users = JsonConvert.SerializeObject(value); }
        }

        /// <summary>
        /// CreateTable builds columns from the public properties and skips the [Ignore] ones, so
        /// the dates and users live only in the underscore JSON columns.
        /// </summary>
        public static void CreateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.CreateTable<Matter>();
        }

        /// <summary>
        /// Drops the table with all its rows; CreateDatabaseStructure has to run again before any
        /// other query here can succeed.
        /// </summary>
        public static void ClearDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.DropTable<Matter>();
        }

        public static void MigrateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.MigrateTable<Matter>();
        }

        /// <summary>
        /// Returns every row, including matters that have a Deleted delta, unlike the paged read
        /// and the search.
        /// </summary>
        public static List<Matter> GetMatters()
        {
            List<Matter> Matters = new List<Matter>();
            lock (Database.GetInstance().DatabaseLock)
            {
                Matters = (from s in Database.GetInstance().DatabaseConnection.Table<Matter>()
                    select s).ToList();
            }
            return Matters;
        }

        /// <summary>
        /// Runs synchronously and returns one page ordered by lower-cased DisplayName. In SQLite,
        /// LIMIT a,b means skip a rows and take b, so SkipCount 20 and LimitCount 10 return rows 21
        /// to 30.
        /// </summary>
        public static List<Matter> GetMattersAsync(int SkipCount, int LimitCount)
        {
            List<Matter> Matters = new List<Matter>();
            lock (Database.GetInstance().DatabaseLock)
            {
                // Deleted matters are filtered out after the page is cut, so a page can hold fewer
                // than LimitCount rows even when more rows follow.
                Matters = (from s in Database.GetInstance().DatabaseConnection.Query<Matter>
                ("SELECT * FROM Matter order by lower(DisplayName) LIMIT " + SkipCount + "," + LimitCount)
                    where !(EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Matter, EntityMobileDelta.DeltaTypes.Deleted)
                        .Exists(entityItem =>
                            entityItem.Identifier == s.Identifier))
                    select s).ToList();
            }
            return Matters;
        }

        /// <summary>
        /// Resolves each relation to the local matter on whichever side has the Matter type.
        /// Relations that resolve to nothing, or to a matter with a Deleted delta, add nothing. A
        /// matter linked by several relations is added once per relation.
        /// </summary>
        public static List<Matter> GetMattersWithRelations(List<TangoRelation> relations)
        {
            List<Matter> Matters = new List<Matter>();
            lock (Database.GetInstance().DatabaseLock)
            {
                foreach (TangoRelation relation in relations)
                {
                    Matter Matter = null;
                    // The right side is checked first, so when both sides are matters only the
                    // right one is looked up. On each side, the external identifier wins over the
                    // local identifier when both are set.
                    if (relation.RightEntityType == EntityTypes.Matter)
                    {
                        if (relation.RightEntityExternalIdentifier != null)
                        {
                            Matter = GetMatterWithExternalIdentifier(relation.RightEntityExternalIdentifier);
                        }
                        else if (relation.RightEntityIdentifier != null)
                        {
                            Matter = GetMatterWithIdentifier(relation.RightEntityIdentifier);
                        }
                    }
                    else if (relation.LeftEntityType == EntityTypes.Matter)
                    {
                        if (relation.LeftEntityExternalIdentifier != null)
                        {
                            Matter = GetMatterWithExternalIdentifier(relation.LeftEntityExternalIdentifier);
                        }
                        else if (relation.LeftEntityIdentifier != null)
                        {
                            Matter = GetMatterWithIdentifier(relation.LeftEntityIdentifier);
                        }
                    }
                    if (Matter != null)
                    {
                        if (!EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Matter,
                            EntityMobileDelta.DeltaTypes.Deleted).Exists(item =>
                                item.Identifier == Matter.Identifier))
                        {
                            Matters.Add(Matter);
                        }
                    }
                }
            }
            return Matters;
        }

        /// <summary>
        /// Selects rows whose ExternalIdentifier is still null.
        /// </summary>
        public static List<Matter> GetMattersNotUploaded()
        {
            List<Matter> Matters = new List<Matter>();
            lock (Database.GetInstance().DatabaseLock)
            {
                Matters = (from s in Database.GetInstance().DatabaseConnection.Table<Matter>()
                    where s.ExternalIdentifier == null
                    select s).ToList();
            }
            return Matters;
        }

        /// <summary>
        /// A null argument throws before the lock is taken, so nothing touches the database.
        /// </summary>
        public static void InsertMatter(Matter Matter)
        {
            if (Matter == null)
            {
                throw new ArgumentNullException("Matter");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Insert(Matter);
            }
        }

        public static void InsertMatter(List<Matter> Matters)
        {
            if (Matters == null)
            {
                throw new ArgumentNullException("Matters");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                // runInTransaction: true wraps the inserts in one transaction, so if one row fails
                // none of the list is kept.
                Database.GetInstance().DatabaseConnection.InsertAll(Matters, runInTransaction: true);
            }
        }

        public static void UpdateMatter(Matter Matter)
        {
            if (Matter == null)
            {
                throw new ArgumentNullException("Matter");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Update(Matter);
            }
        }

        public static void UpdateMatter(Matter Matter, bool updateLastUpdatedUTC)
        {
            if (Matter == null)
            {
                throw new ArgumentNullException("Matter");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Update(Matter);
            }
        }

        /// <summary>
        /// Looks up the stored row first by Identifier, then by ExternalIdentifier, and inserts
        /// only if neither finds it. The lookups and the write each take the lock separately rather
        /// than as one locked step.
        /// </summary>
        public static void UpsertMatter(Matter Matter)
        {
            if (Matter == null)
            {
                throw new ArgumentNullException("Matter");
            }
            Matter storedMatter = Matter.Identifier != null ? GetMatterWithIdentifier(Matter.Identifier) : null;
            if (storedMatter == null && Matter.ExternalIdentifier != null)
            {
                storedMatter = GetMatterWithExternalIdentifier(Matter.ExternalIdentifier);
            }
            if (storedMatter == null)
            {
                InsertMatter(Matter);
            }
            else
            {
                // Copies the stored row's Identifier onto the incoming object, so a match found
                // only by ExternalIdentifier is written over the existing row.
                Matter.Identifier = storedMatter.Identifier;
                UpdateMatter(Matter);
            }
        }

        public static void DeleteMatter(Matter Matter)
        {
            if (Matter == null)
            {
                throw new ArgumentNullException("Matter");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Delete(Matter);
            }
        }

        /// <summary>
        /// Deletes only the first row with this identifier; when there is no match nothing happens
        /// and no error is raised.
        /// </summary>
        public static void DeleteMatterWithIdentifier(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                var item = Database.GetInstance().DatabaseConnection.Table<Matter>().Where(
                    storedMatter => storedMatter.Identifier.Equals(identifier));
                if (item.FirstOrDefault() != null)
                {
                    Matter loMatter = item.First();
                    Database.GetInstance().DatabaseConnection.Delete(loMatter);
                }
            }
        }

        /// <summary>
        /// Same as DeleteMatterWithIdentifier, but matched on ExternalIdentifier: only the first
        /// match is deleted, and a miss is ignored.
        /// </summary>
        public static void DeleteMatterWithExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null)
            {
                throw new ArgumentNullException("externalIdentifier");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                var item = Database.GetInstance().DatabaseConnection.Table<Matter>().Where(
                    storedMatter => storedMatter.ExternalIdentifier.Equals(externalIdentifier));
                if (item.FirstOrDefault() != null)
                {
                    Matter loMatter = item.First();
                    Database.GetInstance().DatabaseConnection.Delete(loMatter);
                }
            }
        }

        /// <summary>
        /// Builds a matter for display. It prefers the external identifier and treats null and
        /// empty strings alike as absent, returning null if neither is given or nothing is found.
        /// The returned object holds descriptions in place of the stored code ids. It is therefore
        /// shaped for display rather than for writing back with UpdateMatter.
        /// </summary>
        public static Matter GetMatterDetails(string identifier, string externalIdentifier)
        {
            Matter Matter = null;
            if (externalIdentifier != null && externalIdentifier.Length > 0)
            {
                Matter = GetMatterWithExternalIdentifier(externalIdentifier);
            }
            else if (identifier != null && identifier.Length > 0)
            {
                Matter = GetMatterWithIdentifier(identifier);
            }
            if (Matter == null)
            {
                return null;
            }
            if (Matter.Users != null)
            {
                Employee employee;
                // Each user is swapped for the locally stored Employee with the same
                // ExternalIdentifier; users with no local match keep their embedded copy.
                // Assigning the result back is needed because Users deserializes anew on each get.
                Matter.Users = Matter.Users.Select(item =>
                {
                    item = (employee = Employee.GetEmployeeWithExternalIdentifier(item.ExternalIdentifier)) != null
                        ? employee
                        : item;
                    return item;
                }).ToList();
            }
            if (Matter.CaseCode != null)
            {
                // CaseCode, FileType and Court hold ids, and each is replaced with the description
                // that ExternalTypes gives for that id within its own type group.
                Matter.CaseCode =
                    ExternalTypes.GetExternalTypeDescriptionWithIdAndType(Matter.CaseCode,
                        ExternalEntityTypes.CodeTypeCaseCode);
            }
            if (Matter.FileType != null)
            {
                Matter.FileType =
                    ExternalTypes.GetExternalTypeDescriptionWithIdAndType(Matter.FileType,
                        ExternalEntityTypes.FileTypes);
            }
            if (Matter.Court != null)
            {
                Matter.Court =
                    ExternalTypes.GetExternalTypeDescriptionWithIdAndType(Matter.Court,
                        ExternalEntityTypes.LawCourt);
            }
            return Matter;
        }

        /// <summary>
        /// Returns null rather than throwing when no row matches; only a null argument throws.
        /// </summary>
        public static Matter GetMatterWithExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null)
            {
                throw new ArgumentNullException("externalIdentifier");
            }
            Matter Matter = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                var item = Database.GetInstance().DatabaseConnection.Table<Matter>().Where(
                    storedMatter => storedMatter.ExternalIdentifier.Equals(externalIdentifier));
                if (item.FirstOrDefault() != null)
                {
                    Matter = item.First();
                }
            }
            return Matter;
        }

        public static Matter GetMatterWithIdentifier(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }
            Matter Matter = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                var item = Database.GetInstance().DatabaseConnection.Table<Matter>().Where(
                    storedMatter => storedMatter.Identifier.Equals(identifier));
                if (item.FirstOrDefault() != null)
                {
                    Matter = item.First();
                }
            }
            return Matter;
        }

        /// <summary>
        /// Finds the local copy of a matter received from elsewhere. It tries Identifier first,
        /// then ExternalIdentifier, and returns null if neither matches. It throws
        /// ArgumentNullException only when both identifiers are null.
        /// </summary>
        public static Matter GetFullMatter(Matter serverMatter)
        {
            if (serverMatter.Identifier == null && serverMatter.ExternalIdentifier == null)
            {
                throw new ArgumentNullException("identifier");
            }
            Matter Matter = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                if (serverMatter.Identifier != null)
                {
                    var item = Database.GetInstance().DatabaseConnection.Table<Matter>().Where(
                        storedMatter => serverMatter.Identifier.Equals(storedMatter.Identifier));
                    if (item.FirstOrDefault() != null)
                    {
                        Matter = item.First();
                    }
                }
                // The external lookup runs only after the identifier lookup fails, so a match by
                // Identifier takes precedence even if the external identifiers differ.
                if (Matter == null && serverMatter.ExternalIdentifier != null)
                {
                    var item = Database.GetInstance().DatabaseConnection.Table<Matter>().Where(
                        storedMatter => serverMatter.ExternalIdentifier.Equals(storedMatter.ExternalIdentifier));
                    if (item.FirstOrDefault() != null)
                    {
                        Matter = item.First();
                    }
                }
            }
            return Matter;
        }

        /// <summary>
        /// Counts every row, including matters that have a Deleted delta.
        /// </summary>
        public static int GetMattersCount()
        {
            int count = 0;
            lock (Database.GetInstance().DatabaseLock)
            {
                count = (from s in Database.GetInstance().DatabaseConnection.Table<Matter>() select s).Count();
            }
            return count;
        }

        public static int GetPrimaryMattersCount()
        {
            int count = 0;
            lock (Database.GetInstance().DatabaseLock)
            {
                count = (from s in Database.GetInstance().DatabaseConnection.Table<Matter>() select s).Count();
            }
            return count;
        }

		/// <summary>
		/// Returns nothing directly. The query runs inside a lambda handed to ThreadUtils with a
		/// delay argument of 0, and results arrive through IonicCallback.SearchMatter. A null text
		/// throws at once, before any work is queued.
		/// </summary>
		public static void SearchMatter(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}
            ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(() =>
            {
                StringBuilder queryString = new StringBuilder();
                List<Matter> Matters = new List<Matter>();
                lock (Database.GetInstance().DatabaseLock)
                {
                    try
                    {
                        queryString.Append("SELECT * FROM Matter ");
                        queryString.Append("WHERE ");
                        // IFNULL is needed because in SQLite concatenating a NULL makes the whole
                        // string NULL, which would hide a row whose other fields match. The fields
                        // are joined with no separator, so a match can span the end of one field
                        // and the start of the next. The same six fields are joined by ToString.
                        queryString.Append(
                            "(IFNULL(DisplayName,'') || IFNULL(Description,'') || IFNULL(MatterName,'') || IFNULL(MatterNumber,'') || IFNULL(FileNumber,'') || IFNULL(CourtCaseNumber,'')) like ? ");
                        queryString.Append("ORDER BY LOWER(DisplayName)");
                        // The text is trimmed and lower-cased, and each space becomes a wildcard.
                        // So "  Smith Jones " becomes "%smith%jones%", which matches when "smith"
                        // appears anywhere before "jones". SQLite LIKE ignores ASCII case by
                        // default.
                        var items = Database.GetInstance().DatabaseConnection.Query<Matter>(queryString.ToString(),
                            "%" + text.Trim().ToLower().Replace(" ", "%") + "%");
                        Matters = items != null ? items.ToList() : new List<Matter>();
                        var deletedList = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Matter,
                            EntityMobileDelta.DeltaTypes.Deleted);
                        // Matters with a Deleted delta are removed from the results in memory, one
                        // RemoveAll pass per delta.
                        if (deletedList != null && deletedList.Count() > 0)
                        {
                            foreach (var deletedMatterMobileDelta in deletedList)
                            {
                                Matters.RemoveAll(item =>
                                    item.Identifier == deletedMatterMobileDelta.Identifier);
                            }
                        }

                        IonicCallback.SearchMatter(Matters, Matters != null);
                    }
                    catch (Exception)
                    {
                        // On any error the spinner is hidden and SearchMatter is not called, so
                        // the previous results stay on screen.
                        IonicCallback.HideSpinner();
                    }

                }
            }, 0);
		}

        /// <summary>
        /// If the text contains at least one digit, every non-digit is stripped, so "+1 (555)
        /// 010-2030" becomes "15550102030". Text with no digits is only lower-cased. A null text
        /// throws from Regex.IsMatch.
        /// </summary>
        public static string FormatTelNumber(string text)
        {
            if (Regex.IsMatch(text, @"\d"))
            {
                Regex regex = new Regex("[^\\d]");
                text = regex.Replace(text, "").Trim();
            }

            return text.ToLower();
        }

        private static string filterString;

        public static void ApplyFilter(string filter)
        {
            filterString = filter;
        }

        /// <summary>
        /// Returns the local matters that have an Added delta. Deltas whose matter is no longer
        /// stored are skipped.
        /// </summary>
        public static List<Matter> GetMattersWithAdded()
        {
            List<Matter> Matters = new List<Matter>();
            lock (Database.GetInstance().DatabaseLock)
            {
                foreach (
                    var entityMobileDelta in
                        EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Matter,
                            EntityMobileDelta.DeltaTypes.Added))
                {
                    var Matter = GetMatterWithIdentifier(entityMobileDelta.Identifier);
                    if (Matter != null)
                    {
                        Matters.Add(Matter);
                    }
                }
            }
            return Matters;
        }

        /// <summary>
        /// Same as GetMattersWithAdded but for Updated deltas, so a delta with no stored matter is
        /// dropped.
        /// </summary>
        public static List<Matter> GetMattersWithUpdated()
        {
            List<Matter> Matters = new List<Matter>();
            lock (Database.GetInstance().DatabaseLock)
            {
                foreach (
                    var entityMobileDelta in
                        EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Matter,
                            EntityMobileDelta.DeltaTypes.Updated))
                {
                    var Matter = GetMatterWithIdentifier(entityMobileDelta.Identifier);
                    if (Matter != null)
                    {
                        Matters.Add(Matter);
                    }
                }
            }
            return Matters;
        }

        /// <summary>
        /// Returns the external identifiers, not the local ones, of stored matters that have a
        /// Deleted delta. A deleted matter that never got an external identifier contributes a null
        /// entry. A delta whose row is already gone contributes nothing.
        /// </summary>
        public static List<string> GetMatterIdsWithDeleted()
        {
            List<string> MatterIds = new List<string>();
            lock (Database.GetInstance().DatabaseLock)
            {
                foreach (
                    var entityMobileDelta in
                        EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Matter,
                            EntityMobileDelta.DeltaTypes.Deleted))
                {
                    var Matter = GetMatterWithIdentifier(entityMobileDelta.Identifier);
                    if (Matter != null)
                    {
                        MatterIds.Add(Matter.ExternalIdentifier);
                    }
                }
            }
            return MatterIds;
        }

        /// <summary>
        /// Gathers relations with a matter on the left in Added, Updated, then Deleted order, and
        /// that order survives the filter below.
        /// </summary>
        public static List<TangoRelation> GetMatterRelationsForSync()
        {
            List<TangoRelation> relations = new List<TangoRelation>();
            lock (Database.GetInstance().DatabaseLock)
            {
                relations.AddRange(TangoRelation.GetRelationsForSyncWithLeftEntityType(EntityTypes.Matter,
                        TangoRelation.StatusTypes.Added));
                relations.AddRange(TangoRelation.GetRelationsForSyncWithLeftEntityType(EntityTypes.Matter,
                    TangoRelation.StatusTypes.Updated));
                relations.AddRange(TangoRelation.GetRelationsForSyncWithLeftEntityType(EntityTypes.Matter,
                    TangoRelation.StatusTypes.Deleted));
                if(relations.Count > 0)
                {
                    // Keeps only matter-to-contact relations in which both sides have a non-empty
                    // external identifier, so relations whose ends are not yet known outside the
                    // device are left for a later sync.
                    relations = relations.Where(item => item.LeftEntityExternalIdentifier != null && item.LeftEntityExternalIdentifier != "" && item.RightEntityExternalIdentifier != null && item.RightEntityExternalIdentifier != ""
                    && item.RightEntityType == EntityTypes.Contact).ToList();
                }
            }
            return relations;
        }

        /// <summary>
        /// Deletes every row whose Identifier is not null; a row with a null Identifier would
        /// survive.
        /// </summary>
        public static void DeleteAll()
        {
            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Table<Matter>().Delete(item => item.Identifier != null);
            }
        }

        /// <summary>
        /// Joins the same six fields the search matches, skipping nulls and putting a space before
        /// each, then lower-cases the result. DisplayName "Smith v Jones" with MatterNumber "M-12"
        /// gives " smith v jones m-12". With all six null it gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string text = "";
            if (DisplayName != null)
            {
                text = text + " " + DisplayName;
            }
            if (Description != null)
            {
                text = text + " " + Description;
            }
            if (MatterName != null)
            {
                text = text + " " + MatterName;
            }
            if (MatterNumber != null)
            {
                text = text + " " + MatterNumber;
            }
            if (FileNumber != null)
            {
                text = text + " " + FileNumber;
            }
            if (CourtCaseNumber != null)
            {
                text = text + " " + CourtCaseNumber;
            }
            return text.ToLower();
        }
    }
}
