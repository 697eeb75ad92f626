using System;
using System.Collections.Generic;
using System.Threading;

namespace IXSALIA.xmpp
{
    /// <summary>
    /// Hands the IQs that no IQTaskListener waits for to the handlers, each on the thread
    /// (SynchronizationContext) it registered from.
    /// </summary>
    public static class IQDispatcher
    {
        static List<KeyValuePair<IQHandler, SynchronizationContext>> handlers = new List<KeyValuePair<IQHandler, SynchronizationContext>>();

        public static void addHandler(IQHandler handler)
        {
            if (handler == null) return;
            handlers.Add(new KeyValuePair<IQHandler, SynchronizationContext>(handler, SynchronizationContext.Current));
        }

        public static void dispatch(IQ iq)
        {
            for (int i = 0; i < handlers.Count; i++)
            {
                IQHandler handler = handlers[i].Key;
                SynchronizationContext context = handlers[i].Value;
                if (context == null || context == SynchronizationContext.Current)
                {
                    handle(handler, iq);
                }
                else
                {
                    context.Post((state) => handle(handler, iq), null);
                }
            }
        }

        private static void handle(IQHandler handler, IQ iq)
        {
            try
            {
                handler.handleIQ(iq);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
        }
    }
}
