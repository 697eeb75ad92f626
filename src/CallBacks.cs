/*
 * Declares callback delegates and small enums shared across the application for page, message,
 * file, remote and session events; none of this code holds state or runs logic.
 */
using System;

namespace IXSALIA
{
    public delegate void ActivatePageCallBack(string path);

    /// <summary>
    /// The values are fixed explicitly as uint, so a stored or received number casts back to the
    /// same member.
    /// </summary>
    public enum ActivityType : uint
    {
        Info = 0,
        SystemNotify = 1,
        Alert = 2,
        Advertising = 3
    }

    public delegate void AuthCallBack();

    public delegate void BoolCallBack(bool param);

    public delegate void CallBack();

    public delegate void CancelCallBack();

    public interface ClipboardMonitorListener
    {
        void onClipboardTextChanged(string text);
    }

    public delegate void FileReceiveCallBack(uint transid, string filename, long filesize);

    public delegate void MessageCallBack(IXSALIA.xmpp.Message message);

    public delegate void NotifyCancelCallBack();

    public delegate void NotifyOkCallBack();

    public delegate void RemoteReceiveCallBack(uint clientid);

    /// <summary>
    /// This callback returns bool, so if several handlers are attached, invoking it yields only the
    /// last handler's result.
    /// </summary>
    public delegate bool SessionCloseCallBack();

    /// <summary>
    /// The chat default applies only when a caller invokes through this delegate type and leaves
    /// out the argument.
    /// </summary>
    public delegate void ShowMessageCallBack(string id, string name, string message, Msg.Type type = Msg.Type.chat);

    public enum SplitButtonMode
    {
        Split,
        Dropdown,
        Button
    }

    public delegate void StringCallBack(string param);

    public delegate void UintCallback(uint param);
}
