using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;
using VelneNia.Utilities;
using VelneNia.IonicRelated;
using SQLite.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace VelneNia.DataAccessLayer
{
    [TableAttribute("ToDos")]
    public class ToDos : DocketableEntity
    {
        /// <summary>
        /// Static, so one value is shared by every caller in the process; ApplyFilter replaces it.
        /// </summary>
        private static string filterString;

        public static void CreateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.CreateTable<ToDos>();
        }

        public static void ClearDatabaseStructure()
        {
            // Drops the table together with all its rows. CreateDatabaseStructure must run again
            // before any other method here touches the table.
            Database.GetInstance().DatabaseConnection.DropTable<ToDos>();
        }

        public static void MigrateDatabaseStructure()
        {
            Database.GetInstance().DatabaseConnection.MigrateTable<ToDos>();
        }

        /**
         * will return all todos that belong to the current user or to one of the user's groups
         * */
        public static List<ToDos> GetToDos()
        {
            // Only a default; the lock block below always replaces it.
            List<ToDos> todos = new List<ToDos>();
            string itemIdentifier = IdentityLookup.GetIdentifier(EntityTypes.Users, IdentityLookup.currentUser);
            List<TangoRelation> userGroupRelations = TangoRelation.GetRelationsWithRightIdentifier(itemIdentifier, EntityTypes.Users, EntityTypes.Users);
            lock (Database.GetInstance().DatabaseLock) 
            {
                // The whole table is loaded with AsEnumerable and filtered in C#, because Users is
                // an Ignore property rebuilt from the _users JSON and cannot be turned into SQL.
                // Each Users read parses that JSON again, and a null Users counts as no users,
                // which excludes the row.
                todos = Database.GetInstance().DatabaseConnection.Table<ToDos>().AsEnumerable()
                    .Where(storedTodo => (storedTodo.Users ?? new List<Employee>()).Any(user => user.ExternalIdentifier == IdentityLookup.currentUser ||
                            userGroupRelations.Any(group => group.LeftEntityExternalIdentifier == user.ExternalIdentifier))).ToList();
                // Runs inside the lock here; GetToDosAsync makes the same call after releasing it.
                StringUtils.PreFillInformation(todos);
            }

            return todos;
        }

        public static List<ToDos> GetToDosAsync(int SkipCount, int LimitCount) {
            List<ToDos> todos = new List<ToDos>();
            
            lock (Database.GetInstance().DatabaseLock) {
                // Skip and Take apply after the in-memory filter and follow table order. For
                // example, SkipCount 20 and LimitCount 10 return matches 21 to 30, or fewer if
                // fewer match.
                todos = Database.GetInstance().DatabaseConnection.Table<ToDos>().AsEnumerable()
                    .Where(storedTodo => (storedTodo.Users ?? new List<Employee>()).Any(user => user.ExternalIdentifier == IdentityLookup.currentUser)).Skip(SkipCount).Take(LimitCount).ToList();
            }
            StringUtils.PreFillInformation(todos);
            return todos;
        }

        public static List<ToDos> GetToDosWithRelations(List<TangoRelation> relations) {
            List<ToDos> todos = new List<ToDos>();

            lock (Database.GetInstance().DatabaseLock) {
                foreach (TangoRelation relation in relations) {
                    ToDos todo = null;
                    if (relation.RightEntityType == EntityTypes.ToDos) {
                        if (relation.RightEntityExternalIdentifier != null) {
                            // GetToDosWithExternalIdentifier takes DatabaseLock again while this
                            // method holds it. That works because lock is reentrant on the same
                            // thread.
                            todo = ToDos.GetToDosWithExternalIdentifier(relation.RightEntityExternalIdentifier);
                        }
                        else if (relation.RightEntityIdentifier != null) {
                            todo = ToDos.GetToDosWithIdentifier(relation.RightEntityIdentifier);
                        }
                    }
                    else if (relation.LeftEntityType == EntityTypes.ToDos) {
                        if (relation.LeftEntityExternalIdentifier != null) {
                            todo = ToDos.GetToDosWithExternalIdentifier(relation.LeftEntityExternalIdentifier);
                        }
                        else if (relation.LeftEntityIdentifier != null) {
                            todo = ToDos.GetToDosWithIdentifier(relation.LeftEntityIdentifier);
                        }
                    }
                    if (todo != null) {
                        if (!EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ToDos, EntityMobileDelta.DeltaTypes.Deleted).Exists(
                            item => item.Identifier == todo.Identifier)) {
                            todos.Add(todo);
                        }
                    }
                }
            }

            return todos;
        }

        /**
         * to check if all todos have been uploaded to the server 
         * */
        public static List<ToDos> GetToDosNotUploaded()
        {
            List<ToDos> todosList = new List<ToDos>();
            lock (Database.GetInstance().DatabaseLock)
            {
                // A null ExternalIdentifier marks a row that has no server identifier yet.
                todosList = Database.GetInstance().DatabaseConnection.Table<ToDos>().Where(item => item.ExternalIdentifier == null).ToList();
            }
            return todosList;
        }

        public static void InsertToDos(ToDos todos)
        {
            if (todos == null)
            {
                throw new ArgumentNullException("todos");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                // Assigning the GUID on the caller's object means the caller sees the new
                // Identifier after the call returns.
                if (todos.Identifier == null)
                {
                    todos.Identifier = Guid.NewGuid().ToString();
                }
                Database.GetInstance().DatabaseConnection.Insert(todos);
            }
        }

        public static void InsertToDos(List<ToDos> todos)
        {
            if (todos == null)
            {
                throw new ArgumentNullException("todos");
            }
            lock (Database.GetInstance().DatabaseLock)
            {
                // Unlike the single-item overload, this assigns no Identifier. Entries keep
                // whatever they carry, so callers needing local ids must set them first.
                Database.GetInstance().DatabaseConnection.InsertAll(todos);
            }
        }

        public static void UpdateToDos(ToDos todos)
        {
            if (todos == null)
            {
                throw new ArgumentNullException("todos");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                // The row is located by the primary key declared on the entity. Fields not set on
                // this object are written as they stand, so pass a fully loaded record.
                Database.GetInstance().DatabaseConnection.Update(todos);
            }
        }

        public static void UpdateToDos(ToDos todos, bool updateLastUpdatedUTC)
        {
            if (todos == null)
            {
                throw new ArgumentNullException("todos");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Update(todos);
            }
        }

        /// <summary>
        /// Inserts or updates depending on whether a stored row matches. The lookup tries the local
        /// Identifier first and then ExternalIdentifier; each lookup and the final write take the
        /// lock separately.
        /// </summary>
        public static void UpsertToDos(ToDos todos) {
            if (todos == null) {
                throw new ArgumentNullException("todos");
            }
            ToDos localToDos = todos.Identifier != null ? ToDos.GetToDosWithIdentifier(todos.Identifier) : null;
            if (localToDos == null && todos.ExternalIdentifier != null) {
                localToDos = ToDos.GetToDosWithExternalIdentifier(todos.ExternalIdentifier);
            }
            if (localToDos == null) {
                ToDos.InsertToDos(todos);
            } else {
                // Copying the stored Identifier lets the update hit the existing row even when the
                // incoming record was matched only by server id. Example: an incoming record with
                // ExternalIdentifier X and no Identifier, against a stored row G/X, is written as
                // G/X.
                todos.Identifier = localToDos.Identifier;
                ToDos.UpdateToDos(todos);
            }
        }

        public static void DeleteToDos(ToDos todos)
        {
            if (todos == null)
            {
                throw new ArgumentNullException("todos");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                Database.GetInstance().DatabaseConnection.Delete(todos);
            }
        }

        public static void DeleteToDos(List<ToDos> todos)
        {
            if (todos == null)
            {
                throw new ArgumentNullException("todos");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                // One lock covers the whole batch, so no other locked access runs between the
                // individual deletes.
                foreach (ToDos todo in todos)
                {
                    Database.GetInstance().DatabaseConnection.Delete(todo);
                }
            }
        }

        public static void DeleteToDosWithIdentifier(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                var query = Database.GetInstance().DatabaseConnection.Table<ToDos>().Where(storedToDo => storedToDo.Identifier.Equals(identifier));
                // The query runs twice, once to test for a row and once to fetch it. A missing
                // identifier is a no-op, not an error.
                if (query.FirstOrDefault() != null)
                {
                    ToDos storedTodo = query.First<ToDos>();
                    Database.GetInstance().DatabaseConnection.Delete(storedTodo);
                }
            }
        }

        public static void DeleteToDosWithExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null)
            {
                throw new ArgumentNullException("externalIdentifier");
            }

            lock (Database.GetInstance().DatabaseLock)
            {
                var query = Database.GetInstance().DatabaseConnection.Table<ToDos>().Where(storedToDo => storedToDo.ExternalIdentifier.Equals(externalIdentifier));
                if (query.FirstOrDefault() != null)
                {
                    ToDos storedTodo = query.First<ToDos>();
                    Database.GetInstance().DatabaseConnection.Delete(storedTodo);
                }
            }
        }

        public static void DeleteAll()
        {
            lock (Database.GetInstance().DatabaseLock)
            {
                // The predicate deletes every row with a non-null Identifier; rows whose
                // Identifier is null stay.
                Database.GetInstance().DatabaseConnection.Table<ToDos>().Delete(item => item.Identifier != null);
            }
        }

        public static List<ToDos> GetToDosListWithExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null)
            {
                throw new ArgumentNullException("externalIdentifier");
            }

            List<ToDos> todosList = new List<ToDos>();
            lock (Database.GetInstance().DatabaseLock)
            {
                var query = Database.GetInstance().DatabaseConnection.Table<ToDos>().Where(storedToDo => storedToDo.ExternalIdentifier.Equals(externalIdentifier));
                // When nothing matches, the empty list created above is returned, never null.
                if (query.FirstOrDefault() != null)
                {
                    todosList = query.ToList<ToDos>();
                }
            }
            return todosList;
        }

        /// <summary>
        /// Returns null when no row has the given server id. A null argument throws instead.
        /// </summary>
        public static ToDos GetToDosWithExternalIdentifier(string externalIdentifier)
        {
            if (externalIdentifier == null)
            {
                throw new ArgumentNullException("externalIdentifier");
            }

            ToDos todos = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                var query = Database.GetInstance().DatabaseConnection.Table<ToDos>().Where(storedToDo => storedToDo.ExternalIdentifier.Equals(externalIdentifier));
                if (query.FirstOrDefault() != null)
                {
                    todos = query.First<ToDos>();
                }
            }
            return todos;
        }

        public static ToDos GetToDosDetails(string identifier, string externalIdenfier, bool preFill = true)
        {
            ToDos todos = null;
            if (externalIdenfier != null && externalIdenfier.Length > 0)
            {
                todos = GetToDosWithExternalIdentifier(externalIdenfier);
            }
            else if (identifier != null && identifier.Length > 0)
            {
                todos = GetToDosWithIdentifier(identifier);
            }
            if (todos == null)
            {
                return null;
            }
            // This call is made regardless of the value passed in preFill.
            StringUtils.PreFillInformation(todos);

            // Any exception while resolving projects is swallowed, leaving Projects as it was. The
            // users block below has no such guard, so its errors reach the caller.
            try
            {
                if (todos.Projects != null)
                {
                    Project project = null;
                    // Each project is replaced by the stored Project with the same external id;
                    // when none is found, the original entry is kept.
                    todos.Projects = todos.Projects.Select(item => item = (project = Project.GetProjectWithExternalIdentifier(item.ExternalIdentifier)) != null ? project : item).ToList<Project>();
                }
            }
            catch (Exception)
            {
            }

            if (todos.Users != null)
            {
                Employee employee = null;
                // Assigning through the Users setter re-serializes the resolved employees into
                // _users on this object.
                todos.Users = todos.Users.Select(item => item = (employee = Employee.GetEmployeeWithExternalIdentifier(item.ExternalIdentifier)) != null ? employee : item).ToList<Employee>();
            }

            if (todos.EventType != null)
            {
                // EventType holds an identifier on entry and, after this call, whatever text
                // GetExternalTypeDescriptionWithIdAndType returns for that identifier in the
                // EventTypes category. Status, Priority and Location below follow the same
                // pattern.
                todos.EventType = ExternalTypes.GetExternalTypeDescriptionWithIdAndType(todos.EventType, ExternalEntityTypes.EventTypes);
            }

            if (todos.Status != null)
            {
                todos.Status = ExternalTypes.GetExternalTypeDescriptionWithIdAndType(todos.Status, ExternalEntityTypes.Status);
            }

            if (todos.Priority != null)
            {
                todos.Priority = ExternalTypes.GetExternalTypeDescriptionWithIdAndType(todos.Priority, ExternalEntityTypes.Priority);
            }

            if (todos.Location != null)
            {
                todos.Location = ExternalTypes.GetExternalTypeDescriptionWithIdAndType(todos.Location, ExternalEntityTypes.LocationTypes);
            }

            return todos;
        }
        public static ToDos GetToDosWithIdentifier(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            ToDos todos = null;
            lock (Database.GetInstance().DatabaseLock)
            {
                var query = Database.GetInstance().DatabaseConnection.Table<ToDos>().Where(storedToDo => storedToDo.Identifier.Equals(identifier));
                if (query.FirstOrDefault() != null)
                {
                    todos = query.First<ToDos>();
                }
            }
            return todos;
        }

        public static int GetToDosCount()
        {
            int count = 0;
            lock (Database.GetInstance().DatabaseLock)
            {
                count = Database.GetInstance().DatabaseConnection.Table<ToDos>().Count();
            }
            return count;
        }

        public static Task<List<ToDos>> SearchToDos(string text, ActivityCompletionTypes completionType, bool returnResults = true) {
            if (text == null) {
                throw new ArgumentNullException("text");
            }
            List<ToDos> toDos = new List<ToDos>();
            StringBuilder sqlQuery = new StringBuilder();
            List<object> queryArgs = new List<object>();

            // DatabaseLock is taken on the worker thread, so the caller's thread is never blocked
            // waiting for it.
            return Task.Run(() => {
                lock (Database.GetInstance().DatabaseLock) {
                    try {
                        sqlQuery.Append("SELECT t.* FROM ( ");
                        sqlQuery.Append("SELECT CASE WHEN summary.ExternalIdentifier IS NULL THEN summary.Identifier ELSE summary.ExternalIdentifier END Id, group_concat(searchText) as searchText FROM ( ");

                        sqlQuery.Append("SELECT t.*, IFNULL(per.FirstName,'') || IFNULL(per.LastName,'') || IFNULL(per.DisplayName,'') || IFNULL(per.CompanyName, '') searchText ");
                        // json_each expands the _contacts JSON array into one row per contact. A
                        // person row joins when its ExternalIdentifier or Identifier equals the
                        // value in that array element.
                        sqlQuery.Append(" FROM ToDos t, json_each(t._contacts) t_con ");
                        sqlQuery.Append(" INNER JOIN person per ");
                        sqlQuery.Append(" ON per.ExternalIdentifier = json_extract(t_con.VALUE, '$.ExternalIdentifier') OR per.Identifier = json_extract(t_con.VALUE,'$.Identifier') ");

                        sqlQuery.Append("UNION ALL ");
                        sqlQuery.Append("SELECT t.*, IFNULL(mat.MatterName,'') || IFNULL(mat.MatterNumber,'') || IFNULL(mat.FileNumber,'')  searchText ");
                        sqlQuery.Append(" FROM ToDos t, json_each(t._matters) t_mat ");
                        sqlQuery.Append(" INNER JOIN Matter mat ");
                        sqlQuery.Append(" ON mat.ExternalIdentifier = json_extract(t_mat.VALUE,'$.ExternalIdentifier') OR mat.Identifier = json_extract(t_mat.VALUE,'$.Identifier') ");
                        
                        sqlQuery.Append("UNION ALL ");
                        sqlQuery.Append("SELECT t.*, IFNULL(t._Projects,'') || IFNULL(t.DisplayName,'') || IFNULL(t.Description,'') || IFNULL(et.Description,'') || IFNULL(t.Subject,'') || IFNULL(t.Notes,'') searchText ");
                        sqlQuery.Append("FROM ToDos t ");
                        sqlQuery.Append("LEFT JOIN ExternalTypes et on t.EventType = et.ExternalIdentifier");
                      

                        sqlQuery.Append(") summary ");
                        sqlQuery.Append("GROUP by CASE WHEN summary.ExternalIdentifier IS NULL THEN summary.Identifier ELSE summary.ExternalIdentifier END ");
                        sqlQuery.Append(") t_summary ");
                        sqlQuery.Append("INNER join ToDos t on t.ExternalIdentifier = t_summary.Id OR t.Identifier = t_summary.Id ");
                        sqlQuery.Append("WHERE ");

                        // Each ? is bound positionally from queryArgs, so every Add must follow
                        // the Append that introduces its placeholder. The order is current user,
                        // then the text shaped as an identifier, then the search pattern.
                        sqlQuery.Append("(_users like ? OR (");
                        // The pattern matches the compact JSON that JsonConvert writes into
                        // _users, for example a fragment like "ExternalIdentifier":"<current user
                        // id>".
                        queryArgs.Add("%\"ExternalIdentifier\":\"" + IdentityLookup.currentUser + "\"%");
                        sqlQuery.Append("_users like ?");
                        queryArgs.Add("%\"ExternalIdentifier\":\"" + text.Trim().ToLower() + "\"%");
                        sqlQuery.Append(" AND (select COUNT(*) from TangoRelation tr where tr.LeftEntityExternalIdentifier = _users) > 0");
                        sqlQuery.Append(")) AND ");

                        // Convert.ToInt16(true) is 1, so only rows with AddToActivity set pass.
                        sqlQuery.Append("(AddToActivity = " + Convert.ToInt16(true) + ") AND ");
                        // For incomplete, this becomes IsCompleted = 0 OR IsCompleted = 0. For
                        // complete, it becomes 1 OR 1. Any other completion type gives 1 OR 0,
                        // which admits both.
                        sqlQuery.Append("(IsCompleted = " + Convert.ToInt16((completionType == ActivityCompletionTypes.incomplete) ? false : true) + " OR IsCompleted = " + Convert.ToInt16(completionType == ActivityCompletionTypes.complete) + ") AND ");
                        
                        sqlQuery.Append("t_summary.searchText like ? ");
                        // Spaces become % wildcards, so "  Smith Jones " is bound as
                        // %smith%jones%. That matches the words in that order with anything
                        // between them. SQLite's LIKE ignores ASCII case by default.
                        queryArgs.Add("%" + text.Trim().ToLower().Replace(" ", @"%") + "%");


                        var query = Database.GetInstance().DatabaseConnection.Query<ToDos>(sqlQuery.ToString(), queryArgs.ToArray());
                        toDos = (query != null) ? query.ToList() : new List<ToDos>();

                        var deletedToDoDeltaList = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ToDos, EntityMobileDelta.DeltaTypes.Deleted);
                        if (deletedToDoDeltaList != null && deletedToDoDeltaList.Count() > 0)
                        {
                            foreach (var deletedToDoMobileDelta in deletedToDoDeltaList)
                            {
                                toDos.RemoveAll(item => item.Identifier == deletedToDoMobileDelta.Identifier);
                            }
                        }
                        StringUtils.PreFillInformation(toDos);
                        if (!returnResults) {
                            IonicCallback.SearchToDo((toDos != null), toDos);
                            toDos = null;
                        }
                    } catch (Exception) {
                        IonicCallback.HideSpinner();
                    }
                    return toDos;
                }
            });
        }

        /* to apply a custom filter or null for no filter */
        public static void ApplyFilter(string filter)
        {
            // Stores the filter in the shared static field for every caller.
            filterString = filter;
        }

        public static List<ToDos> GetToDosWithAdded()
        {
            List<ToDos> toDos = new List<ToDos>();
            lock (Database.GetInstance().DatabaseLock)
            {
                List<EntityMobileDelta> added = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ToDos, EntityMobileDelta.DeltaTypes.Added);
                foreach (EntityMobileDelta item in added)
                {
                    List<Matter> noLocalId = new List<Matter>();
                    List<Contact> noLocalIdContact = new List<Contact>();
                    ToDos todo = ToDos.GetToDosWithIdentifier(item.Identifier);
                    if (todo != null && todo.Matters.Count > 0)
                    {
                        Matter matter = null;
                        todo.Matters = todo.Matters.Select(matterItem => {
                            // Looks up the stored Matter by local Identifier and copies its
                            // ExternalIdentifier when found, otherwise keeping the current value.
                            // For example, a link whose matter has since received server id M1 now
                            // carries M1.
                            matterItem.ExternalIdentifier = ((matter = Matter.GetMatterWithIdentifier(matterItem.Identifier)) != null) ? matter.ExternalIdentifier : matterItem.ExternalIdentifier;
                            return matterItem;
                        }).ToList();
                        noLocalId = todo.Matters.Where(matterItem => ( matterItem.ExternalIdentifier == null || matterItem.ExternalIdentifier == "")).ToList();
                    }
                    if (todo != null && todo.Contacts.Count > 0)
                    {
                        Contact contact = null;
                        todo.Contacts = todo.Contacts.Select(contactItem => {
                            // Contacts are refreshed the same way, from Contact by local
                            // Identifier.
                            contactItem.ExternalIdentifier = ((contact = Contact.GetContactWithIdentifier(contactItem.Identifier)) != null) ? contact.ExternalIdentifier : contactItem.ExternalIdentifier;
                            return contactItem;
                        }).ToList();
                        noLocalIdContact = todo.Contacts.Where(contactItem => (contactItem.ExternalIdentifier == null || contactItem.ExternalIdentifier == "")).ToList();
                    }
                    if (noLocalId.Count == 0 && noLocalIdContact.Count == 0)
                    {
                        // Saves the refreshed links so the stored row carries the server ids that
                        // are returned with it.
                        ToDos.UpdateToDos(todo);
                        toDos.Add(todo);
                    }
                }
            }
            return toDos;
        }

        /// <summary>
        /// Applies the same readiness check and write-back as GetToDosWithAdded to the Updated
        /// deltas.
        /// </summary>
        public static List<ToDos> GetToDosWithUpdated()
        {
            List<ToDos> toDos = new List<ToDos>();

            lock (Database.GetInstance().DatabaseLock)
            {
                List<EntityMobileDelta> updated = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ToDos, EntityMobileDelta.DeltaTypes.Updated);
                foreach (EntityMobileDelta item in updated)
                {
                    List<Matter> noLocalId = new List<Matter>();
                    List<Contact> noLocalIdContact = new List<Contact>();
                    ToDos todo = ToDos.GetToDosWithIdentifier(item.Identifier);
                    if (todo != null && todo.Matters.Count > 0)
                    {
                        Matter matter = null;
                        todo.Matters = todo.Matters.Select(matterItem => {
                            matterItem.ExternalIdentifier = ((matter = Matter.GetMatterWithIdentifier(matterItem.Identifier)) != null) ? matter.ExternalIdentifier : matterItem.ExternalIdentifier;
                            return matterItem;
                        }).ToList();
                        noLocalId = todo.Matters.Where(matterItem => (matterItem.ExternalIdentifier == null || matterItem.ExternalIdentifier == "")).ToList();
                    }
                    if (todo != null && todo.Contacts.Count > 0)
                    {
                        Contact contact = null;
                        todo.Contacts = todo.Contacts.Select(contactItem => {
                            contactItem.ExternalIdentifier = ((contact = Contact.GetContactWithIdentifier(contactItem.Identifier)) != null) ? contact.ExternalIdentifier : contactItem.ExternalIdentifier;
                            return contactItem;
                        }).ToList();
                        noLocalIdContact = todo.Contacts.Where(contactItem => (contactItem.ExternalIdentifier == null || contactItem.ExternalIdentifier == "")).ToList();
                    }
                    if (noLocalId.Count == 0 && noLocalIdContact.Count == 0)
                    {
                        ToDos.UpdateToDos(todo);
                        toDos.Add(todo);
                    }
                }
            }
            return toDos;
        }


        public static List<string> GetToDoIdsWithDeleted()
        {
            List<string> todoLists = new List<string> { };

            lock (Database.GetInstance().DatabaseLock)
            {
                List<EntityMobileDelta> deleted = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ToDos, EntityMobileDelta.DeltaTypes.Deleted);
                foreach (EntityMobileDelta item in deleted)
                {
                    ToDos todo = ToDos.GetToDosWithIdentifier(item.Identifier);
                    if (todo != null)
                    {
                        todoLists.Add(todo.ExternalIdentifier);
                    }
                }
            }
            return todoLists;
        }

        public static void GetTodoRelations(string identifier) {
            List<TangoRelation> relations = TangoRelation.GetRelationsWithLeftIdentifier(identifier, EntityTypes.Contact, EntityTypes.ToDos);
            List<ToDos> todos = new List<ToDos>();
            if (relations.Count > 0) {
                // Uses the right-side local Identifier of each relation. GetTodosFromRelations
                // returns null when none of them is stored, so the callback can receive either an
                // empty list or null.
                todos = GetTodosFromRelations(relations.Select(item => item.RightEntityIdentifier).ToList());
            }
            IonicCallback.GetToDosRelations(true, todos);
        }

        public static List<ToDos> GetTodosFromRelations(List<string> relations) {
            if (relations == null) {
                throw new ArgumentNullException("relations");
            }
            List<ToDos> todosRelation = null;
            lock (Database.GetInstance().DatabaseLock) {
                // Keeps rows whose Identifier appears in the given list.
                var query = Database.GetInstance().DatabaseConnection.Table<ToDos>().Where(storedTodo => relations.Contains(storedTodo.Identifier));
                if (query.FirstOrDefault() != null) {
                    todosRelation = query.ToList<ToDos>();
                }
            }
            return todosRelation;
        }




        public static List<TangoRelation> GetTodoRelations()
        {
            List<TangoRelation> todosRelationsList = new List<TangoRelation>();
            lock (Database.GetInstance().DatabaseLock)
            {
                // Gathers pending sync relations of the Added, Updated and Deleted statuses whose
                // right entity type is TimeCard.
                todosRelationsList.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType(EntityTypes.TimeCard, TangoRelation.StatusTypes.Added));
                todosRelationsList.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType(EntityTypes.TimeCard, TangoRelation.StatusTypes.Updated));
                todosRelationsList.AddRange(TangoRelation.GetRelationsForSyncWithRightEntityType(EntityTypes.TimeCard, TangoRelation.StatusTypes.Deleted));
                if (todosRelationsList.Count > 0)
                {
                    todosRelationsList = todosRelationsList.Where(item => item.RightEntityExternalIdentifier != null && item.RightEntityExternalIdentifier != "" && item.LeftEntityType == EntityTypes.ToDos).ToList();
                }
            }
            return todosRelationsList;
        }

        public static void CleanUp() {
            int todoKeepOldMonths = 1;
            int todoKeepNexMonths = 12;

            // A failure reading the firm settings is logged and the defaults of 1 past month and
            // 12 future months are kept.
            try {
                FirmSettings firmSettings = FirmSettings.GetFirmSettings();
                todoKeepOldMonths = firmSettings.taskSettings.TaskKeepOldMonths;
                todoKeepNexMonths = firmSettings.taskSettings.TaskKeepNextMonths;
            } catch (Exception ex) {
                Logger.LogInfoMessage("Todo Cleanup firmSettings failed: " + ex.Message);
                Logger.LogInfoMessage("todoKeepOldMonths default: " + todoKeepOldMonths.ToString());
                Logger.LogInfoMessage("todoKeepNextMonths default: " + todoKeepNexMonths.ToString());
            }
            // Zero from the settings falls back to the defaults. Other values, including
            // negatives, are used as given.
            if (todoKeepOldMonths == 0) {
                todoKeepOldMonths = 1;
            }
            if (todoKeepNexMonths == 0) {
                todoKeepNexMonths = 12;
            }
            DateTime todoKeepOldDate = DateTime.UtcNow.AddMonths(-todoKeepOldMonths);
            DateTime todoKeepNextDate = DateTime.UtcNow.AddMonths(todoKeepNexMonths);

            // The window starts at midnight UTC on the first day of the month N months back. With
            // N = 1 and the current month being month 5, it starts on the first day of month 4.
            DateTime thresholdOldDay = new DateTime(todoKeepOldDate.Year, todoKeepOldDate.Month, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            // The window ends on the last day of the month reached by adding the keep-next months,
            // at 23:59:59 plus the millisecond value shown, in UTC. With 12 months and month 5,
            // that is the last day of month 5 next year. DateTime.DaysInMonth keeps the day valid
            // for 28-, 30- and 31-day months.
            DateTime thresholdNextDay = new DateTime(todoKeepNextDate.Year, todoKeepNextDate.Month, DateTime.DaysInMonth(todoKeepNextDate.Year, todoKeepNextDate.Month), 23, 59, 59, 99, DateTimeKind.Utc);

            lock (Database.GetInstance().DatabaseLock) {
                // DisplayDate is compared in memory after AsEnumerable loads the whole table.
                List<ToDos> expiredTodos = Database.GetInstance().DatabaseConnection.Table<ToDos>().AsEnumerable().Where(item => item.DisplayDate < thresholdOldDay || item.DisplayDate > thresholdNextDay).ToList();
                if (expiredTodos.Count > 0) {
                    //check if any of these todos are in the delta, if so, ignore them and wait until they have been pushed to the server
                    List<EntityMobileDelta> todosInDelta = EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ToDos);
                    if (todosInDelta != null && todosInDelta.Count() > 0) {
                        foreach (EntityMobileDelta todoDelta in todosInDelta) {
                            expiredTodos.RemoveAll(item => item.Identifier == todoDelta.Identifier);
                        }
                    }
                    // DeleteToDos takes DatabaseLock again on this thread, which the reentrant
                    // lock allows.
                    ToDos.DeleteToDos(expiredTodos);

                    //send a notification to ionic to update the view
                    ToDosDeltaDto todosDeltaDto = new ToDosDeltaDto {
                        DeletedToDoIds = expiredTodos.Select(item => item.Identifier).ToList()
                    };
                    // The broadcast is sent whenever the initial scan found candidates, even if
                    // the delta check removed all of them. In that case it carries an empty list.
                    IonicBroadcast.ToDosDelta(todosDeltaDto);
                }
            }
        }

        /// <summary>
        /// The raw JSON text is the stored column. JsonIgnore keeps it out of JSON output, where
        /// Users carries the same data.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string _users { get; set; }
        [Ignore]
        public List<Employee> Users {
            get {
                if (_users == null) {
                    return null;
                } else {
                    return JsonConvert.DeserializeObject<List<Employee>>(_users);
                }
            }
            set {
                _users = JsonConvert.SerializeObject(value);
            }
        }

        public string Subject { get; set; }
        public string EventType { get; set; }
        public string Notes { get; set; }
        public string Results { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string _DueDateTime { get; set; }
        [Ignore]
        public DateTime? DueDateTime {
            get {
                // Once set, even to null, the text holds serialized JSON; the text "null" reads
                // back as null too.
                if (_DueDateTime == null) {
                    return null;
                }
                return JsonConvert.DeserializeObject<DateTime?>(_DueDateTime);
            }
            set {
                _DueDateTime = JsonConvert.SerializeObject(value);
            }
        }
        public int AddToActivityListValue { get; set; }
        public int AddToActivityListUnitType { get; set; }
        public string Duration { get; set; }
        public int PopUpReminderValue { get; set; }
        public int PopUpReminderUnitType { get; set; }
        public double BudgetHours { get; set; }
        public double ActualHours { get; set; }
        public string Priority { get; set; }
        public string Status { get; set; }
        public string Location { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string _CompletedDate { get; set; }
        [Ignore]
        public DateTime? CompletedDate {
            get {
                if (_CompletedDate == null) {
                    return null;
                }
                return JsonConvert.DeserializeObject<DateTime?>(_CompletedDate);
            }
            set {
                _CompletedDate = JsonConvert.SerializeObject(value);
            }
        }

        /// <summary>
        /// Both backing columns of a newly constructed object therefore hold serialized
        /// DateTime.MinValue rather than null.
        /// </summary>
        public ToDos() {
            this.CompletedDate = DateTime.MinValue;
            this.DueDateTime = DateTime.MinValue;
        }

        public override string ToString() {
            string searchText = "";

            if (this.Contacts != null) {
                foreach (Contact contactItem in this.Contacts) {
                    if (contactItem != null) {
                        if (contactItem.DisplayName != null) {
                            searchText = searchText + " " + contactItem.DisplayName;
                        }
                        if (contactItem.FirstName != null) {
                            searchText = searchText + " " + contactItem.FirstName;
                        }
                        if (contactItem.LastName != null) {
                            searchText = searchText + " " + contactItem.LastName;
                        }
                    }
                }
            }
            if (this.Matters != null) {
                foreach (Matter matterItem in this.Matters) {
                    // A failing lookup skips only that matter; the rest of the text is still
                    // built.
                    try {
                        Matter matter = null;
                        // The stored matter is found by server id when the link has one, otherwise
                        // by local id. Empty name, number or file-number values add nothing.
                        if (matterItem.ExternalIdentifier != null) {
                            matter = Matter.GetMatterWithExternalIdentifier(matterItem.ExternalIdentifier);
                        } else if (matterItem.Identifier != null) {
                            matter = Matter.GetMatterWithIdentifier(matterItem.Identifier);
                        }
                        if (matter != null) {
                            if (matter.MatterName != null && !matter.MatterName.Equals("")) {
                                searchText = searchText + " " + matter.MatterName;
                            }
                            if (matter.MatterNumber != null && !matter.MatterNumber.Equals("")) {
                                searchText = searchText + " " + matter.MatterNumber;
                            }
                            if (matter.FileNumber != null && !matter.FileNumber.Equals("")) {
                                searchText = searchText + " " + matter.FileNumber;
                            }
                        }
                    } catch (Exception) {

                    }
                }
            }
            if (this.Projects != null) {
                foreach (Project projectItem in this.Projects) {
                    try {
                        Project project = null;
                        if (projectItem.ExternalIdentifier != null) {
                            project = Project.GetProjectWithExternalIdentifier(projectItem.ExternalIdentifier);
                        } else if (projectItem.Identifier != null) {
                            project = Project.GetProjectWithIdentifier(projectItem.Identifier);
                        }
                        if (project != null) {
                            // A found project adds its Description even when that is null, which
                            // concatenates as an empty string after the space.
                            searchText = searchText + " " + project.Description;
                        }
                    } catch (Exception) {

                    }
                }
            }
            if (this.DisplayName != null) {
                searchText = searchText + " " + this.DisplayName;
            }
            if (this.Description != null) {
                searchText = searchText + " " + this.Description;
            }
            if (this.Subject != null) {
                searchText = searchText + " " + this.Subject;
            }
            if (this.Notes != null) {
                searchText = searchText + " " + this.Notes;
            }
            return searchText.ToLower();
        }
    }
}
