/*
 * Stores contact images in a SQLite table and keeps the image column of the matching Contact in
 * step with it. The schema helpers create, drop or migrate the table. Reads and writes take the
 * shared database lock, and each insert, update or delete looks up the Contact by external
 * identifier and copies the image, or null, onto it. Upsert chooses between insert and update by
 * external identifier. The delta getters turn EntityMobileDelta entries of the Added, Updated and
 * Deleted types into stored rows or external identifiers.
 */
using System;
using System.Collections.Generic;
using SQLite.Net.Attributes;
using System.Linq;
using VelneNia.Utilities;
using Newtonsoft.Json;

namespace VelneNia.DataAccessLayer
{
    /// <summary>
    /// Maps the class to the "ContactImage" table. Identifier and ExternalIdentifier are not
    /// declared here but are used as lookup keys throughout.
    /// </summary>
    [Table("ContactImage")]
    public class ContactImage:BaseEntity
    {
        public static void CreateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.CreateTable<ContactImage>();
        }

        public static void ClearDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.DropTable<ContactImage>();
        }

        public static void MigrateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.MigrateTable<ContactImage>();
        }

        public static List<ContactImage> GetContactImages()
        {
            var contactImages = new List<ContactImage>();
            lock (Database.GetInstance().DatabaseLock)
            {
                // ToList runs the deferred LINQ query while the lock is still held, so enumeration
                // does not happen after the lock is released.
                contactImages = (from data in Database.GetInstance().DatabaseConnection.Table<ContactImage>() select data).ToList();
            }
            return contactImages;
        }

        public static void InsertContactImage(ContactImage contactImage)
        {
            if (contactImage == null)
                throw new ArgumentNullException(nameof(contactImage));

            // The image write and the contact update share one lock block, so other code taking
            // this lock sees both changes or neither. Monitor locks are reentrant, so a callee
            // taking the same lock on this thread does not block.
            lock (Database.GetInstance().DatabaseLock)
            {
                /*generate id only if not present(other table may have this records so insertion time we would expect to have an existing id instead of UUID)*/
                if (contactImage.Identifier == null)
                    contactImage.Identifier = System.Guid.NewGuid().ToString();

                Database.GetInstance().DatabaseConnection.Insert(contactImage);
                // If no Contact has this external identifier, only the image row is written.
                Contact c = Contact.GetContactWithExternalIdentifier(contactImage.ExternalIdentifier);
                if (c != null)
                {
                    c.ContactImage = contactImage.Image;
                    Contact.UpdateContact(c);
                }
            }
        }

        public static void UpdateContactImage(ContactImage contactImage)
        {
            if (contactImage == null)
                throw new ArgumentNullException(nameof(contactImage));

            lock (Database.GetInstance().DatabaseLock)
            {
                // Update writes by primary key, so the object must carry the stored row's key.
                // UpsertContactImage copies the stored Identifier onto the object before calling
                // this.
                Database.GetInstance().DatabaseConnection.Update(contactImage);
                Contact c = Contact.GetContactWithExternalIdentifier(contactImage.ExternalIdentifier);
                if (c != null)
                {
                    c.ContactImage = contactImage.Image;
                    Contact.UpdateContact(c);
                }
            }
        }

        public static void UpsertContactImage(ContactImage contactImage)
        {
            if (contactImage == null)
                throw new ArgumentNullException(nameof(contactImage));

            // A null ExternalIdentifier makes this lookup throw ArgumentNullException. The lookup
            // runs outside the lock, and the chosen insert or update then locks on its own.
            ContactImage storedContactImage = GetContactImageWithExternalIdentifier(contactImage.ExternalIdentifier);
            if (storedContactImage == null)
            {
                InsertContactImage(contactImage);
            }
            else
            {
                // The incoming object may carry a new or missing Identifier. Taking the stored one
                // makes the update hit the existing row instead of missing it. For example, an
                // incoming object with id "b" and stored id "a" is updated as "a".
                contactImage.Identifier = storedContactImage.Identifier;
                UpdateContactImage(contactImage);
            }
        }

        public static void DeleteContactImage(ContactImage contactImage)
        {
            if (contactImage == null)
                throw new ArgumentNullException(nameof(contactImage));

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Delete(contactImage);
                Contact c = Contact.GetContactWithExternalIdentifier(contactImage.ExternalIdentifier);
                if (c != null)
                {
                    // Deleting the image clears the contact's copy to null rather than leaving the
                    // stale image on it.
                    c.ContactImage = null;
                    Contact.UpdateContact(c);
                }
            }
        }

        public static ContactImage GetContactImageWithIdentifier(string identifier)
        {
            if (identifier == null)
                throw new ArgumentNullException(nameof(identifier));

            ContactImage storedContactImage = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                // If several rows share the identifier, only the first is returned. No match
                // leaves the result null.
                var contactImages = from data in Database.GetInstance().DatabaseConnection.Table<ContactImage>() where data.Identifier.Equals(identifier) select data;
                if (contactImages.FirstOrDefault() != null)
                {
                    storedContactImage = contactImages.First();
                }
            }
            return storedContactImage;
        }

        public static ContactImage GetContactImageWithExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null)
                throw new ArgumentNullException(nameof(externalIdentifier));

            ContactImage storedContactImage = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                var contactImages = from data in Database.GetInstance().DatabaseConnection.Table<ContactImage>() where data.ExternalIdentifier.Equals(externalIdentifier) select data;
                if (contactImages.FirstOrDefault() != null)
                {
                    storedContactImage = contactImages.First();
                }
            }
            return storedContactImage;
        }

        public static List<ContactImage> GetContactImagesWithAdded()
        {
            var contactImages = new List<ContactImage>();
            lock (Database.GetInstance().DatabaseLock)
            {
                var mobileDeltaEntries = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ContactImage, EntityMobileDelta.DeltaTypes.Added);
                foreach (var entry in mobileDeltaEntries)
                {
                    // Each Added delta entry is resolved by Identifier. If the row no longer
                    // exists, null is added to the list for that entry.
                    var storedContactImage = GetContactImageWithIdentifier(entry.Identifier);
                    contactImages.Add(storedContactImage);
                }
            }
            return contactImages;
        }

        public static List<ContactImage> GetContactImagesWithUpdated()
        {
            var contactImages = new List<ContactImage>();
            lock (Database.GetInstance().DatabaseLock)
            {
                var mobileDeltaEntries = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ContactImage, EntityMobileDelta.DeltaTypes.Updated);
                foreach (var entry in mobileDeltaEntries)
                {
                    // Same resolution as the Added getter, but for Updated entries. A missing row
                    // also yields a null element here.
                    var storedContactImage = GetContactImageWithIdentifier(entry.Identifier);
                    contactImages.Add(storedContactImage);
                }
            }
            return contactImages;
        }

        /// <summary>
        /// Deleted entries are resolved through the stored row; an entry whose row is gone is
        /// skipped, as for contacts.
        /// </summary>
        public static List<string> GetContactImageIdsWithDeleted()
        {
            List<string> contactImageExternalIds = new List<string>();
            lock (Database.GetInstance().DatabaseLock)
            {
                var mobileDeltaEntries = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ContactImage, EntityMobileDelta.DeltaTypes.Deleted);
                foreach (var entry in mobileDeltaEntries)
                {
                    // The returned list holds each row's ExternalIdentifier, not the delta entry's
                    // Identifier.
                    var storedContactImage = GetContactImageWithIdentifier(entry.Identifier);
                    if (storedContactImage != null)
                        contactImageExternalIds.Add(storedContactImage.ExternalIdentifier);
                }
            }
            return contactImageExternalIds;
        }

        /// <summary>
        /// When serialized to JSON, the image string goes through ImageDataConverter. The same
        /// string is copied unchanged onto Contact.ContactImage by the write methods.
        /// </summary>
        [JsonConverter(typeof(ImageDataConverter))]
        public string Image { get; set; }

        public bool IsMain { get; set; }
    }
}
