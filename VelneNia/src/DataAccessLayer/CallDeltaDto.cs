/*
 * Carries one batch of call changes: added and updated calls, deleted call ids, TangoRelation
 * links and WorkLog items, plus a refresh flag and RemoteOperation strings. The constructor starts
 * every list empty, so a new instance has no null lists.
 */
using System.Collections.Generic;

using SQLite.Net;

namespace VelneNia.DataAccessLayer
{
	public class CallDeltaDto
	{
		public CallDeltaDto ()
		{
			AddedCalls = new List<Call> ();
			DeletedCallIds = new List<string> ();
			UpdatedCalls = new List<Call> ();
			RelatedCalls = new List<TangoRelation> ();
			WorkLogsItems = new List<WorkLog> ();
		}

		public bool NeedToRefresh { get; set; }
		public string[] RemoteOperation { get; set; }
		public List<Call> AddedCalls { get; set; }
		public List<Call> UpdatedCalls { get; set; }
		public List<string> DeletedCallIds { get; set; }
		public List<TangoRelation> RelatedCalls { get; set; }
		public List<WorkLog> WorkLogsItems { get; set; }
	}
}
