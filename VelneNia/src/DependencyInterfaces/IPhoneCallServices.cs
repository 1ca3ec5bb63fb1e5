/*
 * Declares placing a phone call with an extra props string and calling again.
 */
namespace VelneNia.DependencyInterfaces
{
    public interface IPhoneCallServices
    {
        void MakeCall(string phoneNumber,string props);

        void RecallPhone();
    }
}
