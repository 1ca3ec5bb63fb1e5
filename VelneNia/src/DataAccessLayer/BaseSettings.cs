/*
 * Holds permission flags and a terminology string for settings types; a new instance allows
 * editing and adding but not deleting, and the nested ProductType enum fixes explicit integer
 * values.
 */
using SQLite.Net.Attributes;
using Newtonsoft.Json;

namespace VelneNia.DataAccessLayer
{
	public class BaseSettings
	{
		public BaseSettings ()
		{
			CanBeEdited = true;
			CanBeAdded = true;
			CanBeDeleted = false;
		}

		public bool CanBeEdited { get; set; }
		public bool CanBeAdded { get; set; }
		public bool CanBeDeleted { get; set; }
		public string Terminology { get; set; }

		public enum ProductType
		{
			None = 0,
			Premium = 1,
			FenteniaCloud = 2,
			Abacus = 3,
			OfficeTools = 4,
			Results = 5
		}
	}
}
