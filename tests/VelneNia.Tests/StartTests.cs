/*
 * Checks what the app does from launch onward: the start handshake and its encrypted database,
 * device and network reports, and controls for the page and the activity. The constructor only
 * makes sure the shared app is launched and does not log in. Answers are read through
 * TestDevice.Call, which waits for the answering script. Views, alerts and activity state are read
 * only after the main thread has gone idle, since the work is posted there.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using StandIn;
using Xunit;

namespace VelneNia.Tests
{
	public class StartTests
	{
		public StartTests() => TestDevice.Start();

		[Fact]
		public void IsReady_answers_the_page_and_the_database_is_encrypted()
		{
			var answer = TestDevice.Call("IsReady", "{\"email\":\"\",\"autoLogIn\":\"false\"}", "IsReadyCallback");
			Assert.Contains("\"result\":\"True\"", answer);
			string[] databases = null;
			// The database appears in Documents under the data folder. The test polls for up to 5
			// seconds until exactly one exists.
			Assert.True(SpinWait.SpinUntil(() => (databases = Directory.GetFiles(Path.Combine(TestDevice.DataFolder, "Documents"), "*.sqlite3")).Length == 1, 5000));
			var database = databases[0];
			var header = new byte[15];
			// FileShare.ReadWrite lets the file be read while the app holds it open.
			using (var file = File.Open(database, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) file.Read(header, 0, 15);
			// A plain SQLite file starts with this 15-character text, so any other header means
			// the file is encrypted.
			Assert.NotEqual("SQLite format 3", System.Text.Encoding.ASCII.GetString(header));
			Assert.True(File.Exists(Path.Combine(TestDevice.DataFolder, ".config", "_key_store_passwords")));
		}

		[Fact]
		public void GetDeviceInfo_publishes_the_device()
		{
			Assert.NotNull(TestDevice.Call("GetDeviceInfo", null, "Publish_GetDeviceInfo"));
		}

		[Fact]
		public void IsNetworkConnected_reports_online_and_offline()
		{
			Assert.Contains("\"isOnline\":\"True\"", TestDevice.Call("IsNetworkConnected", "{}", "Publish_NetworkConnection"));
			// The offline flag is cleared in finally so later tests see the network again.
			Phone.Offline = true;
			try
			{
				Assert.Contains("\"isOnline\":\"False\"", TestDevice.Call("IsNetworkConnected", "{}", "Publish_NetworkConnection"));
			}
			finally { Phone.Offline = false; }
		}

		[Fact]
		public void HideSpinner_answers_the_page()
		{
			Assert.NotNull(TestDevice.Call("HideSpinner", "{}", "HideSpinnerCallback()"));
		}

		[Fact]
		public void ShowWebView_makes_the_page_visible()
		{
			Phone.Call("ShowWebView").Wait();
			// The visibility change runs on the main thread, so it must go idle before the view is
			// read.
			Phone.MainThread.WaitIdle();
			Assert.Equal(Android.Views.ViewStates.Visible, Android.Webkit.WebView.Current.Visibility);
		}

		[Fact]
		public void ShowOutput_writes_the_message()
		{
			var console = Console.Out;
			var written = new StringWriter();
			// Console output is captured, and the original writer is restored even if the call
			// throws.
			Console.SetOut(written);
			try { Phone.Call("ShowOutput", "{\"message\":\"debug line\"}").Wait(); }
			finally { Console.SetOut(console); }
			Assert.Contains("debug line", written.ToString());
		}

		[Fact]
		public void ShowAlert_shows_a_native_alert()
		{
			Phone.Call("ShowAlert", "{\"message\":\"Check your input\"}").Wait();
			Phone.MainThread.WaitIdle();
			Phone.MainThread.WaitIdle();
			Assert.Contains("Check your input", Phone.Alerts);
		}

		[Fact]
		public void PutAppInBackground_stops_the_activity_until_it_returns()
		{
			Phone.Call("PutAppInBackground", "{}").Wait();
			Phone.MainThread.WaitIdle();
			Assert.True(Phone.InBackground);
			// Foreground also waits for the resume's sync pass whenever the synchronizer is
			// running.
			TestDevice.Foreground();
			Assert.False(Phone.InBackground);
		}

		[Fact]
		public void Back_key_reaches_the_page_and_InvokeNativeBackButton_finishes_the_activity()
		{
			Thread.Sleep(600);
			var after = Phone.Scripts.Count;
			Phone.BackKey();
			// The hardware back key is passed on to the page as a handleNativeBackButton() script.
			Assert.NotNull(Phone.WaitForScript("handleNativeBackButton()", after));
			Phone.Call("InvokeNativeBackButton", "{}").Wait();
			Phone.MainThread.WaitIdle();
			Assert.True(Phone.Finished);
		}
	}
}
