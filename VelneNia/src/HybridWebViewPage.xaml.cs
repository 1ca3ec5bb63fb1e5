/*
 * Defines a view that carries a page URI and one string callback, and a page that hosts it. The
 * page registers a callback that shows each incoming message as an alert. InvokeAction passes a
 * string to that callback, and Cleanup drops the callback so later calls do nothing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneNia
{
    public class HybridWebView : View
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: "Uri", returnType: typeof(string), declaringType: typeof(HybridWebView), defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        Action<string> action;

        public event EventHandler<EventArgs> BackButtonHandler;

        public void RegisterAction(Action<string> callback)
        {
            // Only one callback is held, so registering again replaces the previous one.
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(String data, Object data2)
        {
            // Calls made before registration, after Cleanup or with null data return without doing
            // anything.
            if (action == null || data == null)
            {
                return;
            }
            action(data);
        }

    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class HybridWebViewPageCS : ContentPage
    {
        public HybridWebViewPageCS()
        {
            var hybridWebView = new HybridWebView
            {
                Uri = "index.html",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // DisplayAlert is marshalled to the main thread, so the callback can be invoked from
            // any thread.
            hybridWebView.RegisterAction(message => Device.BeginInvokeOnMainThread(() => DisplayAlert("", message, "OK")));
            Content = hybridWebView;
        }
    }
}
