using System;
using System.Net.Sockets;

namespace KellermanSoftware.NetFtpLibrary.Sockets
{
    /// <summary>
    /// Timeout support on sockets
    /// </summary>
    internal class TimedSocket
    {
        /// <summary>
        /// Set by the Completed callback on another thread and polled by the wait loop; each
        /// instance serves one accept only.
        /// </summary>
        private Boolean _completed = false;

        /// <summary>
        /// Accept socket with timeout
        /// </summary>
        /// <param name="s"></param>
        /// <param name="timeout">Time to wait in milliseconds</param>
        /// <returns>The newly created socket if successful</returns>
        private Socket AcceptWithTimeout(Socket s, Int64 timeout)
        {
            SocketAsyncEventArgs listenArgs = new SocketAsyncEventArgs();
            listenArgs.Completed += new EventHandler<SocketAsyncEventArgs>(CompleteEvent);
            DateTime startTime = DateTime.Now;

            // If the socket completed synchronously this will be false and we need to return the accepted socket
            if (s.AcceptAsync(listenArgs))
            {
                // Busy-waits on the clock without sleeping, so the caller's thread stays at full
                // CPU until the accept completes or the time runs out.
                while (!_completed)
                {
                    // Check if we have stalled
                    TimeSpan elapsed = DateTime.Now - startTime;
                    if (elapsed.TotalMilliseconds >= timeout)
                    {
                        // Sometimes the operation completes before we can close
                        if (!_completed)
                        {
                            // Closing the socket ends the pending accept, so no later connection is
                            // accepted into a socket nobody closes
                            s.Close();
                            listenArgs.Dispose();
                            return null;
                        }
                        else
                        {
                            return listenArgs.AcceptSocket;
                        }
                    }
                }
            }

            // Return the completed socket
            return listenArgs.AcceptSocket;
        }

        /// <summary>
        /// If we get this event the connection is open
        /// </summary>
        /// <param name="sender">The socket that completed</param>
        /// <param name="e">The socket connection arguments</param>
        private void CompleteEvent(Object sender, SocketAsyncEventArgs e)
        {
            _completed = true;
        }

        private TimedSocket()
        {
        }

        /// <summary>
        /// Wrap the accept call
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static Socket Accept(Socket s)
        {
            return s.Accept();
        }

        /// <summary>
        /// Called to start an accept with a timeout.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="timeout">Number of milliseconds to wait before timing out, set to zero for indefinite timeout</param>
        /// <returns>The accepted socket</returns>
        public static Socket Accept(Socket s, Int64 timeout)
        {
            // Zero or a negative timeout falls back to a blocking accept with no time limit.
            if (timeout <= 0)
            {
                return Accept(s);
            }
            else
            {
                TimedSocket t = new TimedSocket();
                Socket socket = t.AcceptWithTimeout(s, timeout);

                return socket;
            }
        }
    }
}
