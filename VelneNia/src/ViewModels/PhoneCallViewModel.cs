/*
 * Sends phone call records to the backend for adding, updating or deleting and reports each
 * outcome through IonicCallback. Each method wraps the backend call in a delegate and hands it to
 * ThreadUtils.ExecuteOnBackgroundThreadWithWait to run. Inside the delegate the backend reports
 * success as a boolean and details through an out error code; the boolean, the code as an int and,
 * on failure, a localized message go to the matching callback.
 */
using System;
using VelneNia.DataAccessLayer;
using VelneNia.IonicRelated;
using VelneNia.Resources;
using VelneNia.Services;
using VelneNia.Utilities;

namespace VelneNia.ViewModels
{
    /// <summary>
    /// Phone call view model class.
    /// </summary>
    public class PhoneCallViewModel
    {
        #region Public static methods

        /// <summary>
        /// Adds a phone call.
        /// </summary>
        /// <param name="accessToken">access token.</param>
        /// <param name="phoneNumber">Phone number of the call.</param>
        /// <param name="contactId">contact id of the call.</param>
        /// <param name="startTime">Start time.</param>
        /// <param name="duration">Duration of the call.</param>
        public static void AddPhoneCall(string accessToken, string phoneNumber, string contactId, DateTime startTime, TimeSpan duration)
        {
            // The delegate catches exceptions itself, so an exception from the backend call ends
            // in a failure callback rather than leaving the delegate.
            Action action = delegate
            {
                try
                {
                    BackendErrorCode errorCode;

                    // errorCode is assigned by the call through its out parameter, as C# requires
                    // for any normal return, so it can be cast and passed on in both branches.
                    var result =
                        DataSynchronizer.GetInstance()
                            .BackendService.AddPhoneCall(accessToken, phoneNumber, contactId, startTime, duration,
                                out errorCode);

                    if (!result)
                    {
                        string alertErrorMessage = null;
                        string alertTitle = AppLexicon.GetCaption(AppCaptionId.MESSAGE_ALERT_TITLE);
                        // On failure the message is always the generic unknown-error caption; the
                        // specific reason travels only in the integer error code.
                        alertErrorMessage = AppLexicon.GetCaption(AppCaptionId.PHONE_CALL_ERROR_UNKNOWN);
                        IonicCallback.PhoneCallAdded(result, (int) errorCode, alertErrorMessage);
                    }
                    else
                    {
                        // On success the callback gets the backend's error code and a null
                        // message.
                        IonicCallback.PhoneCallAdded(result, (int) errorCode, null);
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions are logged and reported to the callback as a failure. The
                    // category text is shared with the other methods here.
                    Logger.LogErrorMessage("Login view model", exception.Message, exception);
                    // An exception is reported with BackendErrorCode.None because no backend code
                    // is available, paired with the same unknown-error caption.
                    IonicCallback.PhoneCallAdded(false, (int)BackendErrorCode.None, AppLexicon.GetCaption(AppCaptionId.PHONE_CALL_ERROR_UNKNOWN));
                }
            };

            // All work, including the callback, happens inside the delegate, so when and on which
            // thread it runs is decided by ThreadUtils.
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(action, 0);
        }

        /// <summary>
        /// Update phone call
        /// </summary>
        /// <param name="accessToken">Access token.</param>
        /// <param name="callId">Call id to identify the phone call.</param>
        /// <param name="phoneNumber">Phone number.</param>
        /// <param name="contactId">Contact identifier.</param>
        /// <param name="startTime">Start of the phone call.</param>
        /// <param name="duration">Duration of the phone call.</param>
        public static void UpdatePhoneCall(string accessToken, int callId, string phoneNumber, string contactId, DateTime startTime, TimeSpan duration)
        {
            Action action = delegate
            {
                try
                {
                    BackendErrorCode errorCode;

                    // Same flow as AddPhoneCall, with callId selecting the existing call record
                    // the backend updates.
                    var result =
                        DataSynchronizer.GetInstance()
                            .BackendService.UpdatePhoneCall(accessToken, callId, phoneNumber, contactId, startTime, duration,
                                out errorCode);

                    if (!result)
                    {
                        string alertErrorMessage = null;
                        string alertTitle = AppLexicon.GetCaption(AppCaptionId.MESSAGE_ALERT_TITLE);
                        alertErrorMessage = AppLexicon.GetCaption(AppCaptionId.PHONE_CALL_ERROR_UNKNOWN);
                        // Failures report the generic caption through PhoneCallUpdated, with the
                        // backend code cast to int.
                        IonicCallback.PhoneCallUpdated(result, (int)errorCode, alertErrorMessage);
                    }
                    else
                    {
                        IonicCallback.PhoneCallUpdated(result, (int)errorCode, null);
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogErrorMessage("Login view model", exception.Message, exception);
                    // Exceptions map to a failure with BackendErrorCode.None, as in AddPhoneCall.
                    IonicCallback.PhoneCallUpdated(false, (int)BackendErrorCode.None, AppLexicon.GetCaption(AppCaptionId.PHONE_CALL_ERROR_UNKNOWN));
                }
            };

            ThreadUtils.ExecuteOnBackgroundThreadWithWait(action, 0);
        }

        /// <summary>
        /// Delete phone call.
        /// </summary>
        /// <param name="accessToken">Access token.</param>
        /// <param name="callId">Call id to identify the phone call.</param>
        /// <param name="contactId">Contact identifier.</param>
        public static void DeletePhoneCall(string accessToken, int callId, string contactId)
        {
            Action action = delegate
            {
                try
                {
                    BackendErrorCode errorCode;

                    // Deletion needs only callId and contactId besides the token; no number, time
                    // or duration is sent.
                    var result =
                        DataSynchronizer.GetInstance()
                            .BackendService.DeletePhoneCall(accessToken, callId, contactId,
                                out errorCode);

                    if (!result)
                    {
                        string alertErrorMessage = null;
                        string alertTitle = AppLexicon.GetCaption(AppCaptionId.MESSAGE_ALERT_TITLE);
                        alertErrorMessage = AppLexicon.GetCaption(AppCaptionId.PHONE_CALL_ERROR_UNKNOWN);
                        // Failures go to PhoneCallDeleted with the generic caption and the backend
                        // code as an int.
                        IonicCallback.PhoneCallDeleted(result, (int)errorCode, alertErrorMessage);
                    }
                    else
                    {
                        IonicCallback.PhoneCallDeleted(result, (int)errorCode, null);
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogErrorMessage("Login view model", exception.Message, exception);
                    IonicCallback.PhoneCallDeleted(false, (int)BackendErrorCode.None, AppLexicon.GetCaption(AppCaptionId.PHONE_CALL_ERROR_UNKNOWN));
                }
            };

            // Like the other two methods, this returns no value; the outcome reaches the caller
            // only through IonicCallback.PhoneCallDeleted.
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(action, 0);
        }
        #endregion
    }
}
