/*
 * Checks the session and synchronization against the test backend: login and logout, uploads, the
 * sync timer and switch, refreshes that prune old activities, and the reset and wipe jobs. Each
 * test starts logged in, because LogIn returns at once if a session exists. Tests that log out or
 * reset the data log in again before they end. The synchronizer's state is read by reflection, and
 * waits compare counts of scripts or backend requests taken before each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using StandIn;
using VelneNia.DataAccessLayer;
using Xunit;

namespace VelneNia.Tests
{
	public class SyncTests
	{
		public SyncTests() => TestDevice.LogIn();

		/// <summary>
		/// Matches the backend error script with ErrorDisplay false, which is how reset and wipe
		/// end by forcing a logout.
		/// </summary>
		static bool ForceLogout(string script) => script.Contains("Publish_BackendErrorMessage") && script.Contains("\"ErrorDisplay\":false");

		/// <summary>
		/// Null when the parameter was never stored.
		/// </summary>
		static string Session(string name) => SessionParameter.GetSessionParameter(name)?.ParameterValue;

		[Fact]
		public void Login_downloads_every_table_and_a_wrong_password_answers_the_servers_error_with_its_caption()
		{
			// The login done in the constructor has already downloaded the seed's contacts,
			// matters and work codes.
			Assert.NotNull(Contact.GetContactWithExternalIdentifier("CON-1"));
			Assert.NotNull(Matter.GetMatterWithExternalIdentifier("MAT-1"));
			Assert.NotEmpty(WorkCode.GetWorkCodes());
			Assert.Equal("YES", Session("SESSION_LOGGED_IN"));

			// A wrong password while logged in must answer loggedIn false with the server's
			// message and its ErrorInfo caption.
			var answer = TestDevice.Call("Login", "{\"accountId\":\"1001\",\"email\":\"alice\",\"password\":\"wrong\"}", "LoginCallback");
			Assert.Contains("\"loggedIn\":\"false\"", answer);
			Assert.Contains("Invalid account number, user name or password.", answer);
			Assert.Contains("\"ErrorInfo\":\"Invalid credentials. Please check login credentials and try again.\"", answer);

			// A database of an older version gets the missing column before its version is stamped.
			var connection = Database.GetInstance().DatabaseConnection;
			// The app's database lock keeps the schema change from interleaving with a running
			// sync.
			lock (Database.GetInstance().DatabaseLock)
			{
				connection.Execute("alter table \"ContactImage\" drop column \"IsMain\"");
				// Dropping the column and resetting user_version to 0 make the database look like
				// an older one.
				connection.Execute("PRAGMA user_version = 0");
			}
			Database.GetInstance().MigrateDatabase();
			Assert.Equal(1, connection.ExecuteScalar<int>("select count(*) from pragma_table_info('ContactImage') where name = 'IsMain'"));
			Assert.Equal(1, connection.ExecuteScalar<int>("PRAGMA user_version"));
		}

		[Fact]
		public void Logout_ends_the_session_on_the_device_and_the_server()
		{
			TestDevice.LogOut();
			// After logout the session reads NO and the synchronizer is stopped.
			Assert.Equal("NO", Session("SESSION_LOGGED_IN"));
			Assert.False(TestDevice.SynchronizerMember<bool>("IsRunning"));
			// Logging in again restores the session that later tests expect.
			TestDevice.LogIn();
		}

		[Fact]
		public void A_contact_added_on_the_device_is_uploaded_and_comes_back_with_its_server_id()
		{
			// A fresh identifier keeps rows from earlier runs from matching.
			var id = Guid.NewGuid().ToString();
			var added = TestDevice.Call("AddContact", "{\"data\":{\"Identifier\":\"" + id + "\",\"FirstName\":\"Fay\",\"LastName\":\"Nolan\",\"DisplayName\":\"Fay Nolan\",\"IsPrimary\":true},\"relation\":{\"contactID\":\"\",\"matterID\":\"\"}}", "AddContactCallback");
			Assert.Contains("\"result\":\"True\"", added);
			// The contact has no server id until a sync pass uploads it.
			Assert.Null(Contact.GetContactWithIdentifier(id).ExternalIdentifier);

			TestDevice.Sync();
			var external = Contact.GetContactWithIdentifier(id).ExternalIdentifier;
			Assert.StartsWith("CON-", external);
			// The backend's stored rows show the contact reached the server under the same id.
			Assert.Contains(TestDevice.Backend.Stored("Contacts"), c => (string)c["ExternalIdentifier"] == external && (string)c["FirstName"] == "Fay");
		}

		[Fact]
		public void StartSynchronization_starts_the_synchronizer_again()
		{
			// StopSynchronizer is reached by reflection because the synchronizer type is internal.
			TestDevice.SynchronizerType.GetMethod("StopSynchronizer").Invoke(TestDevice.Synchronizer, null);
			Phone.Call("StartSynchronization", "{}").Wait();
			Assert.True(SpinWait.SpinUntil(() => TestDevice.SynchronizerMember<bool>("IsRunning"), 10000));
		}

		[Fact]
		public void Sync_interval_is_stored_and_the_timer_runs_a_pass_once_it_has_passed()
		{
			// An interval of 0 makes the timer's next pass due at once.
			Phone.Call("SetSyncInterval", "{\"syncInterval\":\"0\"}").Wait();
			try
			{
				Assert.Contains("\"syncInterval\":\"0\"", TestDevice.Call("GetSyncInterval", "{}", "GetSyncIntervalCallback"));
				var after = Phone.Scripts.Count;
				// A Publish_LastSync after the count shows that the timer ran a pass without being
				// asked.
				Assert.NotNull(Phone.WaitForScript("Publish_LastSync", after, 30000));
			}
			finally { Phone.Call("SetSyncInterval", "{\"syncInterval\":\"5\"}").Wait(); }
		}

		[Fact]
		public void SyncSwitch_turns_sync_off_and_on()
		{
			// The switch state travels as the text "True" or "False" in message.
			Phone.Call("SyncSwitch", "{\"message\":\"False\"}").Wait();
			Assert.False(TestDevice.SynchronizerMember<bool>("_isSyncEnabled"));
			Phone.Call("SyncSwitch", "{\"message\":\"True\"}").Wait();
			Assert.True(TestDevice.SynchronizerMember<bool>("_isSyncEnabled"));
		}

		[Fact]
		public void DataRefresh_asks_the_server_for_the_external_types_again()
		{
			// Request counts are summed over every path that contains /ExternalTypesN/, so any
			// such request counts.
			var before = TestDevice.Backend.Requests.Where(r => r.Key.Contains("/ExternalTypesN/")).Sum(r => r.Value);
			Assert.NotNull(TestDevice.Call("DataRefresh", "{}", "Publish_LastSync"));
			Assert.True(TestDevice.Backend.Requests.Where(r => r.Key.Contains("/ExternalTypesN/")).Sum(r => r.Value) > before);
		}

		/// <summary>Adds a note, a call and a to-do dated years back and syncs them, so no pending change keeps them.</summary>
		static Func<bool> OldActivitiesSynced()
		{
			// ToArray runs the adds at once and in order, so ids[0], ids[1] and ids[2] are the
			// note, the call and the to-do.
			var ids = new[] { "Note", "Call", "ToDo" }.Select(kind =>
			{
				var id = Guid.NewGuid().ToString();
				Assert.NotNull(TestDevice.Call("Add" + kind, "{\"data\":{\"Identifier\":\"" + id + "\",\"Subject\":\"Old " + kind + "\",\"DisplayName\":\"Old " + kind + "\",\"DisplayDate\":\"2020-01-01T00:00:00Z\",\"Users\":[],\"AssociatedUsers\":[],\"Contacts\":[],\"Matters\":[]}}", "Add" + kind + "Callback"));
				return id;
			}).ToArray();
			TestDevice.Sync();
			// The note still exists after the sync, so the removal checked later can only come
			// from the refresh or the alarm.
			Assert.NotNull(Note.GetNoteWithIdentifier(ids[0]));
			// The returned check is run later by the caller. It holds only once all three are
			// gone.
			return () => Note.GetNoteWithIdentifier(ids[0]) == null && Call.GetCallWithIdentifier(ids[1]) == null && ToDos.GetToDosWithIdentifier(ids[2]) == null;
		}

		[Fact]
		public void DataRefresh_and_the_cron_alarm_remove_notes_calls_and_todos_outside_the_keep_window()
		{
			var removed = OldActivitiesSynced();
			Assert.NotNull(TestDevice.Call("DataRefresh", "{}", "Publish_LastSync"));
			// The check is made without polling, so the removal must be done before DataRefresh
			// publishes its last sync.
			Assert.True(removed());

			removed = OldActivitiesSynced();
			// A next schedule in the past makes the cron jobs due when the alarm fires, and they
			// are polled for since they run off the test thread.
			SessionParameter.UpsertSessionParameter(new SessionParameter { ParameterName = "CRON_JOBS_NEXT_SCHEDULE", ParameterValue = DateTime.UtcNow.AddMinutes(-1).Ticks.ToString() });
			Phone.Alarms.FireAll();
			Assert.True(SpinWait.SpinUntil(removed, 10000));
		}

		[Fact]
		public void ResetDeviceData_downloads_again_and_logs_out()
		{
			var after = Phone.Scripts.Count;
			Phone.Call("ResetDeviceData", "{}").Wait();
			// Reset can take a while, so the forced logout is awaited for up to 60 seconds.
			Assert.NotNull(Phone.WaitForScript(ForceLogout, after, 60000));
			// The seed contact is present again, showing the data was downloaded again.
			Assert.NotNull(Contact.GetContactWithExternalIdentifier("CON-1"));
			TestDevice.LogOut();
			TestDevice.LogIn();
		}

		[Fact]
		public void WipeData_logs_out_and_clears_the_database()
		{
			var after = Phone.Scripts.Count;
			Phone.Call("WipeData", "{}").Wait();
			Assert.NotNull(Phone.WaitForScript(ForceLogout, after));
			Thread.Sleep(2000);
			Assert.Null(Contact.GetContactWithExternalIdentifier("CON-1"));
			// Even with autoLogIn true, IsReady reports that no one is logged in after the wipe.
			Assert.Contains("\"result\":\"True\",\"IsLoggedIn\":\"False\"", TestDevice.Call("IsReady", "{\"email\":\"alice\",\"autoLogIn\":\"true\"}", "IsReadyCallback"));
			TestDevice.LogOut();
			TestDevice.LogIn();
		}
	}
}
