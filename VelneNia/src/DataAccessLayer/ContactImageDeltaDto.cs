/*
 * Groups added and updated contact images, deleted image ids and WorkLog items; with no
 * constructor, every list stays null until assigned.
 */
using System.Collections.Generic;

using SQLite.Net;

namespace VelneNia.DataAccessLayer
{
	public class ContactImageDeltaDto
	{
		public List<ContactImage> AddedContactImages { get; set; }
		public List<ContactImage> UpdatedContactImages { get; set; }
		public List<string> DeletedContactImageIds { get; set; }
		public List<WorkLog> WorkLogsItems { get; set; }
	}
}
