/*
 * Lists login callback outcomes: Error, Success, LoggedIn and Loggout, with Error as the default
 * 0.
 */
using Xamarin.Forms;
using VelneNia.DataAccessLayer;
using VelneNia.DependencyInterfaces;
using VelneNia.Services;
using VelneNia.Utilities;

namespace VelneNia.ViewModels
{
	public enum LoginCallbacks
    {
        Error,
        Success,
        LoggedIn,
        Loggout
    }
}
