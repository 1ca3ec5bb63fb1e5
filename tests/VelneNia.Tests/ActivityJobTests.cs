/*
 * Drives calendar entries, notes, to-dos, calls, time cards and their lookups through the bridge
 * calls the page makes. It then checks both the answering scripts and the local tables the app
 * writes. Each request is built by string concatenation and sent with TestDevice.Call, which waits
 * for the named callback script, so an answer that never arrives comes back null and fails the
 * assertion. Entity and People give every created record the same user, contact and matter, which
 * lets the tests find the resulting relations from the contact and the matter side. The last test
 * also calls the backend replacement directly over HTTP as a second user.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using StandIn;
using VelneNia.DataAccessLayer;
using Xunit;

namespace VelneNia.Tests
{
	/// <summary>Calendar, notes, to-dos, calls and time cards, as the page works them.</summary>
	public class ActivityJobTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so this runs before every test; LogIn returns
		/// at once when the session parameter already says the user is logged in.
		/// </summary>
		public ActivityJobTests() => TestDevice.LogIn();

		/// <summary>
		/// Relates an entity to employee emp-1, contact con-2 and matter mat-1; it ends without a
		/// comma because Entity always places it last in the object.
		/// </summary>
		const string People = "\"Users\":[{\"Identifier\":\"emp-1\",\"ExternalIdentifier\":\"EMP-1\"}],\"AssociatedUsers\":[],\"AddToActivity\":true,"
			+ "\"Contacts\":[{\"Identifier\":\"con-2\",\"ExternalIdentifier\":\"CON-2\"}],\"Matters\":[{\"Identifier\":\"mat-1\",\"ExternalIdentifier\":\"MAT-1\"}]";

		/// <summary>
		/// Subject and DisplayName share one value, pasted in unescaped, so a subject must not
		/// contain quotes. The extra fragment must end with a comma, as every caller's does, or be
		/// empty, for the JSON to stay valid.
		/// </summary>
		static string Entity(string id, string subject, string more = "") => "{\"Identifier\":\"" + id + "\",\"Subject\":\"" + subject + "\",\"DisplayName\":\"" + subject + "\"," + more + People + "}";

		/// <summary>
		/// Checks the bridge's success flag by substring; a null answer from a timed-out Call fails
		/// here too.
		/// </summary>
		static void Ok(string answer) => Assert.Contains("\"result\":\"True\"", answer);

		[Fact]
		public void Calendar_entries_are_added_with_their_relations_edited_found_and_deleted()
		{
			var id = Guid.NewGuid().ToString();
			const string times = "\"StartTime\":\"2026-12-16T10:00:00Z\",\"EndTime\":\"2026-12-16T11:00:00Z\",";
			// With the related fields empty, the relations checked below come only from the People
			// fragment.
			Ok(TestDevice.Call("AddCalendar", "{\"data\":" + Entity(id, "Mediation", times) + ",\"relatedId\":\"\",\"relatedExtId\":\"\",\"relatedEntityType\":\"\"}", "AddCalendarCallback"));
			// Single demands exactly one relation for this entry from each side, so a duplicated
			// relation row also fails.
			Assert.Single(TangoRelation.GetRelationsWithLeftIdentifier("con-2", EntityTypes.Contact, EntityTypes.Calendar), r => r.RightEntityIdentifier == id);
			Assert.Single(TangoRelation.GetRelationsWithLeftIdentifier("mat-1", EntityTypes.Matter, EntityTypes.Calendar), r => r.RightEntityIdentifier == id);
			Assert.Contains("Mediation day", TestDevice.Call("EditCalendar", "{\"data\":" + Entity(id, "Mediation day", times) + "}", "EditCalendarCallback"));
			Assert.Contains("Mediation day", TestDevice.Call("GetCalendarDetail", "{\"Identifier\":\"" + id + "\",\"ExternalIdentifier\":\"\"}", "GetCalendarDetailCallback"));
			Assert.Contains("Mediation day", TestDevice.Call("SearchCalendar", "{\"searchText\":\"mediation\"}", "SearchCalendarCallback"));
			// This query answers through the Subscribe_AddCalendar script rather than a callback
			// of its own.
			Assert.Contains("Mediation day", TestDevice.Call("GetCalendarsByDate", "{\"unit\":\"day\",\"startDate\":\"2026-12-16T00:00:00+00:00\",\"offsetFromCurrent\":1}", "Subscribe_AddCalendar"));
			Ok(TestDevice.Call("DeleteCalendar", "{\"data\":{\"Identifier\":\"" + id + "\",\"IsReminder\":false}}", "DeleteCalendarCallback"));
			// After the delete, the same search must no longer find the renamed subject.
			Assert.DoesNotContain("Mediation day", TestDevice.Call("SearchCalendar", "{\"searchText\":\"mediation\"}", "SearchCalendarCallback"));
		}

		[Fact]
		public void GetCalendars_broadcasts_the_users_appointments()
		{
			var id = Guid.NewGuid().ToString();
			// The answer comes through Subscribe_AddCalendar, and the assertion looks for an
			// appointment from the seed, not the entry added above.
			Ok(TestDevice.Call("AddCalendar", "{\"data\":{\"Identifier\":\"" + id + "\",\"Subject\":\"Unassigned\",\"StartTime\":\"2026-12-17T10:00:00Z\",\"EndTime\":\"2026-12-17T11:00:00Z\",\"Contacts\":[],\"Matters\":[]},\"relatedId\":\"\",\"relatedExtId\":\"\",\"relatedEntityType\":\"\"}", "AddCalendarCallback"));
			Assert.Contains("Estate review", TestDevice.Call("GetCalendars", "{\"skipCount\":0,\"limitCount\":20}", "Subscribe_AddCalendar"));
		}

		[Fact]
		public void GetCalendarCollisions_names_an_overlapping_entry_of_the_same_staff()
		{
			// SeedDate shifts the window by the same whole months the backend shifts the seed, so
			// this quarter hour still overlaps the seeded entry of EMP-1; the empty Identifier
			// asks as if for a new entry.
			var collision = TestDevice.Call("GetCalendarCollisions", "{\"Identifier\":\"\",\"ExternalIdentifier\":\"\",\"StartTime\":\"" + TestDevice.SeedDate("2026-12-14T15:30:00Z") + "\",\"EndTime\":\"" + TestDevice.SeedDate("2026-12-14T15:45:00Z") + "\",\"StaffId\":\"EMP-1\"}", "GetCalendarCollisionsCallback");
			Assert.Contains("\"contactName\":\"Dana Whitfield\"", collision);
			// Same staff, but a later hour that overlaps nothing, so the seeded contact must not
			// be named.
			var free = TestDevice.Call("GetCalendarCollisions", "{\"Identifier\":\"\",\"ExternalIdentifier\":\"\",\"StartTime\":\"" + TestDevice.SeedDate("2026-12-14T18:00:00Z") + "\",\"EndTime\":\"" + TestDevice.SeedDate("2026-12-14T19:00:00Z") + "\",\"StaffId\":\"EMP-1\"}", "GetCalendarCollisionsCallback");
			Assert.DoesNotContain("Dana Whitfield", free);
			var local = Guid.NewGuid().ToString();
			// Adds an entry that exists only on the device, for the same staff, overlapping the
			// window used next.
			Ok(TestDevice.Call("AddCalendar", "{\"data\":" + Entity(local, "Clash", "\"StartTime\":\"" + TestDevice.SeedDate("2026-12-14T15:30:00Z") + "\",\"EndTime\":\"" + TestDevice.SeedDate("2026-12-14T16:30:00Z") + "\",") + ",\"relatedId\":\"\",\"relatedExtId\":\"\",\"relatedEntityType\":\"\"}", "AddCalendarCallback"));
			// The finally block deletes the local entry even when the assertion fails, because the
			// one shared app keeps its data for the tests that follow.
			try
			{
				// Asking as the existing cal-1, over a window that overlaps the local entry,
				// expects the local entry's related contact to be named.
				var editing = TestDevice.Call("GetCalendarCollisions", "{\"Identifier\":\"cal-1\",\"ExternalIdentifier\":\"CAL-1\",\"StartTime\":\"" + TestDevice.SeedDate("2026-12-14T15:00:00Z") + "\",\"EndTime\":\"" + TestDevice.SeedDate("2026-12-14T16:00:00Z") + "\",\"StaffId\":\"EMP-1\"}", "GetCalendarCollisionsCallback");
				Assert.Contains("\"contactName\":\"Evan Brooks\"", editing);
			}
			finally { Ok(TestDevice.Call("DeleteCalendar", "{\"data\":{\"Identifier\":\"" + local + "\",\"IsReminder\":false}}", "DeleteCalendarCallback")); }
		}

		/// <summary>
		/// Each row gives the kind used to compose the bridge method names, the key expected in the
		/// add answer, and the kind's own date fields.
		/// </summary>
		[Theory]
		[InlineData("Note", "note", "\"DisplayDate\":null,")]
		[InlineData("ToDo", "todo", "\"DueDateTime\":\"2026-12-20T10:00:00Z\",\"CompletedDate\":null,")]
		[InlineData("Call", "call", "\"CallDateTime\":\"2026-12-13T09:00:00Z\",")]
		public void Notes_todos_and_calls_are_added_edited_found_detailed_and_deleted(string kind, string key, string more)
		{
			var id = Guid.NewGuid().ToString();
			var subject = "Zephyr " + kind;
			// Names are composed from the kind: Add plus Note gives AddNote, answered by
			// AddNoteCallback.
			Assert.Contains("\"" + key + "\":", TestDevice.Call("Add" + kind, "{\"data\":" + Entity(id, subject, more) + "}", "Add" + kind + "Callback"));
			Assert.Single(TangoRelation.GetRelationsWithLeftIdentifier("con-2", EntityTypes.Contact, kind == "Note" ? EntityTypes.Note : kind == "ToDo" ? EntityTypes.ToDos : EntityTypes.Call), r => r.RightEntityIdentifier == id);
			Assert.Contains(subject + " edited", TestDevice.Call("Edit" + kind, "{\"data\":" + Entity(id, subject + " edited", more) + "}", "Edit" + kind + "Callback"));
			// The search text is lower-cased while the stored subject is capitalised, so this
			// passes only if the search ignores case.
			Assert.Contains(subject + " edited", TestDevice.Call("Search" + kind, "{\"searchText\":\"zephyr " + kind.ToLower() + "\"}", "Search" + kind + "Callback"));
			Assert.Contains(subject + " edited", TestDevice.Call("Get" + kind + "Detail", "{\"Identifier\":\"" + id + "\",\"ExternalIdentifier\":\"\"}", "Get" + kind + "DetailCallback"));
			Ok(TestDevice.Call("Delete" + kind, "{\"data\":{\"Identifier\":\"" + id + "\"}}", "Delete" + kind + "Callback"));
		}

		[Fact]
		public void A_time_card_for_a_call_bills_the_call_and_is_edited_found_and_deleted()
		{
			var call = Guid.NewGuid().ToString();
			Ok(TestDevice.Call("AddCall", "{\"data\":" + Entity(call, "Bank call", "\"CallDateTime\":\"2026-12-13T09:00:00Z\",") + "}", "AddCallCallback"));
			var card = Guid.NewGuid().ToString();
			// The add and the edit share one card identifier and differ only in hours.
			string Card(double hours) => "{\"Identifier\":\"" + card + "\",\"DisplayName\":\"Bank call\",\"Description\":\"Yarrow review\",\"Date\":\"2026-12-13T00:00:00Z\",\"TotalHrs\":" + hours
				+ ",\"WorkCode\":{\"Identifier\":\"wc-1\"},\"Projects\":[],\"Contacts\":[{\"Identifier\":\"con-2\",\"ExternalIdentifier\":\"CON-2\"}],\"Matters\":[]}";
			// The relation fields point the card at the call just added. The answer must name the
			// work code, the same name GetWorkCodes answers.
			Assert.Contains("Consultation", TestDevice.Call("AddTimeCard", "{\"data\":" + Card(0.5) + ",\"relationType\":\"4\",\"relationIdentifier\":\"" + call + "\",\"timerActive\":false}", "AddTimeCardCallback"));
			// Reads the call back from the local table to see that adding the card marked it
			// billed.
			Assert.True(Call.GetCallWithIdentifier(call).IsBilled);
			// The expected text has escaped quotes because the card comes back as a JSON string
			// embedded in the answer.
			Assert.Contains("\"TotalHrs\\\":0.75", TestDevice.Call("EditTimeCard", "{\"data\":" + Card(0.75) + "}", "EditTimeCardCallback"));
			Assert.Contains("Yarrow review", TestDevice.Call("SearchTimeCard", "{\"searchText\":\"yarrow\"}", "SearchTimeCardCallback"));
			Assert.Contains("Yarrow review", TestDevice.Call("GetTimeCardDetail", "{\"Identifier\":\"" + card + "\",\"ExternalIdentifier\":\"\"}", "GetTimeCardDetailCallback"));
			Ok(TestDevice.Call("DeleteTimeCard", "{\"data\":{\"Identifier\":\"" + card + "\"}}", "DeleteTimeCardCallback"));
		}

		[Fact]
		public void A_time_card_for_a_call_added_here_reaches_the_server_after_the_call()
		{
			var call = Guid.NewGuid().ToString();
			Ok(TestDevice.Call("AddCall", "{\"data\":" + Entity(call, "Ferry call", "\"CallDateTime\":\"2026-12-13T09:00:00Z\",") + "}", "AddCallCallback"));
			var card = Guid.NewGuid().ToString();
			Ok(TestDevice.Call("AddTimeCard", "{\"data\":{\"Identifier\":\"" + card + "\",\"DisplayName\":\"Ferry call\",\"Date\":\"2026-12-13T00:00:00Z\",\"TotalHrs\":0.25,\"WorkCode\":{\"Identifier\":\"wc-1\"},\"Projects\":[],\"Contacts\":[],\"Matters\":[]},\"relationType\":\"4\",\"relationIdentifier\":\"" + call + "\",\"timerActive\":false}", "AddTimeCardCallback"));
			// Two passes run before the card's ExternalIdentifier is read, leaving room for the
			// call to be uploaded ahead of the card.
			TestDevice.Sync();
			TestDevice.Sync();
			Assert.StartsWith("TIM-", TimeCard.GetTimeCardWithIdentifier(card).ExternalIdentifier);
		}

		[Fact]
		public void RemoveTimeCard_drops_the_queued_upload()
		{
			var card = Guid.NewGuid().ToString();
			Ok(TestDevice.Call("AddTimeCard", "{\"data\":{\"Identifier\":\"" + card + "\",\"DisplayName\":\"Timer\",\"Date\":\"2026-12-13T00:00:00Z\",\"WorkCode\":{\"Identifier\":\"wc-1\"},\"Projects\":[],\"Contacts\":[],\"Matters\":[]},\"relationType\":\"\",\"relationIdentifier\":\"\",\"timerActive\":false}", "AddTimeCardCallback"));
			// Adding a card queues an EntityMobileDelta keyed by the card's identifier.
			Assert.NotNull(EntityMobileDelta.GetEntityMobileDeltaWithIdentifier(card));
			// RemoveTimeCard answers with no script, so the call's task is awaited directly
			// instead of going through TestDevice.Call.
			Phone.Call("RemoveTimeCard", "{\"data\":\"" + card + "\"}").Wait();
			Assert.Null(EntityMobileDelta.GetEntityMobileDeltaWithIdentifier(card));
		}

		[Fact]
		public void GetWorkCodes_and_GetExternalTypes_answer_the_downloaded_lookups()
		{
			Assert.Contains("Consultation", TestDevice.Call("GetWorkCodes", "{}", "GetWorkCodesCallback"));
			var types = TestDevice.Call("GetExternalTypes", "{\"externalEntityType\":\"0\"}", "GetExternalTypesCallback");
			Assert.Contains("Client", types);
			Assert.DoesNotContain("Hearing", types);
		}

		[Fact]
		public void A_sync_keeps_only_the_login_users_time_cards()
		{
			// A separate HTTP client talks to the backend replacement as a second user, bypassing
			// the app, under the same API path the app uses.
			using (var http = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("VELNENIA_BACKEND_URL") + "/api/mobile/v6/") })
			{
				var login = http.PostAsync("login", new StringContent("{\"accountnumber\":\"1001\",\"username\":\"bob\",\"password\":\"battery staple\"}")).Result.Content.ReadAsStringAsync().Result;
				// The token from the login answer is sent as a header on the upload that follows.
				http.DefaultRequestHeaders.Add("access_token", (string)JObject.Parse(login)["result"]["login"]["access_token"]);
				// One card belongs to employee emp-2 and one to emp-1, the employee the People
				// fragment relates records to.
				var upload = "{\"AddedTimeCards\":[{\"Identifier\":\"bob-card\",\"DisplayName\":\"Bob's card\",\"Date\":\"2026-12-12T00:00:00Z\",\"Employee\":{\"Identifier\":\"emp-2\",\"ExternalIdentifier\":\"EMP-2\"},\"Contacts\":[],\"Matters\":[]},"
					+ "{\"Identifier\":\"alice-card\",\"DisplayName\":\"Alice's card\",\"Date\":\"2026-12-12T00:00:00Z\",\"Employee\":{\"Identifier\":\"emp-1\",\"ExternalIdentifier\":\"EMP-1\"},\"Contacts\":[],\"Matters\":[]}]}";
				Assert.True((bool)JObject.Parse(http.PostAsync("TimesN/", new StringContent(upload)).Result.Content.ReadAsStringAsync().Result)["success"]);
			}
			// The device's user then syncs, and only the emp-1 card is expected to come down.
			TestDevice.Sync();
			Assert.NotNull(TimeCard.GetTimeCardWithIdentifier("alice-card"));
			Assert.Null(TimeCard.GetTimeCardWithIdentifier("bob-card"));
		}
	}
}
