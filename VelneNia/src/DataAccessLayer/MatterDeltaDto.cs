/*
 * Carries one batch of matter changes: added and updated matters, deleted matter ids,
 * TangoRelation links and WorkLog items, plus a refresh flag and RemoteOperation strings. The
 * constructor starts every list empty, so a new instance has no null lists.
 */
using System.Collections.Generic;

using SQLite.Net;

namespace VelneNia.DataAccessLayer
{
	public class MatterDeltaDto
	{
		public MatterDeltaDto ()
		{
			AddedMatters = new List<Matter> ();
			DeletedMatterIds = new List<string> ();
			UpdatedMatters = new List<Matter> ();
			RelatedMatters = new List<TangoRelation> ();
			WorkLogsItems = new List<WorkLog> ();
		}

		public bool NeedToRefresh { get; set; }
		public string[] RemoteOperation { get; set; }
		public List<Matter> AddedMatters { get; set; }
		public List<Matter> UpdatedMatters { get; set; }
		public List<string> DeletedMatterIds { get; set; }
		public List<TangoRelation> RelatedMatters { get; set; }
		public List<WorkLog> WorkLogsItems { get; set; }
	}
}
