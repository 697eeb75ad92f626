/*
 * Declares contracts for remote sessions. Listener interfaces receive callbacks from native remote
 * file, remote control and stream proxy code. One interface covers uploads, downloads and
 * directory changes for a single session, alongside a log output delegate and a struct that
 * matches the native shell file info layout for marshaling.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace IXSALIA.raldezo
{
    public interface RemoteFileResponseListener

    {

        /// <summary>
        /// The response code arrives as a raw int, and data is an untyped pointer passed through
        /// unchanged.
        /// </summary>
        void onRemoteFileResponse(string fulljid, uint taskid, int response, IntPtr data);

    }

}
namespace IXSALIA.raldezo
{
    public interface VNCEventListener
    {

        void onRemoteControlEvent(uint clientid, int vncEvent, int msg, IntPtr param0, IntPtr param1);//处理远程桌面事件,连接建立,上传导出完成消息

        /// <summary>
        /// Frame data is a raw native buffer of size bytes, together with the rectangle at x, y
        /// with the given width and height.
        /// </summary>
        void onRemoteControlFrameUpdate(uint clientid, IntPtr buf, int size, int x, int y, int width, int height, int type);//处理远程桌面视窗数据

        void onRemoteControlRequest(uint clientid, IntPtr uid, int type, IntPtr param0, IntPtr param1);//处理遥控请求
    }
}
namespace IXSALIA.util
{
    public interface IRemoteFileManager
    {
        /// <summary>
        /// Identifies the session that the file operations below act on.
        /// </summary>
        uint SessionID { get; set; }

        Collection<IXSALIA.device.SystemFile> FileTransferList { get; set; }

        void UploadFile(IXSALIA.device.SystemFile localFile);

        void DownloadFile(IXSALIA.device.SystemFile remoteFile);
        void CreateDirectory(string name);
        void Rename(string newname, IXSALIA.device.SystemFile file);
        void RemoteRefresh();
    }
}
namespace IXSALIA.raldezo
{

    using System;
    using System.Runtime.InteropServices;

    public delegate void XTServiceLogoutputDelegate(string log);
}
namespace IXSALIA.raldezo
{

    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Sequential layout keeps the fields in native order; with CharSet.Auto the strings marshal as
    /// wide characters on current Windows, and the 260 and 80 sizes must match the native buffers
    /// exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SHFileInfo
    {
        public IntPtr hIcon;

        public int iIcon;

        public uint dwAttributes;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;

    }
}
namespace IXSALIA.raldezo
{
    public interface StreamProxyEventListener
    {

        void onStreamProxyEvent(string fulljid, uint taskid, XTService.eStreamProxyEvent response, IntPtr data);//请求响应回调

    }
}
