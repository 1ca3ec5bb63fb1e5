using Android.Graphics;
using VelneNia.DependencyInterfaces;
using VelneNia.Resources;
using Java.IO;
using Xamarin.Forms;

namespace Shared.DependencyServices
{
    public partial class ResponseParser : IResponseParser
    {
    }
}
