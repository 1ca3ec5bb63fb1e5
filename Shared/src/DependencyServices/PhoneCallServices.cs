/*
 * Starts a native phone call through an ACTION_CALL intent and reports the outcome through
 * IonicCallback.CallPhone. MakeCall stores the number and props, subscribes to the resume message,
 * records the start time and launches the call. When the app resumes, the handler reports true
 * with the elapsed time, while a failed launch reports false at once. MakeCallCallback
 * unsubscribes before reporting, and RecallPhone repeats MakeCall with the stored values.
 */
using System;
using Xamarin.Forms;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using VelneNia.DependencyInterfaces;
using VelneNia.IonicRelated;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.PhoneCallServices))]

namespace Shared.DependencyServices
{
	public class PhoneCallServices : IPhoneCallServices
	{
		/// <summary>
		/// Set just before the launch and read through Timespan, so the reported duration runs from
		/// the launch to the resume.
		/// </summary>
		protected DateTime _startTimestamp;

		protected string _phoneNumber;
		protected string _props;

		public TimeSpan Timespan
		{
			get
			{
				return DateTime.Now - _startTimestamp;
			}
		}

		public void MakeCall(string phoneNumber, string props)
		{
			_phoneNumber = phoneNumber;
			_props = props;

			// The subscription is made before the launch so the resume that follows the call
			// screen is caught. The lambda uses the arguments it captured, not the fields.
			MessagingCenter.Subscribe<object>(this, "APPLICATION_ON_RESUME_MESSAGE", (sender) => {
				// Fires when we come back to the application
				MakeCallCallback(
					true,
					phoneNumber,
					props
				);
			});


			try
			{
				_startTimestamp = DateTime.Now;

				Android.Net.Uri call = Android.Net.Uri.Parse("tel:" + phoneNumber);
				Intent callIntent = new Intent(Intent.ActionCall);
				callIntent.SetData(call);
				// Below API 23 the manifest permission is enough. From 23 on, CALL_PHONE must be
				// granted at runtime; without it, only the permission request is made and no call
				// starts here.
				if ((int)Android.OS.Build.VERSION.SdkInt < 23)
				{
					Xamarin.Forms.Forms.Context.StartActivity(callIntent);
				}
				else if ((int)Android.Support.V4.Content.ContextCompat.CheckSelfPermission(Xamarin.Forms.Forms.Context, Android.Manifest.Permission.CallPhone)
					== (int)Android.Content.PM.Permission.Granted)
				{
					Xamarin.Forms.Forms.Context.StartActivity(callIntent);
				}
				else
				{
					ActivityCompat.RequestPermissions((Activity)Xamarin.Forms.Forms.Context,
													  new String[] { Android.Manifest.Permission.CallPhone },
													  Constants.REQUEST_CALL_PERMISSION);
				}
			}
			catch (ActivityNotFoundException)
			{
				// Native call screen was not displayed.
				MakeCallCallback(
					false,
					phoneNumber,
					props
				);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Error starting phone call: " + ex.Message);
				MakeCallCallback(
					false,
					phoneNumber,
					props
				);
			}
		}

		private void MakeCallCallback(bool result, string phoneNumber, string props)
		{
			// Need to unsubscribe from the message center
			MessagingCenter.Unsubscribe<object>(this, "APPLICATION_ON_RESUME_MESSAGE");

			IonicCallback.CallPhone(
				result,
				phoneNumber,
				props,
				Timespan,
				_startTimestamp,
				DateTime.Now
			);
		}

		public void RecallPhone()
		{
			MakeCall(_phoneNumber, _props);
		}


	}
}
