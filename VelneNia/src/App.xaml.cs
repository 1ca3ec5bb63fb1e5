/*
 * Sets up logging, gives a new backend service to the shared data synchronizer and shows one
 * hybrid web view page as the main page. The lifecycle callbacks then wake the synchronizer on
 * start and on resume, unless it is already awake, and put it to sleep on sleep. Resume also posts
 * a message through MessagingCenter.
 */
using VelneNia.DataAccessLayer;
using VelneNia.Services;
using VelneNia.Utilities;
using Xamarin.Forms;

namespace VelneNia
{
    public class App : Application
    {
        public App()
        {
            // Log level and output are set first so that the startup message below already follows
            // them.
            Logger.LogLevel = ApplicationSettings.ApplicationLogLevel;
            Logger.LogOutput = ApplicationSettings.ApplicationLogOutput;

            Logger.LogInfoMessage("VelneNia application started.");

            IBackendService backendService = new BackendService();
 
            DataSynchronizer.GetInstance().BackendService = backendService;

            // On Android the window resizes when the soft keyboard opens.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this, Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            MainPage = new HybridWebViewPageCS();

        }

        protected override void OnStart()
        {
            Logger.LogInfoMessage("VelneNia App::OnStart called.");

            if (false == DataSynchronizer.GetInstance().IsAwake)
            {
                DataSynchronizer.GetInstance().AwakeSynchronizer();
            }
        }


        protected override void OnSleep()
        {
            Logger.LogInfoMessage("VelneNia App::OnSleep called.");

            DataSynchronizer.GetInstance().PutToSleepSynchronizer();
        }

        protected override void OnResume()
        {
            Logger.LogInfoMessage("VelneNia App::OnResume called.");

            MessagingCenter.Send((object)this, "APPLICATION_ON_RESUME_MESSAGE");

            if (false == DataSynchronizer.GetInstance().IsAwake)
            {
                DataSynchronizer.GetInstance().AwakeSynchronizer();
            }
        }

        
    }
}
