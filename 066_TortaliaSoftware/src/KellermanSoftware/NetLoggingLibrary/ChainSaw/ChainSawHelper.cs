/*
 * Sends log text to a fixed address over a socket: PrepareInstance picks the TCP or UDP subclass
 * from the network type, Send forwards each string to that subclass's SendMessage, and Dispose
 * calls Close so the subclass can release its socket.
 */
using System;

namespace KellermanSoftware.NetLoggingLibrary.ChainSaw
{
    internal abstract class ChainSawHelper : IDisposable
    {
        private readonly string _url;

        ~ChainSawHelper()
        {
            Dispose(false);
        }

        public static ChainSawHelper PrepareInstance(string url, NetworkType networkType)
        {
            if (networkType == NetworkType.TCP)
            {
                return new TcpChainSawHelper(url);
            }

            if (networkType == NetworkType.UDP)
            {
                return new UdpChainSawHelper(url);
            }

            // HTTP reaches this throw too, so only TCP and UDP yield a helper.
            throw new ArgumentException("Provide valid address", "url");
        }

        protected ChainSawHelper(string url)
        {
            _url = url;
        }

        public virtual void Close()
        {
        }

        public virtual void Flush()
        {
        }

        public string Address
        {
            get
            {
                return _url;
            }
        }

        public void Send(string text)
        {
            SendMessage(text);
        }

        protected abstract void SendMessage(string text);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The finalizer passes false, so Close runs only through Dispose.
            if (disposing)
            {
                Close();
            }
        }

    }
}
