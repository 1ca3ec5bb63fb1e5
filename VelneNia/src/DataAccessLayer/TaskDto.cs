using System;

using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace VelneNia.DataAccessLayer
{
	public class TaskDto : DocketableEntity
	{
		public string InitiatorIdentifier { get; set; }
		public string Notes { get; set; }
		public int PercentComplete { get; set; }

		/// <summary>
		/// Stored as a JSON string like the BaseEntity dates; assigning null writes the text
		/// "null", which the getter reads back as null.
		/// </summary>
		[JsonIgnore]
		public string _Start { get; set; }
		[Ignore]
		public DateTime? Start {
			get{
				if (_Start == null) {
					return null;
				} else {
					return JsonConvert.DeserializeObject<DateTime?> (_Start);
				}
			}
			set{
				_Start = JsonConvert.SerializeObject (value);
			}
		}

		public string Status { get; set; }
	}
}
