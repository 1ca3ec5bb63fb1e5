// Stand-in for Xamarin.Forms.Platform.Android (the Android half of Xamarin.Forms, which has no
// netstandard build): Forms.Init, the activity base, the view renderer base, ExportRenderer, and
// the platform services that Xamarin.Forms' own core (the real package) runs on.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	public static class Forms
	{
		[Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
		public static global::Android.Content.Context Context { get; private set; }

		/// <summary>
		/// Stores the activity as the context, sets the platform services, and has Xamarin.Forms'
		/// Registrar pick up [assembly: ExportRenderer]; [assembly: Dependency] is found by
		/// DependencyService itself among the loaded assemblies.
		/// </summary>
		public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
		{
			Context = activity;
			global::Android.App.Application.Context = activity;
			Device.PlatformServices = new AndroidPlatformServices();
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
		}

		class SystemResourcesProvider : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		class AndroidTicker : Ticker
		{
			Timer _timer;
			protected override void EnableTimer() => _timer = new Timer(_ => Phone.MainThread.Post(() => SendSignals()), null, 0, 16);
			protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
		}

		class AndroidPlatformServices : IPlatformServices
		{
			public bool IsInvokeRequired => !Phone.MainThread.IsCurrent;
			public string RuntimePlatform => Device.Android;
			public OSAppTheme RequestedTheme => OSAppTheme.Light;
			public void BeginInvokeOnMainThread(Action action) => Phone.MainThread.Post(action);
			public Ticker CreateTicker() => new AndroidTicker();
			public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
			public string GetHash(string input) => GetMD5Hash(input);
			public string GetMD5Hash(string input)
			{
				using (var md5 = MD5.Create())
					return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
			}
			public Color GetNamedColor(string name) => Color.Default;
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
			public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
			{
				using (var client = new System.Net.Http.HttpClient())
					return new MemoryStream(await client.GetByteArrayAsync(uri));
			}
			public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
			public void OpenUriAction(Uri uri) => Phone.OpenUri(uri);
			public void QuitApplication() => Phone.Quit();
			public void StartTimer(TimeSpan interval, Func<bool> callback) => Phone.MainThread.StartTimer(interval, callback);
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement NewElement { get; }
		public TElement OldElement { get; }
	}

	/// <summary>The renderer of a Xamarin.Forms view: a native Android view that shows the element.</summary>
	public abstract class ViewRenderer<TView, TNativeView> : global::Java.Lang.Object
		where TView : View where TNativeView : global::Android.Views.View
	{
		[Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
		protected ViewRenderer() { }

		public TNativeView Control { get; private set; }

		public TView Element { get; private set; }

		protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

		protected void SetNativeControl(TNativeView control) => Control = control;

		public void SetElement(TView element)
		{
			var old = Element;
			Element = element;
			OnElementChanged(new ElementChangedEventArgs<TView>(old, element));
		}
	}

	/// <summary>
	/// The activity that hosts a Xamarin.Forms application: it shows the main page's view through
	/// its registered renderer, shows alerts, and tells the application of start, sleep and resume.
	/// </summary>
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		Application _application;
		// Held as Android's view tree holds it: the bridge and the web view client keep only weak references.
		object _renderer;
		bool _started, _stopped;

		protected FormsAppCompatActivity() { }

		protected void LoadApplication(Application application)
		{
			_application = application ?? throw new ArgumentNullException(nameof(application));
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, arguments) =>
			{
				Phone.ShowAlert(arguments.Title, arguments.Message, arguments.Cancel);
				arguments.SetResult(false);
			});
			if (application.MainPage != null) application.MainPage.IsPlatformEnabled = true;
			var view = (application.MainPage as ContentPage)?.Content;
			if (view != null)
			{
				view.IsPlatformEnabled = true;
				var rendererType = Registrar.Registered.GetHandlerType(view.GetType());
				if (rendererType != null)
				{
					_renderer = Activator.CreateInstance(rendererType);
					rendererType.GetMethod("SetElement").Invoke(_renderer, new object[] { view });
				}
			}
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (!_started)
			{
				_started = true;
				_application?.SendStart();
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (_stopped)
			{
				_stopped = false;
				_application?.SendResume();
			}
		}

		protected override void OnStop()
		{
			base.OnStop();
			_stopped = true;
			_application?.SendSleep();
		}
	}
}
