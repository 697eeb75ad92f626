using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace IXSALIA.raldezo
{
    /// <summary>
    /// Binding of the native engine RaldeZo (RaldeZo.dll on Windows, libRaldeZo.so on Linux).
    /// Each funcX field is bound to the export named X when the library is loaded.
    /// </summary>
    public class XTServiceCore
    {
        #region callbacks
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogCallback(string log);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void XmppStateCallback(int state, int code, int param1);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void XmppMsgRecvCallback(string msg);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VNCEventCallback(uint clientid, int vncEvent, int msg, IntPtr param0, IntPtr param1);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VNCFrameUpdateCallback(uint clientid, IntPtr buf, int size, int x, int y, int width, int height, int type);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RequestCallback(uint sid, IntPtr uid, int type, IntPtr param0, IntPtr param1);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FileTransCallback(uint transid, int transEvent, IntPtr param0, IntPtr param1);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FileTransProgressCallback(uint transid, uint speed, uint current, uint total);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void TaskEventCallback(string fulljid, uint taskID, int iEvent, IntPtr data);

        protected LogCallback logCallbackFunc;
        protected XmppStateCallback xmppStateCallbackFunc;
        protected XmppMsgRecvCallback xmppMsgRecvCallbackFunc;
        protected VNCEventCallback vncEventCallbackFunc;
        protected VNCFrameUpdateCallback vncFrameUpdateCallbackFunc;
        protected RequestCallback requestCallbackFunc;
        protected FileTransCallback fileTransCallbackFunc;
        protected FileTransProgressCallback fileTransProgressCallbackFunc;
        protected TaskEventCallback remoteFileResponseCallbackFunc;
        protected TaskEventCallback streamProxyEventCallbackFunc;
        #endregion

        #region entry points
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void SetCallbackFunc(LogCallback log, XmppStateCallback state, XmppMsgRecvCallback msg, RequestCallback request);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void SetVNCCallbackFunc(VNCEventCallback vncEvent, VNCFrameUpdateCallback frameUpdate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void SetFileCallbackFunc(FileTransCallback state, FileTransProgressCallback progress);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void SetRemoteFileCallbackFunc(TaskEventCallback remoteFile, TaskEventCallback streamProxy);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void SetProxyConfigFunc(ref TProxyConfig config);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void VoidFunc();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int IntFunc();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate uint UintFunc();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int IntIntFunc(int value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int IntStrFunc(string value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int IntUintFunc(uint id);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int IntUintIntFunc(uint id, int value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int IntUintStrIntFunc(uint id, string text, int length);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int LoginFunc(string uid, string domain, string resource, string pwd, string serverIP, int serverPort);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate uint InitRemoteFileManagerFunc(string fulljid, string password);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int QueryRemoteFileFunc(string fulljid, string password, string command, string param, string remotePath);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate uint InitStreamProxyClientFunc(string fulljid, string password, string json);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int SessionPipeOperateFunc(uint sid, string op, string arg0, string arg1);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate uint QueryRemoteControlFunc(string fulljid, string password, int viewOnly, int encoding, int quality, int nonTcpAllowed);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate uint RequestRemoteControlFunc(string fulljid, int viewOnly, int encoding, int quality, int nonTcpAllowed);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void SetSessionExtendConfigFunc(uint sid, int key, int value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int RemoteControlOptFunc(uint clientid, int opt, IntPtr param0, IntPtr param1);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int XTVConnectFunc(string address, string password, int encoding, int quality);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int XTVSendPointerEventFunc(uint clientid, int x, int y, int buttonMask);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int XTVSendKeyEventFunc(uint clientid, int keysym, int down);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void XTEncodeFunc(string src, StringBuilder result);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void XTEncryptFunc(string src, string key, StringBuilder result);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate uint SendLocalFileFunc(uint transid, string fulljid, string localfile);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate uint TransferFileFunc(uint transid, string fulljid, string key, string localFile, string remoteFile);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int ResponseFileRequestFunc(uint transid, int action, string param);

        protected SetCallbackFunc funcSetCallback;
        protected SetVNCCallbackFunc funcSetVNCCallback;
        protected SetFileCallbackFunc funcSetFileCallback;
        protected SetRemoteFileCallbackFunc funcSetRemoteFileCallback;
        protected IntIntFunc funcInit;
        protected VoidFunc funcUninit;
        protected SetProxyConfigFunc funcSetProxyConfig;
        protected IntStrFunc funcSetPortInfo;
        protected IntIntFunc funcSetVIP;
        protected LoginFunc funcLogin;
        protected IntFunc funcLogout;
        protected IntIntFunc funcGetLoginState;
        protected IntStrFunc funcSendXmppMessage;
        protected InitRemoteFileManagerFunc funcInitRemoteFileManager;
        protected QueryRemoteFileFunc funcQueryRemoteFile;
        protected IntUintFunc funcUninitRemoteFileManager;
        protected InitStreamProxyClientFunc funcInitStreamProxyClient;
        protected IntUintFunc funcUninitStreamProxyClient;
        protected SessionPipeOperateFunc funcSessionPipeOperate;
        protected QueryRemoteControlFunc funcQueryRemoteControl;
        protected RequestRemoteControlFunc funcRequestRemoteControl;
        protected SetSessionExtendConfigFunc funcSetSessionExtendConfig;
        protected IntUintIntFunc funcTerminateRemoteControl;
        protected IntUintFunc funcAcceptRemoteControl;
        protected RemoteControlOptFunc funcRemoteControlOpt;
        protected XTVConnectFunc funcXTVConnect;
        protected IntUintFunc funcXTVDisconnect;
        protected IntUintIntFunc funcXTVGetFrameWidth;
        protected IntUintIntFunc funcXTVGetFrameHeight;
        protected IntUintIntFunc funcXTVSetQuality;
        protected XTVSendPointerEventFunc funcXTVSendPointerEvent;
        protected XTVSendKeyEventFunc funcXTVSendKeyEvent;
        protected IntUintStrIntFunc funcXTVSendClipboardText;
        protected IntUintStrIntFunc funcXTVSendInputText;
        protected IntUintIntFunc funcXTVShowRemoteCursor;
        protected IntUintIntFunc funcXTVSetScale;
        protected IntUintFunc funcXTVSwitchDesktop;
        protected IntUintIntFunc funcXTVDisableRemoteInput;
        protected XTEncodeFunc funcXTEncode;
        protected XTEncryptFunc funcXTEncrypt;
        protected XTEncodeFunc funcXTDecode;
        protected XTEncryptFunc funcXTDecrypt;
        protected UintFunc funcInitFileTransfer;
        protected SendLocalFileFunc funcSendLocalFile;
        protected TransferFileFunc funcDownloadFile;
        protected TransferFileFunc funcUploadFile;
        protected IntUintIntFunc funcTerminateFileTransfer;
        protected ResponseFileRequestFunc funcResponseFileReqeust;
        #endregion

        private IntPtr library = IntPtr.Zero;

        /// <summary>
        /// Loads the library by its name without prefix or suffix, from the application folder or
        /// the system path, and binds every entry point; false when it or an entry point is missing.
        /// </summary>
        protected bool LoadLibrary(string name)
        {
            if (library != IntPtr.Zero)
            {
                return true;
            }
            if (!NativeLibrary.TryLoad(name, typeof(XTServiceCore).Assembly, null, out library))
            {
                return false;
            }
            foreach (FieldInfo field in typeof(XTServiceCore).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                IntPtr address;
                if (!field.Name.StartsWith("func"))
                {
                    continue;
                }
                if (!NativeLibrary.TryGetExport(library, field.Name.Substring(4), out address))
                {
                    FreeLibrary();
                    return false;
                }
                field.SetValue(this, Marshal.GetDelegateForFunctionPointer(address, field.FieldType));
            }
            return true;
        }

        protected void FreeLibrary()
        {
            if (library == IntPtr.Zero)
            {
                return;
            }
            NativeLibrary.Free(library);
            library = IntPtr.Zero;
        }
    }
}
