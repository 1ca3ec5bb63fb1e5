using System;
using System.Linq;
using System.Text;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Webkit;
using VelneNia.Resources;
using VelneNia.ViewModels;
using Java.Interop;

using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Shared
{
    /// <summary>
    /// Handles Javascript interface handlers on the Xamarin client
    /// 
    /// Note: 
    /// - Remove obfuscation for this class via proguard-project.txt file to use of proper naming for respective handlers
    /// - Make sure Java.Interop namespace exists for the usage of ExportAttribute annotation
    /// </summary>
    public partial class IonicReceivedEvents : Java.Lang.Object
    {
        /// <summary>
        /// Initiates a call function
        /// </summary>
        /// <param name="json"></param>
        [JavascriptInterface]
        [Export("CallSupport")]
        public void CallSupport(string json)
        {
            // A missing "phone" key makes the indexer return null and ToString throws; unlike
            // EmailSupport, nothing here catches it.
            string phonenumber = JObject.Parse(json)["phone"].ToString();

            // FromParts encodes the number as the scheme-specific part, so characters like '#' or
            // spaces reach the dialer intact.
            var uri = Android.Net.Uri.FromParts("tel", phonenumber, null);
            // ActionDial only prefills the dialer and needs no CALL_PHONE permission; the user
            // still confirms the call.
            var intent = new Intent(Intent.ActionDial);
            intent.SetData(uri);
            Xamarin.Forms.Forms.Context.StartActivity(intent);
        }

        /// <summary>
        /// Initiates an email function
        /// </summary>
        /// <param name="json"></param>
        [JavascriptInterface]
        [Export("EmailSupport")]
        public void EmailSupport(string json)
        {
            try
            {
                // Every key below must be present, or the null indexer result throws and the catch
                // only logs it.
                JObject data__ = JObject.Parse(json);
                string accountId = data__["accountId"].ToString();
                string userName = data__["userName"].ToString();
                string userId = data__["userId"].ToString();
                string to_email = data__["email"].ToString();

                // construct email body
                StringBuilder builder = new StringBuilder();
                // Each non-empty id is followed by ": ", e.g. "12: 7: Jane" for account 12, user
                // 7, name Jane; empty parts are skipped.
                if (!string.IsNullOrEmpty(accountId))
                {
                    builder.Append(accountId + ": ");
                }
                if (!string.IsNullOrEmpty(userId))
                {
                    builder.Append(userId + ": ");
                }
                if (!string.IsNullOrEmpty(userName))
                {
                    builder.Append(userName);
                }

                Intent emailIntent = new Intent(Intent.ActionSend);
                Android.Net.Uri data = Android.Net.Uri.Parse("mailto:");
                emailIntent.SetData(data);
                emailIntent.PutExtra(Intent.ExtraEmail, new string[] { to_email });
                emailIntent.PutExtra(Intent.ExtraSubject, "Technical support required for Mobile App");
                emailIntent.PutExtra(Intent.ExtraText, builder.ToString());
                // SetType after SetData clears the mailto data, so only the message/rfc822 type
                // decides which apps are offered.
                emailIntent.SetType("message/rfc822");

                Xamarin.Forms.Forms.Context.StartActivity(emailIntent);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Failed to start sending email to support: " + exception.Message);
            }
        }

        /// <summary>
        /// Initiates a javascript opening of external link
        /// </summary>
        /// <param name="json"></param>
        [JavascriptInterface]
        [Export("MakeSuggestion")]
        public void MakeSuggestion(string json)
        {
            // A missing "url" key throws here before any scheme check runs.
            string url = JObject.Parse(json)["url"].ToString();

            OpenWebUri(url);
        }

        /// <summary>
        /// Only absolute http and https URLs are opened; anything else, including relative paths or
        /// other schemes, is dropped without notice.
        /// </summary>
        private static void OpenWebUri(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Xamarin.Forms.Device.OpenUri(uri);
            }
        }

        /// <summary>
        /// Initiates a javascript opening of help support link
        /// </summary>
        /// <param name="json"></param>
        [JavascriptInterface]
        [Export("Help")]
        public void Help(string json)
        {
            string url = JObject.Parse(json)["url"].ToString();

            OpenWebUri(url);
        }

        /// <summary>
        /// Initiates a javascript opening from link
        /// </summary>
        /// <param name="json"></param>
        [JavascriptInterface]
        [Export("ViewTutorial")]
        public void ViewTutorial(string json)
        {
            // This handler reads "tutorialURL", not "url" like the other link handlers.
            string url = JObject.Parse(json)["tutorialURL"].ToString();

            OpenWebUri(url);
        }

        /// <summary>
        /// Initiates a javascript opening from link
        /// </summary>
        /// <param name="json"></param>
        [JavascriptInterface]
        [Export("ViewToS")]
        public void ViewToS(string json)
        {
            string url = JObject.Parse(json)["url"].ToString();

            OpenWebUri(url);
        }

        /// <summary>
        /// Initiates a javascript opening of the app's store page
        /// </summary>
        /// <param name="json"></param>
        [JavascriptInterface]
        [Export("GoToStorePage")]
        public void GoToStorePage(string json)
        {
            // The store link is built from the running package name, so it follows whatever id the
            // build is installed under.
            Device.OpenUri(new Uri("http://play.google.com/store/apps/details?id=" + Android.App.Application.Context.PackageName));
        }

        /// <summary>
        /// Initiates a javascript sending of email of app recommendation
        /// </summary>
        /// <param name="json"></param>
        [JavascriptInterface]
        [Export("RecommendApp")]
        public void RecommendApp(string json)
        {
            // The json argument is ignored; the exported signature still takes one string so the
            // JavaScript call shape matches the others.
            AppViewModel.RecommendApp();
        }

        /// <summary>
        /// Initiates a javascript opening of external link
        /// </summary>
        /// <param name="json"></param>
        [JavascriptInterface]
        [Export("RateApp")]
        public void RateApp(string json)
        {
            Device.OpenUri(new Uri("http://play.google.com/store/apps/details?id=" + Android.App.Application.Context.PackageName));
        }

        /// <summary>
        /// Handles WebView visiblity on the Xamarin client
        /// </summary>
        [JavascriptInterface]
        [Export("ShowWebView")]
        public void ShowWebView()
        {
            // show the js hidden webview when javascript finishes loading
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out var weakReference))
            {
                // The renderer is held weakly, so a page that has been collected simply does
                // nothing here.
                weakReference.ShowWebView();
            }
        }

        /// <summary>
        /// Handles debugging on the Xamarin client
        /// </summary>
        [JavascriptInterface]
        [Export("ShowOutput")]
        public void ShowOutput(string json)
        {
            try
            {
                // Errors are only logged, so a malformed debug message never reaches JavaScript as
                // an exception.
                string message = JObject.Parse(json)["message"].ToString();

                Console.WriteLine("JS Message: " + message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error ShowOutput: " + e.Message);
            }
        }
    }
}
