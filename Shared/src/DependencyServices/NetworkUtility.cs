using VelneNia.DependencyInterfaces;

// Required to get ConnectivityManager
using Android.App;
using Android.Net;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.NetworkUtility))]

namespace Shared.DependencyServices
{
	/// <summary>
	/// Android online check, backed by the system ConnectivityManager.
	/// </summary>
	public class NetworkUtility : INetworkUtility
	{
		private ConnectivityManager _connectivityManager;

		public NetworkUtility()
		{
			// Application.Context must already exist, so construct this only after the Android
			// application has started.
			_connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);
		}

		~NetworkUtility()
		{
			_connectivityManager.Dispose();
			_connectivityManager = null;
		}

		/// <summary>
		/// Returns true or false depending on whether there's a network connection present.
		/// </summary>
		/// <returns><c>true</c>, if device has network connection, <c>false</c> otherwise.</returns>
		public bool DeviceHasNetworkConnection()
		{
			bool ret = false;
			// ActiveNetworkInfo is null when there is no default network, which is treated as
			// offline.
			NetworkInfo ni = _connectivityManager.ActiveNetworkInfo;
			if (null != ni)
			{
				if (ni.IsConnected)
				{
					ret = true;
				}
			}
			return ret;
		}
	}
}
