// Replacement for the firm's backend server, which can't be had here. It serves on 127.0.0.1 the
// requests the app's BackendService makes (login, logout, the list downloads and the watermark
// deltas), from an in-memory store loaded from seed.json: logins are checked against the seed,
// uploads are stored with a server id and echoed back, and later deltas return what changed since
// the watermark. Usage: Backend [port] [seed.json]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
	class Record
	{
		public string Ext, Id;
		public JObject Data;
		public DateTime CreatedUtc, ModifiedUtc;
		public DateTime? DeletedUtc;
		public string LastSession;
		public long LastRequest;
	}

	/// <summary>How one kind of record travels: its URL name, list keys and delta keys.</summary>
	class Kind
	{
		public string Name, Url, ListKey, RelationsKey, Dto, Added, Updated, Deleted, Related, DateField;
		public bool Paged, Uploads;
		public readonly List<Record> Records = new List<Record>();
		public readonly List<Record> Relations = new List<Record>();
	}

	public class Server
	{
		static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
		readonly object _lock = new object();
		readonly JObject _account;
		readonly Dictionary<string, Kind> _kinds = new Dictionary<string, Kind>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, JObject> _sessions = new Dictionary<string, JObject>();
		long _request;
		int _nextId = 1000;

		public Server(string seedPath)
		{
			Add(new Kind { Name = "ExternalTypes", Url = "ExternalTypes", Added = "AddedExternalTypes", Updated = "UpdatedExternalTypes", Deleted = "DeletedExternalTypeIds" });
			Add(new Kind { Name = "WorkCodes", Url = "Workcodes", Added = "AddedWorkCodes", Updated = "UpdatedWorkCodes", Deleted = "DeletedWorkCodeIds" });
			Add(new Kind { Name = "Employees", Url = "Employees", Added = "AddedEmployees", Updated = "UpdatedEmployees", Deleted = "DeletedEmployeeIds", Related = "RelatedEmployees" });
			Add(new Kind { Name = "Projects", Url = "Projects", ListKey = "Projects", RelationsKey = "Relations", Added = "AddedProjects", Updated = "UpdatedProjects", Deleted = "DeletedProjects", Related = "RelatedProjects" });
			Add(Uploading("Contacts", "Contacts", "contacts", "contactrelations", "ContactDto", "Contact", null));
			Add(Uploading("Matters", "Matters", "Matters", "MatterRelations", "MatterDto", "Matter", null));
			Add(Uploading("Calendars", "Calendars", "Calendars", "Relations", "CalendarDto", "Calendar", "StartTime"));
			Add(Uploading("TimeCards", "Times", "TimeEntries", "Relations", "TimeCardDto", "TimeCard", "Date"));
			Add(Uploading("ToDos", "Tasks", "ToDos", "Relations", "ToDoDto", "ToDo", "DueDateTime"));
			Add(Uploading("Notes", "Notes", "Notes", "Relations", "NoteDto", "Note", "DisplayDate"));
			Add(Uploading("Calls", "Calls", "Calls", "Relations", "CallDto", "Call", "CallDateTime"));

			var seed = JObject.Parse(File.ReadAllText(seedPath));
			_account = (JObject)seed["account"];
			// The seed's dates are written for its month; they move by the whole months from there to
			// the current month, so the firm's windows around today keep holding them.
			var seedMonth = DateTime.ParseExact((string)seed["month"], "yyyy-MM", CultureInfo.InvariantCulture);
			var today = DateTime.UtcNow;
			var months = (today.Year - seedMonth.Year) * 12 + today.Month - seedMonth.Month;
			foreach (var date in seed.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.Date).ToList())
				date.Value = ((DateTime)date.Value).AddMonths(months);
			foreach (var kind in _kinds.Values.Distinct())
			{
				foreach (JObject data in (JArray)seed["records"]?[kind.Name] ?? new JArray())
				{
					var ext = (string)data["ExternalIdentifier"] ?? NewId(kind.Name);
					data["ExternalIdentifier"] = ext;
					data["Identifier"] = (string)data["Identifier"] ?? Guid.NewGuid().ToString();
					kind.Records.Add(new Record { Ext = ext, Id = (string)data["Identifier"], Data = data, CreatedUtc = DateTime.MinValue, ModifiedUtc = DateTime.MinValue });
				}
				foreach (JObject data in (JArray)seed["relations"]?[kind.Name] ?? new JArray())
				{
					data["ExternalIdentifier"] = (string)data["ExternalIdentifier"] ?? NewId("REL");
					data["Identifier"] = (string)data["Identifier"] ?? Guid.NewGuid().ToString();
					data["RelationStatus"] = 0;
					kind.Relations.Add(new Record { Ext = (string)data["ExternalIdentifier"], Data = data, CreatedUtc = DateTime.MinValue, ModifiedUtc = DateTime.MinValue });
				}
			}
		}

		static Kind Uploading(string name, string url, string listKey, string relationsKey, string dto, string singular, string dateField) => new Kind
		{
			Name = name, Url = url, ListKey = listKey, RelationsKey = relationsKey, Dto = dto, DateField = dateField, Paged = true, Uploads = true,
			Added = "Added" + name, Updated = "Updated" + name, Deleted = "Deleted" + singular + "Ids", Related = "Related" + name
		};

		void Add(Kind kind) => _kinds[kind.Url] = _kinds[kind.Name] = kind;

		string NewId(string kind) => kind.ToUpperInvariant().Substring(0, 3) + "-" + (++_nextId);

		static JObject Ok(JToken result) => new JObject { ["success"] = true, ["result"] = result };

		static JObject Fail(int code, string message) => new JObject
		{
			["success"] = false,
			["result"] = new JObject { ["error_code"] = code, ["error_message"] = message, ["worklog_items"] = new JArray() }
		};

		public JObject Handle(string method, string path, Func<string, string> header, string body)
		{
			lock (_lock)
			{
				var name = path.Trim('/');
				if (method == "POST" && name.Equals("login", StringComparison.OrdinalIgnoreCase)) return Login(body);
				var token = header("access_token");
				if (token == null || !_sessions.TryGetValue(token, out var session)) return Fail(2, "Invalid access token");
				if (method == "POST" && name.Equals("logout", StringComparison.OrdinalIgnoreCase))
				{
					_sessions.Remove(token);
					return Ok(new JObject());
				}
				var slash = name.IndexOf('/');
				var resource = slash < 0 ? name : name.Substring(0, slash);
				if (method == "GET" && _kinds.TryGetValue(resource, out var listed) && listed.Url.Equals(resource, StringComparison.OrdinalIgnoreCase))
					return List(listed, header("task"));
				if (method == "POST" && resource.EndsWith("N") && _kinds.TryGetValue(resource.Substring(0, resource.Length - 1), out var changed)
					&& changed.Url.Equals(resource.Substring(0, resource.Length - 1), StringComparison.OrdinalIgnoreCase))
					return Delta(changed, slash < 0 ? "" : name.Substring(slash + 1), token, session, header("water_mark"), body);
				return null;
			}
		}

		JObject Login(string body)
		{
			var login = JObject.Parse(body);
			var user = ((JArray)_account["users"]).OfType<JObject>().FirstOrDefault(u =>
				(string)_account["accountnumber"] == (string)login["accountnumber"]
				&& string.Equals((string)u["username"], (string)login["username"], StringComparison.OrdinalIgnoreCase)
				&& string.Equals((string)u["password"], (string)login["password"], StringComparison.Ordinal));
			if (user == null) return Fail(2, "Invalid account number, user name or password.");
			if ((bool?)user["disabled"] == true) return Fail(3, "Your access rights have been revoked.");
			var token = Guid.NewGuid().ToString("N");
			_sessions[token] = new JObject { ["username"] = user["username"], ["email"] = user["email"], ["device"] = login["device_info"] };
			var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(_account["accountnumber"] + "|" + ((string)user["username"]).ToLowerInvariant()))).ToLowerInvariant();
			return Ok(new JObject
			{
				["login"] = new JObject
				{
					["access_token"] = token,
					["user_identifier_hash"] = hash,
					["user_first_last_names"] = user["firstLastNames"],
					["appOperator"] = user["email"],
					["firmSettings"] = _account["firmSettings"]
				}
			});
		}

		static IEnumerable<Record> Live(IEnumerable<Record> records) => records.Where(r => r.DeletedUtc == null);

		static JArray Data(IEnumerable<Record> records) => new JArray(records.Select(r => r.Data.DeepClone()));

		JObject List(Kind kind, string task)
		{
			if (!kind.Paged)
			{
				if (kind.ListKey != null)
					return Ok(new JObject { [kind.ListKey] = Data(Live(kind.Records)), [kind.RelationsKey] = Data(Live(kind.Relations)) });
				var reply = Ok(Data(Live(kind.Records)));
				if (kind.Name == "Employees") reply["Relations"] = Data(Live(kind.Relations));
				return reply;
			}
			var cursor = string.IsNullOrEmpty(task) ? new JObject() : JObject.Parse(task);
			var skip = (int?)cursor["skipIndex"] ?? 0;
			var get = (int?)cursor["getIndex"] ?? 500;
			var items = Live(kind.Records).OrderBy(r => r.CreatedUtc).ThenBy(r => r.Ext, StringComparer.Ordinal).ToList();
			if (kind.DateField != null)
			{
				var month = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
				var from = month.AddMonths(-((int?)cursor["fromMonths"] ?? 0));
				var to = month.AddMonths(((int?)cursor["toMonths"] ?? 0) + 1);
				items = items.Where(r => !DateTime.TryParse((string)r.Data[kind.DateField], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var date)
					|| (date >= from && date < to)).ToList();
			}
			var more = skip + get < items.Count;
			if (more) cursor["skipIndex"] = skip + get;
			return Ok(new JObject
			{
				[kind.ListKey] = Data(items.Skip(skip).Take(get)),
				[kind.RelationsKey] = more ? new JArray() : Data(Live(kind.Relations)),
				["NextTaskSequence"] = more ? cursor.ToString(Formatting.None) : ""
			});
		}

		JObject Delta(Kind kind, string watermark, string token, JObject session, string waterMarkHeader, string body)
		{
			var now = DateTime.UtcNow;
			var since = DateTime.TryParseExact(watermark, "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var mark)
				? mark.AddSeconds(-5) : DateTime.MinValue;
			var request = ++_request;
			var upload = string.IsNullOrWhiteSpace(body) ? new JObject() : JsonConvert.DeserializeObject<JObject>(body, Settings);
			var logs = new JArray();
			var echoed = new List<Record>();
			bool Visible(Record r) => r.ModifiedUtc >= since && !(r.LastSession == token && r.LastRequest < request);
			JObject Log(string id, string ext, string code, string task) => new JObject
			{
				["EntityTypeName"] = kind.Dto, ["Identifier"] = id, ["ExternalIdentifier"] = ext, ["errorCode"] = code, ["TaskName"] = task,
				["HasError"] = code != "OK", ["ErrorType"] = code == "OK" ? "Synced" : "FailedToUpload"
			};

			if (kind.Uploads)
			{
				foreach (var (list, task) in new[] { (kind.Added, "Add"), (kind.Updated, "Update") })
				{
					foreach (JObject o in (JArray)upload[list] ?? new JArray())
					{
						var ext = (string)o["ExternalIdentifier"];
						var id = (string)o["Identifier"];
						var r = (!string.IsNullOrEmpty(ext) ? kind.Records.FirstOrDefault(x => x.Ext == ext) : null) ?? kind.Records.FirstOrDefault(x => x.Id == id);
						if (r == null && task == "Update" && !string.IsNullOrEmpty(ext)) { logs.Add(Log(id, ext, "FailedWithRecordDoNotExist", task)); continue; }
						r = r ?? new Record { Ext = NewId(kind.Name), Id = id, CreatedUtc = now };
						if (!kind.Records.Contains(r)) kind.Records.Add(r);
						o["ExternalIdentifier"] = r.Ext;
						o["LastModified"] = now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
						if (kind.Name == "TimeCards" && (o["Employee"] == null || o["Employee"].Type == JTokenType.Null))
							o["Employee"] = _kinds["Employees"].Records.FirstOrDefault(e => (string)e.Data["Email"] == (string)session["email"])?.Data.DeepClone();
						o.Remove("HasError");
						o.Remove("ErrorType");
						r.Data = o; r.ModifiedUtc = now; r.DeletedUtc = null; r.LastSession = token; r.LastRequest = request;
						echoed.Add(r);
						logs.Add(Log(id, r.Ext, "OK", task));
					}
				}
				foreach (var id in ((JArray)upload[kind.Deleted] ?? new JArray()).Select(i => (string)i).Where(i => !string.IsNullOrEmpty(i)))
				{
					var r = Live(kind.Records).FirstOrDefault(x => x.Ext == id);
					if (r == null) { logs.Add(Log("", id, "FailedWithRecordDoNotExist", "Delete")); continue; }
					r.DeletedUtc = r.ModifiedUtc = now; r.LastSession = token; r.LastRequest = request;
					logs.Add(Log(r.Id, id, "OK", "Delete"));
				}
				foreach (JObject rel in (JArray)upload[kind.Related] ?? new JArray())
				{
					var status = (string)rel["RelationStatus"];
					var deleted = status == "3" || string.Equals(status, "Deleted", StringComparison.OrdinalIgnoreCase);
					var key = (string)rel["ExternalIdentifier"];
					var stored = kind.Relations.FirstOrDefault(x => (!string.IsNullOrEmpty(key) && x.Ext == key) || (string)x.Data["Identifier"] == (string)rel["Identifier"]);
					if (deleted)
					{
						if (stored != null) { stored.DeletedUtc = stored.ModifiedUtc = now; stored.LastSession = token; stored.LastRequest = request; }
					}
					else
					{
						stored = stored ?? new Record { Ext = string.IsNullOrEmpty(key) ? NewId("REL") : key, CreatedUtc = now };
						if (!kind.Relations.Contains(stored)) kind.Relations.Add(stored);
						rel["ExternalIdentifier"] = stored.Ext;
						rel["RelationStatus"] = 0;
						stored.Data = rel; stored.ModifiedUtc = now; stored.DeletedUtc = null; stored.LastSession = token; stored.LastRequest = request;
					}
					if (kind.Name == "Matters")
						logs.Add(new JObject
						{
							["EntityTypeName"] = "TangoRelation", ["Identifier"] = rel["Identifier"], ["ExternalIdentifier"] = stored?.Ext ?? key, ["errorCode"] = "OK",
							["TaskName"] = deleted ? "Delete" : status == "1" || string.Equals(status, "Added", StringComparison.OrdinalIgnoreCase) ? "Add" : "Update",
							["HasError"] = false, ["ErrorType"] = "Synced"
						});
				}
			}

			var visible = Live(kind.Records).Where(r => !echoed.Contains(r) && Visible(r)).ToList();
			var updated = echoed.Concat(visible.Where(r => r.CreatedUtc < since)).ToList();
			var added = visible.Where(r => r.CreatedUtc >= since).ToList();
			if (kind.Name == "Calendars" && !string.IsNullOrEmpty(waterMarkHeader) && waterMarkHeader.TrimStart().StartsWith("{"))
			{
				var window = JObject.Parse(waterMarkHeader);
				if ((bool?)window["needToFetch"] == true
					&& DateTime.TryParse((string)window["startDate"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var start)
					&& DateTime.TryParse((string)window["endDate"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var end))
					added.AddRange(Live(kind.Records).Where(r => !updated.Contains(r) && !added.Contains(r)
						&& DateTime.TryParse((string)r.Data["StartTime"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var at) && at >= start && at <= end));
			}
			var deletedIds = new JArray(kind.Records.Where(r => r.DeletedUtc != null && Visible(r)).Select(r => r.Ext));
			var result = new JObject();
			if (kind.Name == "ExternalTypes")
			{
				result[kind.Added] = updated.Count + added.Count + deletedIds.Count > 0 ? Data(Live(kind.Records)) : new JArray();
				result[kind.Updated] = new JArray();
				result[kind.Deleted] = new JArray();
				return Ok(result);
			}
			if (kind.Uploads || kind.Name == "Employees")
			{
				result["NeedToRefresh"] = false;
				result["RemoteOperation"] = null;
			}
			result[kind.Added] = Data(added);
			result[kind.Updated] = Data(updated);
			result[kind.Deleted] = deletedIds;
			if (kind.Related != null)
			{
				var keepDeleted = kind.Name == "Matters" || kind.Name == "Employees" || kind.Name == "TimeCards";
				var relations = kind.Relations.Where(r => Visible(r) && (r.DeletedUtc == null || keepDeleted)).Select(r =>
				{
					var data = (JObject)r.Data.DeepClone();
					if (r.DeletedUtc != null) data["RelationStatus"] = 3;
					return data;
				});
				if (kind.Name == "Projects")
				{
					var ids = new HashSet<string>(updated.Select(r => r.Ext));
					relations = relations.Concat(Live(kind.Relations).Where(r => ids.Contains((string)r.Data["RightEntityExternalIdentifier"]) || ids.Contains((string)r.Data["LeftEntityExternalIdentifier"])).Select(r => r.Data))
						.GroupBy(d => (string)d["ExternalIdentifier"]).Select(g => g.First());
				}
				result[kind.Related] = new JArray(relations);
			}
			if (kind.Uploads || kind.Name == "Projects") result["WorkLogsItems"] = logs;
			return Ok(result);
		}

		static void Main(string[] args)
		{
			var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
			Start(port, args.Length > 1 ? args[1] : null);
			Console.WriteLine("backend listening on http://127.0.0.1:" + port + "/");
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}

		/// <summary>Serves the seed's data on 127.0.0.1:port until the process ends.</summary>
		public static Server Start(int port, string seedPath = null)
		{
			var server = new Server(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new System.Threading.Thread(() =>
			{
				while (true)
				{
					var context = listener.GetContext();
					System.Threading.Tasks.Task.Run(() => server.Serve(context));
				}
			}) { IsBackground = true, Name = "backend" }.Start();
			return server;
		}

		/// <summary>The stored records of a kind, as the app would download them (for checking what an upload left).</summary>
		public List<JObject> Stored(string kind)
		{
			lock (_lock) return Live(_kinds[kind].Records).Select(r => (JObject)r.Data.DeepClone()).ToList();
		}

		/// <summary>The stored relations of a kind.</summary>
		public List<JObject> StoredRelations(string kind)
		{
			lock (_lock) return Live(_kinds[kind].Relations).Select(r => (JObject)r.Data.DeepClone()).ToList();
		}

		/// <summary>How many requests of each path the server has answered.</summary>
		public Dictionary<string, int> Requests { get; } = new Dictionary<string, int>();

		public bool Log = true;

		public void Serve(HttpListenerContext context)
		{
			var request = context.Request;
			JObject reply;
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
			var path = request.Url.AbsolutePath;
			const string prefix = "/api/mobile/v6/";
			try
			{
				reply = path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
					? Handle(request.HttpMethod, path.Substring(prefix.Length), name => request.Headers[name], body)
					: null;
			}
			catch (Exception ex)
			{
				reply = Fail(6, ex.Message);
			}
			var response = context.Response;
			byte[] bytes;
			if (reply == null)
			{
				response.StatusCode = 404;
				bytes = Encoding.UTF8.GetBytes(Fail(15, "Resource not found").ToString(Formatting.None));
			}
			else
			{
				response.StatusCode = 200;
				bytes = new UTF8Encoding(false).GetBytes(reply.ToString(Formatting.None));
			}
			response.ContentType = "application/json; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
			lock (Requests) Requests[path] = Requests.TryGetValue(path, out var count) ? count + 1 : 1;
			if (Log) Console.WriteLine(request.HttpMethod + " " + path + " -> " + (reply == null ? "404" : (bool)reply["success"] ? "ok" : "error " + reply["result"]?["error_code"]));
		}
	}
}
