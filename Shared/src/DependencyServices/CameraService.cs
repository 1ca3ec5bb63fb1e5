using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using VelneNia.DependencyInterfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.CameraService))]

namespace Shared.DependencyServices
{
    /// <summary>
    /// Asks the device's camera app for a picture or a video, by the media type the page names;
    /// the result comes back through MainActivity.OnActivityResult.
    /// </summary>
    public class CameraService : ICameraService
    {
        private static TaskCompletionSource<string> pendingCapture;

        public Task<string> GetMedia(string mediaType)
        {
            try
            {
                bool video = mediaType.IndexOf("video", StringComparison.OrdinalIgnoreCase) >= 0;
                Intent intent = new Intent(video ? "android.media.action.VIDEO_CAPTURE" : "android.media.action.IMAGE_CAPTURE");
                pendingCapture = new TaskCompletionSource<string>();
                ((Activity)Xamarin.Forms.Forms.Context).StartActivityForResult(intent, Constants.REQUEST_MEDIA_CAPTURE);
                return pendingCapture.Task;
            }
            catch (ActivityNotFoundException)
            {
                return Task.FromResult<string>(null);
            }
        }

        /// <summary>
        /// The camera returns the picture as the "data" extra, a Bitmap; it is sent on as JPEG in
        /// base64. A cancelled capture completes with null.
        /// </summary>
        public static void OnActivityResult(Result resultCode, Intent data)
        {
            string media = null;
            if (resultCode == Result.Ok)
            {
                Bitmap bitmap = (Bitmap)data.GetParcelableExtra("data");
                using (var stream = new MemoryStream())
                {
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                    media = Convert.ToBase64String(stream.ToArray());
                }
            }
            pendingCapture?.TrySetResult(media);
        }
    }
}
