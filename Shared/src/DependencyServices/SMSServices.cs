/*
 * Opens the Android SMS composer for a number and message and reports the outcome to the Ionic
 * callback: success when the app next resumes, failure if launching throws. Arguments are kept in
 * fields so ResendSMS can repeat the last request.
 */
using System;
using VelneNia.DependencyInterfaces;
using Android.Content;
using Android.Net;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.SMSServices))]

namespace Shared.DependencyServices
{
    public class SMSServices : ISMSServices
    {
        /// <summary>
        /// Set just before launching; Timespan measures elapsed time from it.
        /// </summary>
        protected DateTime _startTimestamp;
        protected string _phoneNumber;
        protected string _message;
        protected string _props;

        private void SendSMSCallback(bool result, string phoneNumber, string props)
        {
            // Unsubscribing first stops later resumes from reporting this request again.
            MessagingCenter.Unsubscribe<object>(this, "APPLICATION_ON_RESUME_MESSAGE");
            VelneNia.IonicRelated.IonicCallback.SendSMS(result, phoneNumber, props, Timespan, _startTimestamp, DateTime.Now);
        }


        public TimeSpan Timespan => DateTime.Now - _startTimestamp;
        public void SendSMS(string phoneNumber, string message, string props)
        {
            _phoneNumber = phoneNumber;
            _message = message;
            _props = props;
            // Subscribed before launching; a resume counts as success whether or not a message was
            // actually sent.
            MessagingCenter.Subscribe<object>(this, "APPLICATION_ON_RESUME_MESSAGE", (sender) =>
            {
                SendSMSCallback(true, phoneNumber, props);
            });

            try
            {
                _startTimestamp = DateTime.Now;
                var uri = Android.Net.Uri.Parse("smsto:" + phoneNumber);
                // If no app handles this intent, StartActivity throws ActivityNotFoundException,
                // reported below as failure.
                var intent = new Intent(Intent.ActionSendto, uri);
                intent.PutExtra("sms_body", message);
                Xamarin.Forms.Forms.Context.StartActivity(intent);

            }
            catch (ActivityNotFoundException)
            {
                SendSMSCallback(false, phoneNumber, props);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error sending SMS message: " + ex.Message);
                SendSMSCallback(false, phoneNumber, props);
            }
        }

        /// <summary>
        /// Before any SendSMS call these fields are still null.
        /// </summary>
        public void ResendSMS()
        {
            SendSMS(_phoneNumber, _message, _props);
        }
    }
}
