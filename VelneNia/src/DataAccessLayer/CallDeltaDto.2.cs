/*
 * Carries one batch of call changes; with no constructor, every list and the RemoteOperation array
 * stay null until assigned, so readers must check for null.
 */
using System.Collections.Generic;

namespace VelneNia.DataAccessLayer
{
    public class CallDeltaDto
    {
        public bool NeedToRefresh { get; set; }

        public string[] RemoteOperation { get; set; }

        public List<Call> AddedCalls { get; set; }

        public List<Call> UpdatedCalls { get; set; }

        public List<string> DeletedCallIds { get; set; }

        public List<TangoRelation> RelatedCalls { get; set; }
    }
}
