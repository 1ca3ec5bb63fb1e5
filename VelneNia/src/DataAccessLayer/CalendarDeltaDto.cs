/*
 * Holds one server batch of calendar changes: added and updated Calendar records, ids of deleted
 * ones, relation rows and work-log entries, plus a refresh flag and remote operation strings.
 */
using System.Collections.Generic;

namespace VelneNia.DataAccessLayer
{
    public class CalendarDeltaDto
    {
        /// <summary>
        /// Every list starts empty, so readers can iterate without null checks; RemoteOperation
        /// gets no default and stays null until set.
        /// </summary>
        public CalendarDeltaDto()
        {
            AddedCalendars = new List<Calendar>();
            UpdatedCalendars = new List<Calendar>();
            DeletedCalendarIds = new List<string>();
            RelatedCalendars = new List<TangoRelation>();
            WorkLogsItems = new List<WorkLog>();
        }

        public bool NeedToRefresh { get; set; }

        public string[] RemoteOperation { get; set; }

        public List<Calendar> AddedCalendars { get; set; }

        public List<Calendar> UpdatedCalendars { get; set; }

        public List<string> DeletedCalendarIds { get; set; }

        public List<TangoRelation> RelatedCalendars { get; set; }

        public List<WorkLog> WorkLogsItems { get; set; }
    }
}
