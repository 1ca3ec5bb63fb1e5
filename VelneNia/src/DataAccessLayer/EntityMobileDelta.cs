using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using VelneNia.Utilities;

/* 
 * Entity Model Definition
 *
 * Entity Scale Down for Mobile App
 *
 * To reduce size, store only a unique Identifier of the entity and delta type, which are as follows,
 *
 * Action - Add, Update, Delete
 *
 */

namespace VelneNia.DataAccessLayer
{

	/// <summary>
	/// One row per entity Identifier, since Identifier is the primary key. A later change to the
	/// same entity overwrites or removes the earlier row instead of adding a second one.
	/// </summary>
	public class EntityMobileDelta
	{
		/* 
		 * Used to create the application structure (like tables, indices, etc.,) 
		 * when the application is installed for the first time.
		 */
		public static void CreateDatabaseStructure()
		{

			Database.GetInstance().DatabaseConnection.CreateTable<EntityMobileDelta>();

		}

		/* 
		 * Used to delete the application structure (like tables, indices, etc.,) 
		 * when the application is uninstalled.
		 */
		public static void ClearDatabaseStructure()
		{
			Database.GetInstance().DatabaseConnection.DropTable<EntityMobileDelta>();
		}

		/* 
		 * Used to migrate table structure
		 * when the next version of the application is installed.
		 */
		public static void MigrateDatabaseStructure()
		{
			Database.GetInstance().DatabaseConnection.MigrateTable<EntityMobileDelta>();
		}


		/* 
		 * EntityMobileDelta Methods
		 * 
		 * Static method implements the following
		 *
		 * ProcessEntityMobileDelta() - Idenifies what operation(the database operation) should be performed on the EntityMobileDelta Object.
		 * 
		 */
		public static void ProcessEntityMobileDelta(EntityTypes entityType, string identifier, EntityMobileDelta.DeltaTypes deltaType)
		{

			// Null is rejected here because Identifier becomes the primary key of the delta row.
			if (identifier == null) 
			{
				throw new ArgumentNullException ("identifier");
			}

			EntityMobileDelta entityDelta = new EntityMobileDelta ();

			entityDelta.EntityType  = entityType;
			entityDelta.Identifier = identifier;
			entityDelta.DeltaType = deltaType;

			ProcessEntityMobileDelta (entityDelta);
		}

		public static void ProcessEntityMobileDelta(EntityMobileDelta entityDelta)
		{

			if (entityDelta == null) 
			{
				throw new ArgumentNullException ("EntityMobileDelta");
			}

			// The lookup matches on Identifier only, not EntityType. Two entity types sharing an
			// Identifier would share one delta row.
			EntityMobileDelta storedentityDelta = EntityMobileDelta.GetEntityMobileDeltaWithIdentifier (entityDelta.Identifier);

			if(storedentityDelta == null)
			{
				EntityMobileDelta.InsertEntityMobileDelta (entityDelta);
			}
			else if (storedentityDelta.DeltaType == EntityMobileDelta.DeltaTypes.Added && entityDelta.DeltaType == EntityMobileDelta.DeltaTypes.Deleted)
			{
				// The entity was created locally and never synced, so the web service has nothing
				// to delete. Both the pending Added row and the local entity and its relations are
				// dropped, and nothing remains to sync.
				EntityMobileDelta.DeleteEntityMobileDelta (entityDelta);

				// This runs after the delta row is removed. If this call throws, the delta is
				// already gone and the entity stays behind with nothing logged for it.
				IdentityDeletion.DeleteEntityAndRelationWithIdentifier (entityDelta.EntityType, entityDelta.Identifier);
			
			}
			else if (storedentityDelta.DeltaType == EntityMobileDelta.DeltaTypes.Added && entityDelta.DeltaType == EntityMobileDelta.DeltaTypes.Updated)
			{
			
			}
			else
			{
				// Any other pair overwrites the stored delta with the new type. For example,
				// Updated followed by Deleted becomes Deleted, and Deleted followed by Added
				// becomes Added.
				EntityMobileDelta.UpdateEntityMobileDelta (entityDelta);
			}

		}


		/* 
		 * EntityMobileDelta Methods
		 * 
		 * Static method implements the following
		 *
		 * InsertEntityMobileDelta() - Inserts the entityMobileDelta Object
		 * 
		 */
		public static void InsertEntityMobileDelta(EntityMobileDelta entityDelta)
		{

			if (entityDelta == null) 
			{
				throw new ArgumentNullException ("EntityMobileDelta");
			}

			lock (Database.GetInstance().DatabaseLock) 
			{
				Database.GetInstance().DatabaseConnection.Insert (entityDelta);
			}
		}


		/* 
		 * EntityMobileDelta Methods
		 * 
		 * Static method implements the following
		 *
		 * UpdateEntityMobileDelta() - Updates the entityMobileDelta Object
		 * 
		 */
		public static void UpdateEntityMobileDelta(EntityMobileDelta entityDelta)
		{

			if (entityDelta == null) 
			{
				throw new ArgumentNullException ("EntityMobileDelta");
			}


			lock (Database.GetInstance().DatabaseLock) 
			{
				Database.GetInstance().DatabaseConnection.Update (entityDelta);
			}
		}


		/* 
		 * EntityMobileDelta Methods
		 * 
		 * Static method implements the following
		 *
		 * DeleteEntityMobileDelta() - Deletes a single database entry containing a matching EntityMobileDelta Object
		 * 
		 */
		public static void DeleteEntityMobileDelta(EntityMobileDelta entityDelta)
		{

			if (entityDelta == null) 
			{
				throw new ArgumentNullException ("EntityMobileDelta");
			}


			lock (Database.GetInstance().DatabaseLock) 
			{
				Database.GetInstance().DatabaseConnection.Delete (entityDelta);
			}

		}


		/* 
		 * EntityMobileDelta Methods
		 * 
		 * Static method implements the following
		 *
		 * DeleteEntityMobileDelta() - Deletes all the database entry containing a matching EntityMobileDelta Object(collection)
		 * 
		 */
		public static void DeleteEntityMobileDelta(List<EntityMobileDelta> entityDeltas)
		{
			if (entityDeltas == null) 
			{
				throw new ArgumentNullException ("EntityMobileDeltas");
			}


			lock (Database.GetInstance().DatabaseLock) 
			{
				// All rows are deleted under one lock hold, so no other locked access interleaves
				// partway through the list. An empty list does nothing.
				foreach (var i in entityDeltas) 
				{
					Database.GetInstance().DatabaseConnection.Delete (i);
				}
			}

		}


		/* 
		 * EntityMobileDelta Methods
		 * 
		 * Static method implements the following
		 *
		 * DeleteEntityMobileDeltaWithIdentifier() - Deletes a single database entry containing a matching EntityMobileDelta Object
		 * 
		 */
		public static void DeleteEntityMobileDeltaWithIdentifier(string identifier)
		{
			if (identifier == null) 
			{
				throw new ArgumentNullException ("identifier");
			}

			EntityMobileDelta entityDelta = null;

			lock (Database.GetInstance().DatabaseLock) 
			{
				var entityDeltas = (from storedEntityDelta in Database.GetInstance().DatabaseConnection.Table<EntityMobileDelta>() where storedEntityDelta.Identifier.Equals(identifier) select storedEntityDelta);

				// Only the first matching row is deleted. Since Identifier is the primary key,
				// there is at most one.
				if (entityDeltas.FirstOrDefault () != null) 
				{
					entityDelta = entityDeltas.First ();
					Database.GetInstance().DatabaseConnection.Delete (entityDelta);
				}
			}


		}


		/* 
		 * EntityMobileDelta Methods
		 * 
		 * Static method implements the following
		 *
		 * DeleteEntityMobileDeltaWithIdentifier() - Deletes a single database entry containing a matching EntityMobileDelta Object
		 * 
		 */
		public static void DeleteEntityMobileDeltaWithIdentifier(EntityTypes entityType, string identifier)
		{
			if (identifier == null) 
			{
				throw new ArgumentNullException ("identifier");
			}

			EntityMobileDelta entityDelta = null;

			lock (Database.GetInstance().DatabaseLock) 
			{
				// Unlike the overload without a type, this one deletes the row only when the
				// stored EntityType also matches.
				var entityDeltas = (from storedEntityDelta in Database.GetInstance().DatabaseConnection.Table<EntityMobileDelta>() where (storedEntityDelta.EntityType == entityType && storedEntityDelta.Identifier.Equals(identifier)) select storedEntityDelta);

				if (entityDeltas.FirstOrDefault () != null) 
				{
					entityDelta = entityDeltas.First ();
					Database.GetInstance().DatabaseConnection.Delete (entityDelta);
				}
			}

		}

		/* 
		 * EntityMobileDelta Methods
		 * 
		 * Static method implements the following
		 *
		 * GetEntityMobileDelta() - Retrieves all the EntityMobileDelta Objects matching EntityType.
		 * 
		 */
		public static List<EntityMobileDelta> GetEntityMobileDelta(EntityTypes entityType)
		{

			List<EntityMobileDelta> entityDeltaList = new List<EntityMobileDelta> ();

			lock (Database.GetInstance().DatabaseLock) 
			{
				// The query runs inside the lock and ToList materialises it, so the caller gets a
				// snapshot, not a live query.
				entityDeltaList = (from storedEntityDelta in Database.GetInstance().DatabaseConnection.Table<EntityMobileDelta>() where storedEntityDelta.EntityType == entityType select storedEntityDelta).ToList();
			}

			return (entityDeltaList);

		}

		/* 
		 * EntityMobileDelta Methods
		 * 
		 * Static method implements the following
		 *
		 * GetEntityMobileDelta() - Retrieves all the EntityMobileDelta Objects matching EntityType and Delta Type.
		 * 
		 */
		public static List<EntityMobileDelta> GetEntityMobileDelta (EntityTypes entityType, EntityMobileDelta.DeltaTypes deltaType)
		{

			List<EntityMobileDelta> entityDeltaList = new List<EntityMobileDelta> ();

			lock (Database.GetInstance().DatabaseLock) 
			{
				entityDeltaList = (from storedEntityDelta in Database.GetInstance().DatabaseConnection.Table<EntityMobileDelta>() where (storedEntityDelta.EntityType == entityType && storedEntityDelta.DeltaType == deltaType) select storedEntityDelta).ToList();
			}

			return (entityDeltaList);

		}



		/* 
		 * EntityMobileDelta Methods
		 * 
		 * Static method implements the following
		 *
		 * GetEntityMobileDeltaWithIdentifier() - Retrieves the EntityMobileDelta Objects matching Identifier
		 * 
		 */
		public static EntityMobileDelta GetEntityMobileDeltaWithIdentifier(string identifier)
		{

			if (identifier == null) 
			{
				throw new ArgumentNullException ("identifier");
			}

			EntityMobileDelta entityDelta = null;

			lock (Database.GetInstance().DatabaseLock) 
			{
				var entityDeltas = (from storedEntityDelta in Database.GetInstance().DatabaseConnection.Table<EntityMobileDelta>() where storedEntityDelta.Identifier.Equals(identifier) select storedEntityDelta);

				if (entityDeltas.FirstOrDefault () != null) 
				{
					entityDelta = entityDeltas.First ();
				}
			}

			return (entityDelta);

		}


		/* 
		 * EntityMobileDelta Properties
		 * 
		 */
		public EntityMobileDelta()
		{
			// Each new delta starts with a fresh GUID. Callers who log a change for an existing
			// entity must overwrite it with that entity's Identifier, or the row will never match
			// the entity.
			Identifier = System.Guid.NewGuid().ToString();
		}


		/// <summary>
		/// Update and Delete on the SQLite connection locate the row by this key, so it must be set
		/// before those calls.
		/// </summary>
		[PrimaryKey, Indexed]
		public string Identifier { get; set; } // matching identifier of entity in Fentenia Web

		[Indexed]
		public string ExternalIdentifier {get; set;}


		/// <summary>
		/// The numeric values may be what gets stored in the DeltaType column. Renumbering them
		/// could change the meaning of rows already saved on devices.
		/// </summary>
		public enum DeltaTypes
		{
			Added = 0,
			Updated = 1,
			Deleted = 2
		}

		public EntityTypes EntityType {get; set;}


		public DeltaTypes DeltaType {get; set;}

	}
}
