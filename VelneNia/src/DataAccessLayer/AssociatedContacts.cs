/*
 * Keeps the rows that link one contact (the left side) to another (the right side) in the
 * AssociatedContacts SQLite table, reached through the shared Database instance's connection.
 * Every read and write holds Database.DatabaseLock, so calls from different threads run one at a
 * time. Because a C# lock is reentrant for the same thread, Upsert and Mapping can call the insert
 * and update helpers while already holding it. Each row carries both local and external
 * identifiers: Mapping fills in the local ones from Contact rows before inserting, and the sync
 * selection fills in a missing left external identifier from the Contact found by its local
 * identifier. ContactType is kept as JSON text in _ContactType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using SQLite.Net;
using SQLite.Net.Attributes;

namespace VelneNia.DataAccessLayer
{
    /// <summary>
    /// The Left/Right identifier properties and Identifier used throughout come from the
    /// EntityRelation base class.
    /// </summary>
    [Table("AssociatedContacts")]
    public class AssociatedContacts : EntityRelation
    {
        #region Context

        public static void CreateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.CreateTable<AssociatedContacts>();
        }

        public static void ClearDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.DropTable<AssociatedContacts>();
        }

        public static void MigrateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.MigrateTable<AssociatedContacts>();
        }

        #endregion Context

        #region Selection Methods

        /// <summary>
        /// ToList runs inside the lock, so the returned list never reads from the connection after
        /// the lock is released.
        /// </summary>
        public static List<AssociatedContacts> GetAssociatedContacts()
        {
            var associatedContacts = new List<AssociatedContacts>();

            lock (Database.GetInstance().DatabaseLock)
            {
                associatedContacts = Database.GetInstance().DatabaseConnection.Table<AssociatedContacts>().ToList();
            }

            return associatedContacts;
        }

        /// <summary>
        /// Gathers the rows whose right-hand contact appears in the Added, Updated or Deleted
        /// contact deltas.
        /// </summary>
        public static List<AssociatedContacts> GetAssociatedContactsForSync()
        {
            var associatedContacts = new List<AssociatedContacts>();

            lock (Database.GetInstance().DatabaseLock)
            {
                // Retrieve
                var relationDeltas = new List<EntityMobileDelta>();
                relationDeltas.AddRange(EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Contact, EntityMobileDelta.DeltaTypes.Added));
                relationDeltas.AddRange(EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Contact, EntityMobileDelta.DeltaTypes.Updated));
                relationDeltas.AddRange(EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Contact, EntityMobileDelta.DeltaTypes.Deleted));
                // A row is added once for each delta that matches it. For example, a contact with
                // both an Added and an Updated delta brings its rows in twice.
                foreach (var relation in relationDeltas)
                {
                    // The query matches on either the local or the external identifier of the
                    // delta's contact. It is lazy, so FirstOrDefault and the foreach below each
                    // run it against the database.
                    var storedContacts = Database.GetInstance().DatabaseConnection.Table<AssociatedContacts>().Where(storedContact => relation.Identifier.Equals(storedContact.RightEntityIdentifier) || relation.ExternalIdentifier.Equals(storedContact.RightEntityExternalIdentifier));
                    if (storedContacts.FirstOrDefault() != null)
                    {
                        foreach (var storedContact in storedContacts)
                        {
                            // Covers both null and empty. The external identifier is copied only
                            // onto the in-memory object and is not written back to the table here.
                            if (storedContact.LeftEntityExternalIdentifier == null || storedContact.LeftEntityExternalIdentifier == "")
                            {
                                var contact = Contact.GetContactWithIdentifier(storedContact.LeftEntityIdentifier);
                                if (contact != null)
                                {
                                    storedContact.LeftEntityExternalIdentifier = contact.ExternalIdentifier;
                                }
                            }
                            associatedContacts.Add(storedContact);
                        }
                    }
                }
            }

            return associatedContacts;
        }

        #endregion Selection Methods

        #region Query Methods

        /// <summary>
        /// Returns only rows whose local left identifier exactly equals the argument.
        /// </summary>
        public static List<AssociatedContacts> GetAssociatedContacts(string LeftIdentifier)
        {
            var associatedContacts = new List<AssociatedContacts>();

            lock (Database.GetInstance().DatabaseLock)
            {
                associatedContacts = Database.GetInstance().DatabaseConnection.Table<AssociatedContacts>().Where(storedAssociatedContact => LeftIdentifier.Equals(storedAssociatedContact.LeftEntityIdentifier)).ToList();
            }

            return associatedContacts;
        }

        #endregion Query Methods

        #region Modification Methods

        public static void InsertAssociatedContact(AssociatedContacts associatedContact)
        {
            if (associatedContact == null)
            {
                throw new ArgumentNullException("associatedContact");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Insert(associatedContact);
            }
        }

        /// <summary>
        /// Passing true makes sqlite-net run the whole batch inside one transaction.
        /// </summary>
        public static void InsertAssociatedContacts(List<AssociatedContacts> associatedContacts)
        {
            if (associatedContacts == null)
            {
                throw new ArgumentNullException("associatedContacts");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.InsertAll(associatedContacts, true);
            }
        }

        public static void UpdateAssociatedContact(AssociatedContacts associatedContact)
        {
            if (associatedContact == null)
            {
                throw new ArgumentNullException("associatedContact");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Update(associatedContact);
            }
        }

        /// <summary>
        /// Looks for a stored row that matches on the left side (external or local identifier) and
        /// on the right side (external or local identifier).
        /// </summary>
        public static void UpsertAssociatedContact(AssociatedContacts associatedContact)
        {
            if (associatedContact == null)
            {
                throw new ArgumentNullException("associatedContact");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                var storedAssociatedContact = Database.GetInstance().DatabaseConnection.Table<AssociatedContacts>().Where(storedAssociatedContact => (associatedContact.LeftEntityExternalIdentifier.Equals(storedAssociatedContact.LeftEntityExternalIdentifier) || associatedContact.LeftEntityIdentifier.Equals(storedAssociatedContact.LeftEntityIdentifier)) && (associatedContact.RightEntityExternalIdentifier.Equals(storedAssociatedContact.RightEntityExternalIdentifier) || associatedContact.RightEntityIdentifier.Equals(storedAssociatedContact.RightEntityIdentifier)));
                // With no match the row is inserted. Otherwise Update writes using the passed
                // object's own primary key, not the key of the row that was found.
                if (storedAssociatedContact.FirstOrDefault() == null)
                {
                    InsertAssociatedContact(associatedContact);
                }
                else
                {
                    UpdateAssociatedContact(associatedContact);
                }
            }
        }

        #endregion Modification Methods

        #region Delete Methods

        public static void DeleteAssociatedContact(AssociatedContacts associatedContact)
        {
            if (associatedContact == null)
            {
                throw new ArgumentNullException("associatedContact");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Delete(associatedContact);
            }
        }

        /// <summary>
        /// Removes every row whose local left identifier equals the argument, so a contact's
        /// outgoing links can be cleared in one call.
        /// </summary>
        public static void DeleteAssociatedContactWithLeftIdentifier(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                var storedAssociatedContacts = Database.GetInstance().DatabaseConnection.Table<AssociatedContacts>().Where(storedAssociatedContact => identifier.Equals(storedAssociatedContact.LeftEntityIdentifier));
                foreach (var storedAssociatedContact in storedAssociatedContacts)
                {
                    Database.GetInstance().DatabaseConnection.Delete(storedAssociatedContact);
                }
            }
        }

        /// <summary>
        /// Same as the left-side delete, but it removes links pointing at the contact through its
        /// local right identifier.
        /// </summary>
        public static void DeleteAssociatedContactWithRightIdentifier(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                var storedAssociatedContacts = Database.GetInstance().DatabaseConnection.Table<AssociatedContacts>().Where(storedAssociatedContact => identifier.Equals(storedAssociatedContact.RightEntityIdentifier));
                foreach (var storedAssociatedContact in storedAssociatedContacts)
                {
                    Database.GetInstance().DatabaseConnection.Delete(storedAssociatedContact);
                }
            }
        }

        /// <summary>
        /// Matches on the right external identifier, for cases where only the remote id of a
        /// contact is known.
        /// </summary>
        public static void DeleteAssociatedContactWithRightExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null)
            {
                throw new ArgumentNullException("externalIdentifier");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                var storedAssociatedContacts = Database.GetInstance().DatabaseConnection.Table<AssociatedContacts>().Where(storedAssociatedContact => externalIdentifier.Equals(storedAssociatedContact.RightEntityExternalIdentifier));
                foreach (var storedAssociatedContact in storedAssociatedContacts)
                {
                    Database.GetInstance().DatabaseConnection.Delete(storedAssociatedContact);
                }
            }
        }

        #endregion Delete Methods

        /// <summary>
        /// Takes relations that carry only external identifiers and fills in the local identifiers
        /// before bulk inserting them.
        /// </summary>
        public static void Mapping(List<AssociatedContacts> contactRelations)
        {
            lock (Database.GetInstance().DatabaseLock)
            {
                // This is a lazy table query, so each lookup below scans the Contact table again.
                IEnumerable<Contact> contacts = Database.GetInstance().DatabaseConnection.Table<Contact>();
                foreach (var relation in contactRelations)
                {
                    // If no Contact has a matching ExternalIdentifier, the identifier becomes
                    // null. If several match, the first one returned is used.
                    relation.LeftEntityIdentifier = (from item in contacts where item.ExternalIdentifier == relation.LeftEntityExternalIdentifier select item.Identifier).FirstOrDefault();
                    relation.RightEntityIdentifier =(from item in contacts where item.ExternalIdentifier == relation.RightEntityExternalIdentifier select item.Identifier).FirstOrDefault();
                }

                // Calling InsertAssociatedContacts takes the same lock again on this thread, which
                // the reentrant lock allows.
                InsertAssociatedContacts(contactRelations);
            }
        }

        public static void DeleteAll()
        {
            lock (Database.GetInstance().DatabaseLock)
            {
                // The predicate removes every row whose Identifier is not null.
                Database.GetInstance().DatabaseConnection.Table<AssociatedContacts>().Delete(item => item.Identifier != null);
            }
        }

		#region Properties
		/// <summary>
		/// Holds the JSON text stored in the table column. JsonIgnore keeps this raw text out of
		/// JSON serialization of the object.
		/// </summary>
		[JsonIgnore]
        public string _ContactType { get; set; }

        /// <summary>
        /// Ignore keeps this typed view out of the table. A null stored value reads as Primary.
        /// </summary>
        [Ignore]
        public Type ContactType
        {
            get
            {
                if (_ContactType == null)
                {
                    return Type.Primary;
                }
                else
                {
                    return JsonConvert.DeserializeObject<Type>(_ContactType);
                }
            }
            set
            {
                // Newtonsoft writes enums as numbers by default, so Dependent is stored as "3" and
                // Alternate as "2".
                _ContactType = JsonConvert.SerializeObject(value);
            }
        }

        #endregion Properties

        /// <summary>
        /// The implicit values are None = 0, Primary = 1, Alternate = 2 and Dependent = 3. These
        /// numbers are what _ContactType holds.
        /// </summary>
        public enum Type : int { None, Primary, Alternate, Dependent };
    }
}
