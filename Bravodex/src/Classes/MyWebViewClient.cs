/*
 * Turns WebView load callbacks into two events: PageFinished carries the URL, and Error carries
 * true. The WebView is the sender of both. Each override calls the base first, so the platform's
 * default handling still runs.
 */
using Android.Net.Http;
using Android.OS;
using Android.Webkit;
using AndroidX.Core.Content;
using System;

namespace Bravodex.Classes
{
    class MyWebViewClient : WebViewClient
    {
        public event EventHandler<string> PageFinished;
        public event EventHandler<bool> Error;

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            PageFinished?.Invoke(view, url);
        }
        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
            Error?.Invoke(view, true);
        }

        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
            base.OnReceivedSslError(view, handler, error);
            Error?.Invoke(view, true);
        }

        public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            base.OnReceivedHttpError(view, request, errorResponse);
            // Only HTTP errors for the main page raise Error, so a failed image or script inside
            // the page does not.
            if (request.IsForMainFrame)
                Error?.Invoke(view, true);
        }
    }
}
