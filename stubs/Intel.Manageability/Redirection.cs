// Stand-in for Intel.Manageability.Redirection (Intel AMT High Level API): the simulated device's Serial-over-LAN
// console and IDE-R (remote CD) session.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Intel.Manageability.Exceptions;

namespace Intel.Manageability.Redirection
{
    public interface IRedirectionAdmin
    {
        void SetInterfaceState(bool enable);
    }

    public enum SOLState
    {
        Disabled,
        Established,
        Running,
        Disconnected
    }

    public class SOLEventArgs : EventArgs
    {
        public SOLState State { get; private set; }
        public object EventData { get; private set; }

        public SOLEventArgs(SOLState state, object data)
        {
            State = state;
            EventData = data;
        }
    }

    public class SOLSession : IRedirectionAdmin
    {
        private bool enabled;
        private string screen = "";

        public event EventHandler<SOLEventArgs> OnStatusChange;

        public SOLState CurrentSessionState { get; private set; }

        internal SOLSession()
        {
            CurrentSessionState = SOLState.Disconnected;
        }

        public void SetInterfaceState(bool enable)
        {
            enabled = enable;
        }

        public void StartSOL()
        {
            if (!enabled)
            {
                throw new ManageabilityException("The SOL interface is disabled");
            }
            if (CurrentSessionState == SOLState.Established || CurrentSessionState == SOLState.Running)
            {
                throw new ManageabilityException("A SOL session is already open");
            }
            CurrentSessionState = SOLState.Established;
            Raise(SOLState.Established, null);
            // A device sends its console output a little after the session opens.
            Task.Delay(200).ContinueWith(t =>
            {
                if (CurrentSessionState == SOLState.Established)
                {
                    Raise(SOLState.Running, Encoding.ASCII.GetBytes(screen));
                }
            });
        }

        public void StopSOL()
        {
            CurrentSessionState = SOLState.Disconnected;
            Raise(SOLState.Disconnected, null);
        }

        /// <summary>
        /// The simulated console echoes what is typed.
        /// </summary>
        public void WriteBytes(byte[] data)
        {
            if (CurrentSessionState != SOLState.Established && CurrentSessionState != SOLState.Running)
            {
                throw new ManageabilityException("No SOL session is open");
            }
            Raise(SOLState.Running, data);
        }

        // The device's console output; sent at once while a session runs.
        internal void Show(string text)
        {
            screen = text;
            if (CurrentSessionState == SOLState.Established)
            {
                Raise(SOLState.Running, Encoding.ASCII.GetBytes(text));
            }
        }

        // Running events carry console output; the session stays Established while open.
        private void Raise(SOLState state, byte[] data)
        {
            EventHandler<SOLEventArgs> handler = OnStatusChange;
            if (handler != null)
            {
                handler(this, new SOLEventArgs(state, data));
            }
        }
    }

    public class IDERSession : IRedirectionAdmin
    {
        private bool enabled;
        internal string Medium;

        internal IDERSession()
        {
        }

        public void SetInterfaceState(bool enable)
        {
            enabled = enable;
        }

        /// <summary>
        /// Takes an ISO image path or a drive root such as "D:\".
        /// </summary>
        public void StartIDERCD(string path)
        {
            if (!enabled)
            {
                throw new ManageabilityException("The IDE-R interface is disabled");
            }
            if (Medium != null)
            {
                throw new ManageabilityException("An IDE-R session is already open");
            }
            if (string.IsNullOrEmpty(path) || !(File.Exists(path) || Directory.Exists(path)))
            {
                throw new ManageabilityException("Cannot open " + path);
            }
            Medium = path;
        }

        public void StopIDER()
        {
            Medium = null;
        }
    }
}
