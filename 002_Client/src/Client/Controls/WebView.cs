/*
 * Wraps a native web view from lib/libWebView.so as a GTK widget. The constructor takes a native
 * view handle, used for the P/Invoke calls, and a raw widget pointer, which goes to the Gtk base
 * class. The public methods pass loading, navigation, JavaScript, cookie and logging requests
 * straight to the native library with that handle. Each event registers one managed delegate as a
 * native callback and keeps it in a field. Text search keeps a find controller handle from
 * StartSearch until FinishSearch, and NextSearch and PreviousSearch do something only while that
 * handle is set.
 */
using System;
using System.Runtime.InteropServices;
using Gtk;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Daldevel.RemoteDesktopManager;

namespace Client.Controls
{
    public class WebView : Widget, IWebView
    {
        /// <summary>
        /// Called from native code with the native view, a decision pointer that GetDecisionUri can
        /// read, and the decision type. The bool result goes back to the native side.
        /// </summary>
        public delegate bool DecidePolicyHandler(IntPtr view, IntPtr decision, WebKitPolicyDecisionType type);

        public delegate void JsReadyHandler();

        /// <summary>
        /// The struct is passed by value, so its three int fields must keep the size the native
        /// caller expects, even though the fields are not read.
        /// </summary>
        public delegate bool LoadChangedHandler(LoadChangedStruct evnt);

        public delegate bool LoadFailedHandler(string failedUri, string message);

#pragma warning disable 0169, CS1591
        // no longer used but struct needs to have same layout size has native struct
        public struct LoadChangedStruct
        {
            public int view;
            public int user_data;
            public int evntType;
        }
#pragma warning restore 0169, CS1591
        private const string lib = "lib/libWebView.so";

        [DllImport(lib, EntryPoint = "webview_new", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NewWebView();

        [DllImport(lib)]
        static extern void load_html(IntPtr obj, string html);

        [DllImport(lib)]
        static extern void load_uri(IntPtr obj, string uri);

        [DllImport(lib)]
        static extern void close();

        [DllImport(lib)]
        static extern bool set_callback_decide_policy(IntPtr webview, DecidePolicyHandler fn);

        [DllImport(lib)]
        static extern bool set_callback_load_changed(IntPtr webview, LoadChangedHandler fn);

        [DllImport(lib)]
        static extern bool set_callback_load_failed(IntPtr webview, LoadFailedHandler fn);

        [DllImport(lib)]
        static extern void evaluate_javascript(IntPtr webview, string script);

        [DllImport(lib)]
        static extern bool set_cookies_save_path(IntPtr webview, string path);

        [DllImport(lib)]
        static extern bool set_enable_logging(IntPtr webview, bool enable);

        [DllImport(lib)]
        static extern IntPtr webview_get_decision_uri(IntPtr decision);

        [DllImport(lib)]
        static extern IntPtr webview_get_uri(IntPtr webview);

        [DllImport(lib)]
        public static extern IntPtr webview_get_view(IntPtr webview);

        [DllImport(lib)]
        static extern string get_evaluate_javascript_string(IntPtr obj);

        [DllImport(lib)]
        static extern bool set_callback_js_ready(IntPtr webview, JsReadyHandler fn);

        [DllImport(lib)]
        static extern void webview_reload_page(IntPtr webview, bool bypassCache);

        [DllImport(lib)]
        static extern void webview_stop_loading(IntPtr webview);

        [DllImport(lib)]
        static extern bool webview_can_go_back(IntPtr webview);

        [DllImport(lib)]
        static extern bool webview_can_go_forward(IntPtr webview);

        [DllImport(lib)]
        static extern void webview_go_back(IntPtr webview);

        [DllImport(lib)]
        static extern void webview_go_forward(IntPtr webview);

        [DllImport(lib)]
        static extern IntPtr webview_search_start(IntPtr webview, string searchText, bool caseSensitive, bool forward, bool wrap, bool searchOnlyWordStart, bool treatCamelcaseAsWordStart);

        [DllImport(lib)]
        static extern void webview_search_finish(IntPtr findcontroller); // After stopping the search, invoke this to reset the state of the find controller

        [DllImport(lib)]
        static extern void webview_search_next(IntPtr findcontroller);

        [DllImport(lib)]
        static extern void webview_search_previous(IntPtr findcontroller);

        // keep a local reference in order to prevent the delegate from being GC
        private event DecidePolicyHandler onDecidePolicyHandler;

        private event JsReadyHandler onJsReadyHandler;

        private event LoadChangedHandler onLoadChanged;

        private event LoadFailedHandler onLoadFailed;

        /// <summary>
        /// Native view handle passed to every per-instance native call. It is separate from the raw
        /// GTK widget pointer given to the base constructor.
        /// </summary>
        private readonly IntPtr handle;

        /// <summary>
        /// Zero means no search is active. Otherwise it holds the find controller returned by
        /// webview_search_start until FinishSearch releases it.
        /// </summary>
        IntPtr findControllerHandle = IntPtr.Zero;

        public WebView(IntPtr handle, IntPtr raw) : base(raw)
        {
            this.handle = handle;

            Gtk.Drag.DestUnset(this); // fix "drag and drop not supported when popup menu over a new tab and we pressed right click" in Linux
        }

        public void AcceptCookies()
        {
            set_cookies_save_path(this.handle, FileManager.ApplicationHomeDirectory);
        }

        public void SetEnableLogging(bool enable)
        {
            set_enable_logging(this.handle, enable);
        }

        public event DecidePolicyHandler OnDecidePolicyHandler
        {
            add
            {
                // Plain assignment, not delegate combining, so a new subscriber replaces the
                // previous one and only the last one added is called.
                onDecidePolicyHandler = value;
                // Passing the field, not just value, keeps the delegate reachable from managed
                // code for as long as the native side may call it. Otherwise the garbage collector
                // could free it under the native pointer.
                set_callback_decide_policy(handle, onDecidePolicyHandler);
            }

            remove
            {
                // Clears whatever handler is set, whichever delegate was passed to remove, and
                // registers null with the native side.
                onDecidePolicyHandler = null;
                set_callback_decide_policy(handle, onDecidePolicyHandler);
            }
        }

        /// <summary>
        /// Follows the same single-subscriber, field-held pattern as OnDecidePolicyHandler.
        /// </summary>
        public event JsReadyHandler OnJsReadyHandler
        {
            add
            {
                onJsReadyHandler = value;
                set_callback_js_ready(handle, onJsReadyHandler);
            }

            remove
            {
                onJsReadyHandler = null;
                set_callback_js_ready(handle, onJsReadyHandler);
            }
        }

        public event LoadChangedHandler OnLoadChanged
        {
            add
            {
                onLoadChanged = value;
                set_callback_load_changed(handle, onLoadChanged);
            }

            remove
            {
                onLoadChanged = null;
                set_callback_load_changed(handle, onLoadChanged);
            }
        }

        public event LoadFailedHandler OnLoadFailed
        {
            add
            {
                onLoadFailed = value;
                set_callback_load_failed(handle, onLoadFailed);
            }

            remove
            {
                onLoadFailed = null;
                set_callback_load_failed(handle, onLoadFailed);
            }
        }

        public void CloseWebView()
        {
            // The native close function takes no view handle, so this call does not pass this
            // instance's handle.
            close();
        }

        public void EvaluateJavaScript(string script)
        {
            evaluate_javascript(this.handle, script);
        }

        /// <summary>
        /// evaluate_javascript returns nothing, so script output can only be read back through this
        /// separate native call on the same view.
        /// </summary>
        public string GetJavaScriptRespond()
        {
            return get_evaluate_javascript_string(this.handle);
        }

        public string GetDecisionUri(IntPtr decision)
        {
            var uriPtr = webview_get_decision_uri(decision);

            // A zero pointer from the native side becomes an empty string, so callers never get
            // null from this method.
            return (uriPtr != IntPtr.Zero) ? Marshal.PtrToStringAuto(uriPtr) : string.Empty;
        }

        public string GetUri()
        {
            // No zero check is made here. Marshal.PtrToStringAuto returns null when the native
            // side returns a zero pointer.
            return Marshal.PtrToStringAuto(webview_get_uri(handle));
        }

        public void LoadHtml(string html)
        {
            load_html(this.handle, html);
        }

        public void Open(string url)
        {
            load_uri(this.handle, url);
        }

        public void ReloadPage(bool bypassCache)
        {
            webview_reload_page(this.handle, bypassCache);
        }

        public void StopLoading()
        {
            webview_stop_loading(this.handle);
        }

        public bool CanGoBack()
        {
            return webview_can_go_back(handle);
        }

        public bool CanGoForward()
        {
            return webview_can_go_forward(handle);
        }

        public void GoBack()
        {
            webview_go_back(this.handle);
        }

        public void GoForward()
        {
            webview_go_forward(this.handle);
        }

        // Find

        public void StartSearch(string searchText, bool caseSensitive, bool forward, bool wrap)
        {
            // Finishes any earlier search first, so at most one find controller is held and the
            // old one is reset before it is replaced.
            if (findControllerHandle != IntPtr.Zero)
            {
                FinishSearch();
            }

            // The last two native flags are always false here.
            findControllerHandle = webview_search_start(this.handle, searchText, caseSensitive, forward, true, false, false);
        }

        public void FinishSearch()
        {
            if (findControllerHandle == IntPtr.Zero) return;

            webview_search_finish(findControllerHandle);
            // Resetting to zero turns later Next and Previous calls into no-ops. It also stops a
            // new StartSearch from finishing a controller that was already finished.
            findControllerHandle = IntPtr.Zero;
        }
        public void NextSearch()
        {
            // Does nothing until StartSearch has produced a controller.
            if (findControllerHandle == IntPtr.Zero) return;

            webview_search_next(findControllerHandle);
        }

        public void PreviousSearch()
        {
            if (findControllerHandle == IntPtr.Zero) return;

            webview_search_previous(findControllerHandle);
        }

        #region Enums

        /// <summary>
        /// The members take the values 0 to 3 in declaration order, so reordering them changes
        /// which native load event each name matches.
        /// </summary>
        public enum WebKitLoadEvent
        {
            WEBKIT_LOAD_STARTED,
            WEBKIT_LOAD_REDIRECTED,
            WEBKIT_LOAD_COMMITED,
            WEBKIT_LOAD_FINISHED
        }

        /// <summary>
        /// The native callback supplies the type as a number, read here in declaration order (0
        /// navigation, 1 new window, 2 response). Reordering the members would misread incoming
        /// decisions.
        /// </summary>
        public enum WebKitPolicyDecisionType
        {
            WEBKIT_POLICY_DECISION_TYPE_NAVIGATION_ACTION,
            WEBKIT_POLICY_DECISION_TYPE_NEW_WINDOW_ACTION,
            WEBKIT_POLICY_DECISION_TYPE_RESPONSE
        }

        #endregion
    }
}
