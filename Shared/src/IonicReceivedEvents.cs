/*
 * Bridges JavaScript in an Android WebView to native code. Each exported method takes a JSON
 * string from the page, reads named fields with JObject, and hands the work to a fresh
 * LoginViewModel, to SessionParameter storage, or to the activity. Results reach the page through
 * IonicCallback and IonicBroadcast, not through return values. The renderer is held weakly.
 * IsReady is the step that shows the web view and then pushes device info.
 */
using System;
using Android.Shared.DependencyServices;
using Android.Webkit;
using VelneNia;
using VelneNia.DataAccessLayer;
using VelneNia.IonicRelated;
using VelneNia.ViewModels;
using Java.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Shared
{
    public partial class IonicReceivedEvents : Java.Lang.Object
    {
        /// <summary>
        /// Weak so this bridge does not keep the renderer alive. Every use must go through
        /// TryGetTarget and skip the work when the renderer has been collected.
        /// </summary>
        readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;
        /// <summary>
        /// Replaced on every GetDeviceInfo call, so it holds the last snapshot sent to the page.
        /// </summary>
        public DeviceInfo DeviceSpecs;
        public IonicReceivedEvents(HybridWebViewRenderer hybridRenderer)
        {
            hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
        }

        /// <summary>
        /// JavascriptInterface plus Export make this callable from page script under the exported
        /// name. The json argument is ignored here.
        /// </summary>
        [JavascriptInterface]
        [Export("PutAppInBackground")]
        public void PutAppInBackground(string json)
        {
            // The cast throws if Forms.Context is not a MainActivity. MoveTaskToBack(true)
            // backgrounds the whole task whether or not this activity is its root.
            var mySharedActivity = (MainActivity)Forms.Context;
            mySharedActivity.MoveTaskToBack(true);
        }

        [JavascriptInterface]
        [Export("InvokeNativeBackButton")]
        public void InvokeNativeBackButton(string json)
        {
            var mySharedActivity = (MainActivity)Forms.Context;
            // WebView calls bridge methods on a background thread, so the back press is posted to
            // the main thread.
            Device.BeginInvokeOnMainThread(() => mySharedActivity.OnBackPressed());
        }

        [JavascriptInterface]
        [Export("Login")]
        public void Login(string json)
        {
            try
            {
                // A missing key gives a null token, so ToString throws. The catch below only logs
                // it, and the page gets no callback.
                var parameters = JObject.Parse(json);
                string accntId = parameters["accountId"].ToString();
                string email = parameters["email"].ToString();
                string password = parameters["password"].ToString();

                LoginViewModel vm = new LoginViewModel();
                vm.InvokeLoginAction(accntId, email, password);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error Login: " + ex.Message);
            }
        }

        [JavascriptInterface]
        [Export("Logout")]
        public void Logout(string json)
        {
            LoginViewModel vm = new LoginViewModel();
            vm.InvokeLogOutAction();
        }

        [JavascriptInterface]
        [Export("IsReady")]
        public void IsReady(string json)
        {
            // Parsing sits outside the try. Bad JSON or a missing "email" or "autoLogIn" key
            // throws out before any callback and before the web view is shown.
            var parameters = JObject.Parse(json);
            string email = parameters["email"].ToString();
            // The TryParse result is ignored. A value it cannot parse leaves autoLogIn false, so
            // the page is treated as not auto-logging in.
            bool.TryParse(parameters["autoLogIn"].ToString(), out bool autoLogIn);
            try
            {
                if (autoLogIn && email != null && email != "")
                {
                    var sp = SessionParameter.GetSessionParameter("SESSION_USERNAME");
                    var loggedIn = SessionParameter.GetSessionParameter("SESSION_LOGGED_IN");
                    var user = SessionParameter.GetSessionParameter("SESSION_USER_FIRST_LAST_NAMES");
                    var appOperator = SessionParameter.GetSessionParameter("SESSION_APPOPERATOR");
                    // The stored session is reused only if the stored username matches email and
                    // the logged-in flag is exactly "YES". If no username is stored,
                    // CompareTo(null) is nonzero and the else branch runs. Example: email "a@x"
                    // with stored "a@x" and flag "YES" sends a Login callback.
                    if (email.CompareTo(sp?.ParameterValue) == 0 && loggedIn?.ParameterValue == "YES")
                    {
                        // The stored display name and operator go to the page; each is null when
                        // its parameter is absent.
                        IonicCallback.Login(true, user?.ParameterValue.ToString(), null, appOperator?.ParameterValue.ToString());

                        Database.GetInstance().CheckForVersionUpdate();
                    }
                    else
                    {
                        IonicCallback.IsReady(true, false, appOperator?.ParameterValue.ToString());
                    }
                     // Migration runs after either callback, but only on the auto-login path.
                     Database.GetInstance().MigrateDatabase();
                }
                else
                {
                    IonicCallback.IsReady(true, false, "");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error IsReady: " + ex.Message);
                // Any failure in the branch above tells the page it is not ready.
                IonicCallback.IsReady(false, false, "");
            }
            // Runs whatever the outcome above, if the renderer is still alive. GetDeviceInfo also
            // hides the spinner.
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                hybridRenderer.ShowWebView();
                GetDeviceInfo();
            }
        }

        [JavascriptInterface]
        [Export("IsNetworkConnected")]
        public void IsNetworkConnected(string json)
        {
            IonicBroadcast.NetworkConnection();
        }

        [JavascriptInterface]
        [Export("StartSynchronization")]
        public void StartSynchronization(string json)
        {
            LoginViewModel vm = new LoginViewModel();
            vm.PerformSynchronization();
        }

        [JavascriptInterface]
        [Export("ShowAlert")]
        public void ShowAlert(string json)
        {
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                var parameters = JObject.Parse(json);
                string message = parameters["message"].ToString();

                // The message goes to the element's action with a null second argument. Nothing
                // happens once the renderer is gone.
                hybridRenderer.Element.InvokeAction(message, null);
            }
        }

        [JavascriptInterface]
        [Export("HideSpinner")]
        public void HideSpinner(string json)
        {
            IonicCallback.HideSpinner();
        }


        [JavascriptInterface]
        [Export("ResetDeviceData")]
        public void ResetDeviceData(string json)
        {
            try
            {
                LoginViewModel vm = new LoginViewModel();
                vm.InvokeResetDataAction();

            }
            catch (Exception)
            {
                Console.WriteLine("Failed to reset device data");
            }
        }

        [JavascriptInterface]
        [Export("WipeData")]
        public void WipeData(string json)
        {
            try
            {
                LoginViewModel vm = new LoginViewModel();
                vm.InvokeWipeData();
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to wipe device data");
            }
        }

        [JavascriptInterface]
        [Export("ApplyFilter")]
        public void ApplyFilter(string json)
        {
            // There is no try here, so a parse error or a missing "data" key propagates to the
            // caller.
            var parameters = JObject.Parse(json);
            string data = parameters["data"].ToString();
            Contact.ApplyFilter(data);
        }

        [JavascriptInterface]
        [Export("GetDeviceInfo")]
        public void GetDeviceInfo()
        {
            try
            {
                DeviceSpecs = new DeviceInfo();
                Console.WriteLine("GetDeviceInfo *****  ");
                string data = JsonConvert.SerializeObject(DeviceSpecs);
                // The spinner is hidden in both the success and the error path, so the page is
                // never left spinning.
                HideSpinner("");
                IonicBroadcast.GetDeviceInfo(data);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error GetDeviceInfo: " + e.Message);
                HideSpinner("");
            }
        }


        [JavascriptInterface]
        [Export("SyncSwitch")]
        public void SyncSwitch(string json)
        {
            var parameters = JObject.Parse(json);
            string val = parameters["message"].ToString();
            LoginViewModel vm = new LoginViewModel();
            // Only the exact string "True" turns sync on. "true", "yes" or anything else turns it
            // off.
            if (val == "True")
            {
                vm.TurnOnSync();
            }
            else
            {
                vm.TurnOffSync();
            }
        }

        [JavascriptInterface]
        [Export("SyncNow")]
        public void SyncNow(string json)
        {
            LoginViewModel vm = new LoginViewModel();
            vm.StartSyncNow();
        }

        [JavascriptInterface]
        [Export("GetSyncInterval")]
        public void GetSyncInterval(string json)
        {
            try
            {
                // If the lookup returns null, the dereference throws and the page receives (false,
                // null).
                var si = SessionParameter.GetSessionParameter("SYNCHRONIZATION_SYNC_INTERVAL");
                IonicCallback.GetSyncInterval(true, si.ParameterValue);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error GetSyncInterval: " + e.Message);
                IonicCallback.GetSyncInterval(false, null);
            }
        }

        [JavascriptInterface]
        [Export("SetSyncInterval")]
        public void SetSyncInterval(string json)
        {
            var parameters = JObject.Parse(json);
            // A missing key throws here, outside the try, so no error is logged.
            string si = parameters["syncInterval"].ToString();
            try
            {
                // An empty value leaves the stored interval unchanged. The page gets no callback
                // in either case.
                if (si != null && si != "")
                {
                    var sp = SessionParameter.GetSessionParameter("SYNCHRONIZATION_SYNC_INTERVAL");
                    // Writes onto the fetched record and upserts it, so the stored interval is
                    // overwritten with the page's string as given.
                    sp.ParameterValue = si;
                    SessionParameter.UpsertSessionParameter(sp);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error SetSyncInterval: " + e.Message);
            }
        }

        [JavascriptInterface]
        [Export("DataRefresh")]
        public void DataRefresh(string json)
        {
            try
            {
                // Refresh failures are only logged. The page is not notified.
                LoginViewModel vm = new LoginViewModel();
                vm.InvokeDataRefresh();

            }
            catch (Exception)
            {
                Console.WriteLine("Failed to data refresh");
            }
        }
    }
}
