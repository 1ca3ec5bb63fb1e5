// Stand-in for the Android platform: the Android.* types the app calls (Mono.Android and
// Android.Support.V4), with real constant values. What a device would do (start another app,
// show a page, fire an alarm) is recorded and printed by StandIn.Phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using StandIn;

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string CallPhone = "android.permission.CALL_PHONE";
		}
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Util
{
	public static class Log { }
}

namespace Android.Widget
{
	public class Toast : Java.Lang.Object { }
}

namespace Android.Media
{
	public class AudioManager : Java.Lang.Object { }
}

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object { }
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object { }

	public enum BuildVersionCodes { O = 26, Tiramisu = 33 }

	/// <summary>The stand-in device's build: a real (non-emulator) device on API 33, where the serial is hidden from apps.</summary>
	public static class Build
	{
		public static string Serial { get; set; } = "unknown";
		public static string Model { get; set; } = "StandIn Phone";
		public static string Fingerprint { get; set; } = "standin/phone/phone:13/TQ3A.230901.001/1:user/release-keys";

		public static class VERSION
		{
			public static string Release { get; set; } = "13";
			public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
		}
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		/// <summary>The device's secure settings; the stand-in holds only the Android id, this machine's id.</summary>
		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>
			/// Only the Android id has a value in this stub; any other name gives null, while
			/// Android returns the stored value of any secure setting.
			/// </summary>
			public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? ReadMachineId() : null;

			static string ReadMachineId()
			{
				try { return System.IO.File.ReadAllText("/etc/machine-id").Trim(); }
				catch (Exception) { return null; }
			}
		}
	}
}

namespace Android.Content.PM
{
	public enum Permission { Granted = 0, Denied = -1 }

	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

	public enum ScreenOrientation { FullUser = 13 }

	[Flags]
	public enum PackageInfoFlags { }

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionName = Phone.VersionName };
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string _text;
		Uri(string text) { _text = text; }
		public static Uri Parse(string uriString) => new Uri(uriString);
		public static Uri FromParts(string scheme, string ssp, string fragment)
			=> new Uri(scheme + ":" + Encode(ssp) + (fragment != null ? "#" + Encode(fragment) : ""));
		static string Encode(string text) => System.Uri.EscapeDataString(text ?? "").Replace("%2A", "*");
		public override string ToString() => _text;
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected { get; internal set; }
	}

	/// <summary>Reports the machine's network: an interface other than loopback or tunnel that is up.</summary>
	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo
		{
			get
			{
				if (Phone.Offline) return null;
				var up = NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
					&& n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel
					&& n.GetIPProperties().UnicastAddresses.Count > 0);
				return up ? new NetworkInfo { IsConnected = true } : null;
			}
		}
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public static Color Black => new Color();
	}

	public class Paint : Java.Lang.Object { }

	/// <summary>
	/// A decoded image. No imaging package is used: the image keeps its encoded bytes, decoding
	/// checks them for a PNG, JPEG, GIF, BMP or WebP signature, and Compress writes them back.
	/// </summary>
	public class Bitmap : Java.Lang.Object
	{
		public enum CompressFormat { Jpeg }
		internal byte[] Bytes;
		public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
		{
			// Writes the stored encoded bytes as they are and ignores both format and quality;
			// Android re-encodes the bitmap in the given format at the given quality. So a PNG
			// comes out here as PNG bytes, not JPEG.
			stream.Write(Bytes, 0, Bytes.Length);
			return true;
		}
	}

	public static class BitmapFactory
	{
		static readonly byte[][] Signatures = { new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new byte[] { 0xFF, 0xD8, 0xFF }, new byte[] { 0x47, 0x49, 0x46, 0x38 }, new byte[] { 0x42, 0x4D }, new byte[] { 0x52, 0x49, 0x46, 0x46 } };

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			if (data == null || length <= 0) return null;
			var bytes = data.Skip(offset).Take(length).ToArray();
			return Signatures.Any(s => bytes.Length >= s.Length && bytes.Take(s.Length).SequenceEqual(s)) ? new Bitmap { Bytes = bytes } : null;
		}
	}
}

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4 }
	public enum LayerType { Software = 1 }
	public enum Keycode { Back = 4 }

	[Flags]
	public enum SoftInput { StateVisible = 4, AdjustResize = 0x10 }

	public class KeyEvent : Java.Lang.Object { }

	public class Window : Java.Lang.Object
	{
		/// <summary>
		/// Does nothing in this stub; Android sets the navigation bar's color.
		/// </summary>
		public void SetNavigationBarColor(Android.Graphics.Color color) { }
	}

	public class View : Java.Lang.Object
	{
		public View(Android.Content.Context context) { }
		ViewStates _visibility;
		/// <summary>The device prints when the view is shown or hidden.</summary>
		public ViewStates Visibility
		{
			get => _visibility;
			set
			{
				if (value != _visibility) Phone.Print(GetType().Name + (value == ViewStates.Visible ? " shown" : " hidden"));
				_visibility = value;
			}
		}
		/// <summary>
		/// Always returns true here; Android returns whether the view or one of its children
		/// actually took focus.
		/// </summary>
		public bool RequestFocus() => true;
		public void SetLayerType(LayerType layerType, Android.Graphics.Paint paint) { }
		public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) => false;
	}
}

namespace Android.Webkit
{
	[AttributeUsage(AttributeTargets.Method)]
	public class JavascriptInterfaceAttribute : Attribute { }

	public interface IValueCallback { }

	public class WebSettings : Java.Lang.Object
	{
		public enum LayoutAlgorithm { SingleColumn }
		public enum RenderPriority { High }
		public bool JavaScriptEnabled { get; set; }
		public bool AllowFileAccessFromFileURLs { get; set; }
		public bool AllowContentAccess { get; set; }
		public bool AllowFileAccess { get; set; }
		public bool AllowUniversalAccessFromFileURLs { get; set; }
		public bool DomStorageEnabled { get; set; }
		public bool LightTouchEnabled { get; set; }
		public bool LoadsImagesAutomatically { get; set; }
		public bool OffscreenPreRaster { get; set; }
		public int TextZoom { get; set; }
		public int DefaultFixedFontSize { get; set; }
		public void SetSupportZoom(bool support) { }
		public void SetLayoutAlgorithm(LayoutAlgorithm algorithm) { }
		public void SetRenderPriority(RenderPriority priority) { }
		public void SetAppCacheEnabled(bool enabled) { }
		public void SetAppCacheMaxSize(long size) { }
		public void SetNeedInitialFocus(bool focus) { }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageFinished(WebView view, string url) { }
	}

	/// <summary>
	/// The page's host. There is no page engine: every script the app sends is handed to the
	/// device's script log, and loading a page URL finishes it at once on the main thread.
	/// </summary>
	public class WebView : Android.Views.View
	{
		WebViewClient _client;

		public WebView(Android.Content.Context context) : base(context) { Current = this; }

		/// <summary>The device's web view (one page is shown at a time).</summary>
		public static WebView Current { get; private set; }

		public static void SetWebContentsDebuggingEnabled(bool enabled) { }

		public WebSettings Settings { get; } = new WebSettings();

		public void SetWebViewClient(WebViewClient client) { _client = client; }

		public void AddJavascriptInterface(Java.Lang.Object obj, string name) => Phone.RegisterBridge(name, obj);

		public void RemoveJavascriptInterface(string name) => Phone.RegisterBridge(name, null);

		public void LoadUrl(string url)
		{
			if (url.StartsWith("javascript:", StringComparison.Ordinal))
			{
				Phone.PageScript(url);
				return;
			}
			Phone.MainThread.Post(() => _client?.OnPageFinished(this, url));
		}

		/// <summary>
		/// The result callback is never called in this stub, while Android passes the script's
		/// result to it.
		/// </summary>
		public void EvaluateJavascript(string script, IValueCallback resultCallback) => Phone.PageScript(script);
	}
}

namespace Android.Content
{
	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class BroadcastReceiverAttribute : Attribute { }

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionCall = "android.intent.action.CALL";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";

		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { Component = type; }

		public string Action { get; }
		public Android.Net.Uri Data { get; private set; }
		public string Type { get; private set; }
		public Type Component { get; }
		public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

		// As on Android, setting the data clears the type and setting the type clears the data.
		public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
		public Intent SetType(string type) { Type = type; Data = null; return this; }
		public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
		public Intent PutExtra(string name, string[] value) { Extras[name] = value; return this; }
		public Java.Lang.Object GetParcelableExtra(string name) => Extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;

		public override string ToString()
		{
			var parts = new List<string> { "act=" + (Action ?? Component?.Name) };
			if (Data != null) parts.Add("dat=" + Data);
			if (Type != null) parts.Add("typ=" + Type);
			parts.AddRange(Extras.Select(e => e.Key + "=" + (e.Value is string[] a ? "[" + string.Join(",", a) + "]" : e.Value)));
			return string.Join(" ", parts);
		}
	}

	public class Context : Java.Lang.Object
	{
		public const string KeyguardService = "keyguard";
		public const string AlarmService = "alarm";
		public const string ConnectivityService = "connectivity";

		public virtual string PackageName => Phone.PackageName;

		public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

		public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

		/// <summary>Hands the intent to the device, which records it; an action no app handles throws.</summary>
		public virtual void StartActivity(Intent intent) => Phone.StartActivity(intent);

		public virtual Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(name);
	}

	public class ContentResolver : Java.Lang.Object { }

	public class ContextWrapper : Context
	{
		public Context BaseContext { get; protected set; }
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
		public Android.Views.SoftInput WindowSoftInputMode { get; set; }
	}

	public class Application : Android.Content.ContextWrapper
	{
		public static Android.Content.Context Context { get; internal set; }
	}

	public class KeyguardManager : Java.Lang.Object
	{
		public bool IsKeyguardLocked { get; set; }
	}

	public enum AlarmType { RtcWakeup = 0 }

	[Flags]
	public enum PendingIntentFlags { UpdateCurrent = 0x08000000, CancelCurrent = 0x10000000 }

	/// <summary>A token for a broadcast; equal request codes and intent targets give the same token.</summary>
	public class PendingIntent : Java.Lang.Object
	{
		static readonly List<PendingIntent> Issued = new List<PendingIntent>();
		internal int RequestCode;
		internal Android.Content.Intent Intent;
		internal Android.Content.Context Context;
		internal bool Cancelled;

		public static PendingIntent GetBroadcast(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags)
		{
			lock (Issued)
			{
				// Matches only the request code, component and action; Android's intent matching
				// also compares data, type and categories, so intents that differ only in those
				// fields share one token here.
				var existing = Issued.FirstOrDefault(p => p.RequestCode == requestCode && p.Intent.Component == intent.Component && p.Intent.Action == intent.Action);
				if (existing != null && (flags & PendingIntentFlags.CancelCurrent) != 0)
				{
					existing.Cancelled = true;
					Issued.Remove(existing);
					existing = null;
				}
				if (existing == null)
				{
					existing = new PendingIntent { RequestCode = requestCode, Intent = intent, Context = context };
					Issued.Add(existing);
				}
				else if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
				{
					existing.Intent = intent;
				}
				return existing;
			}
		}

		internal bool SameAs(PendingIntent other) => other != null && RequestCode == other.RequestCode && Intent.Component == other.Intent.Component && Intent.Action == other.Intent.Action;

		internal void Send()
		{
			if (Cancelled || Intent.Component == null) return;
			var receiver = (Android.Content.BroadcastReceiver)Activator.CreateInstance(Intent.Component);
			receiver.OnReceive(Context, Intent);
		}
	}

	/// <summary>Fires a pending broadcast at its trigger time and then every interval (60 s at least, as Android clamps).</summary>
	public class AlarmManager : Java.Lang.Object
	{
		readonly List<(PendingIntent operation, Timer timer, long triggerAtMillis, long intervalMillis)> _alarms = new List<(PendingIntent, Timer, long, long)>();

		/// <summary>The alarms set now: when each fires first and how often.</summary>
		public List<(long triggerAtMillis, long intervalMillis)> Scheduled { get { lock (_alarms) return _alarms.Select(a => (a.triggerAtMillis, a.intervalMillis)).ToList(); } }

		public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
		{
			Cancel(operation);
			var due = Math.Max(0, triggerAtMillis - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			var period = Math.Max(60000, intervalMillis);
			// The alarm type is ignored and the trigger time is always read as wall-clock
			// milliseconds. Android also delivers repeating alarms inexactly, while this timer
			// fires at the exact time.
			var timer = new Timer(_ => Phone.MainThread.Post(operation.Send), null, due, period);
			lock (_alarms)
			{
				_alarms.Add((operation, timer, triggerAtMillis, intervalMillis));
			}
			Phone.Print("alarm set: " + operation.Intent.Component?.Name + " at " + DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).ToLocalTime() + " every " + TimeSpan.FromMilliseconds(intervalMillis));
		}

		public void Cancel(PendingIntent operation)
		{
			lock (_alarms)
			{
				foreach (var alarm in _alarms.Where(a => a.operation.SameAs(operation)).ToList())
				{
					alarm.timer.Dispose();
					_alarms.Remove(alarm);
				}
			}
		}

		/// <summary>Fires every alarm now, as the device's clock reaching them would.</summary>
		public void FireAll()
		{
			List<PendingIntent> due;
			lock (_alarms) due = _alarms.Select(a => a.operation).ToList();
			foreach (var operation in due) Phone.MainThread.Post(operation.Send);
		}
	}

	public enum Result { Canceled = 0, Ok = -1 }

	public class Activity : Android.Content.ContextWrapper
	{
		public Activity() { BaseContext = this; }

		public Android.Views.Window Window { get; } = new Android.Views.Window();

		protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnStop() { }

		public virtual void OnBackPressed() => Phone.Finish(this);

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

		/// <summary>Starts the intent; the app that handles it answers through OnActivityResult with the same request code.</summary>
		public void StartActivityForResult(Android.Content.Intent intent, int requestCode) => Phone.StartActivityForResult(this, intent, requestCode);

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data) { }

		/// <summary>Sends the task to the background: the activity stops.</summary>
		public bool MoveTaskToBack(bool nonRoot)
		{
			Phone.MainThread.Post(() => Phone.Background(this));
			return true;
		}

		internal void PerformCreate(Android.OS.Bundle bundle) => OnCreate(bundle);
		internal void PerformActivityResult(int requestCode, Result resultCode, Android.Content.Intent data) => OnActivityResult(requestCode, resultCode, data);
		internal void PerformStart() => OnStart();
		internal void PerformResume() => OnResume();
		internal void PerformStop() => OnStop();
	}
}

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission)
			=> Phone.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
	}
}

namespace Android.Support.V4.App
{
	public static class ActivityCompat
	{
		/// <summary>The user answers the permission dialog (Phone.DenyPermissions decides); the result reaches the activity on the main thread.</summary>
		public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
			=> Phone.RequestPermissions(activity, permissions, requestCode);
	}
}
