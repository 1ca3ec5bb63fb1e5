using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace VelneNia.DataAccessLayer
{
	/*
	 * WorkCode Class
	 * Model Property of a WorkCode
	 * All WorkCode specific CRUD Operations
	 */
	[Table("WorkCode")]
	public class WorkCode : BaseEntity
	{

		/* 
		 * Used to create the application structure (like tables, indices, etc.,) 
		 * when the application is installed for the first time.
		 */
		public static void CreateDatabaseStructure()
		{

			Database.GetInstance().DatabaseConnection.CreateTable<WorkCode>();
		}


		/* 
		 * Used to delete the application structure (like tables, indices, etc.,) 
		 * when the application is uninstalled.
		 */
		public static void ClearDatabaseStructure()
		{
			Database.GetInstance().DatabaseConnection.DropTable<WorkCode>();
		}

		/* 
		 * Used to migrate table structure
		 * when the next version of the application is installed.
		 */
		public static void MigrateDatabaseStructure()
		{
			Database.GetInstance().DatabaseConnection.MigrateTable<WorkCode>();
		}

		/* 
         * WorkCode Methods
	     * 
	     * Static method implements the following
         *
         * GetWorkCodes() - returns a List containing the stored WorkCodes
	     *
	     */	

		public static List<WorkCode> GetWorkCodes ()
		{

			List<WorkCode> workCodeList = new List<WorkCode> ();

			// The query runs inside the lock, and ToList materialises it there, so the returned
			// list is a snapshot detached from the connection.
			lock (Database.GetInstance().DatabaseLock) 
			{
				workCodeList = Database.GetInstance().DatabaseConnection.Table<WorkCode> ().ToList ();

			}

			return (workCodeList);

		}


		/* 
         * WorkCode Methods
	     * 
	     * Static method implements the following
         *
         * InsertWorkCode() - inserts a workCode
         * InsertWorkCode() - insert a list
	     * 
	     */

		// Used to store a workcode
		public static void InsertWorkCode (WorkCode workCode)
		{
			if (workCode == null) 
			{
				throw new ArgumentNullException ("workCode");
			}

			lock (Database.GetInstance().DatabaseLock) 
			{
				// An Identifier of null gets a new GUID, but an empty string is kept as it is. The
				// assignment writes back to the caller's object.
				if (workCode.Identifier == null) 
				{
					workCode.Identifier = System.Guid.NewGuid ().ToString ();
				}
					
				Database.GetInstance().DatabaseConnection.Insert (workCode);
			}

		}

		// Used to store a List of workCodes
		public static void InsertWorkCode (List<WorkCode> workCodes)
		{
			if (workCodes == null) 
			{
				throw new ArgumentNullException ("workCodes");
			}

			lock (Database.GetInstance().DatabaseLock) 
			{

				// InsertAll does not fill in a missing Identifier the way the single-item overload
				// does. Each item must already carry one.
				Database.GetInstance().DatabaseConnection.InsertAll (workCodes);
			}

		}


		/* 
         * WorkCode Methods
	     * 
	     * Static method implements the following
         *
         * UpdateWorkCode() - Updates the values 
	     * 
	     */

		public static void UpdateWorkCode(WorkCode workCode)
		{

			if (workCode == null) 
			{
				throw new ArgumentNullException ("workCode");
			}

			lock (Database.GetInstance().DatabaseLock) 
			{
				Database.GetInstance().DatabaseConnection.Update (workCode);
			}
		}


		// Used to Update or Insert (UPSERT) a WorkCode
		public static void UpsertWorkCode (WorkCode workcode)
		{

			if (workcode == null) 
			{
				throw new ArgumentNullException ("workcode");
			}

			// The match is on ExternalIdentifier, so a null ExternalIdentifier throws from the
			// lookup before any write happens.
			WorkCode storedWorkCode = GetWorkCodeWithExternalIdentifier (workcode.ExternalIdentifier);

			if (storedWorkCode == null) {
				InsertWorkCode (workcode);
			} else {
				// Copying the stored Identifier onto the incoming object makes Update hit the
				// existing row rather than a row keyed by the caller's own Identifier.
				workcode.Identifier = storedWorkCode.Identifier;
				// LastModified is stamped in UTC only on the update path. An inserted record keeps
				// whatever value the caller set.
				workcode.LastModified = System.DateTime.UtcNow;

				UpdateWorkCode (workcode);
			}
		}


		/* 
         * WorkCode Methods
	     * 
	     * Static method implements the following
         *
         * DeleteWorkCode() 
	     * 
	     */
		public static void DeleteWorkCode(WorkCode workCode)
		{

			if (workCode == null) 
			{
				throw new ArgumentNullException ("workCode");
			}

			lock (Database.GetInstance().DatabaseLock) 
			{
				Database.GetInstance().DatabaseConnection.Delete (workCode);
			}

		}


		/* 
	     * WorkCode Methods
	     * 
	     * Static method implements the following
         *
         * GetWorkCodeWithIdentifier() - returns a workCode Object stored in the match of Identifier
	     * 
	     */
		public static WorkCode GetWorkCodeWithIdentifier(string identifier)
		{

			if (identifier == null) 
			{
				throw new ArgumentNullException ("Identifier");
			}

			WorkCode workCode = null;

			lock (Database.GetInstance().DatabaseLock) 
			{

				var workCodes = (from storedworkCode in Database.GetInstance().DatabaseConnection.Table<WorkCode>() where storedworkCode.Identifier.Equals(identifier) select storedworkCode);

				// The query may run twice here, once for FirstOrDefault and once for First, and
				// both run inside the same lock.
				if (workCodes.FirstOrDefault () != null) {
					workCode = workCodes.First ();
				}

			}

			return (workCode);
		}


		/* 
	     * WorkCode Methods
	     * 
	     * Static method implements the following
         *
         * GetWorkCodeWithExternalIdentifier() - returns a Workcode Object stored in the match of externalIdentifier
	     * 
	     */
		public static WorkCode GetWorkCodeWithExternalIdentifier(string externalIdentifier)
		{

			if (externalIdentifier == null) 
			{
				throw new ArgumentNullException ("ExternalIdentifier");
			}

			WorkCode workCode = null;

			lock (Database.GetInstance().DatabaseLock) 
			{

				var workCodes = (from storedworkCode in Database.GetInstance().DatabaseConnection.Table<WorkCode>() where storedworkCode.ExternalIdentifier.Equals(externalIdentifier) select storedworkCode);

				if (workCodes.FirstOrDefault () != null) {
					workCode = workCodes.First ();
				}

			}

			return (workCode);
		}


		/*
	     * WorkCode Methods
	     * 
	     * Static method implements the following
         *
         * DeleteAll() - clears all the workCode data
	     * 
	     */
		public static void DeleteAll() 
		{
			lock (Database.GetInstance().DatabaseLock) 
			{
				// The predicate matches every row that has a non-null Identifier. This uses a
				// filtered delete on the table rather than a drop and recreate, so the table
				// structure is kept.
				Database.GetInstance().DatabaseConnection.Table<WorkCode>().Delete(item => item.Identifier != null);
			}
		}

		/* 
         * WorkCode Properties
		 */
		public WorkCode()
		{
			// Strings start empty and BillingRate starts at 0, so a new WorkCode never holds null
			// text fields.
			Description = string.Empty;
			LongDescription = string.Empty;
			Number = string.Empty;	
			BillingRate = 0;
		}

		public string LongDescription { get; set; }
		public string Number  { get; set; }
		public int BillingRate { get; set; }
	}
}
