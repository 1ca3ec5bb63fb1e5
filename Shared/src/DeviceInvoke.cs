/*
 * Runs a script in the shared web view. The class is registered as a Xamarin.Forms dependency, and
 * InvokeMethod wraps the string in a javascript: URL that is loaded on the main thread.
 */
using VelneNia.DependencyInterfaces;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DeviceInvoke))]

namespace Shared
{
    public class DeviceInvoke : IDeviceInvoke
    {
        #region Public Methods
        public void InvokeMethod(string invokeString)
        {
            try
            {
                // Does nothing until a renderer has created the web view, and any exception is
                // caught.
                if (HybridWebViewRenderer.WebViewControl != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HybridWebViewRenderer.WebViewControl.LoadUrl(string.Format("javascript: {0}", invokeString));
                    });
                }

                return;
            }
            catch (System.Exception)
            {
            }
        }

        #endregion
    }
}
