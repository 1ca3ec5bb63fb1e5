/*
 * Declares sending a text message with an extra props string and resending.
 */
namespace VelneNia.DependencyInterfaces
{
    public interface ISMSServices
    {
        void SendSMS(string phoneNumber,string message,string props);

        void ResendSMS();
    }
}
