/*
 * Groups added and updated ExternalTypes records with deleted ids; each list stays null until
 * assigned.
 */
using System.Collections.Generic;

using SQLite.Net;

namespace VelneNia.DataAccessLayer
{
	public class ExternalTypesDeltaDto
	{
		public List<ExternalTypes> AddedExternalTypes { get; set; }
		public List<ExternalTypes> UpdatedExternalTypes { get; set; }
		public List<string> DeletedExternalTypeIds { get; set; }
	}
}
