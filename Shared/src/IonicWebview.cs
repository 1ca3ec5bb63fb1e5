/*
 * A WebView that catches the hardware Back key before the input method sees it. It raises
 * BackButtonHandler instead of letting the WebView navigate back, and drops presses that come too
 * quickly.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Webkit;

namespace Shared
{
    /// <summary>
    /// WebView that forwards back button presses to the Xamarin client
    /// </summary>
    public class IonicWebview : WebView
    {
        private DateTime lastBackButtonTime;
        public event EventHandler<EventArgs> BackButtonHandler;

        public IonicWebview(Context context) : base(context)
        {
            lastBackButtonTime = DateTime.Now;
        }

        public override bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                DateTime now = DateTime.Now;

                // ignore repeated back presses within half a second
                if ((now - lastBackButtonTime).TotalSeconds <= 0.5)
                {
                    // Take presses at 0.0 s, 0.3 s and 0.6 s. The second is dropped and does not
                    // reset the timer, so the third (0.6 s after the first) is handled. A press
                    // within half a second of construction is also dropped.
                    return true;
                }

                BackButtonHandler.Invoke(this, EventArgs.Empty);
                lastBackButtonTime = now;
                return true;
            }

            return base.OnKeyPreIme(keyCode, e);
        }
    }
}
