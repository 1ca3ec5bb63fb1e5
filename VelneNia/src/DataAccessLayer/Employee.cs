using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite.Net;
using SQLite.Net.Attributes;

namespace VelneNia.DataAccessLayer
{
    [Table("Employee")]
    public class Employee : BaseEntity
    {
        /// <summary>
        ///     Create data structure in local database.
        /// </summary>
        public static void CreateDatabaseStructure()
        {
            // Runs without taking DatabaseLock, unlike the row operations below.
            Database.GetInstance().DatabaseConnection.CreateTable<Employee>();
        }

        /// <summary>
        ///     Clear data structure in local database.
        /// </summary>
        public static void ClearDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.DropTable<Employee>();
        }

        /// <summary>
        ///     Migrate data structure in local database.
        /// </summary>
        public static void MigrateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.MigrateTable<Employee>();
        }

        /// <summary>
        ///     Get collection of objects stored on local database.
        /// </summary>
        /// <returns>List of objects in local storage.</returns>
        public static List<Employee> GetEmployees()
        {
            // The initial empty list is always replaced inside the lock.
            var result = new List<Employee>();
            lock (Database.GetInstance().DatabaseLock)
            {
                result = Database.GetInstance().DatabaseConnection.Table<Employee>().ToList();
            }
            return result;
        }

        /// <summary>
        ///     Creates new object in local database.
        /// </summary>
        /// <param name="employee">Object to be created in local database.</param>
        public static void InsertEmployee(Employee employee)
        {
            if (employee == null) throw new ArgumentNullException("employee");

            lock (Database.GetInstance().DatabaseLock)
            {
                // Filling in the id inside the lock means the caller's object carries the
                // generated id after the insert.
                if (employee.Identifier == null) employee.Identifier = Guid.NewGuid().ToString();
                Database.GetInstance().DatabaseConnection.Insert(employee);
            }
        }

        /// <summary>
        ///     Creates list of new objects in local database
        /// </summary>
        /// <param name="employees">Objects to be created in local database.</param>
        public static void InsertEmployee(List<Employee> employees)
        {
            if (employees == null) throw new ArgumentNullException("employees");

            lock (Database.GetInstance().DatabaseLock)
            {
                // The true argument wraps all inserts in a single transaction, so a failure
                // partway leaves none of the list stored; ids are not filled in here.
                Database.GetInstance().DatabaseConnection.InsertAll(employees, true);
            }
        }

        /// <summary>
        ///     Update existing object in local database.
        /// </summary>
        /// <param name="employee">Existing object with updated values.</param>
        public static void UpdateEmployee(Employee employee)
        {
            if (employee == null) throw new ArgumentNullException("employee");

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Update(employee);
            }
        }

        /// <summary>
        ///     Update object in local database if locally available and create new if not locally available.
        /// </summary>
        /// <param name="employee">Existing object with updated values or new object.</param>
        public static void UpsertEmployee(Employee employee)
        {
            if (employee == null) throw new ArgumentNullException("employee");

            // Runs outside the lock, so the lookup and the following insert or update are not
            // atomic with respect to other threads.
            var storedEmployee = GetEmployeeWithExternalIdentifier(employee.ExternalIdentifier);

            if (storedEmployee == null)
            {
                // Insert assigns a new Guid as Identifier only when it is null.
                InsertEmployee(employee);
            }
            else
            {
                // Reuses the stored row's internal id so Update targets the existing row; the
                // incoming object's own id is overwritten.
                employee.Identifier = storedEmployee.Identifier;
                employee.LastModified = DateTime.UtcNow;

                UpdateEmployee(employee);
            }
        }

        /// <summary>
        ///     Delete object from local database.
        /// </summary>
        /// <param name="employee">Existing object to be deleted.</param>
        public static void DeleteEmployee(Employee employee)
        {
            if (employee == null) throw new ArgumentNullException("employee");

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Delete(employee);
            }
        }

        /// <summary>
        ///     Get object from local database with identifier.
        /// </summary>
        /// <param name="identifier">Identifier for object.</param>
        /// <returns>Existing object or null.</returns>
        public static Employee GetEmployeeWithIdentifier(string identifier)
        {
            if (identifier == null) throw new ArgumentNullException("identifier");

            Employee employee = null;

            lock (Database.GetInstance().DatabaseLock)
            {
                // Comparing from the argument side keeps a null stored Identifier from raising;
                // the argument itself is checked for null above.
                var storedEmployees = from storedEmployee in Database.GetInstance().DatabaseConnection.Table<Employee>() where identifier.Equals(storedEmployee.Identifier) select storedEmployee;

                // FirstOrDefault and First each run the query, so the table is read twice when a
                // match exists.
                if (storedEmployees.FirstOrDefault() != null)
                {
                    employee = storedEmployees.First();
                }
            }

            return employee;
        }

        /// <summary>
        ///     Get object from local database with external identifier.
        /// </summary>
        /// <param name="externalIdentifier">External identifier for object.</param>
        /// <returns>Existing object or null.</returns>
        public static Employee GetEmployeeWithExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null) throw new ArgumentNullException("externalIdentifier");

            Employee employee = null;

            lock (Database.GetInstance().DatabaseLock)
            {
                var storedEmployees = from storedEmployee in Database.GetInstance().DatabaseConnection.Table<Employee>() where externalIdentifier.Equals(storedEmployee.ExternalIdentifier) select storedEmployee;

                if (storedEmployees.FirstOrDefault() != null)
                {
                    employee = storedEmployees.First();
                }
            }

            return employee;
        }

        /// <summary>
        ///     Get object from local database with login user.
        /// </summary>
        /// <param name="loginUser">Login user for object.</param>
        /// <returns>Existing object or null.</returns>
        public static Employee GetEmployeeWithLoginUser(string loginUser)
        {
            if (loginUser == null) throw new ArgumentNullException("loginUser");

            Employee employee = null;

            lock (Database.GetInstance().DatabaseLock)
            {
                // Both sides are lower-cased so the login match ignores case; a stored row whose
                // Email is null may make this comparison fail.
                var storedEmployees = from storedEmployee in Database.GetInstance().DatabaseConnection.Table<Employee>() where loginUser.ToLower().Equals(storedEmployee.Email.ToLower()) select storedEmployee;

                if (storedEmployees.FirstOrDefault() != null)
                {
                    employee = storedEmployees.First();
                }
            }

            return employee;
        }

        /// <summary>
        ///     Deletes all objects from local database.
        /// </summary>
        public static void DeleteAll()
        {
            lock (Database.GetInstance().DatabaseLock)
            {
                // The predicate matches every row with an id, leaving the table itself and any
                // rows whose Identifier is null.
                Database.GetInstance().DatabaseConnection.Table<Employee>().Delete(item=> item.Identifier != null);
            }
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MiddleInitial { get; set; }

        public string Email { get; set; }

        public bool isGroup { get; set; }

        public bool isExternal { get; set; }

        /// <summary>
        /// Excluded from JSON so serialized employees carry only the typed PhoneNumbers list, while
        /// SQLite still persists this raw text column.
        /// </summary>
        [JsonIgnore]
        public string _phoneNumbers { get; set; }

        /// <summary>
        /// Not a column; the getter deserializes a new list on every read, so changing the returned
        /// list's items has no effect until the whole list is assigned back through the setter.
        /// </summary>
        [Ignore]
        public List<Contact.PhoneNumber> PhoneNumbers
        {
            get
            {
                if (_phoneNumbers == null) return null;
                return JsonConvert.DeserializeObject<List<Contact.PhoneNumber>>(_phoneNumbers);
            }
            // Assigning null stores the JSON text "null", not a null column, so the getter then
            // deserializes it back to null instead of taking its early return.
            set { _phoneNumbers = JsonConvert.SerializeObject(value); }
        }
    }
}
