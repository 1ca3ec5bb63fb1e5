/*
 * Holds one batch of time-card changes: added, updated, deleted ids, relations and work logs, plus
 * a refresh flag and remote operations.
 */
using System.Collections.Generic;

namespace VelneNia.DataAccessLayer
{
    public class TimeCardDeltaDto
    {
        /// <summary>
        /// Every list starts empty so readers need no null checks; only RemoteOperation stays null
        /// until set.
        /// </summary>
        public TimeCardDeltaDto()
        {
            AddedTimeCards = new List<TimeCard>();
            DeletedTimeCardIds = new List<string>();
            UpdatedTimeCards = new List<TimeCard>();
            RelatedTimeCards = new List<TangoRelation>();
            WorkLogsItems = new List<WorkLog>();
        }

        public bool NeedToRefresh { get; set; }

        public string[] RemoteOperation { get; set; }

        public List<TimeCard> AddedTimeCards { get; set; }

        public List<TimeCard> UpdatedTimeCards { get; set; }

        public List<string> DeletedTimeCardIds { get; set; }

        public List<TangoRelation> RelatedTimeCards { get; set; }

        public List<WorkLog> WorkLogsItems { get; set; }
    }
}
