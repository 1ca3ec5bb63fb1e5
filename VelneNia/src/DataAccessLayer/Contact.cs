/*
 * Stores contacts in the SQLite table "person" through SQLite.Net and exposes static methods that
 * read, write, page, search and collect contacts for sync, most of them inside
 * Database.GetInstance().DatabaseLock. Sort choices live in static fields shared by every caller:
 * SetSortType and SetSecondSortType must run before GetContactsAsync or SearchContact for ordering
 * to apply. Addresses, e-mails, phone numbers and users are kept as JSON text columns and rebuilt
 * by [Ignore] properties on every read. Reads used for display drop contacts that have an
 * EntityMobileDelta of type Deleted, while the sync getters walk the Added, Updated and Deleted
 * deltas. Search runs on a background thread and answers through IonicCallback instead of
 * returning a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using SQLite.Net.Attributes;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using VelneNia.Utilities;
using VelneNia.IonicRelated;
using VelneNia.DependencyInterfaces;

using Xamarin.Forms;

namespace VelneNia.DataAccessLayer
{
    /**
    * Contact Entity
    **/
    [TableAttribute("person")]
    public class Contact : BaseEntity
    {
        private static String filterString;
        /// <summary>
        /// Raw column name from the caller, shared by all threads because it is static; it only
        /// reaches SQL after GetSortColumn maps it to a real column.
        /// </summary>
        private static String sortType;
        private static String secondarysortType;
        /// <summary>
        /// Holds the image reference handed to IFileUtility; the delete methods remove that file,
        /// and the Added/Updated sync getters overwrite it on the returned object with what
        /// GetImage yields.
        /// </summary>
        public String ContactImage { get; set; }

         #region Database Methods

        /// <summary>
        /// Builds the "person" table from this class's attributes; the [Ignore] list properties get
        /// no column, but their JSON backing strings do.
        /// </summary>
        public static void CreateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.CreateTable<Contact>();
        }

        /// <summary>
        /// Drops the table, so every stored contact is lost; image files are not touched here.
        /// </summary>
        public static void ClearDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.DropTable<Contact>();
        }

        public static void MigrateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.MigrateTable<Contact>();
        }

        #endregion

         #region Sort Methods

        /// <summary>
        /// Not validated here; an unknown name is tolerated later because GetSortColumn turns it
        /// into null and the query is left unordered.
        /// </summary>
        public static void SetSortType(String sortType)
        {
            Contact.sortType = sortType;
        }

        public static void SetSecondSortType(String sortType)
        {
            Contact.secondarysortType = sortType;
        }

        /// <summary>
        /// Matches the trimmed name case-insensitively against the table mapping and returns the
        /// mapping's own spelling, e.g. " firstname " becomes "FirstName" and "nosuch" becomes
        /// null. Only a mapped column name can come back, so the text later concatenated into ORDER
        /// BY is always an existing column.
        /// </summary>
        private static String GetSortColumn(String sortType)
        {
            if (sortType == null)
            {
                return null;
            }

            var column = Database.GetInstance().DatabaseConnection.GetMapping<Contact>().Columns.FirstOrDefault(item => String.Equals(item.Name, sortType.Trim(), StringComparison.OrdinalIgnoreCase));
            return column != null ? column.Name : null;
        }
      
        #endregion

        #region Business Services

        /// <summary>
        /// Returns every row, including non-primary contacts and contacts with a Deleted delta; no
        /// filtering is applied.
        /// </summary>
        public static List<Contact> GetContacts()
        {
            List<Contact> storedContacts = new List<Contact>();

            lock (Database.GetInstance().DatabaseLock)
            {
                storedContacts = Database.GetInstance().DatabaseConnection.Table<Contact>().ToList();
            }
            return storedContacts;
        }

        /// <summary>
        /// Runs synchronously on the calling thread and returns one page of primary contacts in the
        /// current sort order.
        /// </summary>
        public static List<Contact> GetContactsAsync(int SkipCount, int LimitCount)
        {
            List<Contact> storedContacts = new List<Contact>();
            lock (Database.GetInstance().DatabaseLock)
            {
                StringBuilder queryData = new StringBuilder();
                String sortColumn = GetSortColumn(Contact.sortType);
                String secondarySortColumn = GetSortColumn(Contact.secondarysortType);
                queryData.Append("SELECT * FROM person where IsPrimary = 1 ");
                if (sortColumn != null)
                {
                    // trim(lower(...)) makes ordering ignore case and surrounding spaces; the
                    // secondary column is only added when a primary column was resolved.
                    queryData.Append("order by trim(lower(" + sortColumn + ")) ");
                    if (secondarySortColumn != null)
                    {
                        queryData.Append(", trim(lower(" + secondarySortColumn + ")) ");
                    }
                }
                // SQLite reads "LIMIT a,b" as offset a and count b, so SkipCount 20 and LimitCount
                // 10 return rows 21 to 30.
                queryData.Append("LIMIT " + SkipCount + "," + LimitCount);
                List<Contact> DBcontacts = Database.GetInstance().DatabaseConnection.Query<Contact>(queryData.ToString()).ToList();
                // Deleted-delta filtering happens after LIMIT, so a page can hold fewer than
                // LimitCount contacts even when more rows follow.
                storedContacts = DBcontacts.Where(item => !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Contact, EntityMobileDelta.DeltaTypes.Deleted).Exists(entityItem => entityItem.Identifier == item.Identifier)).ToList();
            }
            return storedContacts;
        }

        /// <summary>
        /// For each relation, takes the contact on the right side if its type is Contact, otherwise
        /// the left side; on the chosen side the external id wins over the local id. Relations with
        /// no contact side add nothing, and a contact named by two relations is added twice.
        /// </summary>
        public static List<Contact> GetContactsWithRelations(List<TangoRelation> relations)
        {
            List<Contact> storedContacts = new List<Contact>();

            // The lookups called inside take the same lock again; C# lock is re-entrant on the
            // same thread, so this nesting does not block.
            lock (Database.GetInstance().DatabaseLock)
            {
                foreach (var relation in relations)
                {
                    Contact storedContact = null;
                    if (relation.RightEntityType == EntityTypes.Contact)
                    {
                        if (relation.RightEntityExternalIdentifier != null)
                        {
                            storedContact = Contact.GetContactWithExternalIdentifier(relation.RightEntityExternalIdentifier);
                        }
                        else if (relation.RightEntityIdentifier != null)
                        {
                            storedContact = Contact.GetContactWithIdentifier(relation.RightEntityIdentifier);
                        }
                    }
                    else if (relation.LeftEntityType == EntityTypes.Contact)
                    {
                        if (relation.LeftEntityExternalIdentifier != null)
                        {
                            storedContact = Contact.GetContactWithExternalIdentifier(relation.LeftEntityExternalIdentifier);
                        }
                        else if (relation.LeftEntityIdentifier != null)
                        {
                            storedContact = Contact.GetContactWithIdentifier(relation.LeftEntityIdentifier);
                        }
                    }

                    if (storedContact != null)
                    {
                        if (storedContact != null && !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Contact, EntityMobileDelta.DeltaTypes.Deleted).Exists(item => item.Identifier == storedContact.Identifier))
                        {
                            storedContacts.Add(storedContact);
                        }
                    }
                }
            }

            return storedContacts;
        }

        /// <summary>
        /// A contact counts as not uploaded while it has no ExternalIdentifier.
        /// </summary>
        public static List<Contact> GetContactsNotUploaded()
        {
            List<Contact> storedContacts = new List<Contact>();

            lock (Database.GetInstance().DatabaseLock)
            {
                storedContacts = Database.GetInstance().DatabaseConnection.Table<Contact>().Where(item => item.ExternalIdentifier == null).ToList();
            }
            return storedContacts;
        }

        public static void InsertContact(Contact contact)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Insert(contact);
            }
        }

        /// <summary>
        /// The true argument asks SQLite.Net to insert the whole list inside one transaction.
        /// </summary>
        public static void InsertContact(List<Contact> contacts)
        {
            if (contacts == null)
            {
                throw new ArgumentNullException("contacts");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.InsertAll(contacts, true);
            }
        }

        public static void UpdateContact(Contact contact)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Update(contact);
            }
        }

        public static void UpdateContact(Contact contact,bool updateLastUpdatedUTC)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Update(contact);
            }
        }

        /// <summary>
        /// Finds the contact by the image's ExternalIdentifier, so a null ExternalIdentifier makes
        /// the lookup throw ArgumentNullException. Returns null and writes nothing when no contact
        /// matches.
        /// </summary>
        public static Contact UpdateContactWithImage(ContactImage contactImage)
        {
            if (contactImage == null)
            {
                throw new ArgumentNullException("contactImage");
            }

            Contact storedContact = Contact.GetContactWithExternalIdentifier(contactImage.ExternalIdentifier);
            if (storedContact != null)
            {
                storedContact.ContactImage = contactImage.Image;
                Contact.UpdateContact(storedContact);
            }
            return storedContact;
        }

        /// <summary>
        /// Looks up by local Identifier first and falls back to ExternalIdentifier, so a server
        /// copy that lacks the local id still finds its row. The two lookups and the write each
        /// lock separately, not as one step.
        /// </summary>
        public static void UpsertContact(Contact contact)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }

            Contact storedContact = contact.Identifier != null ? GetContactWithIdentifier(contact.Identifier) : null;

            if (storedContact == null && contact.ExternalIdentifier != null)
            {
                storedContact = GetContactWithExternalIdentifier(contact.ExternalIdentifier);
            }

            if (storedContact == null)
            {
                Contact.InsertContact(contact);
            }
            else
            {
                // Copies the stored row's Identifier onto the incoming object so a match found
                // only by ExternalIdentifier carries the local id into Update.
                contact.Identifier = storedContact.Identifier;
                Contact.UpdateContact(contact);
            }
        }

        /// <summary>
        /// Uses the same lookup order as UpsertContact without writing anything; true means either
        /// id matched a stored row.
        /// </summary>
        public static bool IsContactExisting(Contact contact)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }


            Contact storedContact = contact.Identifier != null ? GetContactWithIdentifier(contact.Identifier) : null;

            if (storedContact == null)
            {
                storedContact = contact.ExternalIdentifier != null ? GetContactWithExternalIdentifier(contact.ExternalIdentifier) : null;
            }

            if (storedContact != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes using the passed object and then removes the image file named on that object,
        /// not on the stored row; both null and "" count as no image.
        /// </summary>
        public static void DeleteContact(Contact contact)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Delete(contact);

                if (contact.ContactImage != null && contact.ContactImage != "")
                {
                    DependencyService.Get<IFileUtility>().DeleteImage(contact.ContactImage);
                }
            }
        }

        /// <summary>
        /// An unknown identifier does nothing. FirstOrDefault and First each run the query, and
        /// only the first matching row is deleted.
        /// </summary>
        public static void DeleteContactWithIdentifier(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                IEnumerable<Contact> storedContacts = Database.GetInstance().DatabaseConnection.Table<Contact>().Where(storedContact => identifier.Equals(storedContact.Identifier));

                if (storedContacts.FirstOrDefault() != null)
                {
                    Contact storedContact = storedContacts.First();
                    Database.GetInstance().DatabaseConnection.Delete(storedContact);
                    if (storedContact.ContactImage != null && storedContact.ContactImage != "")
                    {
                        DependencyService.Get<IFileUtility>().DeleteImage(storedContact.ContactImage);
                    }
                }
            }
        }

        public static void DeleteContactWithExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null)
            {
                throw new ArgumentNullException("externalIdentifier");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                IEnumerable<Contact> storedContacts = Database.GetInstance().DatabaseConnection.Table<Contact>().Where(storedContact => externalIdentifier.Equals(storedContact.ExternalIdentifier));

                if (storedContacts.FirstOrDefault() != null)
                {
                    Contact storedContact = storedContacts.First();
                    Database.GetInstance().DatabaseConnection.Delete(storedContact);
                    if (storedContact.ContactImage != null && storedContact.ContactImage != "")
                    {
                        DependencyService.Get<IFileUtility>().DeleteImage(storedContact.ContactImage);
                    }
                }
            }
        }

        /// <summary>
        /// Prefers a non-empty external id, then a non-empty local id; empty strings count as
        /// missing and both missing gives null. The changes below affect only the returned object,
        /// nothing is saved.
        /// </summary>
        public static Contact GetContactDetails(String identifier, String externalIdentifier)
        {
            Contact storedContact = null;


            if (externalIdentifier != null && externalIdentifier.Length > 0)
            {
                storedContact = Contact.GetContactWithExternalIdentifier(externalIdentifier);
            }
            else if (identifier != null && identifier.Length > 0)
            {
                storedContact = Contact.GetContactWithIdentifier(identifier);
            }

            if (storedContact == null)
            {
                return null;
            }

            if (storedContact.ContactType != null)
            {
                // Replaces the stored type id with its description for display.
                storedContact.ContactType = ExternalTypes.GetExternalTypeDescriptionWithIdAndType(storedContact.ContactType, ExternalEntityTypes.ContactTypes);
            }

            if (storedContact.Users != null)
            {
                Employee employee = null;
                // Each user whose ExternalIdentifier matches a stored Employee is swapped for that
                // Employee; unmatched users stay as they were. Assigning the list back
                // re-serializes it into _users on this object.
                storedContact.Users = storedContact.Users.Select(item => { item = ((employee = Employee.GetEmployeeWithExternalIdentifier (item.ExternalIdentifier)) != null) ? employee : item; return item; }).ToList ();
            }

            return storedContact;
        }

        /// <summary>
        /// The Equals call is turned into SQL by SQLite.Net; returns the first match or null.
        /// </summary>
        public static Contact GetContactWithExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null)
            {
                throw new ArgumentNullException("externalIdentifier");
            }

            Contact contact = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                IEnumerable<Contact> storedContacts = Database.GetInstance().DatabaseConnection.Table<Contact>().Where(storedContact => externalIdentifier.Equals(storedContact.ExternalIdentifier));

                if (storedContacts.FirstOrDefault() != null)
                {
                    contact = storedContacts.First();
                }
            }

            return contact;
        }

        public static Contact GetContactWithIdentifier(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            Contact contact = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                IEnumerable<Contact> storedContacts = Database.GetInstance().DatabaseConnection.Table<Contact>().Where(storedContact => identifier.Equals(storedContact.Identifier));

                if (storedContacts.FirstOrDefault() != null)
                {
                    contact = storedContacts.First();
                }
            }
            return contact;
        }

        /// <summary>
        /// Accepts an object that has at least one id and returns the stored row, matched by local
        /// Identifier first, then by ExternalIdentifier, all under one lock. Both ids null throws
        /// with the name "identifier"; a null argument throws NullReferenceException on the first
        /// check.
        /// </summary>
        public static Contact GetFullContact(Contact serverContact)
        {
            if (serverContact.Identifier == null && serverContact.ExternalIdentifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            Contact storedContact = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                IEnumerable<Contact> storedContacts = null;

                if (serverContact.Identifier != null)
                {
                    storedContacts = Database.GetInstance().DatabaseConnection.Table<Contact>().Where(item => serverContact.Identifier.Equals(item.Identifier));

                    if (storedContacts.FirstOrDefault() != null)
                    {
                        storedContact = storedContacts.First();
                    }
                }

                if (storedContact == null && serverContact.ExternalIdentifier != null)
                {
                    storedContacts = Database.GetInstance().DatabaseConnection.Table<Contact>().Where(item => serverContact.ExternalIdentifier.Equals(item.ExternalIdentifier));

                    if (storedContacts.FirstOrDefault() != null)
                    {
                        storedContact = storedContacts.First();
                    }
                }
            }

            return storedContact;
        }

        /// <summary>
        /// Counts every row, including non-primary contacts and ones with a Deleted delta.
        /// </summary>
        public static int GetContactsCount()
        {
            int count = 0;
            lock (Database.GetInstance().DatabaseLock)
            {
                count = Database.GetInstance().DatabaseConnection.Table<Contact>().Count();
            }
            return count;
        }

		public static int GetPrimaryContactsCount()
		{
			int count = 0;
			lock (Database.GetInstance().DatabaseLock)
			{
				count = Database.GetInstance().DatabaseConnection.Table<Contact>().Where(item => item.IsPrimary == true).Count();
			}
			return count;
		}

		/// <summary>
		/// Only schedules the search and returns immediately; results arrive through
		/// IonicCallback.SearchContact on the background search thread, and any exception inside
		/// only triggers IonicCallback.HideSpinner.
		/// </summary>
		public static void SearchContact(string text)
		{
			if (text == null)	
			{
				throw new ArgumentNullException("text");
			}

			ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(() =>
			{

				List<Contact> contacts = new List<Contact>();

				StringBuilder queryData = new StringBuilder();

				lock (Database.GetInstance().DatabaseLock)
				{
					try
					{
						queryData.Append("SELECT * FROM person ");
						queryData.Append("WHERE ");
						queryData.Append("IsPrimary = 1 AND ");
						// IFNULL keeps one null column from turning the whole concatenation into
						// NULL. The columns are joined with no separator, so a pattern may match
						// across two fields.
						queryData.Append("(IFNULL(FirstName,'') || IFNULL(LastName,'') || IFNULL(DisplayName,'') || IFNULL(Title,'') || IFNULL(AccountNumber,'') || IFNULL(_addresses,'') || IFNULL(_emailAddresses,'') || IFNULL(_phonenumbers,'') || IFNULL(CompanyName,'')) like ? ");
						String sortColumn = GetSortColumn(Contact.sortType);
						String secondarySortColumn = GetSortColumn(Contact.secondarysortType);

						if (sortColumn != null)
						{
							queryData.Append("order by lower(" + sortColumn + ")");

							if (secondarySortColumn != null)
							{
								queryData.Append(", lower(" + secondarySortColumn + ")");
							}
						}

                        // The term is bound as a parameter. Example: "  Jo Smi " is trimmed,
                        // lowered and spaced into "%jo%smi%", which matches FirstName "John"
                        // followed by LastName "Smith"; SQLite's LIKE also ignores ASCII case.
                        IEnumerable<Contact> contactsresults = Database.GetInstance().DatabaseConnection.Query<Contact>(queryData.ToString(), "%" + text.Trim().ToLower().Replace(" ", "%") + "%");

						contacts = contactsresults != null ? contactsresults.ToList() : new List<Contact>();

						if (contacts != null)
						{
							List<EntityMobileDelta> DeletedContactMobileDeltas = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Contact, EntityMobileDelta.DeltaTypes.Deleted);
							if (DeletedContactMobileDeltas != null && DeletedContactMobileDeltas.Count() > 0)
							{
								foreach (EntityMobileDelta deletedContactMobileDelta in DeletedContactMobileDeltas)
								{
									// Removes every result that has a Deleted delta, as the paging
									// method does.
									contacts.RemoveAll(item => item.Identifier == deletedContactMobileDelta.Identifier);
								}
							}
						}

						IonicCallback.SearchContact(contacts, (contacts != null));
					}
					catch (Exception)
					{
						IonicCallback.HideSpinner();
					}
				}

			}, 0);
		}
			
		/// <summary>
		/// When the text has any digit, every non-digit is stripped, e.g. "+1 (555) 010-2" becomes
		/// "15550102"; text without digits, such as "N/A", is only lowercased. Null text makes
		/// Regex.IsMatch throw ArgumentNullException.
		/// </summary>
		public static string FormatTelNumber (string text)
		{
			if (Regex.IsMatch(text, @"\d"))
			{
				text = new Regex("[^\\d]").Replace(text, "").Trim();
			}

			return text.ToLower ();
		}

		public static void ApplyFilter(String filter)
		{
			Contact.filterString = filter;
		}

		/// <summary>
		/// Loads each contact named by an Added delta; deltas whose contact is gone are skipped.
		/// The ContactImage swap below changes only the returned object, so the stored row keeps
		/// its original reference.
		/// </summary>
		public static List<Contact> GetContactsWithAdded()
		{
			List<Contact> storedContacts = new List<Contact>();
			lock (Database.GetInstance().DatabaseLock)
			{
				foreach (EntityMobileDelta entityMobileDelta in EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Contact, EntityMobileDelta.DeltaTypes.Added))
				{
					Contact storedContact = GetContactWithIdentifier(entityMobileDelta.Identifier);

					if (storedContact != null && storedContact.ContactImage != null && storedContact.ContactImage != "")
					{
						IFileUtility fileUtilityInstance = DependencyService.Get<IFileUtility>();
						storedContact.ContactImage = fileUtilityInstance.GetImage(storedContact.ContactImage);
					}

					if (storedContact != null)
					{
						storedContacts.Add(storedContact);
					}
				}
			}
			return storedContacts;
		}

		/// <summary>
		/// Same as GetContactsWithAdded but driven by Updated deltas.
		/// </summary>
		public static List<Contact> GetContactsWithUpdated()
		{
			List<Contact> storedContacts = new List<Contact>();
			lock (Database.GetInstance().DatabaseLock)
			{
				foreach (EntityMobileDelta entityMobileDelta in EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Contact, EntityMobileDelta.DeltaTypes.Updated))
				{
					Contact storedContact = GetContactWithIdentifier(entityMobileDelta.Identifier);

					if (storedContact != null && storedContact.ContactImage != null && storedContact.ContactImage != "")
					{
						IFileUtility fileUtilityInstance = DependencyService.Get<IFileUtility>();
						storedContact.ContactImage = fileUtilityInstance.GetImage(storedContact.ContactImage);
					}

					if (storedContact != null)
					{
						storedContacts.Add(storedContact);
					}
				}
			}
			return storedContacts;
		}

		/// <summary>
		/// Returns the ExternalIdentifier of each locally present contact with a Deleted delta; a
		/// contact that was never uploaded contributes a null entry.
		/// </summary>
		public static List<String> GetContactIdsWithDeleted()
		{
			List<String> storedContactIds = new List<String>();

			lock (Database.GetInstance().DatabaseLock)
			{
				foreach (EntityMobileDelta entityMobileDelta in EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Contact, EntityMobileDelta.DeltaTypes.Deleted))
				{
					Contact storedContact = GetContactWithIdentifier(entityMobileDelta.Identifier);

					if (storedContact != null)
					{
						storedContactIds.Add(storedContact.ExternalIdentifier);
					}
				}
			}
			return storedContactIds;
		}

		/// <summary>
		/// Gathers the relations TangoRelation reports for sync where both sides are contacts.
		/// </summary>
		public static List<TangoRelation> GetContactRelationsForSync()
		{
			List<TangoRelation> relations = new List<TangoRelation>();

			lock (Database.GetInstance().DatabaseLock)
			{
				relations.AddRange(TangoRelation.GetRelationsForSync(EntityTypes.Contact, EntityTypes.Contact));
			}
			return relations;
		}

		/// <summary>
		/// True when no row other than the one with this identifier has the same account number.
		/// Example: editing contact "A" with number "100" stays unique when only A holds "100".
		/// </summary>
		public static bool ContactAccountNumberIsUnique(string accountNumber, string identifier)
		{
			if (accountNumber == null)
			{
				throw new ArgumentNullException("accountNumber");
			}

			bool isUnique = true;
			lock (Database.GetInstance().DatabaseLock)
			{
				IEnumerable<Contact> storedContacts = Database.GetInstance().DatabaseConnection.Table<Contact>().Where(storedContact => accountNumber.Equals(storedContact.AccountNumber) && !identifier.Equals(storedContact.Identifier));

				isUnique = storedContacts.FirstOrDefault() == null;
			}

			return isUnique;
		}

		/// <summary>
		/// The non-null Identifier predicate selects every row with an id; no image files are
		/// removed.
		/// </summary>
		public static void DeleteAll()
		{
			lock (Database.GetInstance().DatabaseLock)
			{
				Database.GetInstance().DatabaseConnection.Table<Contact>().Delete(item => item.Identifier != null);
			}
		}

		/// <summary>
		/// Serialized as a list into the _phonenumbers column.
		/// </summary>
		public class PhoneNumber
		{
			public string Identifier { get;set; }
			public string Extension { get;set; }
			public string Type { get;set; }
			public string ContactNumber { get;set; }
			public string Label { get;set; }
			public string LabelIcon { get;set; }
			public bool IsPrimary { get;set; }
			public bool IsMobile { get;set; }
			public bool AllowExtension { get;set; }
		}

		public enum PhoneType
		{
			PrimaryNumber,
			WorkNumber,
			HomeNumber,
			MobileNumber,
			AlternateNumber,
			InternationalNumber,
			SchedulePhoneNumber,
			OtherNumber
		}

		public string AccountManager { get; set; }
		public string AccountNumber { get; set; }

		/// <summary>
		/// Stored column holding the address list as JSON; JsonIgnore keeps the raw text out of a
		/// contact's JSON, where Addresses carries it instead.
		/// </summary>
		[JsonIgnore]
		public String _addresses { get; set; }

		/// <summary>
		/// Each read deserializes a new list, so editing the returned list does not change the
		/// contact; assign the list back to store it. Assigning null stores the text "null", which
		/// reads back as null.
		/// </summary>
		[Ignore]
		public List<Address> Addresses
		{
			get
			{
				if (_addresses == null) return null;
				return JsonConvert.DeserializeObject<List<Address>>(_addresses);
			}
			set
			{
				_addresses = JsonConvert.SerializeObject(value);
			}
		}

		public class Address
		{
			/// <summary>
			/// Every text field starts as an empty string instead of null.
			/// </summary>
			private Address() {
				this.addressLine1 = "";
				this.addressLine2 = "";
				this.addressLine3 = "";
				this.addressLine4 = "";
				this.city = "";
				this.state = "";
				this.zip = "";
				this.country = "";
			}
			public String Identifier { get;set; }
			public String addressLine1 { get;set; }
			public String addressLine2 { get;set; }
			public String addressLine3 { get;set; }
			public String addressLine4 { get;set; }
			public String city { get;set; }
			public String state { get;set; }
			public String zip { get;set; }
			public String country { get;set; }
		}

		public String ContactType { get; set; }
		public String DOB { get; set; }
		
		/// <summary>
		/// JSON column for EmailAddresses, searched as raw text by SearchContact.
		/// </summary>
		[JsonIgnore]
		public String _emailAddresses { get; set; }

		/// <summary>
		/// Same pattern as Addresses: a fresh list on every read, re-serialized only on assignment.
		/// </summary>
		[Ignore]
		public List<Email> EmailAddresses
		{
			get
			{
				if (_emailAddresses == null) return null;
				return JsonConvert.DeserializeObject<List<Email>>(_emailAddresses);
			}
			set
			{
				_emailAddresses = JsonConvert.SerializeObject(value);
			}
		}

		public class Email
		{
			public string Identifier { get; set; }
			public string Type { get; set; }
			public string EmailAddress { get; set; }
		}

		/// <summary>
		/// JSON column for PhoneNumbers; search matches the raw JSON, so digits are found as
		/// stored, spaces included.
		/// </summary>
		[JsonIgnore]
		public String _phonenumbers { get; set; }

		[Ignore]
		public List<PhoneNumber> PhoneNumbers
		{
			get
			{
				if (_phonenumbers == null) return null;
				return JsonConvert.DeserializeObject<List<PhoneNumber>>(_phonenumbers);
			}
			set
			{
				_phonenumbers = JsonConvert.SerializeObject(value);
			}
		}

		public String EntityType { get; set; }
		public String FacebookURL { get; set; }
		public String LinkdinURL { get; set; }
		public String WebSiteURL { get; set; }
		public String TwitterURL { get; set; }
		public String Title { get; set; }
		public String FirstName { get; set; }
		public String LastName { get; set; }
		public String MiddleName { get; set; }
		public String CompanyName { get; set; }
		public Boolean IsCompany { get; set; }
		public String Position { get; set; }
		public String Prefix { get; set; }
		public String Suffix { get; set; }
		public String FYE { get; set; }

		/// <summary>
		/// Indexed because the paging query, the search and GetPrimaryContactsCount all filter on
		/// it.
		/// </summary>
		[Indexed]
		public bool IsPrimary { get; set; }

		/// <summary>
		/// JSON column for Users; GetContactDetails rewrites it through the Users setter.
		/// </summary>
		[JsonIgnore]
		public String _users { get; set; }
		[Ignore]
		public List<Employee> Users
		{
			get
			{
				if (_users == null) return null;
				return JsonConvert.DeserializeObject<List<Employee>>(_users);
			}
			set
			{
				_users = JsonConvert.SerializeObject(value);
			}
		}

		public String avatarBGColor { get; set; }

		#endregion

		#region Overidden Methods

		/// <summary>
		/// Builds a lowercase text of names, title, account number, e-mails, address parts (city,
		/// country, state, zip in that order), phone numbers with spaces removed and extensions.
		/// Every part is prefixed by a space, so FirstName "Ann" and LastName "Lee" give " ann
		/// lee", and no fields give "". Each list property read deserializes its JSON again.
		/// </summary>
		public override string ToString()
		{
			string concernTotal = "";
			if (FirstName != null)
			{
				concernTotal = concernTotal + " " + FirstName ;
			}
			if (LastName != null)
			{
				concernTotal = concernTotal + " " + LastName ;
			}
			if (DisplayName != null)
			{
				concernTotal = concernTotal + " " + DisplayName ;
			}

			if (Title != null)
			{
				concernTotal = concernTotal + " " + Title ;
			}
			if (AccountNumber != null)
			{
				concernTotal = concernTotal + " " + AccountNumber ;
			}
			if (EmailAddresses != null)
			{
				foreach (Email email in EmailAddresses)
				{
					if (email != null && email.EmailAddress != null)
					{
						concernTotal = concernTotal + " " + email.EmailAddress ;
					}
				}
			}
			if (Addresses != null)
			{
				foreach (Address address in Addresses)
				{
					if (address != null)
					{
						if (address.addressLine1 != null && !address.addressLine1.Equals(""))
						{
							concernTotal = concernTotal + " " + address.addressLine1 ;
						}
						if (address.addressLine2 != null && !address.addressLine2.Equals(""))
						{
							concernTotal = concernTotal + " " + address.addressLine2 ;
						}
						if (address.addressLine3 != null && !address.addressLine3.Equals(""))
						{
							concernTotal = concernTotal + " " + address.addressLine3 ;
						}
						if (address.addressLine4 != null && !address.addressLine4.Equals(""))
						{
							concernTotal = concernTotal + " " + address.addressLine4 ;
						}
						if (address.city != null && !address.city.Equals(""))
						{
							concernTotal = concernTotal + " " + address.city ;
						}
						if (address.country != null && !address.country.Equals(""))
						{
							concernTotal = concernTotal + " " + address.country ;
						}
						if (address.state != null && !address.state.Equals(""))
						{
							concernTotal = concernTotal + " " + address.state ;
						}
						if (address.zip != null && !address.zip.Equals(""))
						{
							concernTotal = concernTotal + " " + address.zip ;
						}
					}
				}
			}
			if (PhoneNumbers != null)
			{
				foreach(PhoneNumber phoneNumber in PhoneNumbers)
				{
					if (phoneNumber != null)
					{
						if (phoneNumber.ContactNumber != null && !phoneNumber.ContactNumber.Equals(""))
						{
							concernTotal = concernTotal + " " + phoneNumber.ContactNumber.Replace(" ","");
						}
						if (phoneNumber.Extension != null && !phoneNumber.Extension.Equals(""))
						{
							concernTotal = concernTotal + " " + phoneNumber.Extension ;
						}
					}
				}
			}
			return concernTotal.ToLower();
		}

		#endregion
	}
}
