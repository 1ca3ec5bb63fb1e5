using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;
using Newtonsoft.Json;

namespace VelneNia.DataAccessLayer
{
    [Table("ExternalTypes")]
    public class ExternalTypes :BaseEntity
    {
        [JsonIgnore]
        public String _type { get; set; }
        /// <summary>
        /// Not mapped to a column. Reads and writes go through _type, so the stored value is the
        /// JSON text of the enum.
        /// </summary>
        [Ignore]
        public ExternalEntityTypes type {
            // A row with no stored kind reads as ContactTypes rather than failing to deserialize.
            get {
                if(_type == null){
                    return ExternalEntityTypes.ContactTypes;
                }else{
                    return JsonConvert.DeserializeObject<ExternalEntityTypes>(_type);
                }

            }
            set {
                // Overwrites _type, so list queries on GetExternalTypes must pass this same JSON
                // text to match.
                _type = JsonConvert.SerializeObject(value);
            }
        }
        public ExternalTypes ()
        {
          
        }
        /// <summary>
        /// Creates the ExternalTypes table on the shared connection. These three structure methods
        /// take no DatabaseLock, unlike the data methods below.
        /// </summary>
        public static void CreateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.CreateTable<ExternalTypes>();
        }

        public static void ClearDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.DropTable<ExternalTypes>();
        }

        /// <summary>
        /// Brings an existing table in line with the current properties of this class.
        /// </summary>
        public static void MigrateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.MigrateTable<ExternalTypes>();
        }

        /// <summary>
        /// Lists every row whose stored _type text equals externalEntityType exactly, ordered by
        /// Description. Returns an empty list when nothing matches.
        /// </summary>
        public static List<ExternalTypes> GetExternalTypes(string externalEntityType)
        {
            // Instantiate query store
            List<ExternalTypes> queryStore = new List<ExternalTypes>();

            // Excute query statement
            lock (Database.GetInstance().DatabaseLock)
            {
                // The whole query runs and is materialised with ToList inside the lock, so no
                // enumeration happens after the lock is released.
                queryStore = Database.GetInstance().DatabaseConnection.Table<ExternalTypes>()
                    .Where(storedExternalType => storedExternalType._type==externalEntityType)
                    .OrderBy(et => et.Description)
                    .ToList();
            }


            // Return query store
            return queryStore;

        }


        /// <summary>
        /// Inserts one row. Throws ArgumentNullException on null.
        /// </summary>
        public static void InsertExternalType(ExternalTypes externalType)
        {
            if (externalType == null)
            {
                throw new ArgumentNullException("externalType");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                // If Id is null creates new one for passed objec
                if (externalType.Identifier == null)
                {
                    // A missing Identifier is given a new GUID string before the insert, so the
                    // caller's object carries the key afterwards.
                    externalType.Identifier = Guid.NewGuid().ToString();
                }

                Database.GetInstance().DatabaseConnection.Insert(externalType);
            }

        }

        /// <summary>
        /// Method to insert new records into database
        /// </summary>
        /// <param name="externalTypes">external types to be inserted</param>
        /// <returns>void</returns>
        public static void InsertExternalType(List<ExternalTypes> externalTypes)
        {
            if (externalTypes == null)
            {
                throw new ArgumentNullException("externalTypes");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                // The list is inserted inside one transaction. Unlike the single insert, no
                // Identifier is filled in here.
                Database.GetInstance().DatabaseConnection.InsertAll(externalTypes, true);
            }

        }

        /// <summary>
        /// Method to update dynamic information into database
        /// </summary>
        /// <param name="externalTypes">object externalType to be updated</param>
        /// <returns>void</returns>
        public static void UpdateExternalType(ExternalTypes externalTypes)
        {
            if (externalTypes == null)
            {
                throw new ArgumentNullException("externalTypes");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Update(externalTypes);
            }

        }


        /// <summary>
        /// Upsert. If id exists, UPDATE else INSERT
        /// </summary>
        /// <param name="externalTypes"></param>
        public static void UpsertExternalType(ExternalTypes externalTypes)
        {
            if (externalTypes == null)
            {
                throw new ArgumentNullException("externalTypes");
            }

            // ExternalIdentifier is replaced by an empty string when null, because the lookup
            // throws on a null id. The match is by outside code and kind, not by Identifier.
            ExternalTypes existingexternalTypes = GetExternalTypeWithIdAndType(externalTypes.ExternalIdentifier??"",externalTypes.type);

            // External Type not found, insert
            if (existingexternalTypes == null)
            {
                // Goes through the single insert, so a missing Identifier still gets a GUID.
                InsertExternalType(externalTypes);

                // External Type found, update
            }
            else
            {
                // Update matches on the object's own key, not on the outside code used for the
                // lookup above, so a missing key is taken from the stored row.
                if (externalTypes.Identifier == null)
                {
                    externalTypes.Identifier = existingexternalTypes.Identifier;
                }
                UpdateExternalType(externalTypes);
            }
        }



        /// <summary>
        /// Method to delete all records from database
        /// </summary>
        /// <returns>void</returns>
        public static void DeleteExternalTypes()
        {
            // Clears all rows of this table but keeps its structure.
            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.DeleteAll<ExternalTypes>();
            }

        }

        /// <summary>
        /// Method to delete type from Database
        /// </summary>
        /// <param name="externalTypes">Type object to be deleted</param>
        /// <returns>void</returns>
        public static void DeleteExternalTypes(ExternalTypes externalTypes)
        {
            if (externalTypes == null)
            {
                throw new ArgumentNullException("externalTypes");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Delete(externalTypes);
            }
        }
    

        /// <summary>
        /// Method to return external type object based on id and type 
        /// </summary>
        /// <param name="id">unique code for external type</param>
        /// <param name="entitytype">type of externa type</param>
        /// <returns>External Type Obeject nullable</returns>
        public static ExternalTypes GetExternalTypeWithIdAndType(String id, ExternalEntityTypes entitytype)
        {
            // Null Identificator exception
            if (id == null)
            {
                throw new ArgumentNullException("Id");
            }

            // Stays null when no row matches, so callers must handle a null result.
            ExternalTypes existingexternalType = null;

            // Query database for external type ID
            lock (Database.GetInstance().DatabaseLock)
            {
                var resultexternalType = Database.GetInstance().DatabaseConnection.Table<ExternalTypes>()
                                        .Where(storedexternalType => id.Equals(storedexternalType.ExternalIdentifier) && storedexternalType._type.Equals((object)(int)entitytype));

                // Match found
                if (resultexternalType.FirstOrDefault() != null)
                {
                    // Both FirstOrDefault and First run inside the lock, so they see the same
                    // table state.
                    existingexternalType = resultexternalType.First();
                }
            }

            // Return either NULL (default value) or match
            return existingexternalType;
        }

        /// <summary>
        /// Same lookup as GetExternalTypeWithIdAndType, but it returns text for display.
        /// </summary>
        public static string GetExternalTypeDescriptionWithIdAndType(String id, ExternalEntityTypes entitytype)
        {
            // Null Identificator exception
            if (id == null)
            {
                throw new ArgumentNullException("Id");
            }

            ExternalTypes existingexternalType = null;

            // Query database for external type ID
            lock (Database.GetInstance().DatabaseLock)
            {
                var resultexternalType = Database.GetInstance().DatabaseConnection.Table<ExternalTypes>()
                                        .Where(storedexternalType => id.Equals(storedexternalType.ExternalIdentifier) && storedexternalType._type.Equals((object)(int)entitytype));

                // Match found
                if (resultexternalType.FirstOrDefault() != null)
                {
                    existingexternalType = resultexternalType.First();
                }
            }

            // Return either the id itself or the description of the match
            if (existingexternalType == null)
            {
                // When no row matches, the outside code itself is returned, so the result is never
                // null for a non-null id.
                return id;
            }
            else
            {
                return existingexternalType.Description;
            }
        }
    }
}
