/*
 * Holds one batch of note changes: added and updated notes, deleted ids, relations and work logs,
 * plus a refresh flag and remote operations.
 */
using System.Collections.Generic;

namespace VelneNia.DataAccessLayer
{
    public class NoteDeltaDto
    {
        /// <summary>
        /// All five lists start empty so readers can iterate without null checks; only
        /// RemoteOperation stays null until set.
        /// </summary>
        public NoteDeltaDto()
        {
            AddedNotes = new List<Note>();
            DeletedNoteIds = new List<string>();
            UpdatedNotes = new List<Note>();
            RelatedNotes = new List<TangoRelation>();
            WorkLogsItems = new List<WorkLog>();
        }

        public bool NeedToRefresh { get; set; }

        public string[] RemoteOperation { get; set; }

        public List<Note> AddedNotes { get; set; }

        public List<Note> UpdatedNotes { get; set; }

        public List<string> DeletedNoteIds { get; set; }

        public List<TangoRelation> RelatedNotes { get; set; }
		public List<WorkLog> WorkLogsItems { get; set; }
    }
}
