/*
 * Holds one batch of matter changes with relations, work logs, a refresh flag and remote
 * operations; with no constructor, every list starts null.
 */
using System.Collections.Generic;

namespace VelneNia.DataAccessLayer
{
    public class MatterDeltaDto
    {
        public bool NeedToRefresh { get; set; }

        public string[] RemoteOperation { get; set; }
        public List<Matter> AddedMatters { get; set; }

        public List<Matter> UpdatedMatters { get; set; }

        public List<string> DeletedMatterIds { get; set; }

        public List<TangoRelation> RelatedMatters { get; set; }

        public List<WorkLog> WorkLogsItems { get; set; }

    }
}
