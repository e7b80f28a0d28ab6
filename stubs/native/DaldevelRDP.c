/*
 * Stand-in for the native RDP library that part 006 loads as lib/libDaldevelRDP (NativeRDP): only
 * the entry points that RDPSession and the embedded RDP view call, handing the protocol on to
 * Debian's FreeRDP 2. FreeRDP's GDI draws straight into the buffer that the session hands in
 * (32-bit pixels, 0x00RRGGBB, Cairo's RGB24); each painted region and each desktop resize is
 * reported back, and the session's own callbacks answer for credentials and certificates.
 * Clipboard and pointer shapes are not taken from the server: their callbacks are kept, never
 * called, and the local clipboard is not sent.
 */
#include <stdlib.h>
#include <string.h>
#include <freerdp/freerdp.h>
#include <freerdp/gdi/gdi.h>
#include <freerdp/client/cmdline.h>
#include <freerdp/error.h>
#include <freerdp/event.h>
#include <winpr/input.h>
#include <winpr/synch.h>

typedef BOOL (*authenticate_fn)(freerdp *instance, char **username, char **password, char **domain);
typedef void (*error_fn)(freerdp *instance, int code);
typedef int (*verify_x509_fn)(freerdp *instance, void *data, int length, const char *hostname, int port, UINT32 flags);
typedef void (*region_updated_fn)(freerdp *instance, int x, int y, int width, int height);
typedef BYTE *(*desktop_size_changed_fn)(freerdp *instance, int width, int height);
typedef void (*new_cursor_fn)(freerdp *instance, UINT32 id, void *data, int x, int y, int w, int h, int hot_x, int hot_y);
typedef void *(*free_cursor_fn)(freerdp *instance, UINT32 id);
typedef void (*set_cursor_fn)(freerdp *instance, UINT32 id);
typedef void (*default_cursor_fn)(freerdp *instance);
typedef void (*clipboard_update_fn)(freerdp *instance, void *buffer, int length);

typedef struct
{
	rdpContext context;
	BYTE *buffer;
	authenticate_fn on_authenticate;
	authenticate_fn on_gateway_authenticate;
	error_fn on_error;
	verify_x509_fn on_verify_x509_certificate;
	region_updated_fn on_region_updated;
	desktop_size_changed_fn on_desktop_size_changed;
	new_cursor_fn on_new_cursor;
	free_cursor_fn on_free_cursor;
	set_cursor_fn on_set_cursor;
	default_cursor_fn on_default_cursor;
	clipboard_update_fn on_clipboard_update;
} csharp_context;

#define CONTEXT(instance) ((csharp_context *)(instance)->context)
#define SETTINGS(instance) ((instance)->settings)

static BOOL begin_paint(rdpContext *context)
{
	HGDI_WND hwnd = context->gdi->primary->hdc->hwnd;
	hwnd->invalid->null = TRUE;
	hwnd->ninvalid = 0;
	return TRUE;
}

static BOOL end_paint(rdpContext *context)
{
	csharp_context *ctx = (csharp_context *)context;
	HGDI_WND hwnd = context->gdi->primary->hdc->hwnd;
	if (hwnd->invalid->null)
		return TRUE;

	if (ctx->on_region_updated)
		ctx->on_region_updated(context->instance, hwnd->invalid->x, hwnd->invalid->y, hwnd->invalid->w, hwnd->invalid->h);
	hwnd->invalid->null = TRUE;
	hwnd->ninvalid = 0;
	return TRUE;
}

static BOOL desktop_resize(rdpContext *context)
{
	csharp_context *ctx = (csharp_context *)context;
	UINT32 width = freerdp_settings_get_uint32(context->settings, FreeRDP_DesktopWidth);
	UINT32 height = freerdp_settings_get_uint32(context->settings, FreeRDP_DesktopHeight);
	if (ctx->on_desktop_size_changed)
		ctx->buffer = ctx->on_desktop_size_changed(context->instance, (int)width, (int)height);
	return gdi_resize_ex(context->gdi, width, height, width * 4, PIXEL_FORMAT_BGRX32, ctx->buffer, NULL);
}

static void error_info(void *context, ErrorInfoEventArgs *e)
{
	csharp_context *ctx = (csharp_context *)context;
	if (ctx->on_error)
		ctx->on_error(ctx->context.instance, (int)e->code);
}

static BOOL pre_connect(freerdp *instance)
{
	PubSub_SubscribeErrorInfo(instance->context->pubSub, error_info);
	/* A channel whose add-in is not installed is left out; the session goes on without it. */
	freerdp_client_load_addins(instance->context->channels, instance->settings);
	return TRUE;
}

static BOOL post_connect(freerdp *instance)
{
	csharp_context *ctx = CONTEXT(instance);
	UINT32 width = freerdp_settings_get_uint32(instance->settings, FreeRDP_DesktopWidth);
	UINT32 height = freerdp_settings_get_uint32(instance->settings, FreeRDP_DesktopHeight);
	/* The server may have answered with a desktop size of its own: the buffer is made for it. */
	if (ctx->on_desktop_size_changed)
		ctx->buffer = ctx->on_desktop_size_changed(instance, (int)width, (int)height);
	if (!gdi_init_ex(instance, PIXEL_FORMAT_BGRX32, width * 4, ctx->buffer, NULL))
		return FALSE;

	instance->update->BeginPaint = begin_paint;
	instance->update->EndPaint = end_paint;
	instance->update->DesktopResize = desktop_resize;
	return TRUE;
}

static void post_disconnect(freerdp *instance)
{
	gdi_free(instance);
}

/* The session's callback may hand back other strings: FreeRDP owns and frees what is left. */
static BOOL ask_credentials(authenticate_fn callback, freerdp *instance, char **username, char **password, char **domain)
{
	if (!callback)
		return FALSE;
	return callback(instance, username, password, domain);
}

static BOOL authenticate(freerdp *instance, char **username, char **password, char **domain)
{
	return ask_credentials(CONTEXT(instance)->on_authenticate, instance, username, password, domain);
}

static BOOL gateway_authenticate(freerdp *instance, char **username, char **password, char **domain)
{
	return ask_credentials(CONTEXT(instance)->on_gateway_authenticate, instance, username, password, domain);
}

static DWORD verify_certificate(freerdp *instance, const char *host, UINT16 port, const char *common_name,
                                const char *subject, const char *issuer, const char *fingerprint, DWORD flags)
{
	csharp_context *ctx = CONTEXT(instance);
	if (!ctx->on_verify_x509_certificate)
		return 0;
	/* 2 accepts the certificate for this connection only. */
	return ctx->on_verify_x509_certificate(instance, NULL, 0, host, port, flags) > 0 ? 2 : 0;
}

static DWORD verify_changed_certificate(freerdp *instance, const char *host, UINT16 port, const char *common_name,
                                        const char *subject, const char *issuer, const char *fingerprint,
                                        const char *old_subject, const char *old_issuer, const char *old_fingerprint, DWORD flags)
{
	return verify_certificate(instance, host, port, common_name, subject, issuer, fingerprint, flags);
}

freerdp *csharp_freerdp_new(void)
{
	freerdp *instance = freerdp_new();
	if (!instance)
		return NULL;

	instance->ContextSize = sizeof(csharp_context);
	instance->PreConnect = pre_connect;
	instance->PostConnect = post_connect;
	instance->PostDisconnect = post_disconnect;
	instance->Authenticate = authenticate;
	instance->GatewayAuthenticate = gateway_authenticate;
	instance->VerifyCertificateEx = verify_certificate;
	instance->VerifyChangedCertificateEx = verify_changed_certificate;
	if (!freerdp_context_new(instance))
	{
		freerdp_free(instance);
		return NULL;
	}
	return instance;
}

void csharp_freerdp_free(freerdp *instance)
{
	freerdp_context_free(instance);
	freerdp_free(instance);
}

void csharp_set_on_error(freerdp *instance, error_fn fn) { CONTEXT(instance)->on_error = fn; }
void csharp_set_on_authenticate(freerdp *instance, authenticate_fn fn) { CONTEXT(instance)->on_authenticate = fn; }
void csharp_set_on_gateway_authenticate(freerdp *instance, authenticate_fn fn) { CONTEXT(instance)->on_gateway_authenticate = fn; }
void csharp_set_on_verify_x509_certificate(freerdp *instance, verify_x509_fn fn) { CONTEXT(instance)->on_verify_x509_certificate = fn; }
void csharp_freerdp_set_on_region_updated(freerdp *instance, region_updated_fn fn) { CONTEXT(instance)->on_region_updated = fn; }
void csharp_freerdp_set_on_desktop_size_changed(freerdp *instance, desktop_size_changed_fn fn) { CONTEXT(instance)->on_desktop_size_changed = fn; }
void csharp_set_on_clipboard_update(freerdp *instance, clipboard_update_fn fn) { CONTEXT(instance)->on_clipboard_update = fn; }
void csharp_freerdp_set_initial_buffer(freerdp *instance, BYTE *buffer) { CONTEXT(instance)->buffer = buffer; }

void csharp_set_on_cursor_notifications(freerdp *instance, new_cursor_fn new_cursor, free_cursor_fn free_cursor,
                                        set_cursor_fn set_cursor, default_cursor_fn default_cursor)
{
	csharp_context *ctx = CONTEXT(instance);
	ctx->on_new_cursor = new_cursor;
	ctx->on_free_cursor = free_cursor;
	ctx->on_set_cursor = set_cursor;
	ctx->on_default_cursor = default_cursor;
}

void csharp_freerdp_set_data_directory(freerdp *instance, const char *home)
{
	freerdp_settings_set_string(SETTINGS(instance), FreeRDP_HomePath, home);
}

BOOL csharp_freerdp_set_connection_info(freerdp *instance, const char *hostname, const char *username, const char *password,
                                        const char *domain, UINT32 width, UINT32 height, UINT32 color_depth, UINT32 port, int codec_level)
{
	rdpSettings *settings = SETTINGS(instance);
	return freerdp_settings_set_string(settings, FreeRDP_ServerHostname, hostname) &&
	       freerdp_settings_set_string(settings, FreeRDP_Username, username && *username ? username : NULL) &&
	       freerdp_settings_set_string(settings, FreeRDP_Password, password && *password ? password : NULL) &&
	       freerdp_settings_set_string(settings, FreeRDP_Domain, domain && *domain ? domain : NULL) &&
	       freerdp_settings_set_uint32(settings, FreeRDP_DesktopWidth, width) &&
	       freerdp_settings_set_uint32(settings, FreeRDP_DesktopHeight, height) &&
	       freerdp_settings_set_uint32(settings, FreeRDP_ColorDepth, color_depth ? color_depth : 32) &&
	       freerdp_settings_set_uint32(settings, FreeRDP_ServerPort, port ? port : 3389) &&
	       freerdp_settings_set_bool(settings, FreeRDP_SupportDisplayControl, TRUE);
}

BOOL csharp_freerdp_set_security_info(freerdp *instance, BOOL use_tls, BOOL use_nla)
{
	rdpSettings *settings = SETTINGS(instance);
	return freerdp_settings_set_bool(settings, FreeRDP_TlsSecurity, use_tls) &&
	       freerdp_settings_set_bool(settings, FreeRDP_NlaSecurity, use_nla) &&
	       freerdp_settings_set_bool(settings, FreeRDP_RdpSecurity, TRUE);
}

BOOL csharp_freerdp_set_console_mode(freerdp *instance, BOOL console, BOOL restricted_admin)
{
	return freerdp_settings_set_bool(SETTINGS(instance), FreeRDP_ConsoleSession, console) &&
	       freerdp_settings_set_bool(SETTINGS(instance), FreeRDP_RestrictedAdminModeRequired, restricted_admin);
}

BOOL csharp_freerdp_set_smart_sizing(freerdp *instance, BOOL smart_sizing)
{
	return freerdp_settings_set_bool(SETTINGS(instance), FreeRDP_SmartSizing, smart_sizing);
}

BOOL csharp_freerdp_set_performance_flags(freerdp *instance, BOOL disable_wallpaper, BOOL allow_font_smoothing,
                                          BOOL allow_desktop_composition, BOOL bitmap_cache, BOOL disable_full_window_drag,
                                          BOOL disable_menu_anims, BOOL disable_themes)
{
	rdpSettings *settings = SETTINGS(instance);
	return freerdp_settings_set_bool(settings, FreeRDP_DisableWallpaper, disable_wallpaper) &&
	       freerdp_settings_set_bool(settings, FreeRDP_AllowFontSmoothing, allow_font_smoothing) &&
	       freerdp_settings_set_bool(settings, FreeRDP_AllowDesktopComposition, allow_desktop_composition) &&
	       freerdp_settings_set_bool(settings, FreeRDP_BitmapCacheEnabled, bitmap_cache) &&
	       freerdp_settings_set_bool(settings, FreeRDP_DisableFullWindowDrag, disable_full_window_drag) &&
	       freerdp_settings_set_bool(settings, FreeRDP_DisableMenuAnims, disable_menu_anims) &&
	       freerdp_settings_set_bool(settings, FreeRDP_DisableThemes, disable_themes);
}

BOOL csharp_freerdp_set_redirect_clipboard(freerdp *instance, BOOL redirect)
{
	return freerdp_settings_set_bool(SETTINGS(instance), FreeRDP_RedirectClipboard, redirect);
}

int csharp_freerdp_set_redirect_smartcards(freerdp *instance, BOOL redirect)
{
	return freerdp_settings_set_bool(SETTINGS(instance), FreeRDP_RedirectSmartCards, redirect);
}

int csharp_freerdp_set_redirect_home_drive(freerdp *instance, BOOL redirect)
{
	return freerdp_settings_set_bool(SETTINGS(instance), FreeRDP_RedirectHomeDrive, redirect);
}

void csharp_freerdp_set_redirect_all_drives(freerdp *instance, BOOL redirect)
{
	freerdp_settings_set_bool(SETTINGS(instance), FreeRDP_RedirectDrives, redirect);
}

void csharp_freerdp_redirect_drive(freerdp *instance, const char *name, const char *path)
{
	char *params[] = { "drive", (char *)name, (char *)path };
	freerdp_client_add_device_channel(SETTINGS(instance), 3, params);
	freerdp_settings_set_bool(SETTINGS(instance), FreeRDP_DeviceRedirection, TRUE);
}

void csharp_freerdp_sync_toggle_keys(freerdp *instance)
{
	/* FreeRDP sends the toggle keys' state itself once the connection is active. */
}

void csharp_freerdp_set_alternate_shell(freerdp *instance, const char *shell)
{
	freerdp_settings_set_string(SETTINGS(instance), FreeRDP_AlternateShell, shell);
}

void csharp_freerdp_set_shell_working_directory(freerdp *instance, const char *directory)
{
	freerdp_settings_set_string(SETTINGS(instance), FreeRDP_ShellWorkingDirectory, directory);
}

BOOL csharp_freerdp_set_load_balance_info(freerdp *instance, const char *info)
{
	rdpSettings *settings = SETTINGS(instance);
	free(settings->LoadBalanceInfo);
	settings->LoadBalanceInfo = (BYTE *)_strdup(info);
	settings->LoadBalanceInfoLength = (UINT32)strlen(info);
	return settings->LoadBalanceInfo != NULL;
}

BOOL csharp_freerdp_set_hyperv_info(freerdp *instance, const char *pcb)
{
	rdpSettings *settings = SETTINGS(instance);
	return freerdp_settings_set_string(settings, FreeRDP_PreconnectionBlob, pcb) &&
	       freerdp_settings_set_bool(settings, FreeRDP_SendPreconnectionPdu, TRUE) &&
	       freerdp_settings_set_bool(settings, FreeRDP_VmConnectMode, TRUE);
}

BOOL csharp_freerdp_set_gateway_settings(freerdp *instance, const char *hostname, UINT32 port, const char *username,
                                         const char *password, const char *domain, BOOL bypass_local)
{
	rdpSettings *settings = SETTINGS(instance);
	return freerdp_settings_set_string(settings, FreeRDP_GatewayHostname, hostname) &&
	       freerdp_settings_set_uint32(settings, FreeRDP_GatewayPort, port) &&
	       freerdp_settings_set_string(settings, FreeRDP_GatewayUsername, username) &&
	       freerdp_settings_set_string(settings, FreeRDP_GatewayPassword, password) &&
	       freerdp_settings_set_string(settings, FreeRDP_GatewayDomain, domain) &&
	       freerdp_settings_set_bool(settings, FreeRDP_GatewayBypassLocal, bypass_local) &&
	       freerdp_settings_set_bool(settings, FreeRDP_GatewayEnabled, TRUE) &&
	       freerdp_settings_set_uint32(settings, FreeRDP_GatewayUsageMethod, TSC_PROXY_MODE_DIRECT);
}

BOOL csharp_freerdp_set_keyboard_layout(freerdp *instance, int layout_id)
{
	return freerdp_settings_set_uint32(SETTINGS(instance), FreeRDP_KeyboardLayout, (UINT32)layout_id);
}

int csharp_freerdp_connect(freerdp *instance)
{
	return freerdp_connect(instance) ? 1 : 0;
}

void csharp_freerdp_disconnect(freerdp *instance)
{
	freerdp_disconnect(instance);
}

int csharp_get_last_error(freerdp *instance)
{
	return (int)freerdp_get_last_error(instance->context);
}

const char *csharp_get_error_info_string(int code)
{
	return freerdp_get_last_error_string((UINT32)code);
}

int csharp_waitforsingleobject(freerdp *instance)
{
	HANDLE handles[MAXIMUM_WAIT_OBJECTS];
	DWORD count = freerdp_get_event_handles(instance->context, handles, ARRAYSIZE(handles));
	if (count == 0)
		return -1;
	/* A time limit, so that a session that is ended while idle sees it. */
	return (int)WaitForMultipleObjects(count, handles, FALSE, 250);
}

int csharp_check_event_handles(freerdp *instance, BYTE *buffer)
{
	if (freerdp_shall_disconnect(instance))
		return 0;
	return freerdp_check_event_handles(instance->context) ? 1 : 0;
}

void csharp_freerdp_send_scancode(freerdp *instance, int flags, UINT32 scancode)
{
	freerdp_input_send_keyboard_event(instance->input, (UINT16)flags, (UINT16)scancode);
}

void csharp_freerdp_send_unicode(freerdp *instance, int unicode)
{
	freerdp_input_send_unicode_keyboard_event(instance->input, 0, (UINT16)unicode);
	freerdp_input_send_unicode_keyboard_event(instance->input, KBD_FLAGS_RELEASE, (UINT16)unicode);
}

void csharp_freerdp_send_cursor_event(freerdp *instance, int x, int y, int flags)
{
	freerdp_input_send_mouse_event(instance->input, (UINT16)flags, (UINT16)x, (UINT16)y);
}

void csharp_freerdp_send_clipboard_data(freerdp *instance, const char *text, int length)
{
	/* The clipboard channel is not joined: the local clipboard stays local. */
}

UINT32 csharp_get_scancode_from_vk(UINT32 keycode, UINT32 keyboard_type)
{
	return GetVirtualScanCodeFromVirtualKeyCode(keycode, keyboard_type);
}

UINT32 csharp_get_vk_from_keycode(UINT32 keycode, UINT32 flags)
{
	return GetVirtualKeyCodeFromKeycode(keycode, flags);
}
