/*
 * Declares read-only device and app details such as id, platform, model, versions, encryption and
 * simulator flags.
 */
namespace VelneNia.DependencyInterfaces
{
    /// <summary>
    /// Unknown is 0, so an unset platform value reads as Unknown.
    /// </summary>
    public enum DevicePlatform
    {
        Unknown,
        Android,
        iOS
    }

    public interface IDeviceInfo
    {
        string Id { get; }
        DevicePlatform Platform { get; }

        string Model { get; }

        string OSVersion { get; }

        string ApplicationVersion { get; }

        int ApplicationType { get; }

        string ApplicationResourcePrefix { get; }

        bool EncryptionEnabled { get; }

        bool RunsOnSimulator { get; }
    }
}
