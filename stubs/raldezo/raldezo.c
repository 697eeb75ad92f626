/*
 * Stand-in for the native engine library "RaldeZo" (XMPP client, remote-desktop viewer, file
 * transfer, stream proxy), which cannot be had. It exports every entry point that
 * src/raldezo/XTServiceCore.cs binds (each funcX field binds the export X) and keeps the
 * callbacks. It connects to no server: Login reports the XMPP states START, OPENING and OPEN,
 * Logout reports CLOSED, SendXmppMessage hands the stanza to the log callback and no reply comes
 * (replies are fed in through AgentService.Test_XmppMessageReceived). Calls that create a session
 * or task return a fresh non-zero id, the others 0. XTEncode, XTDecode, XTEncrypt and XTDecrypt
 * write empty text.
 *
 * After a call has returned, a short-lived thread reports what the app waits for:
 * - remote desktop (QueryRemoteControl, RequestRemoteControl, AcceptRemoteControl, XTVConnect):
 *   CONNECTING, the peer's accept (for a request only), the frame init (1024x768), ESTABISH, then
 *   one blank (white) frame in raw form; XTVDisconnect and TerminateRemoteControl report DISCONNECT;
 * - stream proxy (InitStreamProxyClient): INNER_SRV_INIT with the target port itself, so the
 *   tunnel ends on this machine; UninitStreamProxyClient reports STREAM_DISCONNECT;
 * - remote files (InitRemoteFileManager): AUTHORIZED with the token "anonymous" (the app's FTP
 *   user name), then INNER_INIT with the port of an FTP server on this machine (RALDEZO_FILE_PORT,
 *   21 when unset); UninitRemoteFileManager reports STREAM_DISCONNECT.
 * It captures no screen, relays no bytes and runs no server. The data a report points to lives
 * until its callback returns; the app reads it there. Uninit stops the reports and waits for the
 * threads still running, so that the library can be freed after it.
 *
 * Linux: gcc -shared -fPIC -pthread -o libRaldeZo.so raldezo.c (the test build does this).
 * Windows: cl /LD raldezo.c /Fe:RaldeZo.dll, or gcc -shared -o RaldeZo.dll raldezo.c.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#ifdef _WIN32
#include <windows.h>
#define API __declspec(dllexport)
#else
#include <pthread.h>
#include <unistd.h>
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
/* XTService: EVENT_XTV_*, XTVState, eStreamProxyEvent and RemoteFileResponse */
enum { EVENT_XTV_STATE_CHANGED = 0, EVENT_XTV_FRAME_INIT = 5, EVENT_XTV_PEER_ACCEPT = 7 };
enum { XTV_CONNECTING = 3, XTV_ESTABISH = 6, XTV_DISCONNECT = 7 };
enum { TASK_AUTHORIZED = 0, TASK_STREAM_DISCONNECT = 2, TASK_INNER_INIT = 100 }; /* INNER_SRV_INIT for the proxy */
enum { FRAME_WIDTH = 1024, FRAME_HEIGHT = 768, FRAME_RAW = 0 };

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
static volatile int closing; /* set by Uninit: nothing more is reported */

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

/* What a short-lived thread reports after the call that made it has returned. */
enum { JOB_VIEW, JOB_REQUEST, JOB_VIEW_END, JOB_PROXY, JOB_PROXY_END, JOB_FILES, JOB_FILES_END };

struct job
{
    int kind;
    unsigned id;
    int port;
    char jid[256];
};

static char token[] = "anonymous";

static void vnc_event(unsigned id, int event, int msg, intptr_t param0, intptr_t param1)
{
    if (on_vnc_event && !closing) on_vnc_event(id, event, msg, (void *)param0, (void *)param1);
}

static void task_event(task_cb callback, struct job *job, int event, void *data)
{
    if (callback && !closing) callback(job->jid, job->id, event, data);
}

/* report threads not yet ended */
#ifdef _WIN32
static void pause_ms(int ms) { Sleep(ms); }
static volatile LONG running;
static void count_running(LONG n) { InterlockedExchangeAdd(&running, n); }
#else
static void pause_ms(int ms) { usleep(ms * 1000); }
static volatile int running;
static void count_running(int n) { __sync_fetch_and_add(&running, n); }
#endif

/* Rows of 3-byte pixels without padding, as PaintPanel and RemoteControlCanvas read them. */
static void blank_frame(unsigned id)
{
    int size = FRAME_WIDTH * FRAME_HEIGHT * 3;
    unsigned char *frame = malloc(size);
    memset(frame, 0xFF, size);
    if (on_vnc_frame && !closing) on_vnc_frame(id, frame, size, 0, 0, FRAME_WIDTH, FRAME_HEIGHT, FRAME_RAW);
    free(frame);
}

static void run_job(struct job *job)
{
    int port = job->port;
    pause_ms(200);
    switch (job->kind)
    {
    case JOB_VIEW:
    case JOB_REQUEST:
        vnc_event(job->id, EVENT_XTV_STATE_CHANGED, XTV_CONNECTING, 1, 0);
        if (job->kind == JOB_REQUEST)
        {
            pause_ms(200);
            vnc_event(job->id, EVENT_XTV_PEER_ACCEPT, 0, 0, 0);
        }
        pause_ms(200);
        vnc_event(job->id, EVENT_XTV_FRAME_INIT, 0, FRAME_WIDTH, FRAME_HEIGHT);
        pause_ms(200);
        vnc_event(job->id, EVENT_XTV_STATE_CHANGED, XTV_ESTABISH, 0, 0);
        /* the app builds its canvas for the frame size on its UI thread meanwhile */
        pause_ms(200);
        blank_frame(job->id);
        break;
    case JOB_VIEW_END:
        vnc_event(job->id, EVENT_XTV_STATE_CHANGED, XTV_DISCONNECT, 0, 0);
        break;
    case JOB_PROXY:
        task_event(on_stream_proxy, job, TASK_INNER_INIT, &port);
        break;
    case JOB_PROXY_END:
        task_event(on_stream_proxy, job, TASK_STREAM_DISCONNECT, NULL);
        break;
    case JOB_FILES:
        task_event(on_remote_file, job, TASK_AUTHORIZED, token);
        pause_ms(200);
        task_event(on_remote_file, job, TASK_INNER_INIT, &port);
        break;
    case JOB_FILES_END:
        task_event(on_remote_file, job, TASK_STREAM_DISCONNECT, NULL);
        break;
    }
    free(job);
    count_running(-1);
}

#ifdef _WIN32
static DWORD WINAPI job_thread(LPVOID job) { run_job(job); return 0; }
#else
static void *job_thread(void *job) { run_job(job); return NULL; }
#endif

static unsigned report_later(int kind, unsigned id, const char *jid, int port)
{
    struct job *job = malloc(sizeof *job);
    job->kind = kind;
    job->id = id;
    job->port = port;
    snprintf(job->jid, sizeof job->jid, "%s", jid);
    count_running(1);
#ifdef _WIN32
    CloseHandle(CreateThread(NULL, 0, job_thread, job, 0, NULL));
#else
    pthread_t thread;
    pthread_create(&thread, NULL, job_thread, job);
    pthread_detach(thread);
#endif
    return id;
}

/* The "port" of the JSON that XTService.InitStreamProxyClient builds. */
static int json_port(const char *json)
{
    const char *port = strstr(json, "\"port\":");
    return port ? atoi(port + 7) : 0;
}

static int file_port(void)
{
    const char *port = getenv("RALDEZO_FILE_PORT");
    return port ? atoi(port) : 21;
}

API void SetCallback(log_cb log, state_cb state, msg_cb msg, request_cb request)
{
    on_log = log; on_state = state; on_msg = msg; on_request = request;
}
API void SetVNCCallback(vnc_event_cb event, vnc_frame_cb frame) { on_vnc_event = event; on_vnc_frame = frame; }
API void SetFileCallback(file_cb state, file_progress_cb progress) { on_file = state; on_file_progress = progress; }
API void SetRemoteFileCallback(task_cb remote_file, task_cb stream_proxy) { on_remote_file = remote_file; on_stream_proxy = stream_proxy; }

API int Init(int log_level) { return 0; }
API void Uninit(void)
{
    /* A thread held in a callback that waits for the app's UI thread (busy here) is not waited for long. */
    int waited;
    closing = 1;
    for (waited = 0; running > 0 && waited < 2000; waited += 10) pause_ms(10);
    pause_ms(10); /* the last thread leaves job_thread */
}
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

API unsigned InitRemoteFileManager(const char *fulljid, const char *password) { return report_later(JOB_FILES, next_id(), fulljid, file_port()); }
API int QueryRemoteFile(const char *fulljid, const char *password, const char *command, const char *param, const char *path) { return 0; }
API int UninitRemoteFileManager(unsigned taskid) { report_later(JOB_FILES_END, taskid, "", 0); return 0; }
API unsigned InitStreamProxyClient(const char *fulljid, const char *password, const char *json) { return report_later(JOB_PROXY, next_id(), fulljid, json_port(json)); }
API int UninitStreamProxyClient(unsigned taskid) { report_later(JOB_PROXY_END, taskid, "", 0); return 0; }
API int SessionPipeOperate(unsigned sid, const char *op, const char *arg0, const char *arg1) { return 0; }

API unsigned QueryRemoteControl(const char *fulljid, const char *password, int view_only, int encoding, int quality, int non_tcp) { return report_later(JOB_VIEW, next_id(), "", 0); }
API unsigned RequestRemoteControl(const char *fulljid, int view_only, int encoding, int quality, int non_tcp) { return report_later(JOB_REQUEST, next_id(), "", 0); }
API void SetSessionExtendConfig(unsigned sid, int key, int value) { }
API int TerminateRemoteControl(unsigned clientid, int type) { report_later(JOB_VIEW_END, clientid, "", 0); return 0; }
API int AcceptRemoteControl(unsigned clientid) { report_later(JOB_VIEW, clientid, "", 0); return 0; }
API int RemoteControlOpt(unsigned clientid, int opt, void *param0, void *param1) { return 0; }

API int XTVConnect(const char *address, const char *password, int encoding, int quality) { return (int)report_later(JOB_VIEW, next_id(), "", 0); }
API int XTVDisconnect(unsigned clientid) { report_later(JOB_VIEW_END, clientid, "", 0); return 0; }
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
