/*
 * Forwards an app recommendation to the email service that the Xamarin.Forms DependencyService
 * resolves for the platform.
 */
using VelneNia.DependencyInterfaces;
using VelneNia.Utilities;
using Xamarin.Forms;

namespace VelneNia.ViewModels
{
    public class AppViewModel
    {
        public static void RecommendApp()
        {
            DependencyService.Get<IEMailServices>().SendAppRecommendation();
        }
    }
}
