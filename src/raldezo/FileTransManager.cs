/*
 * Declares types passed between managed and native file transfer and remote control code: a
 * listener for transfer state and progress callbacks, request type codes, a proxy configuration
 * struct laid out for marshaling, and enums for transfer state, request answers and zoom mode.
 * These types only describe data and callbacks and run no logic themselves.
 */
using System;
using System.Net.Sockets;
using IXSALIA.linux;
using System.Runtime.InteropServices;


namespace IXSALIA.raldezo
{
    public interface FileTransEventListener
    {

        /// <summary>
        /// The event code arrives as a raw int and both parameters as untyped pointers; the
        /// interface itself does no conversion.
        /// </summary>
        void onFileTransStateEvent(uint transid, int transEvent, IntPtr param0, IntPtr param1);

        /// <summary>
        /// Speed, current and total are passed as 64-bit counts, so sizes above 2 GB fit.
        /// </summary>
        void onFileTransProgressEvent(uint transid, long speed, long current, long total);
    }
}
namespace IXSALIA.raldezo
{
    /// <summary>
    /// The values are set explicitly and are not sequential (0, 0x0A, 0x01), so a cast from a
    /// received number depends on these exact values.
    /// </summary>
    public enum eRequestType
    {
        REQUEST_REMOTE_CONTROL_FROM_SERVER = 0,
        REQEUST_REMOTE_CONTROL_FROM_VIEWER = 0x0A,
        REQUEST_FILE_TRANSFER = 0x01,
    }
}
namespace IXSALIA.raldezo
{
    using System;
    using System.Runtime.InteropServices;

    public struct TProxyConfig
    {
        public int nType;
        /// <summary>
        /// ByValTStr with SizeConst 256 marshals the string as an inline 256-character buffer, so
        /// longer values are cut to 255 characters plus the terminator; the same applies to the
        /// three proxy strings below.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string ip;
        public int port;
        public TProxy proxy;

        public struct TProxy
        {
            /// <summary>
            /// Numbered from 0 in declaration order, so the proxy kind travels as that number,
            /// which depends on the order here.
            /// </summary>
            public enum ProxyType
            {
                _PROXY_NONE_,
                _PROXY_HTTPS_,
                _PROXY_SOCKS5_,
                _PROXY_UNKNOWN_,
                _PROXY_IEXPLORER_
            } ;
            
            public ProxyType proxy_;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]							
            public string proxy_host_;

            public int proxy_port_;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]								
            public string proxy_user_;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]	
            public string proxy_pwd_;
        }
    }
}
namespace IXSALIA.raldezo
{
    public enum FileTransState
    {
        NONE,
        PROBE,
        PROBE_EXECPTION,//对端无法检测
        UNAVAILABLE,//对端无法访问文本传输功能
        UNAUTHORIZE,//对端未授权
        REQUEST,
        ACCEPT,
        REFUSE,//对端拒绝
        REQUEST_EXECPTION,
        UNKNOW_RESPONSE,
        TRANS_INIT,
        CONNECTING,
        ESTABISHED,
        SEND_COMPLETE,
        COMPLETE,
        CANCEL,
        TERMINATE,//传输出现异常
        DISCONNECT,//连接断开
        FILEERROR,//文件处理错误
    }

    public enum FileRequestResponse
    {
        ACCEPT,
        REFULSE,
        NOANSWER
    }
    public enum ZoomMode
    {
        ZOOM_MODE_AUTOSIZE,
        ZOOM_MODE_ORIGINAL,
        FIXED,
        NONE
    }
}
