/*
 * Stand-in for the native engine library "RaldeZo" (XMPP client, remote-desktop viewer, file
 * transfer, stream proxy), which cannot be had. It exports every entry point that
 * src/raldezo/XTServiceCore.cs binds (each funcX field binds the export X) and keeps the
 * callbacks. It connects to no server: Login reports the XMPP states START, OPENING and OPEN,
 * Logout reports CLOSED, SendXmppMessage hands the stanza to the log callback and no reply comes
 * (replies are fed in through AgentService.Test_XmppMessageReieved). Calls that create a session
 * or task return a fresh non-zero id, the others 0. XTEncode, XTDecode, XTEncrypt and XTDecrypt
 * write empty text.
 *
 * Linux: gcc -shared -fPIC -o libRaldeZo.so raldezo.c (the test build does this).
 * Windows: cl /LD raldezo.c /Fe:RaldeZo.dll, or gcc -shared -o RaldeZo.dll raldezo.c.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define API __declspec(dllexport)
#else
#define API __attribute__((visibility("default")))
#endif

typedef void (*log_cb)(const char *log);
typedef void (*state_cb)(int state, int code, int param1);
typedef void (*msg_cb)(const char *msg);
typedef void (*request_cb)(unsigned sid, void *uid, int type, void *param0, void *param1);
typedef void (*vnc_event_cb)(unsigned clientid, int event, int msg, void *param0, void *param1);
typedef void (*vnc_frame_cb)(unsigned clientid, void *buf, int size, int x, int y, int width, int height, int type);
typedef void (*file_cb)(unsigned transid, int event, void *param0, void *param1);
typedef void (*file_progress_cb)(unsigned transid, unsigned speed, unsigned current, unsigned total);
typedef void (*task_cb)(const char *fulljid, unsigned taskid, int event, void *data);

enum { XMPP_STATE_START = 1, XMPP_STATE_OPENING = 2, XMPP_STATE_OPEN = 3, XMPP_STATE_CLOSED = 4 };
enum { E_XMPP_LOGIN_NONE = 0, E_XMPP_LOGINING = 1, E_XMPP_LOGINED = 3, E_XMPP_LOGING_OUT = 4, E_XMPP_LOGOUT = 5 };

static log_cb on_log;
static state_cb on_state;
static msg_cb on_msg;
static request_cb on_request;
static vnc_event_cb on_vnc_event;
static vnc_frame_cb on_vnc_frame;
static file_cb on_file;
static file_progress_cb on_file_progress;
static task_cb on_remote_file;
static task_cb on_stream_proxy;

static int login_state = E_XMPP_LOGIN_NONE;
static int last_state = E_XMPP_LOGIN_NONE;
static unsigned last_id = 0;

static unsigned next_id(void) { return ++last_id; }

static void set_state(int state)
{
    last_state = login_state;
    login_state = state;
}

static void report(int xmpp_state)
{
    if (on_state) on_state(xmpp_state, 0, 0);
}

API void SetCallback(log_cb log, state_cb state, msg_cb msg, request_cb request)
{
    on_log = log; on_state = state; on_msg = msg; on_request = request;
}
API void SetVNCCallback(vnc_event_cb event, vnc_frame_cb frame) { on_vnc_event = event; on_vnc_frame = frame; }
API void SetFileCallback(file_cb state, file_progress_cb progress) { on_file = state; on_file_progress = progress; }
API void SetRemoteFileCallback(task_cb remote_file, task_cb stream_proxy) { on_remote_file = remote_file; on_stream_proxy = stream_proxy; }

API int Init(int log_level) { return 0; }
API void Uninit(void) { }
API void SetProxyConfig(void *config) { }
API int SetPortInfo(const char *info) { return 0; }
API int SetVIP(int vip) { return 0; }

API int Login(const char *uid, const char *domain, const char *resource, const char *pwd, const char *server, int port)
{
    set_state(E_XMPP_LOGINING);
    report(XMPP_STATE_START);
    report(XMPP_STATE_OPENING);
    set_state(E_XMPP_LOGINED);
    report(XMPP_STATE_OPEN);
    return 0;
}

API int Logout(void)
{
    set_state(E_XMPP_LOGING_OUT);
    set_state(E_XMPP_LOGOUT);
    report(XMPP_STATE_CLOSED);
    return 0;
}

API int GetLoginState(int which) { return which == 1 ? last_state : login_state; }

API int SendXmppMessage(const char *xml)
{
    if (on_log)
    {
        size_t size = strlen(xml) + 16;
        char *line = malloc(size);
        snprintf(line, size, "send: %s", xml);
        on_log(line);
        free(line);
    }
    return 0;
}

API unsigned InitRemoteFileManager(const char *fulljid, const char *password) { return next_id(); }
API int QueryRemoteFile(const char *fulljid, const char *password, const char *command, const char *param, const char *path) { return 0; }
API int UninitRemoteFileManager(unsigned taskid) { return 0; }
API unsigned InitStreamProxyClient(const char *fulljid, const char *password, const char *json) { return next_id(); }
API int UninitStreamProxyClient(unsigned taskid) { return 0; }
API int SessionPipeOperate(unsigned sid, const char *op, const char *arg0, const char *arg1) { return 0; }

API unsigned QueryRemoteControl(const char *fulljid, const char *password, int view_only, int encoding, int quality, int non_tcp) { return next_id(); }
API unsigned RequestRemoteControl(const char *fulljid, int view_only, int encoding, int quality, int non_tcp) { return next_id(); }
API void SetSessionExtendConfig(unsigned sid, int key, int value) { }
API int TerminateRemoteControl(unsigned clientid, int type) { return 0; }
API int AcceptRemoteControl(unsigned clientid) { return 0; }
API int RemoteControlOpt(unsigned clientid, int opt, void *param0, void *param1) { return 0; }

API int XTVConnect(const char *address, const char *password, int encoding, int quality) { return (int)next_id(); }
API int XTVDisconnect(unsigned clientid) { return 0; }
API int XTVGetFrameWidth(unsigned clientid, int which) { return 0; }
API int XTVGetFrameHeight(unsigned clientid, int which) { return 0; }
API int XTVSetQuality(unsigned clientid, int quality) { return 0; }
API int XTVSendPointerEvent(unsigned clientid, int x, int y, int mask) { return 0; }
API int XTVSendKeyEvent(unsigned clientid, int keysym, int down) { return 0; }
API int XTVSendClipboardText(unsigned clientid, const char *text, int length) { return 0; }
API int XTVSendInputText(unsigned clientid, const char *text, int length) { return 0; }
API int XTVShowRemoteCursor(unsigned clientid, int show) { return 0; }
API int XTVSetScale(unsigned clientid, int scale) { return 0; }
API int XTVSwitchDesktop(unsigned clientid) { return 0; }
API int XTVDisableRemoteInput(unsigned clientid, int disable) { return 0; }

API void XTEncode(const char *src, char *result) { result[0] = 0; }
API void XTEncrypt(const char *src, const char *key, char *result) { result[0] = 0; }
API void XTDecode(const char *src, char *result) { result[0] = 0; }
API void XTDecrypt(const char *src, const char *key, char *result) { result[0] = 0; }

API unsigned InitFileTransfer(void) { return next_id(); }
API unsigned SendLocalFile(unsigned transid, const char *fulljid, const char *localfile) { return next_id(); }
API unsigned DownloadFile(unsigned transid, const char *fulljid, const char *key, const char *local, const char *remote) { return next_id(); }
API unsigned UploadFile(unsigned transid, const char *fulljid, const char *key, const char *local, const char *remote) { return next_id(); }
API int TerminateFileTransfer(unsigned transid, int reason) { return 0; }
API int ResponseFileReqeust(unsigned transid, int action, const char *param) { return 0; }
