using System.Collections.Generic;
using System.Threading;

namespace IXSALIA.xmpp
{
    /// <summary>
    /// Sends an IQ and calls Callback once with the reply that carries its id (result or error),
    /// or Timeout when none comes in time. Both are called on the receiving or timer thread.
    /// </summary>
    public class IQTaskListener
    {
        private static Dictionary<string, IQTaskListener> pending = new Dictionary<string, IQTaskListener>();

        private string packetID;
        private Timer timer;

        public IQCallBack Callback
        {
            get;
            set;
        }

        public IQTimeout Timeout
        {
            get;
            set;
        }

        /// <summary>
        /// The third argument (false at every call) is not used.
        /// </summary>
        public void send(IQ iq, int seconds, bool flag)
        {
            packetID = iq.getPacketID();
            lock (pending)
            {
                pending[packetID] = this;
                timer = new Timer(onTimeout, null, seconds * 1000, System.Threading.Timeout.Infinite);
            }
            AgentService.sendPacket(iq);
        }

        private void onTimeout(object state)
        {
            lock (pending)
            {
                if (!pending.Remove(packetID))
                {
                    return;
                }
            }
            timer.Dispose();
            if (Timeout != null)
            {
                Timeout();
            }
        }

        /// <summary>
        /// Hands a result or error IQ to the listener that waits for its id; false when none waits.
        /// </summary>
        public static bool processReply(IQ iq)
        {
            IQTaskListener listener;
            string id = iq.getPacketID();
            if (id == null || (iq.getType() != IQ.Type.RESULT && iq.getType() != IQ.Type.ERROR))
            {
                return false;
            }
            lock (pending)
            {
                if (!pending.TryGetValue(id, out listener))
                {
                    return false;
                }
                pending.Remove(id);
            }
            listener.timer.Dispose();
            if (listener.Callback != null)
            {
                listener.Callback(iq);
            }
            return true;
        }
    }
}
