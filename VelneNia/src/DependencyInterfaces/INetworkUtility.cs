/*
 * Declares a check for whether the device currently has a network connection.
 */
namespace VelneNia.DependencyInterfaces
{
	public interface INetworkUtility
	{
		bool DeviceHasNetworkConnection();
	}
}
