using System;
using System.IO;
using System.Linq;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelneNia.Tests
{
	/// <summary>The one launched app all tests share, as on a device; the page's part is played through Phone.</summary>
	public static class TestDevice
	{
		static readonly Lazy<bool> Launched = new Lazy<bool>(() =>
		{
			var data = Path.Combine(Path.GetTempPath(), "velnenia-tests-" + Guid.NewGuid().ToString("N"));
			Phone.Launch(typeof(Shared.MainActivity).Assembly.Location, data);
			Phone.MainThread.WaitIdle();
			return true;
		});

		public static string DataFolder => Environment.GetEnvironmentVariable("HOME");

		public static void Start() { _ = Launched.Value; }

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
