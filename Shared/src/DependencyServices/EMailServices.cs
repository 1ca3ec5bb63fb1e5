/*
 * Opens the device's mail composer through an ACTION_SEND intent, and is registered as a
 * Xamarin.Forms dependency. SendEmail reports its outcome to IonicCallback.SendEmail. When the app
 * resumes after the composer, a MessagingCenter subscription reports success; if the composer
 * fails to start, failure is reported at once. The _startTimestamp field and the subscription tie
 * one SendEmail call to one callback. SendAppRecommendation fills store links into a localised
 * message and opens the composer with no recipient and no callback.
 */
using System;
using Android.Content;
using Android.Net;
using VelneNia.DependencyInterfaces;
using VelneNia.IonicRelated;
using VelneNia.Resources;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.EMailServices))]

namespace Shared.DependencyServices
{
    public class EMailServices : IEMailServices
    {
        private DateTime _startTimestamp;

        /// <summary>
        /// Unsubscribes before reporting, so only the first resume after a send produces a
        /// callback. The failure paths also come here, which removes the subscription they would
        /// otherwise leave behind.
        /// </summary>
        private void SendEmailCallback(bool result, string emailAddress, string props)
        {
            // unsubscribe from messages
            MessagingCenter.Unsubscribe<object>(this, "APPLICATION_ON_RESUME_MESSAGE");

            // send callback message
            DateTime endTimestamp = DateTime.Now;
            IonicCallback.SendEmail(result, emailAddress, props, Timespan, _startTimestamp, endTimestamp);
        }

        /// <summary>
        /// Elapsed time since the last SendEmail started. When read inside the callback, it roughly
        /// equals endTimestamp minus _startTimestamp.
        /// </summary>
        public TimeSpan Timespan { get { return DateTime.Now - _startTimestamp; } }

        public void SendEmail(string emailAddress, string props, string subject, string message)
        {
            // Subscribing before the composer opens means the resume that follows is caught.
            // Success here only means the user came back to the app, not that any mail was sent.
            MessagingCenter.Subscribe<object>(this, "APPLICATION_ON_RESUME_MESSAGE", (sender) =>
            {
                SendEmailCallback(true, emailAddress, props);
            });

            try
            {
                _startTimestamp = DateTime.Now;

                if (subject == null)
                {
                    subject = "";
                }
                if (message == null)
                {
                    message = "";
                }

                Intent intent = new Intent(Intent.ActionSend);
                intent.SetData(Android.Net.Uri.Parse("mailto:"));
                intent.PutExtra(Intent.ExtraEmail, new string[] { emailAddress });
                intent.PutExtra(Intent.ExtraSubject, subject);
                intent.PutExtra(Intent.ExtraText, message);
                // The message/rfc822 type asks Android for apps that handle email. With none
                // installed, StartActivity throws ActivityNotFoundException.
                intent.SetType("message/rfc822");

                Xamarin.Forms.Forms.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                SendEmailCallback(false, emailAddress, props);
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("Error sending email message: " + exception.Message);
                SendEmailCallback(false, emailAddress, props);
            }
        }

        public void SendAppRecommendation()
        {
            try
            {
                string subject = AppLexicon.GetCaption(AppCaptionId.RECOMMEND_APP_SUBJECT);
                string message = AppLexicon.GetCaption(AppCaptionId.RECOMMEND_APP_MESSAGE);

                // support link for Android
                string androidLink = "https://play.google.com/store/apps/details?id=com.lorratia.officetools";
                // Each placeholder is replaced wherever it appears; a caption without it is left
                // unchanged.
                message = message.Replace("{androidLink}", androidLink);

                string iphoneLink = "https://itunes.apple.com/app/apple-store/id1427593806?mt=8";
                message = message.Replace("{iphoneLink}", iphoneLink);

                Intent emailIntent = new Intent(Intent.ActionSend);
                Android.Net.Uri data = Android.Net.Uri.Parse("mailto:");
                emailIntent.SetData(data);
                emailIntent.PutExtra(Intent.ExtraEmail, new string[] { });
                emailIntent.PutExtra(Intent.ExtraSubject, subject);
                emailIntent.PutExtra(Intent.ExtraText, message);
                emailIntent.SetType("message/rfc822");

                Xamarin.Forms.Forms.Context.StartActivity(emailIntent);
            }
            catch (ActivityNotFoundException anfException)
            {
                System.Console.WriteLine("Error sending app recommendation message: " + anfException.Message);
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("Error sending app recommendation message: " + exception.Message);
            }
        }
    }
}
