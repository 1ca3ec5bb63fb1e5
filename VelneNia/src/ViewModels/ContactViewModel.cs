using VelneNia.DependencyInterfaces;
using Xamarin.Forms;

namespace VelneNia.ViewModels
{
    /// <summary>
    /// Class that represents the contact view model.
    /// </summary>
    public class ContactViewModel
    {
        #region MakeCall

        /// <summary>
        /// Process the request with the phone call service.
        /// </summary>
        /// <param name="phoneNumber">Phone number to be selected.</param>
        /// <param name="props">Props with the extra information.</param>
        public static void MakeCall(string phoneNumber, string props)
        {
            // The platform implementation is resolved on every call rather than cached, so a
            // service registered later is still picked up. If no implementation is registered, the
            // next line fails with a null reference.
            IPhoneCallServices phoneCallServices = DependencyService.Get<IPhoneCallServices>();
            phoneCallServices.MakeCall(phoneNumber, props);
        }

        #endregion

        #region RecallPhone

        /// <summary>
        /// Recall the last phone number that was called.
        /// </summary>
        public static void RecallPhone()
        {
            // Which number is recalled is decided by the platform service; this class keeps no
            // state of its own.
            IPhoneCallServices phoneCallServices = DependencyService.Get<IPhoneCallServices>();
            phoneCallServices.RecallPhone();
        }
        #endregion

        #region SendEmail

        /// <summary>
        /// Launches the email interface platform with the necessary information.
        /// </summary>
        /// <param name="emailAddress">Email address.</param>
        /// <param name="props">Props with the extra information.</param>
        /// <param name="subject">Subject of the email.</param>
        /// <param name="message">Message of the email.</param>
        public static void SendEmail(string emailAddress, string props, string subject, string message)
        {
            // The subject and message go through unchanged; the platform service builds and opens
            // the mail composer.
            IEMailServices emailServices = DependencyService.Get<IEMailServices>();
            emailServices.SendEmail(emailAddress, props, subject, message);
        }
        #endregion

        #region SendSMS

        /// <summary>
        /// Launches the SMS messaging application.
        /// </summary>
        /// <param name="phoneNumber">Phone number.</param>
        /// <param name="message">Message of the SMS.</param>
        /// <param name="props">Props with the extra information.</param>
        public static void SendSMS(string phoneNumber, string message, string props)
        {
            // The argument order here is phone, message, props, which differs from MakeCall's
            // phone, props order, so callers must not swap them.
            ISMSServices smsServices = DependencyService.Get<ISMSServices>();
            smsServices.SendSMS(phoneNumber, message, props);
        }
        #endregion
        #region ResendSMS

        /// <summary>
        /// Launches the SMS messaging application for continue
        /// the communication with a selected number.
        /// </summary>
        public static void ResendSMS()
        {
            // The service chooses which number the conversation continues with; nothing is passed
            // from here.
            ISMSServices smsServices = DependencyService.Get<ISMSServices>();
            smsServices.ResendSMS();
        }
        #endregion
    }
}
