/*
 * Lists added, updated and deleted-by-id projects; the lists start null until assigned.
 */
using System.Collections.Generic;

namespace VelneNia.DataAccessLayer
{
    public class ProjectsDeltaDto
    {
        public List<Project> AddedProjects { get; set; }

        public List<Project> UpdatedProjects { get; set; }

        public List<string> DeletedProjectIds { get; set; }
    }
}
