using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using VelneNia;
using Java.Lang;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(VelneNia.HybridWebView), typeof(Shared.HybridWebViewRenderer))]

namespace Shared
{
    /// <summary>
    /// Hosts the page in a native web view, exposes the native actions to its scripts through the
    /// jsBridge object, and sends results back as callbacks.
    /// </summary>
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, Android.Webkit.WebView>
    {
        IonicReceivedEvents jsBridge;
        /// <summary>
        /// Holds the most recently created web view so that static callers such as DeviceInvoke can
        /// reach it without a renderer instance.
        /// </summary>
        public static Android.Webkit.WebView _control;

        Dictionary<string, string> ActionRoles = new Dictionary<string, string>();

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);

            // The native view is built only on the first element change; later changes reuse it
            // and only rebind the bridge and reload the page.
            if (Control == null)
            {
                var webview = new IonicWebview(Forms.Context);
#if DEBUG
                Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
#endif
                webview.Settings.JavaScriptEnabled = true;
                webview.Settings.AllowFileAccessFromFileURLs = true;
                webview.Settings.AllowContentAccess = true;
                webview.Settings.AllowFileAccess = true;
                webview.Settings.AllowUniversalAccessFromFileURLs = true;
                webview.Settings.DomStorageEnabled = true;
                webview.Settings.LightTouchEnabled = true;
                webview.Settings.TextZoom = 100;
                webview.Settings.SetSupportZoom(false);
                webview.Settings.DefaultFixedFontSize = 12;
                webview.Settings.LoadsImagesAutomatically = true;
                webview.Settings.SetLayoutAlgorithm(Android.Webkit.WebSettings.LayoutAlgorithm.SingleColumn);
                webview.Settings.SetRenderPriority(Android.Webkit.WebSettings.RenderPriority.High);
                webview.Settings.SetAppCacheEnabled(true);
                webview.Settings.SetAppCacheMaxSize(long.MaxValue);
                webview.Settings.SetNeedInitialFocus(false);
                webview.Settings.OffscreenPreRaster = true;

                // Page-finished handling, and with it the registration of the action functions,
                // only happens through this client, so it is installed only on API 21 and above.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                {
                    webview.SetWebViewClient(new JavaScriptWebViewClient(this));
                    webview.SetLayerType(Android.Views.LayerType.Software, null);
                }

                SetNativeControl(webview);

                _control = webview;

                webview.BackButtonHandler += ((object sender, EventArgs args) => 
                {
                    InjectJS("handleNativeBackButton()");
                });

                // Kept hidden until ShowWebView is called, so a partly rendered page is never
                // shown.
                Control.Visibility = Android.Views.ViewStates.Invisible;
            }
            if (e.OldElement != null)
            {
                // The bridge is detached from the old element before the new one is attached
                // below, so scripts cannot call into a renderer that has been cleaned up.
                Control.RemoveJavascriptInterface("jsBridge");
                e.OldElement.Cleanup();
            }
            if (e.NewElement != null)
            {
                // add javascript bridge between web and native code
                jsBridge = new IonicReceivedEvents(this);
                // Must be added before the page loads, because Android only exposes interfaces
                // that are present when a page starts loading.
                Control.AddJavascriptInterface(jsBridge, "jsBridge");
                Device.BeginInvokeOnMainThread(() => {
                    Control.LoadUrl(string.Format("file:///android_asset/Content/{0}", Element.Uri));
                });

                MainActivity activity = (MainActivity)Forms.Context;

                activity.OnEnteredForegroundHandler += ((object sender, EventArgs args) => 
                {
                });
            }
        }

        /// <summary>
        /// Defines a global script function for each action, and each function forwards its data to
        /// the bridge method of the same name. The map is rebuilt on each call, so every page load
        /// defines the functions again.
        /// </summary>
        public void RegisterAllRoles()
        {
            // The map is cleared first, since a second page load would otherwise add duplicate
            // keys, and Dictionary.Add would throw.
            ActionRoles.Clear();

            /* native utility */
            ActionRoles.Add("Nav:PutAppInBackground", "PutAppInBackground");
            ActionRoles.Add("Navigation:InvokeNativeBackButton", "InvokeNativeBackButton");

            /* Home */
            ActionRoles.Add("Home:Login", "Login");
            ActionRoles.Add("Home:Logout", "Logout");
            ActionRoles.Add("Home:StartSynchronization", "StartSynchronization");
            ActionRoles.Add("Home:ForgotPassword", "ForgotPassword");            
            ActionRoles.Add("Home:Ready", "IsReady");            
            ActionRoles.Add("Home:DeviceInfo", "GetDeviceInfo");            
            ActionRoles.Add("Home:Alert", "ShowAlert");            
            ActionRoles.Add("Home:Filter", "ApplyFilter");            
            ActionRoles.Add("Home:Sync", "SyncSwitch");            
            ActionRoles.Add("Home:SyncNow", "SyncNow");            
            ActionRoles.Add("Home:GetSyncInterval", "GetSyncInterval");            
            ActionRoles.Add("Home:SetSyncInterval", "SetSyncInterval");            
            ActionRoles.Add("Home:ResetDeviceData", "ResetDeviceData");            
            ActionRoles.Add("Home:DataRefresh", "DataRefresh");            
            ActionRoles.Add("Home:WipeData", "WipeData");            
            ActionRoles.Add("Home:IsNetworkConnected", "IsNetworkConnected");            

            /* Contacts */
            ActionRoles.Add("Contact:GetContactDetail", "GetContactDetail");            
            ActionRoles.Add("Contact:GetContacts", "GetContacts");            
            ActionRoles.Add("Contact:Edit", "EditContact");            
            ActionRoles.Add("Contact:Delete", "DeleteContact");            
            ActionRoles.Add("Contact:Search", "SearchContact");            
            ActionRoles.Add("Contact:Add", "AddContact");            
            ActionRoles.Add("Contact:Email", "SendEmail");            
            ActionRoles.Add("Contact:ShowMap", "ShowMap");            
            ActionRoles.Add("Contact:GoToSite", "GoToSite");            
            ActionRoles.Add("Contact:GoToSocialMedia", "GoToSocialMedia");            
            ActionRoles.Add("Contact:SetDataSync", "SetDataSync");            
            ActionRoles.Add("Contact:SendSMS", "SendSMS");            
            ActionRoles.Add("Contact:GetContactImage", "GetContactImage");            
            ActionRoles.Add("Contact:GetMedia", "GetMedia");            
            ActionRoles.Add("Contact:ContactAccountNumberIsUnique", "ContactAccountNumberIsUnique");            
            

            /* Related Contacts */
            ActionRoles.Add("Entity:GetRelationsWithLeftIdentifier", "GetRelationsWithLeftIdentifier");            
            ActionRoles.Add("Entity:GetRelationsWithRightIdentifier", "GetRelationsWithRightIdentifier");                                
            ActionRoles.Add("RelatedContact:Get", "RelatedGetContacts");            
            ActionRoles.Add("RelatedContact:Edit", "RelatedEditContact");            
            ActionRoles.Add("RelatedContact:Delete", "RelatedDeleteContact");            
            ActionRoles.Add("RelatedContact:Search", "RelatedSearchContact");            
            ActionRoles.Add("RelatedContact:Add", "RelatedAddContact");            
            ActionRoles.Add("RelatedContact:Email", "RelatedSendEmail");            
            ActionRoles.Add("RelatedContact:SetContactDetailsShown", "RelatedSetContactDetailsShown");                        
            ActionRoles.Add("RelatedContact:ShowMap", "RelatedShowMap");            
            ActionRoles.Add("RelatedContact:GoToSite", "RelatedGoToSite");            
            ActionRoles.Add("RelatedContact:GoToSocialMedia", "RelatedGoToSocialMedia");            
            ActionRoles.Add("RelatedContact:SetDataSync", "RelatedSetDataSync");            
            ActionRoles.Add("RelatedContact:SendSMS", "RelatedSendSMS");            
            

            /* Phone */
            ActionRoles.Add("Phone:Phone", "CallPhone");            
            ActionRoles.Add("Phone:AddCall", "AddPhoneCall");            
            ActionRoles.Add("Phone:EditPhoneCall", "EditPhoneCall");            
            ActionRoles.Add("Phone:DeletePhoneCall", "DeletePhoneCall");            

            /* Note */
            ActionRoles.Add("Note:AddNote", "AddNote");            
            ActionRoles.Add("Note:EditNote", "EditNote");            
            ActionRoles.Add("Note:DeleteNote", "DeleteNote");            
            ActionRoles.Add("Note:SearchNote", "SearchNote");            
            ActionRoles.Add("Note:GetNoteDetail", "GetNoteDetail");            

            /* ToDo */
            ActionRoles.Add("ToDo:AddToDo", "AddToDo");            
            ActionRoles.Add("ToDo:EditToDo", "EditToDo");            
            ActionRoles.Add("ToDo:DeleteToDo", "DeleteToDo");            
            ActionRoles.Add("ToDo:SearchToDo", "SearchToDo");            
            ActionRoles.Add("ToDo:GetToDoDetail", "GetToDoDetail");            
                        

            /* Call */
            ActionRoles.Add("Call:AddCall", "AddCall");            
            ActionRoles.Add("Call:EditCall", "EditCall");            
            ActionRoles.Add("Call:DeleteCall", "DeleteCall");            
            ActionRoles.Add("Call:SearchCall", "SearchCall");            
            ActionRoles.Add("Call:GetCallDetail", "GetCallDetail");            
                        
            /* TimeTicket */
            ActionRoles.Add("TimeTicket:AddTimeTicket", "AddTimeTicket");            
            ActionRoles.Add("TimeTicket:UpdateTimeTicket", "UpdateTimeTicket");            
            ActionRoles.Add("TimeTicket:DeleteTimeTicket", "DeleteTimeTicket");            
                                                           
            /* Calendar */
            ActionRoles.Add("Calendar:AddCalendar", "AddCalendar");            
            ActionRoles.Add("Calendar:EditCalendar", "EditCalendar");            
            ActionRoles.Add("Calendar:DeleteCalendar", "DeleteCalendar");            
            ActionRoles.Add("Calendar:ApplyCalendarFilter", "ApplyCalendarFilter");            
            ActionRoles.Add("Calendar:SearchCalendar", "SearchCalendar");            
            ActionRoles.Add("Calendar:GetCalendars", "GetCalendars");            
            ActionRoles.Add("Calendar:GetCalendarsByDate", "GetCalendarsByDate");            
            ActionRoles.Add("Calendar:GetCalendarDetail", "GetCalendarDetail");            
            ActionRoles.Add("Calendar:GetCalendarCollisions", "GetCalendarCollisions");            
            

            /* TimeCard */
            ActionRoles.Add("TimeCard:Add", "AddTimeCard");            
            ActionRoles.Add("TimeCard:Edit", "EditTimeCard");            
            ActionRoles.Add("TimeCard:Delete", "DeleteTimeCard");            
            ActionRoles.Add("TimeCard:Remove", "RemoveTimeCard");            
            ActionRoles.Add("TimeCard:SearchTimeCard", "SearchTimeCard");            
            ActionRoles.Add("TimeCard:GetTimeCardDetail", "GetTimeCardDetail");            
            
            /* WorkCode */
            ActionRoles.Add("WorkCode:Get", "GetWorkCodes");            

            /* ExternalType */
            ActionRoles.Add("ExternalType:Get", "GetExternalTypes");            

            /* Activity */
            ActionRoles.Add("Activity:Search", "SearchActivity");            
            ActionRoles.Add("Activity:GetActivitiesForContact", "GetActivitiesForContact");
            ActionRoles.Add("Activity:GetActivitiesForMatter", "GetActivitiesForMatter");
            
            /* Matter */
            ActionRoles.Add("Matter:Add", "AddMatter");            
            ActionRoles.Add("Matter:Edit", "EditMatter");            
            ActionRoles.Add("Matter:Delete", "DeleteMatter");            
            ActionRoles.Add("Matter:GetMatterDetail", "GetMatterDetail");            
            ActionRoles.Add("Matter:GetMatters", "GetMatters");            
            ActionRoles.Add("Matter:Search", "SearchMatter");            

            /* MatterRelation */
            ActionRoles.Add("MatterRelation:Add", "AddMatterRelation");            
            ActionRoles.Add("MatterRelation:Edit", "EditMatterRelation");            
            ActionRoles.Add("MatterRelation:Delete", "DeleteMatterRelation");            

            /* Relation */
            ActionRoles.Add("Relation:DeleteRelation", "DeleteRelation");            
                       
            /* Support */            
            ActionRoles.Add("Support:Call", "CallSupport");            
            ActionRoles.Add("Support:Email", "EmailSupport");            
            ActionRoles.Add("Support:Suggestion", "MakeSuggestion");            
            ActionRoles.Add("Support:Help", "Help");            
            ActionRoles.Add("Support:Tutorial", "ViewTutorial");            
            ActionRoles.Add("Support:ViewToS", "ViewToS");            
            
            ActionRoles.Add("App:GoToStore", "GoToStorePage");
            ActionRoles.Add("App:RecommendApp", "RecommendApp");
            ActionRoles.Add("App:RateApp", "RateApp");

            /* Debug */
            ActionRoles.Add("Debug:ShowOutput", "ShowOutput");

            // Example: "Home:Login" maps to "Login", which produces the script function
            // Login(data) { return jsBridge.Login(data); }. Only the values are used, so each
            // value must match a method name on the bridge object.
            foreach (var item in ActionRoles.Keys)
            {
                var actionRole = "function " + ActionRoles[item] + "(data) { return jsBridge." + ActionRoles[item] + "(data); }";
                Device.BeginInvokeOnMainThread(() =>
                {
                    // EvaluateJavascript is available only from API 19; older versions fall back
                    // to a javascript: URL.
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                    {
                        Control.EvaluateJavascript(string.Format("javascript: {0}", actionRole), null);
                    }
                    else
                    {
                        Control.LoadUrl(string.Format("javascript: {0}", actionRole));
                    }

                });
            }
        }



        public static Android.Webkit.WebView WebViewControl
        {
            get { return _control; }
        }


        /// <summary>
        /// Uses the static view, so a renderer created later makes this show that newer view.
        /// </summary>
        public void ShowWebView()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _control.Visibility = Android.Views.ViewStates.Visible;
                _control.RequestFocus();
            });
        }


        public void InjectJS(string script)
        {
            Device.BeginInvokeOnMainThread(() => {

                Control.LoadUrl(string.Format("javascript: {0}", script));
            });
        }


        /// <summary>
        /// Results reach the page as invokeJavascriptCallback(name, base64) with a JSON object of
        /// errorCode, errorMessage and results, all as strings.
        /// </summary>
        public void PerformJSCallback(string actionName, string results, string error, int errorCode)
        {
            Dictionary<string, string> callbackObject = new Dictionary<string, string>();
            callbackObject.Add("errorCode", errorCode.ToString());
            callbackObject.Add("errorMessage", error);
            callbackObject.Add("results", results);

            string script = JsonConvert.SerializeObject(callbackObject);
            // Base64 keeps quotes, newlines and the % character out of the single-quoted literal
            // and the javascript: URL. For example, {"a":"b"} becomes eyJhIjoiYiJ9.
            script = Convert.ToBase64String(Encoding.UTF8.GetBytes(script));
            script = string.Format("invokeJavascriptCallback({0}, '{1}')", ToJSStringLiteral(actionName), script);
            InjectJS(script);
        }


        private static string ToJSStringLiteral(string value)
        {
            var settings = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml };
            return JsonConvert.SerializeObject(value ?? string.Empty, settings).Replace("%", "\\u0025");
        }
    }
}
