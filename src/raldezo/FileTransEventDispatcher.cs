using System;
using System.Collections.Generic;

namespace IXSALIA.raldezo
{
    public static class FileTransEventDispatcher
    {
        public delegate void ReceiveDelegate(uint transid, IntPtr uid, int type, IntPtr param0, IntPtr param1);

        /// <summary>
        /// Called when a peer offers a file (XTService.OnRequest).
        /// </summary>
        public static ReceiveDelegate OnReceiveRequest;

        static List<FileTransEventListener> listeners = new List<FileTransEventListener>();

        public static void addListener(FileTransEventListener listener)
        {
            if (listener == null)
            {
                return;
            }
            listeners.Add(listener);
        }

        public static void removeListener(FileTransEventListener listener)
        {
            listeners.Remove(listener);
        }

        public static void dispatchState(UInt32 transid, int transEvent, IntPtr param0, IntPtr param1)
        {
            for (int i = 0; i < listeners.Count; ++i)
            {
                try
                {
                    listeners[i].onFileTransStateEvent(transid, transEvent, param0, param1);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }

        public static void dispatchProgress(UInt32 transid, uint speed, uint current, uint total)
        {
            for (int i = 0; i < listeners.Count; ++i)
            {
                try
                {
                    listeners[i].onFileTransProgressEvent(transid, speed, current, total);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }
    }
}
