/*
 * Lists added, updated and deleted-by-id work codes; the lists start null until assigned.
 */
using System.Collections.Generic;

namespace VelneNia.DataAccessLayer
{
    public class WorkcodeDeltaDto
    {
        public List<WorkCode> AddedWorkCodes { get; set; }

        public List<WorkCode> UpdatedWorkCodes { get; set; }

        public List<string> DeletedWorkCodeIds { get; set; }
    }
}
