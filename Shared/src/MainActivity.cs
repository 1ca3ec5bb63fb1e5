/*
 * Hosts the Xamarin.Forms app as the launcher activity and bridges Android lifecycle and result
 * callbacks into shared code. OnCreate initialises Forms before loading the app, then asks for the
 * phone-call permission on Android 6 and later. OnStop and OnStart together detect a return from
 * the background and raise OnEnteredForegroundHandler once for each return. Permission and
 * activity results are routed by request code to ContactViewModel and CameraService.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Util;
using VelneNia.DataAccessLayer;
using Xamarin.Forms;
using Android.Content;
using VelneNia.ViewModels;
using VelneNia.Resources;
using Android.Support.V4.Content;
using Android;
using Android.Support.V4.App;

namespace Shared
{
    /// <summary>
    /// Because the activity handles screen size and orientation changes itself, it is not recreated
    /// on rotation, so the Forms app is not reloaded.
    /// </summary>
    [Activity(MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.FullUser, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateVisible)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public event EventHandler<EventArgs> OnEnteredForegroundHandler;
        private bool isAppWentToBackground = false;

        /// <summary>
        /// OVERRIDES
        /// </summary>
        /// <param name="bundle"></param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // API 21 is checked here, since SetNavigationBarColor itself exists only from API
            // 21.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                Window.SetNavigationBarColor(Android.Graphics.Color.Black);
            }

            // Forms.Init has to run before LoadApplication creates the shared App.
            global::Xamarin.Forms.Forms.Init(this, bundle);

            Contact.SetSortType("DisplayName");

            LoadApplication(new VelneNia.App());

            // Runtime permission requests exist only from API 23; earlier versions grant
            // permissions at install time.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                RequestPermissions();
            }
        }

        /// <summary>
        /// Executes when the application starts
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            // Only a stop recorded by OnStop raises the event, so the first start after launch
            // does not raise it.
            if (isAppWentToBackground)
            {
                ApplicationWillEnterForeground();
            }
        }

        /// <summary>
        /// Sends a message up to the shared PCL code when the user comes to the application from the background state
        /// </summary>
        private void ApplicationWillEnterForeground()
        {
            // The flag is cleared before raising the event, so each background-to-foreground cycle
            // fires it once.
            isAppWentToBackground = false;

            OnEnteredForegroundHandler.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Executes when the application is closed.
        /// </summary>
        protected override void OnStop()
        {
            var km = (Android.App.KeyguardManager)BaseContext?.GetSystemService(Context.KeyguardService);
            // Stops while the keyguard is locked, such as when the screen is switched off, are not
            // counted as going to the background. A null KeyguardManager also leaves the flag
            // unset.
            if (km != null && km.IsKeyguardLocked == false)
            {
                ApplicationWillEnterBackground();
            }
            
            base.OnStop();
        }

        /// <summary>
        /// Marks that the user went to the background state
        /// </summary>
        private void ApplicationWillEnterBackground()
        {
            isAppWentToBackground = true;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Only the first permission's result is read. An interrupted request can arrive with
            // empty arrays and is ignored.
            if (grantResults.Length == 0 || grantResults[0] != Permission.Granted)
            {
                return;
            }
            // A grant for the call or SMS request code goes to ContactViewModel's matching method;
            // any other code is ignored.
            if (requestCode == Constants.REQUEST_CALL_PERMISSION)
            {
                ContactViewModel.RecallPhone();
            }
            else if (requestCode == Constants.REQUEST_SMS_PERMISSION)
            {
                ContactViewModel.ResendSMS();
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Base handling runs first for every code; only media-capture results are passed on to
            // CameraService.
            if (requestCode == Constants.REQUEST_MEDIA_CAPTURE)
            {
                DependencyServices.CameraService.OnActivityResult(resultCode, data);
            }
        }

        /// <summary>
        /// Request permissions if needed
        /// </summary>
        private void RequestPermissions()
        {
            try
            {
                // Returns early when the permission is already granted, so no prompt is shown
                // again.
                if (ContextCompat.CheckSelfPermission(Xamarin.Forms.Forms.Context, "android.permission.CALL_PHONE") == Permission.Granted)
                {
                    return;
                }

                var requiredPermissions = new String[] { "android.permission.CALL_PHONE" };

                // The answer arrives later in OnRequestPermissionsResult under this request code.
                // Exceptions from the request are only logged.
                ActivityCompat.RequestPermissions(this, requiredPermissions, Constants.REQUEST_PLACEHOLDER_PERMISSION);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error requesting ZalsaLix permissions: " + exception.Message);
            }
        }
    }
}
