using System;
using System.Collections.Generic;

namespace IXSALIA.raldezo
{
   public static class VNCEventDispatcher
    {
        static List<VNCEventListener> listeners = new List<VNCEventListener>();
        public static void addListener(VNCEventListener listener)
        {
            if (listener == null)
            {
                return;
            }
            listeners.Add(listener);
        }
        public static void removeListener(VNCEventListener listener)
        {
            listeners.Remove(listener);
        }
        public static void dispatchEvent(UInt32 clientid, int vncEvent, int msg, IntPtr param0, IntPtr param1)
        {
            for (int i = 0; i < listeners.Count; ++i )
            {
                try
                {
                    listeners[i].onRemoteControlEvent(clientid, vncEvent, msg, param0, param1);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

        }
            public static void dispatchFrameUpdate(UInt32 clientid, IntPtr buf, int size, int x, int y, int width, int height,int type)
        {
             for (int i = 0; i < listeners.Count; ++i)
            {
                try
                {
                    listeners[i].onRemoteControlFrameUpdate(clientid, buf, size, x, y, width, height,type);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
               
            }
        public static void dispatchRequest(UInt32 sid, IntPtr uid, int type, IntPtr param0, IntPtr param1)
        {
            for (int i = 0; i < listeners.Count; ++i)
            {
                try
                {
                    if (type == (int)eRequestType.REQEUST_REMOTE_CONTROL_FROM_VIEWER || type == (int)eRequestType.REQUEST_REMOTE_CONTROL_FROM_SERVER)
                    { 
                        listeners[i].onRemoteControlRequest(sid, uid, type, param0, param1);
                    }
                  
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }
    }
}
