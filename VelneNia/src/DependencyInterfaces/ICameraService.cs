/*
 * Declares an async camera call that returns a string for a media type string.
 */
using System.Threading.Tasks;

namespace VelneNia.DependencyInterfaces
{
    public interface ICameraService
    {
        Task<string> GetMedia(string mediaType);
    }
}
