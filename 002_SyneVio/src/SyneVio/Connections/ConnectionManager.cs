using System;
using System.Net;
using System.Net.Sockets;
using agsXMPP.protocol.client;

namespace SyneVio.Connections
{
    /// <summary>
    /// The account used to sign in to the Asterisk manager, and the way out to the clients: Send
    /// hands each IQ to the transport attached to OnSend.
    /// </summary>
    public class ConnectionManager
    {
        public string ConnectUsername;
        public string ConnectPassword;

        public event Action<IQ> OnSend;

        public void Send(IQ iq)
        {
            if (OnSend != null)
                OnSend(iq);
        }
    }

    /// <summary>
    /// The server role: accepts manager connections on 127.0.0.1 and wraps each socket in an
    /// AsteriskConnection, which checks the peer's Login against the servers table.
    /// </summary>
    public class AsteriskListener
    {
        private TcpListener listener;

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listener.BeginAcceptSocket(OnAccept, null);
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void OnAccept(IAsyncResult ar)
        {
            try
            {
                new AsteriskConnection(listener.EndAcceptSocket(ar));
                listener.BeginAcceptSocket(OnAccept, null);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }
    }
}
