/*
 * Keeps entity relations in a SQLite table through the shared database connection, taking the
 * database lock for every query and write. Type filters compare the underscore type columns
 * against TypeColumn's JSON form of an EntityTypes value, so a stored row is found only if its
 * column holds that same form. The lookup reads by left or right entity drop relations whose other
 * side has a pending delete in EntityMobileDelta. The sync reads pass their rows through
 * IdentityLookup before returning them. The upserts match a stored row by server identifier first
 * and by local identity second, then update that row or insert a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using SQLite.Net.Attributes;
using VelneNia.Utilities;

namespace VelneNia.DataAccessLayer
{
	/// <summary>
	/// A relation between two entities that is synced with the backend: EntityRelation's shape
	/// plus the status that says what still has to be uploaded.
	/// </summary>
	[Table("TangoRelation")]
	public class TangoRelation : EntityRelation
	{
		/// <summary>
		/// None means nothing is left to upload; GetRelationsForSync returns every row whose status
		/// is not None.
		/// </summary>
		public enum StatusTypes
		{
			None,
			Added,
			Updated,
			Deleted
		}

		public StatusTypes RelationStatus { get; set; }

		/// <summary>
		/// Fetched from the Database singleton on each use; the methods below hold DatabaseLock
		/// while they use it.
		/// </summary>
		static SQLite.Net.SQLiteConnection Connection => Database.GetInstance().DatabaseConnection;

		/// <summary>
		/// Produces the text the type columns are compared with, so every type filter depends on
		/// the stored columns holding the same serialized form.
		/// </summary>
		static string TypeColumn(EntityTypes entityType) => JsonConvert.SerializeObject(entityType);

		public static void CreateDatabaseStructure()
		{
			Connection.CreateTable<TangoRelation>();
		}

		/// <summary>
		/// Drops the table and all its rows; CreateDatabaseStructure has to run again before any
		/// other method here can query it.
		/// </summary>
		public static void ClearDatabaseStructure()
		{
			Connection.DropTable<TangoRelation>();
		}

		/// <summary>
		/// SQLite.Net's MigrateTable adds columns for new properties and keeps the existing rows.
		/// </summary>
		public static void MigrateDatabaseStructure()
		{
			Connection.MigrateTable<TangoRelation>();
		}

		/// <summary>
		/// Passes no server identifier, so only the local identifier can match.
		/// </summary>
		public static List<TangoRelation> GetRelationsWithLeftIdentifier(string leftIdentifier, EntityTypes leftType, EntityTypes rightType)
		{
			return GetRelationsWithLeft(leftIdentifier, null, leftType, rightType);
		}

		public static List<TangoRelation> GetRelationsWithRightIdentifier(string rightIdentifier, EntityTypes leftType, EntityTypes rightType)
		{
			return GetRelationsWithRight(rightIdentifier, null, leftType, rightType);
		}

		/// <summary>
		/// Relations whose left side is the entity, by local or server identifier. UnKnown as the
		/// right type matches any type. Relations to a right side with a pending delete are left out.
		/// </summary>
		public static List<TangoRelation> GetRelationsWithLeft(string identifier, string externalIdentifier, EntityTypes leftType, EntityTypes rightType)
		{
			var left = TypeColumn(leftType);
			var right = TypeColumn(rightType);
			// UnKnown turns the right-type test off instead of matching rows stored with the
			// UnKnown type.
			var anyRight = rightType == EntityTypes.UnKnown;
			// Without this flag a missing server identifier would still be compared against the
			// column; with it only the local identifier decides.
			var hasExternal = !string.IsNullOrEmpty(externalIdentifier);
			lock (Database.GetInstance().DatabaseLock)
			{
				var relations = Connection.Table<TangoRelation>().Where(item => (item.LeftEntityIdentifier == identifier || (hasExternal && item.LeftEntityExternalIdentifier == externalIdentifier))
					&& item._LeftEntityType == left && (anyRight || item._RightEntityType == right)).ToList();
				// Builds one set of deleted local identifiers per right type that occurs in the
				// result, so relations to two types cost two delta queries; Distinct keeps
				// ToDictionary from throwing on a repeated key.
				var deleted = relations.Select(item => item.RightEntityType).Distinct().ToDictionary(type => type,
					type => new HashSet<string>(EntityMobileDelta.GetEntityMobileDelta(type, EntityMobileDelta.DeltaTypes.Deleted).Select(delta => delta.Identifier)));
				// Compares the right side's local identifier, not its server identifier, with the
				// delta identifiers.
				return relations.Where(item => !deleted[item.RightEntityType].Contains(item.RightEntityIdentifier)).ToList();
			}
		}

		/// <summary>Relations whose right side is the entity, by local or server identifier.</summary>
		public static List<TangoRelation> GetRelationsWithRight(string identifier, string externalIdentifier, EntityTypes leftType, EntityTypes rightType)
		{
			var left = TypeColumn(leftType);
			var right = TypeColumn(rightType);
			var hasExternal = !string.IsNullOrEmpty(externalIdentifier);
			lock (Database.GetInstance().DatabaseLock)
			{
				var relations = Connection.Table<TangoRelation>().Where(item => (item.RightEntityIdentifier == identifier || (hasExternal && item.RightEntityExternalIdentifier == externalIdentifier))
					&& item._LeftEntityType == left && item._RightEntityType == right).ToList();
				// Every row here has the left type, so a single delta query for that type is
				// enough.
				var deleted = new HashSet<string>(EntityMobileDelta.GetEntityMobileDelta(leftType, EntityMobileDelta.DeltaTypes.Deleted).Select(delta => delta.Identifier));
				return relations.Where(item => !deleted.Contains(item.LeftEntityIdentifier)).ToList();
			}
		}

		/// <summary>Relations between the two types that still wait for upload.</summary>
		public static List<TangoRelation> GetRelationsForSync(EntityTypes leftType, EntityTypes rightType)
		{
			var left = TypeColumn(leftType);
			var right = TypeColumn(rightType);
			lock (Database.GetInstance().DatabaseLock)
			{
				// Added, Updated and Deleted rows all count as waiting for upload.
				var relations = Connection.Table<TangoRelation>().Where(item => item._LeftEntityType == left && item._RightEntityType == right && item.RelationStatus != StatusTypes.None).ToList();
				IdentityLookup.MapIdentityByInternal(relations);
				return relations;
			}
		}

		/// <summary>
		/// Unlike GetRelationsForSync this matches one exact status and any right type.
		/// </summary>
		public static List<TangoRelation> GetRelationsForSyncWithLeftEntityType(EntityTypes leftType, StatusTypes status)
		{
			var left = TypeColumn(leftType);
			lock (Database.GetInstance().DatabaseLock)
			{
				var relations = Connection.Table<TangoRelation>().Where(item => item._LeftEntityType == left && item.RelationStatus == status).ToList();
				IdentityLookup.MapIdentityByInternal(relations);
				return relations;
			}
		}

		public static List<TangoRelation> GetRelationsForSyncWithRightEntityType(EntityTypes rightType, StatusTypes status)
		{
			var right = TypeColumn(rightType);
			lock (Database.GetInstance().DatabaseLock)
			{
				var relations = Connection.Table<TangoRelation>().Where(item => item._RightEntityType == right && item.RelationStatus == status).ToList();
				IdentityLookup.MapIdentityByInternal(relations);
				return relations;
			}
		}

		public static TangoRelation GetRelationWithIdentifier(string identifier)
		{
			lock (Database.GetInstance().DatabaseLock)
			{
				// Gives null when no row has that local identifier.
				return Connection.Table<TangoRelation>().Where(item => item.Identifier == identifier).FirstOrDefault();
			}
		}

		/// <summary>
		/// Stores the rows exactly as given: no match against stored rows and no identifier is
		/// generated, unlike UpsertRelation.
		/// </summary>
		public static void InsertRelation(List<TangoRelation> relations)
		{
			if (relations == null)
			{
				throw new ArgumentNullException("relations");
			}
			lock (Database.GetInstance().DatabaseLock)
			{
				// One transaction, so a row that fails rolls back the whole list.
				Connection.InsertAll(relations, runInTransaction: true);
			}
		}

		/// <summary>
		/// Stores the relation: a stored row with the same server identifier, or else the same
		/// local identifier, is updated and keeps its local identifier; otherwise it is inserted.
		/// </summary>
		public static void UpsertRelation(TangoRelation relation)
		{
			if (relation == null)
			{
				throw new ArgumentNullException("relation");
			}
			lock (Database.GetInstance().DatabaseLock)
			{
				var externalIdentifier = relation.ExternalIdentifier;
				TangoRelation stored = null;
				// Looked up by server identifier first, so a relation that arrives from the server
				// replaces the stored row even when its local identifier differs.
				if (!string.IsNullOrEmpty(externalIdentifier))
				{
					stored = Connection.Table<TangoRelation>().Where(item => item.ExternalIdentifier == externalIdentifier).FirstOrDefault();
				}
				if (stored == null && relation.Identifier != null)
				{
					var identifier = relation.Identifier;
					stored = Connection.Table<TangoRelation>().Where(item => item.Identifier == identifier).FirstOrDefault();
				}
				if (stored == null)
				{
					if (relation.Identifier == null)
					{
						// A relation with no local identifier gets a new GUID before it is
						// inserted.
						relation.Identifier = Guid.NewGuid().ToString();
					}
					Connection.Insert(relation);
				}
				else
				{
					// Takes the stored row's local identifier, so the incoming relation never
					// replaces it.
					relation.Identifier = stored.Identifier;
					Connection.Update(relation);
				}
			}
		}

		public static void UpsertRelation(List<TangoRelation> relations)
		{
			if (relations == null)
			{
				throw new ArgumentNullException("relations");
			}
			// Takes the lock once for the whole list; each inner call enters it again on the same
			// thread, which Monitor allows. There is no transaction, so a failure partway leaves
			// the earlier rows stored.
			lock (Database.GetInstance().DatabaseLock)
			{
				foreach (var relation in relations)
				{
					UpsertRelation(relation);
				}
			}
		}

		public static void UpsertRelation(EntityTypes leftType, BaseEntity left, EntityTypes rightType, BaseEntity right)
		{
			// Uses an empty relation name and the Added status.
			UpsertRelation(leftType, left, rightType, right, "", StatusTypes.Added);
		}

		public static void UpsertRelation(EntityTypes leftType, BaseEntity left, EntityTypes rightType, BaseEntity right, string relationName, StatusTypes status)
		{
			UpsertRelation(leftType, left, rightType, right, relationName, status, null);
		}

		/// <summary>
		/// Relates two entities under a relation name. The stored relation with that server
		/// identifier, or else of the same two entities and name, is updated (an edit of one not
		/// uploaded yet stays Added); otherwise a new one is stored.
		/// </summary>
		public static void UpsertRelation(EntityTypes leftType, BaseEntity left, EntityTypes rightType, BaseEntity right, string relationName, StatusTypes status, string externalIdentifier)
		{
			// A null left or right entity throws NullReferenceException here, before the lock is
			// taken. A null name is stored as an empty one, so both match the same row.
			var relation = new TangoRelation
			{
				LeftEntityType = leftType,
				LeftEntityIdentifier = left.Identifier,
				LeftEntityExternalIdentifier = left.ExternalIdentifier,
				LeftEntityDisplayName = left.DisplayName,
				RightEntityType = rightType,
				RightEntityIdentifier = right.Identifier,
				RightEntityExternalIdentifier = right.ExternalIdentifier,
				RightEntityDisplayName = right.DisplayName,
				RelationName = relationName ?? "",
				RelationStatus = status,
				ExternalIdentifier = string.IsNullOrEmpty(externalIdentifier) ? null : externalIdentifier
			};
			// Read back from the built relation, so the query compares the same column form that
			// an insert would store.
			var leftColumn = relation._LeftEntityType;
			var rightColumn = relation._RightEntityType;
			var name = relation.RelationName;
			lock (Database.GetInstance().DatabaseLock)
			{
				var externalKey = relation.ExternalIdentifier;
				var stored = externalKey == null ? null : Connection.Table<TangoRelation>().Where(item => item.ExternalIdentifier == externalKey).FirstOrDefault();
				// Without a server match, the row is found by both local identifiers, both type
				// columns and the name.
				stored = stored ?? Connection.Table<TangoRelation>().Where(item => item.LeftEntityIdentifier == left.Identifier && item.RightEntityIdentifier == right.Identifier
					&& item._LeftEntityType == leftColumn && item._RightEntityType == rightColumn && item.RelationName == name).FirstOrDefault();
				if (stored != null)
				{
					relation.Identifier = stored.Identifier;
					// The incoming server identifier wins; without one the stored identifier is
					// kept, so a local edit keeps the link to the server row.
					relation.ExternalIdentifier = relation.ExternalIdentifier ?? stored.ExternalIdentifier;
					// Example: a stored Added row edited with Updated stays Added, so the server
					// still receives a create. Any other pair, such as stored Deleted with
					// Updated, takes the incoming status.
					if (stored.RelationStatus == StatusTypes.Added && status == StatusTypes.Updated)
					{
						relation.RelationStatus = StatusTypes.Added;
					}
					Connection.Update(relation);
				}
				else
				{
					Connection.Insert(relation);
				}
			}
		}

		public static void UpdateRelation(TangoRelation relation)
		{
			if (relation == null)
			{
				throw new ArgumentNullException("relation");
			}
			lock (Database.GetInstance().DatabaseLock)
			{
				Connection.Update(relation);
			}
		}

		/// <summary>Gives every relation to this right-side entity its server identifier.</summary>
		public static void UpdateRelationWithRight(string identifier, string externalIdentifier)
		{
			// Matches rows by the right side's local identifier. ToList reads all matches before
			// the rows are updated one by one.
			lock (Database.GetInstance().DatabaseLock)
			{
				foreach (var relation in Connection.Table<TangoRelation>().Where(item => item.RightEntityIdentifier == identifier).ToList())
				{
					relation.RightEntityExternalIdentifier = externalIdentifier;
					Connection.Update(relation);
				}
			}
		}

		/// <summary>
		/// Deletes rows outright instead of marking them Deleted, so the sync queries never see
		/// them.
		/// </summary>
		public static void DeleteRelationWithIdentifier(string identifier)
		{
			lock (Database.GetInstance().DatabaseLock)
			{
				Connection.Table<TangoRelation>().Delete(item => item.Identifier == identifier);
			}
		}

		public static void DeleteRelationWithExternalIdentifier(string externalIdentifier)
		{
			lock (Database.GetInstance().DatabaseLock)
			{
				Connection.Table<TangoRelation>().Delete(item => item.ExternalIdentifier == externalIdentifier);
			}
		}

		public static void DeleteRelationWithLeftIdentifier(string identifier)
		{
			lock (Database.GetInstance().DatabaseLock)
			{
				Connection.Table<TangoRelation>().Delete(item => item.LeftEntityIdentifier == identifier);
			}
		}

		public static void DeleteRelationWithLeftExternalIdentifier(string externalIdentifier)
		{
			lock (Database.GetInstance().DatabaseLock)
			{
				Connection.Table<TangoRelation>().Delete(item => item.LeftEntityExternalIdentifier == externalIdentifier);
			}
		}

		public static void DeleteRelationWithRightIdentifier(string identifier)
		{
			lock (Database.GetInstance().DatabaseLock)
			{
				Connection.Table<TangoRelation>().Delete(item => item.RightEntityIdentifier == identifier);
			}
		}

		/// <summary>
		/// Narrower than the one-argument overload: only rows between the two given types are
		/// removed.
		/// </summary>
		public static void DeleteRelationWithRightIdentifier(string identifier, EntityTypes leftType, EntityTypes rightType)
		{
			var left = TypeColumn(leftType);
			var right = TypeColumn(rightType);
			lock (Database.GetInstance().DatabaseLock)
			{
				Connection.Table<TangoRelation>().Delete(item => item.RightEntityIdentifier == identifier && item._LeftEntityType == left && item._RightEntityType == right);
			}
		}

		public static void DeleteRelationWithRightExternalIdentifier(string externalIdentifier)
		{
			lock (Database.GetInstance().DatabaseLock)
			{
				Connection.Table<TangoRelation>().Delete(item => item.RightEntityExternalIdentifier == externalIdentifier);
			}
		}

		/// <summary>
		/// Removes every relation between the two types, whatever its status.
		/// </summary>
		public static void DeleteRelationWithEntityTypes(EntityTypes leftType, EntityTypes rightType)
		{
			var left = TypeColumn(leftType);
			var right = TypeColumn(rightType);
			lock (Database.GetInstance().DatabaseLock)
			{
				Connection.Table<TangoRelation>().Delete(item => item._LeftEntityType == left && item._RightEntityType == right);
			}
		}
	}
}
