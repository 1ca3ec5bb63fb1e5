/*
 * Holds one batch of to-do changes: added and updated items, deleted ids, relations and work logs,
 * plus a refresh flag and remote operations.
 */
using System.Collections.Generic;

namespace VelneNia.DataAccessLayer
{
    public class ToDosDeltaDto
    {
        /// <summary>
        /// Every list starts empty so readers need no null checks; only RemoteOperation stays null
        /// until set.
        /// </summary>
        public ToDosDeltaDto()
        {
            AddedToDos = new List<ToDos>();
            DeletedToDoIds = new List<string>();
            UpdatedToDos = new List<ToDos>();
            RelatedToDos = new List<TangoRelation>();
            WorkLogsItems = new List<WorkLog>();
        }

        public bool NeedToRefresh { get; set; }

        public string[] RemoteOperation { get; set; }

        public List<ToDos> AddedToDos { get; set; }

        public List<ToDos> UpdatedToDos { get; set; }

        public List<string> DeletedToDoIds { get; set; }

        public List<TangoRelation> RelatedToDos { get; set; }
        public List<WorkLog> WorkLogsItems { get; set; }
    }
}
