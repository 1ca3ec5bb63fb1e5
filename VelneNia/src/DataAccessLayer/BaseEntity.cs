/*
 * Supplies the columns that stored entities share: a GUID string primary key, ownership,
 * permission and error fields, and three dates. Each date has a string property that SQLite stores
 * and JSON skips, and a DateTime? wrapper that SQLite skips and JSON carries, so each form holds
 * the date once. GetCurrentUser resolves the operator stored in SessionParameter to an Employee's
 * ExternalIdentifier.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

using VelneNia.Utilities;

namespace VelneNia.DataAccessLayer
{
	public class BaseEntity
	{
		public BaseEntity ()
		{
			// Every new instance gets a fresh GUID string as its primary key, so callers need not
			// assign one before inserting.
			Identifier = Guid.NewGuid ().ToString ();
			Created = DateTime.UtcNow;
			LastModified = DateTime.UtcNow;
			// Goes through the setter, so the column holds JSON date text for DateTime.MinValue
			// rather than null.
			DisplayDate = DateTime.MinValue;
			CanBeDeleted = true;
			IsReadOnly = false;
		}

		[JsonIgnore]
		public string _Created { get; set; }
		[Ignore]
		public DateTime? Created {
			get{ 
				// A database null reads as null without calling the JSON parser.
				if (_Created == null) {
					return null;
				} else {
					return JsonConvert.DeserializeObject<DateTime?> (_Created);
				}
			}
			set {
				// Setting null stores the JSON text "null", not a database null, so the getter's
				// null check does not catch it; deserializing that text as a nullable DateTime
				// yields null.
				_Created = JsonConvert.SerializeObject (value);
			}
		}

		public string Description { get; set; }

		[JsonIgnore]
		public string _DisplayDate { get; set; }
		[Ignore]
		public DateTime? DisplayDate {
			get{ 
				if (_DisplayDate == null) {
					return null;
				} else {
					return JsonConvert.DeserializeObject<DateTime?> (_DisplayDate);
				}
			}
			set {
				_DisplayDate = JsonConvert.SerializeObject (value);
			}
		}

		public string DisplayName { get; set; }
		public string OwnerIdentifier { get; set; }
		[Indexed]
		public string ExternalIdentifier { get; set; }
		[PrimaryKey, Indexed]
		public string Identifier { get; set; }
		public bool IsReadOnly { get; set; }
		public bool CanBeDeleted { get; set; }

		[JsonIgnore]
		public string _LastModified { get; set; }
		[Ignore]
		public DateTime? LastModified {
			get{ 
				if (_LastModified == null) {
					return null;
				} else {
					return JsonConvert.DeserializeObject<DateTime?> (_LastModified);
				}
			}
			set {
				_LastModified = JsonConvert.SerializeObject (value);
			}
		}

		public bool HasError { get; set; }
		public ErrorType ErrorType { get; set; }
		public string ErrorMessage { get; set; }
		public string LastModifiedByIdentifier { get; set; }

		public static string GetCurrentUser ()
		{
			// The null-conditional gives null when no SESSION_APPOPERATOR row exists.
			string username = SessionParameter.GetSessionParameter (SessionParameter.SESSION_APPOPERATOR)?.ParameterValue;
			if (username != null && username != "") {
				// Lowers both sides so the match ignores case, and returns the first match's
				// ExternalIdentifier, not its Identifier; no match returns null.
				string CurrentUser = Database.GetInstance ().DatabaseConnection.Table<Employee> ().Where (item => username.ToLower () == item.Email.ToLower ())
					.Select (item => item.ExternalIdentifier).FirstOrDefault ();
				if (CurrentUser != null) return CurrentUser;
			}
			return null;
		}
	}
}
