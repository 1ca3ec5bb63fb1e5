using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelneNia.Tests
{
	/// <summary>The one launched app all tests share, as on a device; the page's part is played through Phone.</summary>
	public static class TestDevice
	{
		/// <summary>The backend replacement the app is pointed at (VELNENIA_BACKEND_URL), on a free loopback port.</summary>
		public static Backend.Server Backend { get; private set; }

		static readonly Lazy<bool> Launched = new Lazy<bool>(() =>
		{
			var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Backend = global::Backend.Server.Start(port);
			Backend.Log = false;
			Environment.SetEnvironmentVariable("VELNENIA_BACKEND_URL", "http://127.0.0.1:" + port);
			var data = Path.Combine(Path.GetTempPath(), "velnenia-tests-" + Guid.NewGuid().ToString("N"));
			Phone.Launch(typeof(Shared.MainActivity).Assembly.Location, data);
			Phone.MainThread.WaitIdle();
			return true;
		});

		public static string DataFolder => Environment.GetEnvironmentVariable("HOME");

		/// <summary>A time near the seed's data (seed.json's month, 2026-12), moved as the backend moves the seed: by the whole months to the current month.</summary>
		public static string SeedDate(string date)
		{
			var now = DateTime.UtcNow;
			var months = (now.Year - 2026) * 12 + now.Month - 12;
			return DateTime.Parse(date, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal).AddMonths(months).ToString("yyyy-MM-ddTHH:mm:ssZ");
		}

		public static void Start() { _ = Launched.Value; }

		// The synchronizer is internal to the app; its state is read as the app holds it.
		public static readonly Type SynchronizerType = typeof(VelneNia.DataAccessLayer.Contact).Assembly.GetType("VelneNia.DataAccessLayer.DataSynchronizer");
		public static object Synchronizer => SynchronizerType.GetMethod("GetInstance").Invoke(null, null);
		public static T SynchronizerMember<T>(string name)
		{
			var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
			return (T)(SynchronizerType.GetProperty(name, flags)?.GetValue(Synchronizer) ?? SynchronizerType.GetField(name, flags).GetValue(Synchronizer));
		}

		/// <summary>Logs the seed's user in (once, or again after a logout) and waits for the synchronizer and its first pass.</summary>
		public static void LogIn()
		{
			Start();
			if (VelneNia.DataAccessLayer.SessionParameter.GetSessionParameter("SESSION_LOGGED_IN")?.ParameterValue == "YES") return;
			var after = Phone.Scripts.Count;
			Assert.Contains("\"loggedIn\":\"true\"", Call("Login", "{\"accountId\":\"1001\",\"email\":\"alice\",\"password\":\"correct horse\"}", "LoginCallback"));
			Assert.True(System.Threading.SpinWait.SpinUntil(() => SynchronizerMember<bool>("IsRunning"), 30000));
			Phone.WaitForScript("Publish_LastSync", after, 60000);
		}

		/// <summary>Runs a sync pass as the page's SyncNow does, once no other pass is running, and waits for its end.</summary>
		public static void Sync()
		{
			Assert.True(System.Threading.SpinWait.SpinUntil(() => !SynchronizerMember<bool>("_isProcessing"), 60000));
			Assert.NotNull(Call("SyncNow", "{}", "Publish_LastSync", 60000));
			Assert.True(System.Threading.SpinWait.SpinUntil(() => !SynchronizerMember<bool>("_isProcessing"), 60000));
		}

		/// <summary>The user returns to the app; a logged-in app's resume runs a sync pass, whose end is waited for so it can't overwrite what the next steps store.</summary>
		public static void Foreground()
		{
			var after = Phone.Scripts.Count;
			Phone.Foreground();
			if (!SynchronizerMember<bool>("IsRunning")) return;
			Phone.WaitForScript("Publish_SyncStarted", after, 10000);
			Assert.True(System.Threading.SpinWait.SpinUntil(() => !SynchronizerMember<bool>("_isProcessing"), 60000));
		}

		/// <summary>Logs out as the page does and waits until the server has heard of it.</summary>
		public static void LogOut()
		{
			var before = Backend.Requests.GetValueOrDefault("/api/mobile/v6/logout");
			Phone.Call("Logout", "{}").Wait();
			Assert.True(System.Threading.SpinWait.SpinUntil(() => Backend.Requests.GetValueOrDefault("/api/mobile/v6/logout") > before, 10000));
		}

		/// <summary>Calls a bridge method as the page does and waits for the script that answers it.</summary>
		public static string Call(string method, string json, string answer, int timeoutMs = 15000)
		{
			Start();
			var after = Phone.Scripts.Count;
			Phone.Call(method, json).Wait(timeoutMs);
			return Phone.WaitForScript(answer, after, timeoutMs)?.Decoded;
		}
	}
}
