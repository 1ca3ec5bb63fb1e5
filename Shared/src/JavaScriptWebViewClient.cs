/*
 * When a page finishes loading, asks the renderer that installed this client to define the script
 * action functions, so every load gets them.
 */
using System;
using Android.Graphics;
using Android.Webkit;

namespace Shared
{
    public class JavaScriptWebViewClient : WebViewClient
    {
        /// <summary>
        /// Weak, so the client does not keep a discarded renderer alive; after collection, loads
        /// register nothing.
        /// </summary>
        readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;

        public JavaScriptWebViewClient(HybridWebViewRenderer hybridRenderer)
        {
            hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);

            // only inject native Javascript methods once when page is loaded
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out HybridWebViewRenderer hwvRenderer)) {
                hwvRenderer.RegisterAllRoles();
            }
        }
    }    
}
