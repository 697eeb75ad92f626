using System;
using System.Collections.Generic;

namespace IXSALIA.raldezo
{
    public static class StreamProxyEventDispatcher
    {
        static List<StreamProxyEventListener> listeners = new List<StreamProxyEventListener>();
        public static void addListener(StreamProxyEventListener listener)
        {
            if (listener == null)
            {
                return;
            }
            listeners.Add(listener);
        }
        public static void removeListener(StreamProxyEventListener listener)
        {
            listeners.Remove(listener);
        }
        public static void dispatchEvent(string fulljid, UInt32 taskid, XTService.eStreamProxyEvent e,IntPtr data)
        {
            for (int i = 0; i < listeners.Count; ++i)
            {
                try
                {
                    listeners[i].onStreamProxyEvent(fulljid, taskid, e,data);
                }
                catch (Exception e2)
                {
                    Console.WriteLine(e2);
                }
            }

        }
    }
}
