/*
 * Stores relations between two entities as rows of the SQLite EntityRelation table, with static
 * helpers that create, query, insert, update, upsert and delete them. Each side's entity type is
 * kept twice: a JSON string column that is persisted and an enum property that is computed from
 * it. Every data access takes Database.GetInstance().DatabaseLock. Several queries consult
 * EntityMobileDelta lists: GetEntityRelations(entityType) selects relations by them, and the
 * identifier lookups drop relations whose right entity has a Deleted delta.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace VelneNia.DataAccessLayer
{
	[SQLite.Net.Attributes.Table("EntityRelation")]
	public class EntityRelation : BaseEntity
	{
		public String LeftEntityDisplayName { get; set;}
		public String LeftEntityIdentifier { get; set;}
		public String LeftEntityExternalIdentifier { get; set;}
		// So what is already serialized
		[Newtonsoft.Json.JsonIgnore]
		public String _LeftEntityType { get; set;}
		// This is what will be de-seralized
		[SQLite.Net.Attributes.Ignore]
		public EntityTypes LeftEntityType
		{ 
			get
			{
				// A row whose type was never set has a null column, and it reads as UnKnown
				// instead of being parsed.
				if (_LeftEntityType == null)
				{
					return EntityTypes.UnKnown;
				}
				return Newtonsoft.Json.JsonConvert.DeserializeObject<EntityTypes>(_LeftEntityType);
			}
			set
			{
				// The setter writes through to the persisted string, so a change reaches the
				// database only on a later Insert, Update or Upsert.
				_LeftEntityType = Newtonsoft.Json.JsonConvert.SerializeObject(value);
			}
		}

		public String RightEntityDisplayName { get; set;}
		public String RightEntityIdentifier { get; set;}
		public String RightEntityExternalIdentifier { get; set;}
		// So what is already serialized
		[Newtonsoft.Json.JsonIgnore]
		public String _RightEntityType { get; set;}
		// This is what will be de-seralized
		[SQLite.Net.Attributes.Ignore]
		public EntityTypes RightEntityType
		{ 
			get
			{
				// A null column reads as UnKnown, as on the left side.
				if (_RightEntityType == null)
				{
					return EntityTypes.UnKnown;
				}
				return Newtonsoft.Json.JsonConvert.DeserializeObject<EntityTypes>(_RightEntityType);
			}
			set
			{
				_RightEntityType = Newtonsoft.Json.JsonConvert.SerializeObject(value);
			}
		}

		public String RelationName { get; set;}

		public static void CreateDatabaseStructure()
		{
			Database.GetInstance ().DatabaseConnection.CreateTable<EntityRelation> ();
		}

		public static void ClearDatabaseStructure()
		{
			Database.GetInstance ().DatabaseConnection.DropTable<EntityRelation> ();
		}

		public static void MigrateDatabaseStructure()
		{
			Database.GetInstance ().DatabaseConnection.MigrateTable<EntityRelation> ();
		}

		public static List<EntityRelation> GetEntityRelations()
		{
			var returnItems = new List<EntityRelation> ();
			lock (Database.GetInstance ().DatabaseLock) {
				returnItems = Database.GetInstance ().DatabaseConnection.Table<EntityRelation> ().ToList ();
			}
			return returnItems;	
		}

		/// <summary>
		/// Gathers the Added, Updated and Deleted deltas of entityType and returns every relation
		/// whose left side matches one of them by Identifier or by ExternalIdentifier. A relation
		/// matched by more than one delta is added once per match, so the result can hold repeats.
		/// </summary>
		public static List<EntityRelation> GetEntityRelations(EntityTypes entityType)
		{
			var returnItems = new List<EntityRelation> ();
			lock (Database.GetInstance ().DatabaseLock) {
				List<EntityMobileDelta> entityDeltaList = new List<EntityMobileDelta>();
				entityDeltaList.AddRange(EntityMobileDelta.GetEntityMobileDelta(entityType, EntityMobileDelta.DeltaTypes.Added));
				entityDeltaList.AddRange(EntityMobileDelta.GetEntityMobileDelta(entityType, EntityMobileDelta.DeltaTypes.Updated));
				entityDeltaList.AddRange(EntityMobileDelta.GetEntityMobileDelta(entityType, EntityMobileDelta.DeltaTypes.Deleted));
				foreach (var relation in entityDeltaList) {
					var entity = Database.GetInstance ().DatabaseConnection.Table<EntityRelation> ().Where (storedEntity => (relation.Identifier.Equals (storedEntity.LeftEntityIdentifier) || relation.ExternalIdentifier.Equals (storedEntity.LeftEntityExternalIdentifier))).ToList();

					if (entity.FirstOrDefault() != null) {
						foreach(var ent in entity)
						{
							// A null or empty right external identifier is filled from the Contact
							// with the right identifier, if there is one. This changes only the
							// returned object and is not written back to the table.
							if(ent.RightEntityExternalIdentifier == null || ent.RightEntityExternalIdentifier == "")
							{
								Contact contact = Contact.GetContactWithIdentifier(ent.RightEntityIdentifier);
								if(contact != null)
								{
									ent.RightEntityExternalIdentifier = contact.ExternalIdentifier;
								}
							}
							returnItems.Add (ent);
						}
					}
				}
			}
			return returnItems;	
		}

		/// <summary>
		/// Filters stored rows on the left identifier and both type columns. It then drops any row
		/// whose right identifier has a Deleted delta of returnType, so relations to entities
		/// removed on the device are hidden before sync.
		/// </summary>
		public static List<EntityRelation> GetEntityRelationsWithLeftIdentifier(String LeftIdentifier, EntityTypes entityType, EntityTypes returnType)
		{
			var returnItems = new List<EntityRelation> ();
			lock (Database.GetInstance ().DatabaseLock) {
				returnItems = Database.GetInstance ().DatabaseConnection.Table<EntityRelation> ().Where (storedEntityRelation => LeftIdentifier.Equals (storedEntityRelation.LeftEntityIdentifier) && entityType.Equals(storedEntityRelation._LeftEntityType) && returnType.Equals(storedEntityRelation._RightEntityType)).ToList ();
				// GetEntityMobileDelta is called again for each row that the first query returned.
				returnItems = returnItems.Where(item => !EntityMobileDelta.GetEntityMobileDelta(returnType, EntityMobileDelta.DeltaTypes.Deleted)
					.Exists(entityItem => entityItem.Identifier == item.RightEntityIdentifier)).ToList();
			}
			return returnItems;	
		}

		/// <summary>
		/// Same as the left-identifier lookup but keyed on the right identifier. The deleted-delta
		/// check still looks at the right identifier.
		/// </summary>
		public static List<EntityRelation> GetEntityRelationsWithRightIdentifier(String RightIdentifier, EntityTypes entityType, EntityTypes returnType)
		{
			var returnItems = new List<EntityRelation> ();
			lock (Database.GetInstance ().DatabaseLock) {
				returnItems = Database.GetInstance ().DatabaseConnection.Table<EntityRelation> ().Where (storedEntityRelation => RightIdentifier.Equals (storedEntityRelation.RightEntityIdentifier) && entityType.Equals(storedEntityRelation._LeftEntityType) && returnType.Equals(storedEntityRelation._RightEntityType)).ToList ();
				returnItems = returnItems.Where(item => !EntityMobileDelta.GetEntityMobileDelta(returnType, EntityMobileDelta.DeltaTypes.Deleted)
					.Exists(entityItem => entityItem.Identifier == item.RightEntityIdentifier)).ToList();
			}
			return returnItems;	
		}

		/// <summary>
		/// Insert throws on null. Callers such as UpsertEntityRelation already hold DatabaseLock,
		/// and this works because C# lock is re-entrant on the same thread.
		/// </summary>
		public static void InsertEntityRelation(EntityRelation entityRelation)
		{
			if (entityRelation == null) {
				throw new ArgumentNullException ("entityRelation");
			}

			lock (Database.GetInstance ().DatabaseLock) {
				// Only a null Identifier gets a new GUID, and a preset one is kept. The list
				// overload below assigns none.
				if(entityRelation.Identifier == null)
				{
					entityRelation.Identifier = Guid.NewGuid().ToString();
				}
				Database.GetInstance ().DatabaseConnection.Insert (entityRelation);
			}
		}

		public static void InsertEntityRelation(List<EntityRelation> entityRelations)
		{
			if (entityRelations == null) {
				throw new ArgumentNullException ("entityRelations");
			}

			lock (Database.GetInstance ().DatabaseLock) {
				// Runs in one transaction, so when an insert in the batch fails the batch is
				// rolled back instead of being half written.
				Database.GetInstance ().DatabaseConnection.InsertAll (entityRelations,runInTransaction: true);
			}
		}

		public static void UpdateEntityRelation(EntityRelation entityRelation)
		{
			if (entityRelation == null)
			{
				throw new ArgumentNullException ("entityRelation");
			}
			lock (Database.GetInstance ().DatabaseLock) {
				Database.GetInstance().DatabaseConnection.Update(entityRelation);
			}
		}

		/// <summary>
		/// Removes the first stored relation that has the same right entity (by external or
		/// internal identifier) and the same left and right types. It then inserts or updates by
		/// the left and right identifier pair. For example, when stored A→X is upserted again as
		/// A→X with equal types, the first query finds and deletes A→X, the second finds nothing,
		/// and the new row is inserted.
		/// </summary>
		public static void UpsertEntityRelation(EntityRelation entityRelation)
		{
			if (entityRelation == null) {
				throw new ArgumentNullException ("entityRelation");
			}

			lock (Database.GetInstance ().DatabaseLock) {
				// Before doing an upsert, checking if there is already that particular Relationship on the Right Side but with a different RightEntity.
				var previousEntityRelation = Database.GetInstance ().DatabaseConnection.Table<EntityRelation> ().Where (item => (entityRelation.RightEntityExternalIdentifier.Equals (item.RightEntityExternalIdentifier) || entityRelation.RightEntityIdentifier.Equals (item.RightEntityIdentifier)) && entityRelation.RightEntityType.Equals (item._RightEntityType) && entityRelation.LeftEntityType.Equals(item._LeftEntityType)).FirstOrDefault ();

				// FirstOrDefault deletes at most one earlier relation per call, even when several
				// match.
				if (previousEntityRelation != null) {
					DeleteEntityRelation (previousEntityRelation);
				}

				// This lookup runs after the deletion above, so a row just deleted is no longer
				// found here.
				var storedEntityRelation = Database.GetInstance ().DatabaseConnection.Table<EntityRelation> ().Where (storedRelation => entityRelation.LeftEntityIdentifier.Equals (storedRelation.LeftEntityIdentifier) && entityRelation.RightEntityIdentifier.Equals (storedRelation.RightEntityIdentifier)).FirstOrDefault ();

				if (storedEntityRelation == null) {
					InsertEntityRelation (entityRelation);
				} else {
					UpdateEntityRelation (entityRelation);
				}
			}
		}

		public static void DeleteEntityRelation(EntityRelation entityRelation)
		{
			if (entityRelation == null) {
				throw new ArgumentNullException ("entityRelation");
			}
			lock (Database.GetInstance ().DatabaseLock) {
				Database.GetInstance ().DatabaseConnection.Delete (entityRelation);
			}
		}

		/// <summary>
		/// Deletes every relation whose left identifier equals the argument, one row at a time
		/// under the lock, and throws on a null identifier.
		/// </summary>
		public static void DeleteEntityRelationWithLeftIdentifier (string identifier)
		{
			if (identifier == null) {
				throw new ArgumentNullException ("identifier");
			}

			lock (Database.GetInstance ().DatabaseLock) {
				var entityRelations = Database.GetInstance ().DatabaseConnection.Table<EntityRelation> ().Where (storedEntityRelation => identifier.Equals (storedEntityRelation.LeftEntityIdentifier));

				foreach (var relation in entityRelations) {
					Database.GetInstance().DatabaseConnection.Delete (relation);
				}
			}
		}

		/// <summary>
		/// Deletes every relation whose right identifier equals the argument, one row at a time
		/// under the lock.
		/// </summary>
		public static void DeleteEntityRelationWithRightIdentifier (string identifier)
		{
			if (identifier == null) {
				throw new ArgumentNullException ("identifier");
			}

			lock (Database.GetInstance ().DatabaseLock) {
				var entityRelations = Database.GetInstance ().DatabaseConnection.Table<EntityRelation> ().Where (storedEntityRelation => identifier.Equals (storedEntityRelation.RightEntityIdentifier));

				foreach (var relation in entityRelations) {
					Database.GetInstance().DatabaseConnection.Delete (relation);
				}
			}
		}

		/// <summary>
		/// Matches on the right external identifier instead of the internal one, so it reaches rows
		/// that were stored with only the external key.
		/// </summary>
		public static void DeleteEntityRelationWithRightExternalIdentifier (string externalIdentifier)
		{
			if (externalIdentifier == null) {
				throw new ArgumentNullException ("externalIdentifier");
			}

			lock (Database.GetInstance ().DatabaseLock) {
				var entityRelations = Database.GetInstance ().DatabaseConnection.Table<EntityRelation> ().Where (storedEntityRelation => externalIdentifier.Equals (storedEntityRelation.RightEntityExternalIdentifier));

				foreach (var relation in entityRelations) {
					Database.GetInstance().DatabaseConnection.Delete (relation);
				}
			}
		}

		/// <summary>
		/// Matches only the left type column, so relations where entityType appears only on the
		/// right side are left in place.
		/// </summary>
		public static void DeleteEntityRelationWithEntityTypes (EntityTypes entityType)
		{
			lock (Database.GetInstance ().DatabaseLock) {
				var entityRelations = Database.GetInstance ().DatabaseConnection.Table<EntityRelation> ().Where (storedEntityRelation => entityType.Equals (storedEntityRelation._LeftEntityType));

				foreach (var relation in entityRelations) {
					Database.GetInstance().DatabaseConnection.Delete (relation);
				}
			}
		}
	}
}
