/*
 * Wraps a native remote-access library. The constants and enums mirror the integer codes it uses
 * for login states, errors, events, encodings and quality, and most public methods pass their
 * arguments straight to inherited native entry points after turning booleans into 0/1, nulls into
 * empty strings, or options into JSON text. InitCallback registers this object's virtual On*
 * handlers with the library. Those handlers turn incoming native events into log lines, sent
 * through the delegate set by SetLogOutputDelegate, and into calls on the VNC, file transfer,
 * remote file and stream proxy dispatchers. Clipboard text moves in both directions, and
 * myClipboardText and clipboardChangedByMyself are shared by xtvSendClipboardText, the clipboard
 * branch of OnVNCEvent and IsClipboardChangedByMyself.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using IXSALIA.util;
using System.Windows.Forms;
using System.Windows.Input;

namespace IXSALIA.raldezo
{
    /// <summary>
    /// Subclasses can override any of the virtual On* handlers. InitCallback builds its delegates
    /// from these virtual methods on this instance, so the library reaches the most derived
    /// override.
    /// </summary>
    public class XTService : XTServiceCore
    {
        public XTService() 
        {
        }
        // xmpp error define
        public static int ERROR_NONE                = 0;  
        /// <summary>
        /// XMPP error codes run consecutively from 0, meaning no error, to 12.
        /// </summary>
        public static int ERROR_XML                 = 1;  
        public static int ERROR_STREAM              = 2;  
        public static int ERROR_VERSION             = 3;  
        public static int ERROR_UNAUTHORIZED        = 4;
        public static int ERROR_TLS                 = 5;  
        public static int ERROR_AUTH                = 6;  
        public static int ERROR_BIND                = 7;  
        public static int ERROR_CONNECTION_CLOSED   = 8;  
        public static int ERROR_DOCUMENT_CLOSED     = 9;  
        public static int ERROR_SOCKET              = 10; 
        public static int ERROR_NETWORK_TIMEOUT     = 11; 
        public static int ERROR_MISSING_USERNAME    = 12;

        // public utils
        public static int XMPP_STATE_NONE           = 0;  
        /// <summary>
        /// Connection states run 0 to 4 in order, and the socket-closed state stands apart at 100.
        /// </summary>
        public static int XMPP_STATE_START          = 1;  
        public static int XMPP_STATE_OPENING        = 2;  
        public static int XMPP_STATE_OPEN           = 3;  
        public static int XMPP_STATE_CLOSED         = 4;
        public static int XMPP_STATE_SOCKET_CLOSED  = 100;

        // xmpp login state
        public static int E_XMPP_LOGIN_NONE         = 0;
        /// <summary>
        /// Login progress moves from none (0) through logging in, fetching base info and logged in,
        /// to logging out (4) and logged out (5).
        /// </summary>
        public static int E_XMPP_LOGINING           = 1;    
        public static int E_XMPP_GETING_BASE_INFO   = 2;    
        public static int E_XMPP_LOGINED            = 3;        
        public static int E_XMPP_LOGING_OUT         = 4;
        public static int E_XMPP_LOGOUT             = 5;

        // log level
        public static int XMPP_LOG_NONE             = 0;  
        /// <summary>
        /// Log levels rise in severity from verbose (1) to error (4).
        /// </summary>
        public static int XMPP_LOG_VERBOSE          = 1;  
        public static int XMPP_LOG_INFO             = 2;  
        public static int XMPP_LOG_WARNING          = 3;  
        public static int XMPP_LOG_ERROR            = 4;  

        // encoding
        public static int E_ENC_TIGHT       = 0;
        /// <summary>
        /// The encoding and quality parameters of QueryRemoteControl, RequestRemoteControl and
        /// xtvConnect are plain ints, so nothing on this side checks that a value lies in 0..5 or
        /// 0..3.
        /// </summary>
        public static int E_ENC_HEXTILE     = 1;
        public static int E_ENC_ZRLE        = 2;
        public static int E_ENC_ZLIB        = 3;
        public static int E_ENC_RAW         = 4;
        public static int E_ENC_XT_TIGHT    = 5;

        // quality
        public static int E_QUALITY_ULTRA   = 0;
        /// <summary>
        /// A lower number means higher quality: ultra is 0 and low is 3.
        /// </summary>
        public static int E_QUALITY_HIGH    = 1;
        public static int E_QUALITY_MIDDLE  = 2;
        public static int E_QUALITY_LOW     = 3;

        // local 
        public static string LOCAL_KEY = "YOUR_LOCAL_KEY";

        // client
        public static int E_XTV_ERROR_NONE                  =  0;
        /// <summary>
        /// Remote-view error codes are zero or negative: 0 is success and failures count down from
        /// -1.
        /// </summary>
        public static int E_XTV_ERROR_CONNECT               = -1;

        /// <summary>
        /// Event kinds that arrive as vncEvent in OnVNCEvent, which branches on each of them.
        /// </summary>
        public static int EVENT_XTV_STATE_CHANGED           = 0;
        public static int EVENT_XTV_FRAME_UPATE             = 1;
        public static int EVENT_XTV_LOG_UPDATE              = 2;
        public static int EVENT_XTV_ERROR_UPDATE            = 3;
        public static int EVENT_XTV_CLIPBOARD_UPDATE        = 4;
        public static int EVENT_XTV_FRAME_INIT              = 5;
        public static int EVENT_XTV_RECORD_STATE            = 6;
        public static int EVENT_XTV_PEER_ACCEPT             = 7;
        public static int EVENT_XTV_STATIC_INFO             = 8;

        /// <summary>
        /// The codes are not declared in numeric order (-2 sits here, -3 and -4 further down), so
        /// look a code up by its value rather than its position.
        /// </summary>
        public static int E_XTV_ERROR_UNAUTHORIZE           = -2;

        public static int E_XTV_ERROR_UNSPECIFYUSER         = -10;     //  未指定连接用户
        public static int E_XTV_ERROR_FORBID_VISIT          = -11;     //  禁止访问
        public static int E_XTV_ERROR_SERVERLOCKED          = -12;     //  受控端锁定
        public static int E_XTV_ERROR_VIEWERLOCKED          = -13;     //  操作端锁定
        public static int E_XTV_ERROR_VIEWERREFUSED         = -14;     //  拒绝访问
        public static int E_XTV_ERROR_REFUSE                = -15;     //  拒绝访问
        public static int E_XTV_ERROR_MAXCONNECT_REFUSE     = -16;     //  最大连接类型拒绝
        public static int E_XTV_ERROR_MAXCONNECT            = -17;     //  最大连接数
        public static int E_XTV_ERROR_NO_ANWSER             = -19;
        public static int E_XTV_ERROR_SRV_RDP_EXSISTS       = -21;
        public static int E_XTV_ERROR_SRV_NO_CONSOLE        = -22;

        public static int E_XTV_ERROR_UNAVAILABLE           = -3;      // 代理登录态失效
        public static int E_XTV_ERROR_PROBE_TIMEOUT         = -4;      // proxy获取受控端探测超时
        public static int E_XTV_ERROR_SERVER_TIMEOUT        = -18;     // 受控端连接超时
        public static int E_XTV_ERROR_SRV_SELF_DISCONNECT   = -20;
        public static int E_XTV_ERROR_SESSION_ZERO_DISCONNECT   = -23;
        public static int E_XTV_ERROR_SESSION_END           = -24;
        public static int E_XTV_ERROR_SESSION_ERROR         = -25;
        public static int E_XTV_ERROR_SESSION_TIMEOUT       = -26;
        public static int E_XTV_ERROR_WINDOWS_LOCKED        = -27;

        public static int E_XTV_ERROR_UNKNOW                = -100;     // 未知
        public static int E_XTV_ERROR_CLIENT_NOT_READY      = -101;     // 对端客户端未知
        public static int E_XTV_ERROR_CLIENT_NOT_SUPPORT    = -102;     // 不支持

        /// <summary>
        /// Each button owns one bit, so pressed buttons combine with OR: button 1 and button 3 held
        /// together give 1 | 4 = 5. The wheel masks reuse the bits of buttons 4 and 5.
        /// </summary>
        public static int rfbButton1Mask = 1;
        public static int rfbButton2Mask = 2;
        public static int rfbButton3Mask = 4;
        public static int rfbButton4Mask = 8;
        public static int rfbButton5Mask = 16;
        public static int rfbWheelUpMask = rfbButton4Mask;
        public static int rfbWheelDownMask = rfbButton5Mask;

        /// <summary>
        /// Only NONE and INCOMMING have explicit values, so the others count up from 0: TERMINATE
        /// is 9, STREAM_UNVAILABLE is 10, and INCOMMING jumps to 50. Inserting a member shifts
        /// every later value and breaks the match with the integers the library sends.
        /// </summary>
        public enum XTVState
        {
            NONE = 0,
            INNER_INIT,
            INIT,
            CONNECTING,
            AUTHORIZE,
            STREAM_ESTABISH,
            ESTABISH,
            DISCONNECT,
            REJECT,
            TERMINATE,
            STREAM_UNVAILABLE,
            INCOMMING = 50,
        };

        /// <summary>
        /// Holds the last text sent by xtvSendClipboardText, or the local clipboard text captured
        /// just before a remote update replaced it. It is null until one of these happens.
        /// </summary>
        private string myClipboardText = null;
        /// <summary>
        /// Set when OnVNCEvent writes remote text into the local clipboard, and cleared by the next
        /// IsClipboardChangedByMyself call.
        /// </summary>
        private bool clipboardChangedByMyself = false;
        /// <summary>
        /// Receives the formatted log lines built by the handlers; while it is null those lines are
        /// dropped.
        /// </summary>
        private XTServiceLogoutputDelegate delegateLogOutput;

        /// <summary>
        /// Reads and clears the flag in one step, so after a remote clipboard write only the first
        /// call returns true and every later call returns false until the next write.
        /// </summary>
        public bool IsClipboardChangedByMyself()
        {
            bool value = clipboardChangedByMyself;
            clipboardChangedByMyself = false;
            return value;
        }

        #region callback functions

        /// <summary>
        /// Call this to connect the handlers. Each delegate is stored in a member before it is
        /// handed over, which keeps the delegate object reachable for as long as this instance is;
        /// a delegate collected while native code still holds its function pointer would crash the
        /// callback.
        /// </summary>
        public void InitCallback()
        {
            logCallbackFunc = OnLogCallback;
            xmppStateCallbackFunc = OnXmppStateChange;
            xmppMsgRecvCallbackFunc = OnXmppMessageReceived;
            vncEventCallbackFunc = OnVNCEvent;
            vncFrameUpdateCallbackFunc = OnVNCFrameUpdate;
            requestCallbackFunc = OnRequest;
            fileTransCallbackFunc = OnFileTransferState;
            fileTransProgressCallbackFunc = OnFileTransferProgress;
            remoteFileResponseCallbackFunc = OnRemoteFileResponse;
            streamProxyEventCallbackFunc = OnStreamProxyClientEvent;
            // Each registration call takes a fixed group of handlers, so all four calls must run
            // before every handler is connected.
            funcSetCallback(logCallbackFunc, xmppStateCallbackFunc, xmppMsgRecvCallbackFunc, requestCallbackFunc);
            funcSetVNCCallback(vncEventCallbackFunc, vncFrameUpdateCallbackFunc);
            funcSetFileCallback(fileTransCallbackFunc, fileTransProgressCallbackFunc);
            funcSetRemoteFileCallback(remoteFileResponseCallbackFunc, streamProxyEventCallbackFunc);
        }

        public int Init(int logLevel)
        {
            return funcInit(logLevel);
        }

        public void Uninit()
        {
            funcUninit();
        }

        /// <summary>
        /// Nulls for host, user and password become empty strings, and useProxy becomes 1 or 0 in
        /// nType. The struct is passed by reference, so the library reads the caller's copy during
        /// the call.
        /// </summary>
        public void SetProxyConfig(bool useProxy, TProxyConfig.TProxy.ProxyType type, string proxy_host, int proxy_port, string proxy_user, string proxy_pwd)
        {
            TProxyConfig proxyInfo = new TProxyConfig();
            proxyInfo.nType = useProxy ? 1 : 0;
            proxyInfo.proxy.proxy_ = type;
            proxyInfo.proxy.proxy_host_ = (proxy_host == null) ? "" : proxy_host;
            proxyInfo.proxy.proxy_port_ = proxy_port;
            proxyInfo.proxy.proxy_user_ = (proxy_user == null) ? "" : proxy_user;
            proxyInfo.proxy.proxy_pwd_ = (proxy_pwd == null) ? "" : proxy_pwd;
            funcSetProxyConfig(ref proxyInfo);
        }

        public void SetPortInfo(string info)
        {
            funcSetPortInfo(info);
        }

        public void SetVIP(bool vip)
        {
            funcSetVIP(vip ? 1 : 0);
        }

        public int Login(string uid,  string domain,  string res,  string pwd,  string serverIP,  int serverPort)
        {
            return funcLogin(uid, domain, res, pwd, serverIP, serverPort);
        }

        public int Logout() 
        {
            return funcLogout();
        }

        /// <summary>
        /// Same native query as GetLastLoginState, with selector 0 for the current state;
        /// GetLastLoginState passes 1.
        /// </summary>
        public int GetLoginState()
        {
            return funcGetLoginState(0);
        }

        public int GetLastLoginState()
        {
            return funcGetLoginState(1);
        }

        public int SendXmppMessage(string msg)
        {
            return funcSendXmppMessage(msg);
        }

        public uint InitRemoteFileManager(string fulljid, string password)
        {
            return funcInitRemoteFileManager(fulljid, password);
        }

        /// <summary>
        /// The empty remotePath passed last is not read after the call; only the native result code
        /// is returned.
        /// </summary>
        public int QueryRemoteFile(string fulljid, string password, string command, string param)
        {
            string remotePath = "";
            int result = funcQueryRemoteFile(fulljid, password, command, param, remotePath);
            return result;
        }

        public int UninitRemoteFileManager(uint taskid)
        {
            return funcUninitRemoteFileManager(taskid);
        }

        /// <summary>
        /// Builds the JSON by plain concatenation without escaping. For ip "host", port 8080 and
        /// passiveMode true the text is {"ip":"host","port":8080,"passive":true}.
        /// </summary>
        public uint InitStreamProxyClient(string fulljid, string password, string ip, int port, bool passiveMode)
        {
            string param = "{\"ip\":\"";
            param += ip;
            param += "\",\"port\":";
            param += port.ToString();
            param += ",\"passive\":";
            param += passiveMode ? "true" : "false";
            param += "}";

            return funcInitStreamProxyClient(fulljid, password, param);
        }

        /// <summary>
        /// Same JSON as InitStreamProxyClient plus a localport field. For ip "host", port 80,
        /// listenPort 9000 and passiveMode false it gives
        /// {"ip":"host","port":80,"localport":9000,"passive":false}.
        /// </summary>
        public uint InitStreamProxyClientWithListenPort(string fulljid, string password, string ip, int port, int listenPort, bool passiveMode)
        {
            string param = "{\"ip\":\"";
            param += ip;
            param += "\",\"port\":";
            param += port.ToString();
            param += ",\"localport\":";
            param += listenPort.ToString();
            param += ",\"passive\":";
            param += passiveMode ? "true" : "false";
            param += "}";

            return funcInitStreamProxyClient(fulljid, password, param);
        }

        public int UninitStreamProxyClient(uint taskid)
        {
            return funcUninitStreamProxyClient(taskid);
        }

        /// <summary>
        /// Sends the "terminate" command through the generic session pipe operation; the two "0"
        /// arguments are passed as given.
        /// </summary>
        public int TerminateSessionPipeCurrentTransfer(uint sid)
        {
            return funcSessionPipeOperate(sid, "terminate", "0", "0");
        }

        /// <summary>
        /// Returns the session id from the library, and a pwd of null throws at the Length check.
        /// </summary>
        public uint QueryRemoteControl(string fulljid, string pwd, int viewOnly, int encoding, int quality)
        {
            string password = pwd;
            // A password of exactly 32 characters is wrapped as "!" + pwd + "!", giving 34
            // characters; any other length passes unchanged.
            if (pwd.Length == 32)
            {
                password = "!" + pwd + "!";
            }
            uint result = 0;
            // The last native argument is 0 when SettingUtils.ForceTcp is set and 1 otherwise.
            if (SettingUtils.ForceTcp)
            {
                result = funcQueryRemoteControl(fulljid, password, viewOnly, encoding, quality, 0);
            }
            else
            {
                result = funcQueryRemoteControl(fulljid, password, viewOnly, encoding, quality, 1);
            }
            // Once the session id is known, a ForceTcp session is also marked TCP-prioritized
            // through the session extend config.
            if (SettingUtils.ForceTcp)
            {
                SetSessionTCPOnly(result, true);
            }
            return result;
        }

        /// <summary>
        /// Same ForceTcp handling as QueryRemoteControl, but with no password argument.
        /// </summary>
        public uint RequestRemoteControl(string fulljid, int viewOnly, int encoding, int quality)
        {
            uint result = 0;
            if (SettingUtils.ForceTcp)
            {
                result = funcRequestRemoteControl(fulljid, viewOnly, encoding, quality, 0);
            }
            else
            {
                result = funcRequestRemoteControl(fulljid, viewOnly, encoding, quality, 1);
            }
            if (SettingUtils.ForceTcp)
            {
                SetSessionTCPOnly(result, true);
            }
            return result;
        }

        /// <summary>
        /// Writes the E_SESSION_TCP_PRIORITIZED option as 1 or 0 and returns 0 without looking at
        /// the native result.
        /// </summary>
        public int SetSessionTCPOnly(uint sid, bool prioritized)
        {
            funcSetSessionExtendConfig(sid, (int)eSessionExtendConfig.E_SESSION_TCP_PRIORITIZED, prioritized ? 1 : 0);
            return 0;
        }

        public int TerminateRemoteControl(uint clientid, TerminateType type)
        {
            return funcTerminateRemoteControl(clientid, (int)type);
        }

        /// <summary>
        /// The values 0, 1 and 2 are cast to int and passed as the termination kind to
        /// TerminateRemoteControl.
        /// </summary>
        public enum TerminateType
        {
            Normal = 0,
            Refused,
            Noanswer
        };

        public int AcceptRemoteControl(uint clientid)
        {
            return funcAcceptRemoteControl(clientid);
        }

        /// <summary>
        /// Copies the path into unmanaged ANSI memory and frees it right after the call, so the
        /// library may use that pointer only while the call lasts.
        /// </summary>
        public int RemoteControlStartRecord(uint clientid, String saveToFile)
        {
            IntPtr path = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(saveToFile);
            int result = funcRemoteControlOpt(clientid, (int)eRemoteControlOpt.E_OPT_START_RECORD, path, IntPtr.Zero);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(path);
            return result;
        }

        public void RemoteControlStopRecord(uint clientid)
        {
            funcRemoteControlOpt(clientid, (int)eRemoteControlOpt.E_OPT_STOP_RECORD, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// The flag travels as the pointer value itself (1 or 0), not as a pointer to memory.
        /// </summary>
        public void RemoteControlCaptureAlpha(uint clientid, bool capture)
        {
            IntPtr value = new IntPtr(capture ? 1 : 0);
            funcRemoteControlOpt(clientid, (int)eRemoteControlOpt.E_OPT_CAPTURE_ALPHA, value, IntPtr.Zero);
        }

        public int xtvConnect (string address, string password, int encoding, int quality)
        {
            return funcXTVConnect(address, password, encoding, quality);
        }

        public int xtvDisconnect (uint clientid)
        {
            return funcXTVDisconnect(clientid);
        }

        /// <summary>
        /// The frame and screen size getters share two native functions: selector 0 asks for the
        /// frame size and 1 for the screen size.
        /// </summary>
        public int xtvGetFrameWidth(uint clientid)
        {
            return funcXTVGetFrameWidth(clientid, 0);
        }

        public int xtvGetFrameHeight(uint clientid)
        {
            return funcXTVGetFrameHeight(clientid, 0);
        }

        public int xtvGetScreenWidth (uint clientid)
        {
            return funcXTVGetFrameWidth(clientid, 1);
        }

        public int xtvGetScreenHeight (uint clientid)
        {
            return funcXTVGetFrameHeight(clientid, 1);
        }

        public int xtvSetQuality(uint clientid, int quality)
        {
            return funcXTVSetQuality(clientid, quality);
        }

        /// <summary>
        /// buttonMask is the OR of the rfb*Mask bits for the buttons held at that moment.
        /// </summary>
        public int xtvSendPointerEvent(uint clientid, int x, int y, int buttonMask)
        {
            return funcXTVSendPointerEvent(clientid, x, y, buttonMask);
        }

        /// <summary>
        /// The results of the six key sends are not checked, and the method returns 0 every time.
        /// </summary>
        public int xtvSendCAD(uint clientid)
        {
            // The right-hand Ctrl and Alt keys are sent. Keys are released in the reverse of the
            // order they were pressed.
            uint rctrl = KeyMap.FindXKey(Key.RightCtrl, false);
            uint ralt = KeyMap.FindXKey(Key.RightAlt, false);
            uint del = KeyMap.FindXKey(Key.Delete, false);

            xtvSendKeyEvent(clientid, (int)rctrl, 1);
            xtvSendKeyEvent(clientid, (int)ralt, 1);
            xtvSendKeyEvent(clientid, (int)del, 1);
            xtvSendKeyEvent(clientid, (int)del, 0);
            xtvSendKeyEvent(clientid, (int)ralt, 0);
            xtvSendKeyEvent(clientid, (int)rctrl, 0);

            return 0;
        }

        public int xtvSendKeyEvent(uint clientid, int key, int down)
        {
            return funcXTVSendKeyEvent(clientid, key, down);
        }

        /// <summary>
        /// Text equal to the last text sent or captured is skipped and 0 is returned. The length
        /// passed is the UTF-16 char count, and a null text throws when it differs from the stored
        /// value.
        /// </summary>
        public int xtvSendClipboardText(uint clientid, string text)
        {
            if (myClipboardText != text)
            {
                myClipboardText = text;
                return funcXTVSendClipboardText(clientid, text, text.Length);
            }
            return 0;
        }

        /// <summary>
        /// Encodes the string as UTF-8, then widens each UTF-8 byte into one char whose code equals
        /// that byte. The result therefore holds one char per UTF-8 byte, not readable text.
        /// </summary>
        public static string Utf16ToUtf8(string utf16String)
        {
            /**************************************************************
             * 说明：
             * .net中，char占2个字节，当使用StringBuilder、String时，均以char为
             * 单位，每个char等于一个字符
             * 因此，如果str含有中文，那么就无法通过直接获取str[i]正确获取每
             * 个字节的内容
             * .net中，内码采用utf-16，但是C语言中使用的是utf-8，因此需要进行
             ***************************************************************/
            // 存储最终的结果
            string resultString = string.Empty;
            // 存储utf-16编码的字符串
            byte[] unicodeBytes = Encoding.Unicode.GetBytes(utf16String);
            // 存储utf-8编码的字符串
            byte[] utf8Bytes = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, unicodeBytes);
            // 按字节进行转换
            for (int i = 0; i < utf8Bytes.Length; i++)
            {
                // 数组转换成string类型
                byte[] stringBytes = new byte[] { utf8Bytes[i], 0 };
                // The pair {byte, 0} is read as a char by BitConverter in machine byte order; on
                // little-endian machines "é" (UTF-8 C3 A9) becomes the two chars U+00C3 and
                // U+00A9.
                resultString += BitConverter.ToChar(stringBytes, 0).ToString();
            }
            return resultString;
        }

        /// <summary>
        /// The length is counted in UTF-16 code units, so a character outside the Basic
        /// Multilingual Plane counts as 2.
        /// </summary>
        public int xtvSendInputText(uint clientid, string text)
        {
            return funcXTVSendInputText(clientid, text, text.Length);
        }

        public int xtvShowRemoteCursor(uint clientid, bool show)
        {
            return funcXTVShowRemoteCursor(clientid, show ? 1 : 0);
        }

        public int xtvSetScale(uint clientid, int scale)
        {
            return funcXTVSetScale (clientid, scale);
        }

        public int xtvSwitchDesktop(uint clientid)
        {
            return funcXTVSwitchDesktop(clientid);
        }

        public int xtvDisableRemoteInput(uint clientid, bool disable)
        {
            return funcXTVDisableRemoteInput(clientid, disable ? 1 : 0);
        }

        /// <summary>
        /// An empty key selects the plain encode routine and any other key selects encryption with
        /// that key. The native call fills a builder with an initial capacity of 4096, and a null
        /// key throws.
        /// </summary>
        public string xtEncode (string src, string key)
        {
            StringBuilder result = new StringBuilder(4096);

            if (key.Length == 0)
            {
                funcXTEncode (src, result);
            }
            else
            {
                funcXTEncrypt (src, key, result);
            }
            return result.ToString();
        }

        /// <summary>
        /// The mirror of xtEncode: an empty key selects the plain decode routine and any other key
        /// selects decryption with that key.
        /// </summary>
        public string xtDecode (string src, string key) 
        {
            StringBuilder result = new StringBuilder(4096);

            if (key.Length == 0)
            {
                funcXTDecode (src, result);
            }
            else
            {
                funcXTDecrypt (src, key, result);
            }
            return result.ToString();
        }

        #endregion

        #region dll callback impliments

        /// <summary>
        /// Prefixes the library's log text and forwards it only when a log delegate is set.
        /// </summary>
        public virtual void OnLogCallback (string log)
        {
            string logContents = "OnStaticLogCallback:" + log;
            if (delegateLogOutput != null)
            {
                delegateLogOutput(logContents);
            }
        }

        public virtual void OnXmppStateChange(int state, int code, int param1)
        {
            // For state 3, code 0 and param1 0 the line is "OnStaticXmppStateChange:3,0,0".
            string info = "OnStaticXmppStateChange:" + state.ToString() + "," + code.ToString() + "," + param1.ToString();
            if (delegateLogOutput != null)
            {
                delegateLogOutput(info);
            }
        }

        /// <summary>
        /// Incoming XMPP messages are ignored here unless a subclass overrides this method.
        /// </summary>
        public virtual void OnXmppMessageReceived(string msg)
        {
        }

        private enum eRecordState
        {
            E_RECORD_START = 0,
            E_RECORD_EXCEPTION,
            E_RECORD_STOP
        };

        /// <summary>
        /// Values 0 to 2 are cast to int and passed as the operation selector to
        /// funcRemoteControlOpt.
        /// </summary>
        public enum eRemoteControlOpt
        {
            E_OPT_START_RECORD = 0,
            E_OPT_STOP_RECORD,
            E_OPT_CAPTURE_ALPHA,
        };

        private enum eSessionExtendConfig
        {
            E_SESSION_TCP_PRIORITIZED = 0,
        };

        /// <summary>
        /// Logs the event with readable names and then dispatches it. The clipboard and static-info
        /// events take their own paths and return early, so neither reaches the log line at the
        /// end.
        /// </summary>
        public virtual void OnVNCEvent(uint clientid, int vncEvent, int msg, IntPtr param0, IntPtr param1)
        {
            string csEvent = "";
            string descript = msg + "";
            if (vncEvent == EVENT_XTV_STATE_CHANGED)
            {
                csEvent = "EVENT_XTV_STATE_CHANGED";
                // States with no case here (STREAM_UNVAILABLE, INCOMMING or an unknown number)
                // keep the numeric text of msg, for example "50".
                switch ((XTVState)msg)
                {
                    case XTVState.NONE: descript = "XTService.XTVState.NONE"; break;
                    case XTVState.INNER_INIT: descript = "XTService.XTVState.INNER_INIT"; break;
                    case XTVState.INIT: descript = "XTService.XTVState.INIT"; break;
                    case XTVState.CONNECTING: descript = "XTService.XTVState.CONNECTING"; break;
                    case XTVState.STREAM_ESTABISH: descript = "XTService.XTVState.STREAM_ESTABISH"; break;
                    case XTVState.AUTHORIZE: descript = "XTService.XTVState.AUTHORIZE"; break;
                    case XTVState.ESTABISH: descript = "XTService.XTVState.ESTABISH"; break;
                    case XTVState.DISCONNECT: descript = "XTService.XTVState.DISCONNECT"; break;
                    case XTVState.REJECT: descript = "XTService.XTVState.REJECT"; break;
                    case XTVState.TERMINATE: descript = "XTService.XTVState.TERMINATE"; break;
                }
            }
            else if (vncEvent == EVENT_XTV_FRAME_UPATE)
            {
                csEvent = "EVENT_XTV_FRAME_UPATE";
            }
            else if (vncEvent == EVENT_XTV_LOG_UPDATE)
            {
                csEvent = "EVENT_XTV_LOG_UPDATE";
            }
            else if (vncEvent == EVENT_XTV_ERROR_UPDATE)
            {
                csEvent = "EVENT_XTV_ERROR_UPDATE";
            }
            else if (vncEvent == EVENT_XTV_CLIPBOARD_UPDATE)
            {
                csEvent = "EVENT_XTV_CLIPBOARD_UPDATE";
                // param1 points to a 32-bit length, and param0 points to ANSI text of that many
                // bytes.
                int size = Marshal.ReadInt32(param1);
                if (size > 0 && param0 != IntPtr.Zero)
                {
                    string str = Marshal.PtrToStringAnsi(param0, size);
                    // The Windows Forms clipboard calls need the calling thread to be in
                    // single-threaded apartment mode.
                    string clipboard = Clipboard.GetText();
                    if (clipboard != str)
                    {
                        // The local text is remembered and the flag is raised before SetText, so a
                        // watcher that checks IsClipboardChangedByMyself can tell that this change
                        // came from the remote side.
                        myClipboardText = clipboard;
                        clipboardChangedByMyself = true;
                        Clipboard.SetText(str);
                    }
                }
                // Clipboard events are handled entirely here and are neither logged nor
                // dispatched.
                return;
            }
            else if (vncEvent == EVENT_XTV_FRAME_INIT)
            {
                csEvent = "EVENT_XTV_FRAME_INIT";
            }
            else if (vncEvent == EVENT_XTV_RECORD_STATE)
            {
                csEvent = "EVENT_XTV_RECORD_STATE";
            }
            else if (vncEvent == EVENT_XTV_STATIC_INFO)
            {
                // Static info is forwarded to the dispatcher without being logged.
                VNCEventDispatcher.dispatchEvent(clientid, vncEvent, msg, param0, param1);
                return;
            }
            else
            {
                csEvent = vncEvent + "";
            }
            // For client 7, a state change to 6 and null pointers the line reads
            // "OnVNCEvent:7,EVENT_XTV_STATE_CHANGED,XTService.XTVState.ESTABISH,0,0".
            string log = "OnVNCEvent:" + clientid + "," + csEvent + "," + descript + "," + param0 + "," + param1;
            if (delegateLogOutput != null)
            {
                delegateLogOutput(log);
            }
            VNCEventDispatcher.dispatchEvent(clientid, vncEvent, msg, param0, param1);
        }

        public virtual void OnVNCFrameUpdate(uint clientid, IntPtr buf, int size, int x, int y, int width, int height, int type)
        {
            VNCEventDispatcher.dispatchFrameUpdate(clientid, buf, size, x, y, width, height, type);
        }

        /// <summary>
        /// Remote-control requests from either side go to the VNC dispatcher and file-transfer
        /// requests go to the file dispatcher; any other request type is dropped.
        /// </summary>
        public virtual void OnRequest(uint sid, IntPtr uid, int type, IntPtr param0, IntPtr param1)
        {
            if (type == (int)eRequestType.REQUEST_REMOTE_CONTROL_FROM_SERVER || type == (int)eRequestType.REQEUST_REMOTE_CONTROL_FROM_VIEWER)
            {
                VNCEventDispatcher.dispatchRequest(sid, uid, type, param0, param1);
            }
            else if (type == (int)eRequestType.REQUEST_FILE_TRANSFER)
            {
                FileTransEventDispatcher.OnReceiveRequest(sid, uid, type, param0, param1);
            }
        }

        public virtual void OnRemoteFileResponse(string fulljid, uint taskID, int response, IntPtr data)
        {
            RemoteFileResponseDispatcher.dispatchResponse(fulljid, taskID, response, data);
        }

        public enum RemoteFileResponse
        {
            ERROR_TRADEID       = -4,
            ERROR_DATA          = -3,
            UNAUTHORIZE         = -2,
            UNAVAILABLE         = -1,
            AUTHORIZED          = 0,    // 授权成功
            DATA                = 1,
            STREAM_DISCONNECT   = 2,
            ESTABISHED          = 3,
            DATA_CHANNEL_ESTABISH = 4,
            SESSION_TERMINATE   = 5,
        
            DATA_PORT_READY     = 10,

            // local
            INNER_INIT          = 100,
            REQUEST_ACCEPT      = 101,
            REQUEST_TIMEOUT     = 102,
            REQUEST_REFUSED     = 103,
        };

        public enum eStreamProxyEvent
        {
            ERROR_TRADEID = -4,
            ERROR_DATA = -3,
            UNAUTHORIZE = -2,
            UNAVAILABLE = -1,
            AUTHORIZED = 0,                 // 授权成功
            STREAM_DISCONNECT = 2,
            STREAM_ESTABISHED = 3,
            SESSION_TERMINATE = 5,

            INNER_SRV_INIT = 100,
            REQUEST_ACCEPT = 101,
            REQUEST_TIMEOUT = 102,
            REQUEST_REFUSED = 103,
            INNER_SRV_ESTABISHED = 104,
            INNER_SRV_DISCONNECT = 105,
            INNER_PORT_INUSE = 106,
            REMOTE_SRV_CONNECTED = 107,
            REMOTE_SRV_DISCONNECTED = 108
        };

        /// <summary>
        /// The cast keeps numbers that are not declared in eStreamProxyEvent, so the dispatcher can
        /// receive values outside the named members.
        /// </summary>
        public virtual void OnStreamProxyClientEvent(string fulljid, uint taskID, int iEvent, IntPtr data)
        {
            eStreamProxyEvent csEvent = (eStreamProxyEvent)iEvent;
            StreamProxyEventDispatcher.dispatchEvent(fulljid, taskID, csEvent, data);
        }

        #endregion

        #region file transfer utils

        public uint InitFileTransfer()
        {
            return funcInitFileTransfer();
        }

        public uint SendLocalFile(uint transid, string fulljid, string localfile)
        {
            return funcSendLocalFile(transid, fulljid, localfile);
        }

        public uint DownloadFile(uint transid, string fulljid, string key, string localFile, string remoteFile)
        {
            return funcDownloadFile(transid, fulljid, key, localFile, remoteFile);
        }

        public uint UploadFile(uint transid, string fulljid, string key, string localFile, string remoteFile)
        {
            return funcUploadFile(transid, fulljid, key, localFile, remoteFile);
        }

        public int TerminateFileTransfer(uint transid, int reason)
        {
            return funcTerminateFileTransfer(transid, reason);
        }

        /// <summary>
        /// The enum action is cast to int before it is passed to the library.
        /// </summary>
        public int ResponseFileRequest (uint transid, FileRequestResponse action, string param)
        {
            return funcResponseFileReqeust (transid, (int)action, param);
        }

        /// <summary>
        /// State and progress callbacks for file transfers are forwarded unchanged to
        /// FileTransEventDispatcher.
        /// </summary>
        public virtual void OnFileTransferState(uint transid, int transEvent, IntPtr param0, IntPtr param1)
        {
            FileTransEventDispatcher.dispatchState(transid, transEvent, param0, param1);
        }

        public virtual void OnFileTransferProgress(uint transid, uint speed, uint current, uint total)
        {
            FileTransEventDispatcher.dispatchProgress(transid, speed, current, total);
        }

        /// <summary>
        /// Replaces any earlier delegate; passing null stops the log output from the handlers.
        /// </summary>
        public void SetLogOutputDelegate(XTServiceLogoutputDelegate d)
        {
            delegateLogOutput = d;
        }

        #endregion

    }
}
