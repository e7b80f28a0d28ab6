/*
 * Stand-in for the native VNC library that part 006 loads as lib/libDaldevelVnc.so (ARDNativeAPI):
 * only the entry points that VNCSession calls, handing the protocol on to Debian's libvncclient.
 * The server's frames are copied into the display buffer that the session hands in, as 32-bit
 * pixels (0x00RRGGBB, Cairo's RGB24), and each updated region is reported back. Apple Remote
 * Desktop connects through libvncclient's ARD authentication or the plain VNC password; its display
 * selection, session selection and certificate messages are not spoken by libvncclient, so their
 * callbacks are kept but never called.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <rfb/rfbclient.h>

typedef void (*region_updated_fn)(void *context, int x, int y, int width, int height);
typedef void (*clipboard_fn)(void *context, const char *text, int length);
typedef void (*display_change_fn)(void *context, void *update_rect);
typedef uint32_t (*display_info_fn)(void *context, void *update_rect, void *display_info);
typedef int (*verify_certificate_fn)(void *context, void *data, int size);

typedef struct freevnc_context
{
	rfbClient *client;
	char *host;
	int port;
	char *username;
	char *password;
	char *proxy;
	uint8_t mode;
	uint32_t security_type;
	uint32_t encoding;
	uint32_t quality;
	uint32_t session_select_request_type;
	uint8_t *buffer;
	int buffer_width;
	int buffer_height;
	int connected;
	volatile int cancelled;
	pthread_mutex_t write_lock;
	region_updated_fn on_region_updated;
	clipboard_fn on_server_cut_text;
	clipboard_fn on_server_clipboard;
	display_change_fn on_display_change;
	display_info_fn on_display_info;
	verify_certificate_fn on_verify_certificate;
} freevnc_context;

static char *copy_string(const char *text)
{
	return text ? strdup(text) : NULL;
}

static freevnc_context *context_of(rfbClient *client)
{
	return (freevnc_context *)rfbClientGetClientData(client, (void *)copy_string);
}

static char *get_password(rfbClient *client)
{
	freevnc_context *context = context_of(client);
	return copy_string(context->password ? context->password : "");
}

static rfbCredential *get_credential(rfbClient *client, int credential_type)
{
	freevnc_context *context = context_of(client);
	if (credential_type != rfbCredentialTypeUser)
		return NULL;

	rfbCredential *credential = calloc(1, sizeof(rfbCredential));
	credential->userCredential.username = copy_string(context->username ? context->username : "");
	credential->userCredential.password = copy_string(context->password ? context->password : "");
	return credential;
}

static rfbBool malloc_frame_buffer(rfbClient *client)
{
	freevnc_context *context = context_of(client);
	if (client->frameBuffer && context->buffer_width == client->width && context->buffer_height == client->height)
		return TRUE;

	free(client->frameBuffer);
	client->frameBuffer = calloc((size_t)client->width * client->height, 4);
	if (!client->frameBuffer)
		return FALSE;

	/* A resize after the connection: the session replaces its buffer, which it hands in before
	   the next pass, and a full frame follows. */
	if (context->connected && context->on_display_change)
	{
		context->buffer = NULL;
		context->on_display_change(context, NULL);
		SendFramebufferUpdateRequest(client, 0, 0, client->width, client->height, FALSE);
	}
	return TRUE;
}

static void got_frame_buffer_update(rfbClient *client, int x, int y, int w, int h)
{
	freevnc_context *context = context_of(client);
	if (!context->buffer || context->buffer_width != client->width || context->buffer_height != client->height)
		return;

	for (int row = y; row < y + h && row < client->height; row++)
	{
		size_t offset = ((size_t)row * client->width + x) * 4;
		memcpy(context->buffer + offset, client->frameBuffer + offset, (size_t)w * 4);
	}

	if (context->on_region_updated)
		context->on_region_updated(context, x, y, w, h);
}

static void got_cut_text(rfbClient *client, const char *text, int length)
{
	freevnc_context *context = context_of(client);
	clipboard_fn callback = context->on_server_cut_text ? context->on_server_cut_text : context->on_server_clipboard;
	if (!callback)
		return;

	char *terminated = calloc((size_t)length + 1, 1);
	memcpy(terminated, text, (size_t)length);
	callback(context, terminated, length);
	free(terminated);
}

static const char *encoding_name(uint32_t encoding)
{
	switch (encoding)
	{
	case 0: return "raw";
	case 5: return "hextile";
	case 6: return "zlib";
	case 7: return "tight";
	case 15: return "trle";
	case 16: return "zrle";
	default: return NULL;
	}
}

void *freevnc_context_new(const char *host, int port, const char *username, const char *password, int force_vnc)
{
	freevnc_context *context = calloc(1, sizeof(freevnc_context));
	context->host = copy_string(host);
	context->port = port;
	context->username = copy_string(username);
	context->password = copy_string(password);
	context->mode = 1;
	pthread_mutex_init(&context->write_lock, NULL);
	return context;
}

void freevnc_set_connection_mode(freevnc_context *context, uint8_t mode) { context->mode = mode; }
void freevnc_set_security_type(freevnc_context *context, uint32_t type) { context->security_type = type; }
void freevnc_set_preferred_encoding(freevnc_context *context, uint32_t encoding) { context->encoding = encoding; }
void freevnc_set_quality_mode(freevnc_context *context, uint32_t quality) { context->quality = quality; }
void freevnc_set_session_select_request_type(freevnc_context *context, uint32_t type) { context->session_select_request_type = type; }
void freevnc_set_on_region_updated(freevnc_context *context, region_updated_fn fn) { context->on_region_updated = fn; }
void freevnc_set_on_server_cut_text(freevnc_context *context, clipboard_fn fn) { context->on_server_cut_text = fn; }
void freenvc_set_on_server_clipboard(freevnc_context *context, clipboard_fn fn) { context->on_server_clipboard = fn; }
void freenvc_set_on_display_change(freevnc_context *context, display_change_fn fn) { context->on_display_change = fn; }
void freenvc_set_on_display_info(freevnc_context *context, display_info_fn fn) { context->on_display_info = fn; }
void freenvc_set_on_verify_certificate(freevnc_context *context, verify_certificate_fn fn) { context->on_verify_certificate = fn; }

void freevnc_set_proxy_hostname(freevnc_context *context, const char *host)
{
	free(context->proxy);
	context->proxy = copy_string(host);
}

int freevnc_connect(freevnc_context *context)
{
	rfbClient *client = rfbGetClient(8, 3, 4);
	rfbClientSetClientData(client, (void *)copy_string, context);
	client->format.redShift = 16;
	client->format.greenShift = 8;
	client->format.blueShift = 0;
	client->GetPassword = get_password;
	client->GetCredential = get_credential;
	client->MallocFrameBuffer = malloc_frame_buffer;
	client->GotFrameBufferUpdate = got_frame_buffer_update;
	client->GotXCutText = got_cut_text;
	client->canHandleNewFBSize = TRUE;

	/* The security type asked for, and no authentication where the server offers none; an Apple
	   Remote Desktop server also takes the plain VNC password. */
	uint32_t schemes[3] = { context->security_type == 31 || context->security_type == 32 ? 30 : context->security_type, rfbNoAuth, rfbVncAuth };
	if (context->mode == 2)
		schemes[0] = rfbARD;
	if (schemes[0] != 0)
		SetClientAuthSchemes(client, schemes, context->mode == 2 ? 3 : 2);

	if (context->quality <= 9)
		client->appData.qualityLevel = (int)context->quality;
	const char *preferred = encoding_name(context->encoding);
	if (preferred)
	{
		static char encodings[128];
		snprintf(encodings, sizeof(encodings), "%s copyrect tight zrle ultra hextile zlib corre rre raw", preferred);
		client->appData.encodingsString = encodings;
	}

	/* Through a repeater: the client connects to the proxy and names the host to it. */
	if (context->proxy && *context->proxy)
	{
		char *colon = strrchr(context->proxy, ':');
		client->serverHost = strndup(context->proxy, colon ? (size_t)(colon - context->proxy) : strlen(context->proxy));
		client->serverPort = colon ? atoi(colon + 1) : 5901;
		client->destHost = copy_string(context->host);
		client->destPort = context->port;
	}
	else
	{
		client->serverHost = copy_string(context->host);
		client->serverPort = context->port;
	}

	if (context->cancelled)
	{
		rfbClientCleanup(client);
		return -1;
	}

	/* On failure rfbInitClient frees the client itself. */
	if (!rfbInitClient(client, NULL, NULL))
		return -1;

	context->client = client;
	context->connected = 1;
	return 0;
}

uint32_t freevnc_get_server_width(freevnc_context *context) { return context->client ? (uint32_t)context->client->width : 0; }
uint32_t freevnc_get_server_height(freevnc_context *context) { return context->client ? (uint32_t)context->client->height : 0; }

int freevnc_set_display_buffer(freevnc_context *context, uint8_t *buffer)
{
	context->buffer = buffer;
	context->buffer_width = context->client ? context->client->width : 0;
	context->buffer_height = context->client ? context->client->height : 0;
	return 0;
}

void freevnc_waitforsingleobject(freevnc_context *context)
{
	while (context->client && !context->cancelled)
	{
		if (WaitForMessage(context->client, 500000) != 0)
			return;
	}
}

int freevnc_check_event_handles(freevnc_context *context)
{
	if (!context->client || context->cancelled)
		return -1;

	int pending = WaitForMessage(context->client, 0);
	if (pending < 0)
		return -1;
	if (pending == 0)
		return 0;

	pthread_mutex_lock(&context->write_lock);
	rfbBool handled = HandleRFBServerMessage(context->client);
	pthread_mutex_unlock(&context->write_lock);
	return handled ? 0 : -1;
}

void freevnc_request_framebuffer_update(freevnc_context *context, int incremental)
{
	if (!context->client)
		return;
	pthread_mutex_lock(&context->write_lock);
	SendFramebufferUpdateRequest(context->client, 0, 0, context->client->width, context->client->height, incremental ? TRUE : FALSE);
	pthread_mutex_unlock(&context->write_lock);
}

void freevnc_send_keyboard_event(freevnc_context *context, uint32_t keycode, uint32_t keysym, int down)
{
	if (!context->client)
		return;
	pthread_mutex_lock(&context->write_lock);
	SendKeyEvent(context->client, keysym, down ? TRUE : FALSE);
	pthread_mutex_unlock(&context->write_lock);
}

void freevnc_send_mouse_input(freevnc_context *context, uint8_t button_mask, uint16_t x, uint16_t y)
{
	if (!context->client)
		return;
	pthread_mutex_lock(&context->write_lock);
	SendPointerEvent(context->client, x, y, button_mask);
	pthread_mutex_unlock(&context->write_lock);
}

void freevnc_send_clipboard(freevnc_context *context, const char *text, int length)
{
	if (!context->client || !text)
		return;
	pthread_mutex_lock(&context->write_lock);
	SendClientCutText(context->client, (char *)text, (int)strlen(text));
	pthread_mutex_unlock(&context->write_lock);
}

int freevnc_cancel_connection(freevnc_context *context)
{
	context->cancelled = 1;
	return 0;
}

int freevnc_disconnect(freevnc_context *context)
{
	if (context->client)
		rfbClientCleanup(context->client);
	free(context->host);
	free(context->username);
	free(context->password);
	free(context->proxy);
	pthread_mutex_destroy(&context->write_lock);
	free(context);
	return 0;
}
