using System;
using System.Threading.Tasks;
using Android.Content;
using VelneNia.DependencyInterfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.CameraService))]

namespace Shared.DependencyServices
{
    /// <summary>
    /// Asks the device's camera app for a picture or a video, by the media type the page names.
    /// </summary>
    public class CameraService : ICameraService
    {
        public Task<string> GetMedia(string mediaType)
        {
            try
            {
                bool video = mediaType.IndexOf("video", StringComparison.OrdinalIgnoreCase) >= 0;
                Intent intent = new Intent(video ? "android.media.action.VIDEO_CAPTURE" : "android.media.action.IMAGE_CAPTURE");
                Xamarin.Forms.Forms.Context.StartActivity(intent);
                return Task.FromResult(mediaType);
            }
            catch (ActivityNotFoundException)
            {
                return Task.FromResult<string>(null);
            }
        }
    }
}
