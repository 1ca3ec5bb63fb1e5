/*
 * Lists added, updated and deleted-by-id external lookup types; the lists start null and carry no
 * refresh flag.
 */
using System.Collections.Generic;

namespace VelneNia.DataAccessLayer
{
    public class ExternalTypesDeltaDto
    {
        public List<ExternalTypes> AddedExternalTypes { get; set; }

        public List<ExternalTypes> UpdatedExternalTypes { get; set; }

        public List<string> DeletedExternalTypeIds { get; set; }
    }
}
