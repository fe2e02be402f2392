// Stand-in for the Deusty.Net AsyncSocket library, which no package registry serves: a small
// replacement over System.Net.Sockets with only the members that src/Tcp/ calls.
// Events are raised on the SynchronizationContext that was current when the listening socket
// was made (accepted sockets share it); with none, on the socket's own background thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Deusty.Net.Tcp
{
}

namespace Deusty.Net
{
    public class AsyncSocket
    {
        public delegate void SocketDidAccept(AsyncSocket sender, AsyncSocket newSocket);
        public delegate void SocketDidClose(AsyncSocket sender);
        public delegate void SocketDidRead(AsyncSocket sender, byte[] data, long tag);

        public event SocketDidAccept DidAccept;
        public event SocketDidClose DidClose;
        public event SocketDidRead DidRead;

        private readonly SynchronizationContext m_context;
        private readonly object m_lock = new object();
        private TcpListener m_listener;
        private TcpClient m_client;
        private Task m_writes = Task.FromResult(0);
        private bool m_closed = false;

        public AsyncSocket()
            : this(SynchronizationContext.Current, null)
        {
        }

        private AsyncSocket(SynchronizationContext context, TcpClient client)
        {
            m_context = context;
            m_client = client;
        }

        /// <summary>
        /// Listens on every interface; throws when the port can't be had.
        /// </summary>
        public void Accept(ushort port)
        {
            m_listener = new TcpListener(IPAddress.Any, port);
            m_listener.Start();
            StartThread(() =>
            {
                try
                {
                    while (true)
                    {
                        AsyncSocket newSocket = new AsyncSocket(m_context, m_listener.AcceptTcpClient());
                        Raise(() => DidAccept?.Invoke(this, newSocket));
                    }
                }
                catch (Exception)
                {
                    Close();
                }
            });
        }

        /// <summary>
        /// Reads exactly length bytes, then raises DidRead with the tag; a timeout of -1 waits forever.
        /// </summary>
        public void Read(int length, int timeout, long tag)
        {
            if (m_closed) return;
            StartThread(() =>
            {
                byte[] data = new byte[length];
                try
                {
                    m_client.Client.ReceiveTimeout = timeout;
                    for (int read = 0; read < length; )
                    {
                        int count = m_client.GetStream().Read(data, read, length - read);
                        if (count == 0) throw new SocketException((int)SocketError.ConnectionReset);
                        read += count;
                    }
                }
                catch (Exception)
                {
                    Close();
                    return;
                }
                Raise(() => DidRead?.Invoke(this, data, tag));
            });
        }

        /// <summary>
        /// Sends the bytes after those of every earlier call.
        /// </summary>
        public void Write(byte[] data, int timeout, long tag)
        {
            lock (m_lock)
            {
                m_writes = m_writes.ContinueWith(previous =>
                {
                    try
                    {
                        m_client.Client.SendTimeout = timeout;
                        m_client.GetStream().Write(data, 0, data.Length);
                    }
                    catch (Exception)
                    {
                        Close();
                    }
                });
            }
        }

        public void Close()
        {
            lock (m_lock)
            {
                if (m_closed) return;
                m_closed = true;
            }
            if (m_listener != null) m_listener.Stop();
            if (m_client != null) m_client.Close();
            Raise(() => DidClose?.Invoke(this));
        }

        private void Raise(Action action)
        {
            if (m_context != null)
                m_context.Post(state => action(), null);
            else
                action();
        }

        private static void StartThread(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }
    }
}
