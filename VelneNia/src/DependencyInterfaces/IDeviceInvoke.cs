/*
 * Declares a call that invokes a platform-side method chosen by name.
 */
namespace VelneNia.DependencyInterfaces
{
    public interface IDeviceInvoke
    {
        void InvokeMethod(string InvokeMethodName);
    }
}
