/*
 * Declares the handler types for the Asterisk manager connection's events, the argument that
 * carries why a connection ended, and the text of the Login action.
 */
using System;

namespace SyneVio.Connections
{
    public delegate void AuthenticatedHandler(object sender, EventArgs e);
    public delegate void ConnectedHandler(object sender, EventArgs e);
    /// <summary>
    /// A disconnect is the only event here that carries a reason, through ConnectionEventArgs.
    /// </summary>
    public delegate void DisconnectedHandler(object sender, ConnectionEventArgs e);
    public delegate void DBGetResponseHandler(object sender, DbGetResponseEventArgs e);
    public delegate void CallHangupHandler(object sender, CallHangupEventArgs e);
    public delegate void ChannelStartedHandler(object sender, CallStartedEventArgs e);
    public delegate void ChannelStateChangeHandler(object sender, CallStateChangeEventArgs e);
    public delegate void ChannelParkHandler(object sender, ParkedEventArgs e);
    public delegate void CallNextPriorityHandler(object sender, CallNextPriorityEventArgs e);
    public delegate void CdrHandler(object sender, CdrEventArgs e);
    public delegate void MailBoxCountHandler(object sender, MailBoxCountEventArgs e);
    public delegate void MessageWaitingHandler(object sender, MessageWaitingEventArgs e);
    public delegate void Newcallerid(object sender, NewcalleridEventArgs e);
    public delegate void DialHandler(object sender, DialEventArgs e);
    public delegate void PeerStatusChangeHandler(object sender, PeerStatusChangeEventArgs e);
    public delegate void Link(object sender, LinkEventArgs e);

    /// <summary>
    /// Why a connection ended.
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor and read-only afterwards.
        /// </summary>
        public readonly string Reason;

        public ConnectionEventArgs(string reason)
        {
            Reason = reason;
        }
    }

    /// <summary>
    /// Manager packets the client sends.
    /// </summary>
    public static class AsteriskPackets
    {
        public static string LoginPacket(string user, string secret)
        {
            // Each header is a "Key: value" line ended by CRLF, and an empty line ends the packet:
            // LoginPacket("u", "s") gives "Action: Login\r\nUsername: u\r\nSecret: s\r\n\r\n". The
            // values are inserted exactly as given.
            return "Action: Login\r\nUsername: " + user + "\r\nSecret: " + secret + "\r\n\r\n";
        }
    }
}
