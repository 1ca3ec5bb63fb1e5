/*
 * Holds one batch of contact changes: added, updated, deleted ids, relations and work logs; with
 * no constructor, each list and RemoteOperation starts null.
 */
using System.Collections.Generic;

namespace VelneNia.DataAccessLayer
{
    public class ContactDeltaDto
    {
        public bool NeedToRefresh { get; set; }

        public string[] RemoteOperation { get; set; }

        public List<Contact> AddedContacts { get; set; }

        public List<Contact> UpdatedContacts { get; set; }

        public List<string> DeletedContactIds { get; set; }

        public List<TangoRelation> RelatedContacts { get; set; }

        public List<WorkLog> WorkLogsItems { get; set; }
    }
}
