/*
 * Reports identity, platform, version and environment details of the running Android device and
 * app through the IDeviceInfo contract. The assembly attribute below registers the class with the
 * Xamarin.Forms DependencyService, so shared code obtains it by interface. Each property reads
 * Android build constants, secure settings or the package manager on every access, with nothing
 * cached.
 */
using VelneNia.DependencyInterfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Android.Shared.DependencyServices.DeviceInfo))]

namespace Android.Shared.DependencyServices
{
    public class DeviceInfo : IDeviceInfo
    {
        public string Id
        {
            get
            {
                // API level 26 (Oreo) and later return the secure Android ID; older releases fall
                // back to the hardware serial reported by Build.
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                {
                    return Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                }
                return Android.OS.Build.Serial;
            }
        }
        public DevicePlatform Platform
        {
            get
            {
                return DevicePlatform.Android;
            }
        }
        public string Model
        {
            get
            {
                return Android.OS.Build.Model;
            }
        }
        public string OSVersion
        {
            get
            {
                return Android.OS.Build.VERSION.Release;
            }
        }
        public string ApplicationVersion
        {
            get
            {
                // Stays "Unknown" when no application context is available; otherwise it becomes
                // the version name of this package from the package manager.
                string version = "Unknown";
                var context = Android.App.Application.Context;
                if (context != null)
                {
                    version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
                }
                return version;
            }
        }
        public int ApplicationType
        {
            get
            {
                return 1;
            }
        }
        public string ApplicationResourcePrefix
        {
            get
            {
                return "AA_";
            }
        }
        public bool EncryptionEnabled
        {
            get
            {
                return true;
            }
        }
        public bool RunsOnSimulator
        {
            get
            {
                bool retVal = false;
                // A null fingerprint yields false; any fingerprint containing "vbox" or "generic",
                // such as one starting "generic/sdk", yields true.
                if (Android.OS.Build.Fingerprint != null)
                {
                    if (Android.OS.Build.Fingerprint.Contains("vbox") || Android.OS.Build.Fingerprint.Contains("generic"))
                    {
                        retVal = true;
                    }
                }
                return retVal;
            }
        }
    }
}
