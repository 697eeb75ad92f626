using System;
using System.Collections.Generic;

namespace IXSALIA.raldezo
{
    public static class RemoteFileResponseDispatcher
    {
        static List<RemoteFileResponseListener> listeners = new List<RemoteFileResponseListener>();
        public static void addListener(RemoteFileResponseListener listener)
        {
            if (listener == null)
            {
                return;
            }
            listeners.Add(listener);
        }
        public static void removeListener(RemoteFileResponseListener listener)
        {
            listeners.Remove(listener);
        }
        public static void dispatchResponse(string fulljid, UInt32 taskid, int response, IntPtr data)
        {
            for (int i = 0; i < listeners.Count; ++i)
            {
                try
                {
                    listeners[i].onRemoteFileResponse(fulljid, taskid, response, data);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

        }

    }
}
