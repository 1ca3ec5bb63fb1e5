/*
 * Checks bridge methods whose work ends outside the page. Each test calls a method as the page
 * would, through Phone.Call, and then reads what the phone recorded: intents sent, URIs opened,
 * scripts run back into the page, or alarms scheduled. Each recorded list is read only past a
 * count taken before the call, so entries left by earlier tests can't match. The constructor makes
 * sure the shared app is logged in. Phone settings a test changes, such as refused permissions or
 * missing handlers, are put back in finally, because every test uses the same launched app.
 */
using System;
using System.Linq;
using System.Threading;
using StandIn;
using VelneNia.DataAccessLayer;
using Xunit;

namespace VelneNia.Tests
{
	/// <summary>Jobs that end in the device: intents, opened pages, and the cron alarm.</summary>
	public class DeviceActionTests
	{
		public DeviceActionTests() => TestDevice.LogIn();

		/// <summary>
		/// Polls for up to 10 seconds for the first intent with the given action among those
		/// recorded at or after index after. It returns null on timeout, which the refusal test
		/// relies on.
		/// </summary>
		static Android.Content.Intent WaitForIntent(string action, int after)
		{
			Android.Content.Intent found = null;
			// The assignment inside the lambda keeps the matched intent, so it isn't searched for
			// a second time after the wait.
			SpinWait.SpinUntil(() => (found = Phone.Intents.Skip(after).FirstOrDefault(i => i.Action == action)) != null, 10000);
			return found;
		}

		/// <summary>The user comes back to the app from the app the intent opened.</summary>
		static string ReturnToApp(string callback, int after)
		{
			// Going to the background and then the foreground plays out the return.
			// TestDevice.Foreground also waits out the resume's sync pass before the callback is
			// read.
			Phone.Background();
			TestDevice.Foreground();
			// A null answer, when no callback arrives, makes the caller's Assert.Contains fail.
			return Phone.WaitForScript(callback, after)?.Decoded;
		}

		[Fact]
		public void CallPhone_asks_for_the_permission_then_calls_and_answers_on_return()
		{
			// Revoking first sends the call through the permission request even if an earlier test
			// granted it.
			Phone.Revoke(Android.Manifest.Permission.CallPhone);
			int intents = Phone.Intents.Count, scripts = Phone.Scripts.Count;
			// Wait covers only the bridge call, and the intent may come later, hence
			// WaitForIntent.
			Phone.Call("CallPhone", "{\"phone\":\"5551234\",\"ext\":\"\",\"props\":\"p1\"}").Wait();
			Assert.Equal("tel:5551234", WaitForIntent(Android.Content.Intent.ActionCall, intents).Data.ToString());
			Assert.Contains("\"result\":\"True\",\"phoneNumber\":\"5551234\"", ReturnToApp("CallPhoneCallback", scripts));
		}

		[Fact]
		public void CallPhone_does_not_call_when_the_permission_is_refused()
		{
			Phone.Revoke(Android.Manifest.Permission.CallPhone);
			// With DenyPermissions set, the permission request is refused.
			Phone.DenyPermissions = true;
			try
			{
				var intents = Phone.Intents.Count;
				Phone.Call("CallPhone", "{\"phone\":\"5559876\",\"ext\":\"\",\"props\":\"p2\"}").Wait();
				// Passing here takes the full 10-second wait, since no call intent should ever
				// appear.
				Assert.Null(WaitForIntent(Android.Content.Intent.ActionCall, intents));
			}
			finally { Phone.DenyPermissions = false; }
		}

		[Fact]
		public void SendSMS_opens_the_messages_app_and_answers_on_return_or_at_once_when_none_is_there()
		{
			int intents = Phone.Intents.Count, scripts = Phone.Scripts.Count;
			Phone.Call("SendSMS", "{\"phone\":\"5551234\",\"props\":\"p\",\"message\":\"Running late\"}").Wait();
			var intent = WaitForIntent(Android.Content.Intent.ActionSendto, intents);
			Assert.Equal("smsto:5551234", intent.Data.ToString());
			// The message text travels in the sms_body extra, and the number goes in the smsto:
			// data URI.
			Assert.Equal("Running late", intent.Extras["sms_body"]);
			Assert.Contains("\"result\":\"True\"", ReturnToApp("SendSMSCallback", scripts));

			// With no app for the send action, the callback answers at once with False and the app
			// is never left, so the script is awaited directly and not through ReturnToApp.
			Phone.NoHandlerFor.Add(Android.Content.Intent.ActionSendto);
			try
			{
				// The count is taken again so the first pass's callback can't match.
				scripts = Phone.Scripts.Count;
				Phone.Call("SendSMS", "{\"phone\":\"5551234\",\"props\":\"p\",\"message\":\"Again\"}").Wait();
				Assert.Contains("\"result\":\"False\"", Phone.WaitForScript("SendSMSCallback", scripts)?.Decoded);
			}
			finally { Phone.NoHandlerFor.Remove(Android.Content.Intent.ActionSendto); }
		}

		[Fact]
		public void SendEmail_opens_the_mail_app_and_answers_on_return()
		{
			int intents = Phone.Intents.Count, scripts = Phone.Scripts.Count;
			Phone.Call("SendEmail", "{\"email\":\"dana@example.com\",\"props\":\"p\",\"subject\":\"Hello\",\"message\":\"Body\"}").Wait();
			var intent = WaitForIntent(Android.Content.Intent.ActionSend, intents);
			// ExtraEmail holds an array of addresses, and the message/rfc822 type marks the intent
			// as mail.
			Assert.Equal(new[] { "dana@example.com" }, intent.Extras[Android.Content.Intent.ExtraEmail]);
			Assert.Equal("message/rfc822", intent.Type);
			Assert.Contains("\"emailAddress\":\"dana@example.com\"", ReturnToApp("SendEmailCallback", scripts));
		}

		/// <summary>
		/// Returns the URI opened by the call as a string, or null if none was opened.
		/// SingleOrDefault throws if more than one was opened. There is no polling, so the URI must
		/// be opened before the bridge call's task ends.
		/// </summary>
		static string OpenedBy(string method, string json)
		{
			var after = Phone.OpenedUris.Count;
			Phone.Call(method, json).Wait();
			return Phone.OpenedUris.Skip(after).Select(u => u.ToString()).SingleOrDefault();
		}

		[Fact]
		public void ShowMap_GoToSite_and_GoToSocialMedia_open_their_pages()
		{
			// The address parts are joined by spaces and encoded with +, so "1 Main St" becomes
			// 1+Main+St in the geo query.
			Assert.Equal("geo:0,0?q=1+Main+St+Springfield+IL+US", OpenedBy("ShowMap", "{\"address1\":\"1 Main St\",\"city\":\"Springfield\",\"state\":\"IL\",\"country\":\"US\"}"));
			Assert.Equal("http://www.example.com/", OpenedBy("GoToSite", "{\"website\":\"www.example.com\"}"));
			// With no handler for the fb scheme, the alternate web address is opened.
			Phone.NoHandlerFor.Add("fb");
			try { Assert.Equal("https://facebook.com/1", OpenedBy("GoToSocialMedia", "{\"url\":\"fb://profile/1\",\"alternate\":\"https://facebook.com/1\"}")); }
			finally { Phone.NoHandlerFor.Remove("fb"); }
		}

		[Fact]
		public void Support_jobs_dial_mail_and_open_only_web_pages()
		{
			var intents = Phone.Intents.Count;
			Phone.Call("CallSupport", "{\"phone\":\"5550000\"}").Wait();
			// Support dials with the dial action, which only shows the number, unlike CallPhone's
			// call action.
			Assert.Equal("tel:5550000", WaitForIntent(Android.Content.Intent.ActionDial, intents).Data.ToString());
			Phone.Call("EmailSupport", "{\"accountId\":\"1001\",\"userName\":\"alice\",\"userId\":\"u1\",\"email\":\"support@example.com\"}").Wait();
			// The same base count is reused. The first send intent after it is the support mail,
			// since CallSupport sent a dial intent.
			Assert.Equal(new[] { "support@example.com" }, WaitForIntent(Android.Content.Intent.ActionSend, intents).Extras[Android.Content.Intent.ExtraEmail]);

			Assert.Equal("https://example.com/suggest", OpenedBy("MakeSuggestion", "{\"url\":\"https://example.com/suggest\"}"));
			Assert.Equal("https://example.com/help", OpenedBy("Help", "{\"url\":\"https://example.com/help\"}"));
			Assert.Equal("https://example.com/tutorial", OpenedBy("ViewTutorial", "{\"tutorialURL\":\"https://example.com/tutorial\"}"));
			Assert.Equal("https://example.com/tos", OpenedBy("ViewToS", "{\"url\":\"https://example.com/tos\"}"));
			// A file: URI is not a web page, so nothing is opened.
			Assert.Null(OpenedBy("Help", "{\"url\":\"file:///etc/passwd\"}"));
		}

		[Fact]
		public void Store_jobs_open_the_apps_store_page_and_RecommendApp_writes_a_mail()
		{
			// Both store jobs build the same store details URL from the app's package name.
			Assert.Equal("http://play.google.com/store/apps/details?id=" + Phone.PackageName, OpenedBy("GoToStorePage", "{}"));
			Assert.Equal("http://play.google.com/store/apps/details?id=" + Phone.PackageName, OpenedBy("RateApp", "{}"));
			var intents = Phone.Intents.Count;
			Phone.Call("RecommendApp", "{}").Wait();
			Assert.Equal("message/rfc822", WaitForIntent(Android.Content.Intent.ActionSend, intents).Type);
		}

		[Fact]
		public void The_cron_alarm_set_at_login_runs_the_cron_jobs_when_it_fires()
		{
			// Logging in in the constructor has already scheduled the cron alarm.
			Assert.NotEmpty(Phone.Alarms.Scheduled);
			// Setting the next schedule a minute in the past makes the jobs due. The value is
			// stored as a decimal string of ticks.
			SessionParameter.UpsertSessionParameter(new SessionParameter { ParameterName = "CRON_JOBS_NEXT_SCHEDULE", ParameterValue = DateTime.UtcNow.AddMinutes(-1).Ticks.ToString() });
			Phone.Alarms.FireAll();
			// The jobs run off the test thread, so their end is seen as the next schedule being
			// moved past now.
			Assert.True(SpinWait.SpinUntil(() => long.Parse(SessionParameter.GetSessionParameter("CRON_JOBS_NEXT_SCHEDULE").ParameterValue) > DateTime.UtcNow.Ticks, 10000));
		}
	}
}
