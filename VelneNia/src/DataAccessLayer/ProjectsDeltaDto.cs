/*
 * Groups added and updated projects, deletions as strings, TangoRelation links and WorkLog items;
 * with no constructor, every list stays null until assigned.
 */
using System.Collections.Generic;

using SQLite.Net;

namespace VelneNia.DataAccessLayer
{
	public class ProjectsDeltaDto
	{
		public List<Project> AddedProjects { get; set; }
		public List<Project> UpdatedProjects { get; set; }
		public List<string> DeletedProjects { get; set; }
		public List<TangoRelation> RelatedProjects { get; set; }
		public List<WorkLog> WorkLogsItems { get; set; }
	}
}
