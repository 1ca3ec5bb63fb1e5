/*
 * Declares sending an email tied to a contact id and sending an app recommendation.
 */
namespace VelneNia.DependencyInterfaces
{
    public interface IEMailServices
    {

        void SendEmail(string emailAddress, string contactId, string subject, string message);

        void SendAppRecommendation();
    }
}
