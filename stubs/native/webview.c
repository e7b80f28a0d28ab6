/*
 * Stand-in for lib/libWebView.so, the native web view library that Client.Controls.WebView loads
 * (outside code that is not here): a WebKitGTK web view with one callback slot per kind.
 * Built into lib/libWebView.so next to Client.exe (see 002_Client/Client.csproj).
 * C# bool arguments and results are marshalled as 4-byte ints, hence gboolean throughout.
 */
#include <string.h>
#include <gtk/gtk.h>
#include <webkit2/webkit2.h>

/* Same layout as WebView.LoadChangedStruct: three ints, only evnt_type is filled in. */
typedef struct
{
    int view;
    int user_data;
    int evnt_type;
} LoadChangedStruct;

typedef gboolean (*DecidePolicyFn) (WebKitWebView *view, WebKitPolicyDecision *decision, int type);
typedef void (*JsReadyFn) (void);
typedef gboolean (*LoadChangedFn) (LoadChangedStruct evnt);
typedef gboolean (*LoadFailedFn) (const char *failed_uri, const char *message);

typedef struct
{
    WebKitWebView *view;
    DecidePolicyFn decide_policy;
    JsReadyFn js_ready;
    LoadChangedFn load_changed;
    LoadFailedFn load_failed;
    char *js_result;
} NativeWebView;

/* Every live web view, for close(), which takes no handle. */
static GList *webviews = NULL;

static gboolean on_decide_policy (WebKitWebView *view, WebKitPolicyDecision *decision,
                                  WebKitPolicyDecisionType type, NativeWebView *obj)
{
    if (obj->decide_policy == NULL || !obj->decide_policy (view, decision, (int) type))
    {
        return FALSE;
    }

    /* The managed handler took the navigation over, so WebKit must not carry it out. */
    webkit_policy_decision_ignore (decision);
    return TRUE;
}

static void on_load_changed (WebKitWebView *view, WebKitLoadEvent load_event, NativeWebView *obj)
{
    LoadChangedStruct evnt = { 0, 0, (int) load_event };

    if (obj->load_changed != NULL)
    {
        obj->load_changed (evnt);
    }
}

static gboolean on_load_failed (WebKitWebView *view, WebKitLoadEvent load_event, gchar *failing_uri,
                                GError *error, NativeWebView *obj)
{
    if (obj->load_failed == NULL)
    {
        return FALSE;
    }

    return obj->load_failed (failing_uri, error != NULL ? error->message : "");
}

static void on_destroy (GtkWidget *widget, NativeWebView *obj)
{
    webviews = g_list_remove (webviews, obj);
    obj->decide_policy = NULL;
    obj->js_ready = NULL;
    obj->load_changed = NULL;
    obj->load_failed = NULL;
}

NativeWebView *webview_new (void)
{
    NativeWebView *obj = g_new0 (NativeWebView, 1);

    obj->view = WEBKIT_WEB_VIEW (webkit_web_view_new ());
    /* Drawn without GL compositing, which leaves a view blank inside a scrolled page (the
     * markdown editor's View in the entry editor). */
    webkit_settings_set_hardware_acceleration_policy (webkit_web_view_get_settings (obj->view), WEBKIT_HARDWARE_ACCELERATION_POLICY_NEVER);
    g_signal_connect (obj->view, "decide-policy", G_CALLBACK (on_decide_policy), obj);
    g_signal_connect (obj->view, "load-changed", G_CALLBACK (on_load_changed), obj);
    g_signal_connect (obj->view, "load-failed", G_CALLBACK (on_load_failed), obj);
    g_signal_connect (obj->view, "destroy", G_CALLBACK (on_destroy), obj);
    webviews = g_list_prepend (webviews, obj);

    return obj;
}

GtkWidget *webview_get_view (NativeWebView *obj)
{
    return GTK_WIDGET (obj->view);
}

void load_html (NativeWebView *obj, const char *html)
{
    webkit_web_view_load_html (obj->view, html, NULL);
}

void load_uri (NativeWebView *obj, const char *uri)
{
    webkit_web_view_load_uri (obj->view, uri);
}

/* Stops whatever every live web view is loading. Exported as "close"; the C name differs only
 * because unistd.h declares close. */
void webview_close_all (void) __asm__ ("close");

void webview_close_all (void)
{
    for (GList *item = webviews; item != NULL; item = item->next)
    {
        webkit_web_view_stop_loading (((NativeWebView *) item->data)->view);
    }
}

gboolean set_callback_decide_policy (NativeWebView *obj, DecidePolicyFn fn)
{
    obj->decide_policy = fn;
    return TRUE;
}

gboolean set_callback_load_changed (NativeWebView *obj, LoadChangedFn fn)
{
    obj->load_changed = fn;
    return TRUE;
}

gboolean set_callback_load_failed (NativeWebView *obj, LoadFailedFn fn)
{
    obj->load_failed = fn;
    return TRUE;
}

gboolean set_callback_js_ready (NativeWebView *obj, JsReadyFn fn)
{
    obj->js_ready = fn;
    return TRUE;
}

static void on_javascript_finished (GObject *source, GAsyncResult *result, gpointer user_data)
{
    NativeWebView *obj = user_data;
    GError *error = NULL;
    JSCValue *value = webkit_web_view_evaluate_javascript_finish (WEBKIT_WEB_VIEW (source), result, &error);

    g_free (obj->js_result);
    if (value != NULL)
    {
        obj->js_result = jsc_value_to_string (value);
        g_object_unref (value);
    }
    else
    {
        obj->js_result = NULL;
        g_error_free (error);
    }

    if (obj->js_ready != NULL)
    {
        obj->js_ready ();
    }
}

void evaluate_javascript (NativeWebView *obj, const char *script)
{
    webkit_web_view_evaluate_javascript (obj->view, script, -1, NULL, NULL, NULL,
                                         on_javascript_finished, obj);
}

/* The marshaller frees the returned string, so it gets a copy. */
char *get_evaluate_javascript_string (NativeWebView *obj)
{
    return g_strdup (obj->js_result);
}

/* Keeps the cookies of every web view in cookies.sqlite under the given directory. */
gboolean set_cookies_save_path (NativeWebView *obj, const char *path)
{
    WebKitWebContext *context = webkit_web_view_get_context (obj->view);
    WebKitCookieManager *manager = webkit_web_context_get_cookie_manager (context);
    char *file = g_build_filename (path, "cookies.sqlite", NULL);

    g_mkdir_with_parents (path, 0700);
    webkit_cookie_manager_set_persistent_storage (manager, file, WEBKIT_COOKIE_PERSISTENT_STORAGE_SQLITE);
    webkit_cookie_manager_set_accept_policy (manager, WEBKIT_COOKIE_POLICY_ACCEPT_ALWAYS);
    g_free (file);
    return TRUE;
}

/* Writes the page's console messages to stdout. */
gboolean set_enable_logging (NativeWebView *obj, gboolean enable)
{
    WebKitSettings *settings = webkit_web_view_get_settings (obj->view);

    webkit_settings_set_enable_write_console_messages_to_stdout (settings, enable);
    return TRUE;
}

const char *webview_get_decision_uri (WebKitPolicyDecision *decision)
{
    WebKitURIRequest *request = NULL;

    if (WEBKIT_IS_NAVIGATION_POLICY_DECISION (decision))
    {
        WebKitNavigationAction *action =
            webkit_navigation_policy_decision_get_navigation_action (WEBKIT_NAVIGATION_POLICY_DECISION (decision));
        request = webkit_navigation_action_get_request (action);
    }
    else if (WEBKIT_IS_RESPONSE_POLICY_DECISION (decision))
    {
        request = webkit_response_policy_decision_get_request (WEBKIT_RESPONSE_POLICY_DECISION (decision));
    }

    return request != NULL ? webkit_uri_request_get_uri (request) : NULL;
}

const char *webview_get_uri (NativeWebView *obj)
{
    return webkit_web_view_get_uri (obj->view);
}

void webview_reload_page (NativeWebView *obj, gboolean bypass_cache)
{
    if (bypass_cache)
    {
        webkit_web_view_reload_bypass_cache (obj->view);
    }
    else
    {
        webkit_web_view_reload (obj->view);
    }
}

void webview_stop_loading (NativeWebView *obj)
{
    webkit_web_view_stop_loading (obj->view);
}

gboolean webview_can_go_back (NativeWebView *obj)
{
    return webkit_web_view_can_go_back (obj->view);
}

gboolean webview_can_go_forward (NativeWebView *obj)
{
    return webkit_web_view_can_go_forward (obj->view);
}

void webview_go_back (NativeWebView *obj)
{
    webkit_web_view_go_back (obj->view);
}

void webview_go_forward (NativeWebView *obj)
{
    webkit_web_view_go_forward (obj->view);
}

WebKitFindController *webview_search_start (NativeWebView *obj, const char *search_text,
                                            gboolean case_sensitive, gboolean forward, gboolean wrap,
                                            gboolean only_word_start, gboolean camelcase_as_word_start)
{
    WebKitFindController *controller = webkit_web_view_get_find_controller (obj->view);
    guint32 options = WEBKIT_FIND_OPTIONS_NONE;

    if (!case_sensitive) options |= WEBKIT_FIND_OPTIONS_CASE_INSENSITIVE;
    if (!forward) options |= WEBKIT_FIND_OPTIONS_BACKWARDS;
    if (wrap) options |= WEBKIT_FIND_OPTIONS_WRAP_AROUND;
    if (only_word_start) options |= WEBKIT_FIND_OPTIONS_AT_WORD_STARTS;
    if (camelcase_as_word_start) options |= WEBKIT_FIND_OPTIONS_TREAT_MEDIAL_CAPITAL_AS_WORD_START;

    webkit_find_controller_search (controller, search_text, options, G_MAXUINT);
    return controller;
}

void webview_search_finish (WebKitFindController *controller)
{
    webkit_find_controller_search_finish (controller);
}

void webview_search_next (WebKitFindController *controller)
{
    webkit_find_controller_search_next (controller);
}

void webview_search_previous (WebKitFindController *controller)
{
    webkit_find_controller_search_previous (controller);
}
