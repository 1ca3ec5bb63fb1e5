// Stand-in for the Android device itself: its main-thread looper, what it shows (page scripts,
// alerts, launched intents, opened URIs), its permissions, and the helpers that launch the app and
// play the page's part (calling the jsBridge as a WebView's JavaScript would). Used by the device
// host (stubs/AndroidHost) and by the tests. Not part of Android's API.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace StandIn
{
	/// <summary>The device's main thread: runs posted work and timers one at a time, in order.</summary>
	public class Looper
	{
		readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
		readonly Thread _thread;
		int _busy;

		public Looper(string name)
		{
			_thread = new Thread(Loop) { IsBackground = true, Name = name };
			_thread.Start();
		}

		public bool IsCurrent => Thread.CurrentThread == _thread;

		void Loop()
		{
			foreach (var action in _queue.GetConsumingEnumerable())
			{
				try { action(); }
				catch (Exception ex) { Phone.Print(_thread.Name + " thread: uncaught " + ex); }
				finally { Interlocked.Decrement(ref _busy); }
			}
		}

		public void Post(Action action)
		{
			Interlocked.Increment(ref _busy);
			_queue.Add(action);
		}

		/// <summary>Runs the action on the main thread and waits for it.</summary>
		public void Run(Action action)
		{
			if (IsCurrent) { action(); return; }
			var done = new TaskCompletionSource<bool>();
			Post(() => { try { action(); done.SetResult(true); } catch (Exception ex) { done.SetException(ex); } });
			done.Task.GetAwaiter().GetResult();
		}

		/// <summary>Calls back after each interval while the callback answers true (Device.StartTimer).</summary>
		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => Post(() =>
			{
				if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
				else timer.Dispose();
			}), null, interval, Timeout.InfiniteTimeSpan);
		}

		/// <summary>Waits until nothing is queued or running on the main thread.</summary>
		public void WaitIdle()
		{
			Run(() => { });
			while (Volatile.Read(ref _busy) > 0) Thread.Sleep(5);
		}
	}

	/// <summary>A script the app sent to the page, with its base64 JSON payloads also shown decoded.</summary>
	public class PageScript
	{
		public string Script;
		public string Decoded;
		public override string ToString() => Decoded;
	}

	public static class Phone
	{
		public static Looper MainThread { get; } = new Looper("main");

		/// <summary>The thread the page's calls into the app run on, one after another.</summary>
		public static Looper JavaBridge { get; } = new Looper("JavaBridge");

		/// <summary>Where the device prints what it shows; null prints nothing.</summary>
		public static Action<string> Output;

		public static string PackageName = "com.lorratia.officetools";
		public static string VersionName = "1.0.0.1";
		public static bool Offline;
		public static bool DenyPermissions;
		/// <summary>Intent actions and URI schemes no app on the device handles.</summary>
		public static readonly HashSet<string> NoHandlerFor = new HashSet<string>();

		static readonly HashSet<string> Granted = new HashSet<string>();
		static readonly List<PageScript> _scripts = new List<PageScript>();
		static readonly List<Intent> _intents = new List<Intent>();
		static readonly List<Uri> _uris = new List<Uri>();
		static readonly List<string> _alerts = new List<string>();
		static readonly Dictionary<string, Java.Lang.Object> _services = new Dictionary<string, Java.Lang.Object>
		{
			[Context.KeyguardService] = new KeyguardManager(),
			[Context.AlarmService] = new AlarmManager(),
			[Context.ConnectivityService] = new Android.Net.ConnectivityManager(),
		};
		static readonly Dictionary<string, Java.Lang.Object> _bridges = new Dictionary<string, Java.Lang.Object>();

		public static Activity Activity { get; private set; }
		public static bool Finished { get; private set; }
		public static bool InBackground { get; private set; }

		public static void Print(string line) => Output?.Invoke(line);

		public static List<PageScript> Scripts { get { lock (_scripts) return _scripts.ToList(); } }
		public static List<Intent> Intents { get { lock (_intents) return _intents.ToList(); } }
		public static List<Uri> OpenedUris { get { lock (_uris) return _uris.ToList(); } }
		public static List<string> Alerts { get { lock (_alerts) return _alerts.ToList(); } }
		public static AlarmManager Alarms => (AlarmManager)_services[Context.AlarmService];

		internal static Java.Lang.Object GetSystemService(string name) => _services.TryGetValue(name, out var service) ? service : null;

		internal static void RegisterBridge(string name, Java.Lang.Object bridge)
		{
			lock (_bridges)
			{
				if (bridge == null) _bridges.Remove(name); else _bridges[name] = bridge;
			}
		}

		static readonly Regex Base64Argument = new Regex("'([A-Za-z0-9+/]{8,}={0,2})'");

		internal static void PageScript(string script)
		{
			var decoded = Base64Argument.Replace(script, m =>
			{
				try
				{
					var text = Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value));
					return text.StartsWith("{") || text.StartsWith("[") ? text : m.Value;
				}
				catch (FormatException) { return m.Value; }
			});
			var entry = new PageScript { Script = script, Decoded = decoded };
			lock (_scripts) { _scripts.Add(entry); Monitor.PulseAll(_scripts); }
			Print("page <- " + decoded);
		}

		/// <summary>Waits for a page script (sent after the given count) whose decoded text matches.</summary>
		public static PageScript WaitForScript(Func<string, bool> match, int after = 0, int timeoutMs = 15000)
		{
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			lock (_scripts)
			{
				while (true)
				{
					var found = _scripts.Skip(after).FirstOrDefault(s => match(s.Decoded));
					if (found != null) return found;
					var left = end - DateTime.UtcNow;
					if (left <= TimeSpan.Zero) return null;
					Monitor.Wait(_scripts, left);
				}
			}
		}

		public static PageScript WaitForScript(string contains, int after = 0, int timeoutMs = 15000)
			=> WaitForScript(s => s.Contains(contains), after, timeoutMs);

		internal static void StartActivity(Intent intent)
		{
			if (intent.Action != null && NoHandlerFor.Contains(intent.Action))
				throw new ActivityNotFoundException("No Activity found to handle Intent { " + intent + " }");
			lock (_intents) _intents.Add(intent);
			Print("intent: " + intent);
		}

		static (Activity activity, int requestCode)? _awaitingResult;

		internal static void StartActivityForResult(Activity activity, Intent intent, int requestCode)
		{
			StartActivity(intent);
			lock (_intents) _awaitingResult = (activity, requestCode);
		}

		/// <summary>
		/// The camera app answers the app's capture request: the picture file comes back as the
		/// result's "data" extra, a Bitmap; no file means the user cancelled.
		/// </summary>
		public static void Camera(string pictureFile)
		{
			(Activity activity, int requestCode) request;
			lock (_intents)
			{
				request = _awaitingResult ?? throw new InvalidOperationException("no app is waiting for the camera");
				_awaitingResult = null;
			}
			Intent data = null;
			if (pictureFile != null)
			{
				var bytes = File.ReadAllBytes(pictureFile);
				data = new Intent((string)null);
				data.Extras["data"] = Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length) ?? throw new InvalidDataException(pictureFile + " is not an image");
			}
			Print("camera: " + (data == null ? "cancelled" : "took " + pictureFile));
			MainThread.Post(() => request.activity.PerformActivityResult(request.requestCode, data == null ? Result.Canceled : Result.Ok, data));
		}

		internal static void OpenUri(Uri uri)
		{
			if (NoHandlerFor.Contains(uri.Scheme))
				throw new ActivityNotFoundException("No Activity found to handle Intent { act=android.intent.action.VIEW dat=" + uri + " }");
			lock (_uris) _uris.Add(uri);
			Print("open uri: " + uri);
		}

		internal static void ShowAlert(string title, string message, string cancel)
		{
			lock (_alerts) _alerts.Add(message);
			Print("alert: " + (string.IsNullOrEmpty(title) ? "" : title + ": ") + message + " [" + cancel + "]");
		}

		internal static bool IsGranted(string permission) { lock (Granted) return Granted.Contains(permission); }

		internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			var results = permissions.Select(p => DenyPermissions ? Android.Content.PM.Permission.Denied : Android.Content.PM.Permission.Granted).ToArray();
			lock (Granted)
			{
				foreach (var permission in permissions.Where((p, i) => results[i] == Android.Content.PM.Permission.Granted)) Granted.Add(permission);
			}
			Print("permission " + string.Join(",", permissions) + ": " + (DenyPermissions ? "denied" : "granted"));
			MainThread.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
		}

		/// <summary>Takes a permission back, as the user can in the device's settings.</summary>
		public static void Revoke(string permission) { lock (Granted) Granted.Remove(permission); }

		/// <summary>
		/// Starts the app: gives it a data folder (HOME holding Documents and .config), loads the
		/// app assembly, and runs its MainLauncher activity through OnCreate, OnStart, OnResume on
		/// the main thread.
		/// </summary>
		public static Activity Launch(string appAssemblyPath, string dataFolder)
		{
			Directory.CreateDirectory(Path.Combine(dataFolder, "Documents"));
			Directory.CreateDirectory(Path.Combine(dataFolder, ".config"));
			Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(dataFolder));
			var assembly = Assembly.LoadFrom(appAssemblyPath);
			var activityType = assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			MainThread.Run(() =>
			{
				Activity = (Activity)Activator.CreateInstance(activityType);
				Activity.PerformCreate(null);
				Activity.PerformStart();
				Activity.PerformResume();
			});
			Print("launched " + activityType.FullName);
			return Activity;
		}

		/// <summary>
		/// The page calls jsBridge.method(json): the method exported under that name and arity
		/// runs on the JavaBridge thread, as on Android, after the calls made before it.
		/// </summary>
		public static Task<object> Call(string method, string json = null)
		{
			Java.Lang.Object bridge;
			lock (_bridges) _bridges.TryGetValue("jsBridge", out bridge);
			if (bridge == null) throw new InvalidOperationException("jsBridge is not registered");
			var arity = json == null ? 0 : 1;
			var target = bridge.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<Android.Webkit.JavascriptInterfaceAttribute>() != null
				&& m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == method && m.GetParameters().Length == arity);
			if (target == null) throw new MissingMethodException("jsBridge has no method " + method + " taking " + arity + " argument(s)");
			var done = new TaskCompletionSource<object>();
			JavaBridge.Post(() =>
			{
				try { done.SetResult(target.Invoke(bridge, arity == 0 ? new object[0] : new object[] { json })); }
				catch (TargetInvocationException ex) { Print("bridge " + method + ": uncaught " + ex.InnerException); done.SetException(ex.InnerException); }
			});
			return done.Task;
		}

		/// <summary>The back key, as the WebView sees it before the input method.</summary>
		public static void BackKey()
		{
			MainThread.Run(() =>
			{
				var view = Android.Webkit.WebView.Current;
				view?.OnKeyPreIme(Android.Views.Keycode.Back, new Android.Views.KeyEvent());
			});
		}

		/// <summary>The user leaves the app (home key): the activity stops.</summary>
		public static void Background(Activity activity = null)
		{
			activity = activity ?? Activity;
			MainThread.Run(() =>
			{
				if (InBackground) return;
				InBackground = true;
				activity.PerformStop();
				Print("app in background");
			});
		}

		/// <summary>The user returns to the app: the activity starts and resumes.</summary>
		public static void Foreground()
		{
			MainThread.Run(() =>
			{
				if (!InBackground) return;
				InBackground = false;
				Activity.PerformStart();
				Activity.PerformResume();
				Print("app in foreground");
			});
		}

		internal static void Finish(Activity activity)
		{
			MainThread.Post(() =>
			{
				Finished = true;
				activity.PerformStop();
				Print("activity finished");
			});
		}

		public static event Action Quitting;

		public static void Quit()
		{
			Print("quit");
			Quitting?.Invoke();
		}
	}
}
