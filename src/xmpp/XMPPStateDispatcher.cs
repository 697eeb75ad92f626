using System;
using System.Collections.Generic;

namespace IXSALIA.xmpp
{
    public static class XmppStateDispatcher
    {

        static List<XmppStateListener> listeners = new List<XmppStateListener>();

        public static void addListener(XmppStateListener listener)
        {
            if (listener == null) return;
            listeners.Add(listener);
        }

        public static void removeListener(XmppStateListener listener)
        {
            listeners.Remove(listener);
        }

        public static void dispatchEvent(int state, int code)
        {
            for (int i = 0; i < listeners.Count; i++)
            {
                try
                {
                    listeners[i].onXmppStateChange(state, code);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e);
                }
            }
        }
    }
}
