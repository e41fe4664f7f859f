/*
 * Runs one Asterisk Manager text session over an already connected socket, either as the side that
 * logs in or as the side that checks a peer's login. Received bytes are buffered, split into CRLF
 * lines and gathered into packets that end at a blank line. Until Authenticated is set, a packet
 * goes to HandleAuthenticateState; afterwards it goes to HandlePacket, which wraps it in an
 * AsteriskPacket and raises the matching event with one of the EventArgs classes defined first.
 * Outgoing actions are built as strings, their values stripped of line breaks by HeaderValue, and
 * written synchronously by Send. Disconnect closes the socket and raises OnDisconnected, and most
 * receive or handling errors end there.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SyneVio.Objects;

namespace SyneVio.Connections
{
    #region data objects

    /// <summary>
    /// Event data for a Newchannel packet, built by HandlePacket. Channel is the name cut at its
    /// last "-", so "SIP/100-0000001a" gives "SIP/100", while ChannelID keeps the full
    /// "SIP/100-0000001a"; a name without "-" is kept whole.
    /// </summary>
    public class CallStartedEventArgs : EventArgs
    {
        public readonly string UniqueID;
        public readonly string Channel;
        public readonly string ChannelID;
        public readonly string ChannelState;
        public readonly string Privilege;
        public readonly string CallerID;
        public readonly string CallerIDName;
        public readonly string CallerIDPresentation;

        public CallStartedEventArgs(AsteriskPacket packet)
        {
            // Packet lookups return "" for a missing key, never null, so the Contains call below
            // cannot fail when the Channel line is absent.
            UniqueID = packet["Uniqueid"];
            Channel = packet["Channel"];
            if (Channel.Contains("-"))
            {
                Channel = Channel.Substring(0, Channel.LastIndexOf("-"));
            }
            ChannelID = packet["Channel"];
            ChannelState = packet["ChannelState"];
            // Lookup is by line prefix, so this takes the first line that starts with "CallerID",
            // which may be a CallerIDNum or CallerIDName line if one comes before a plain CallerID
            // line.
            CallerID = packet["CallerID"];
            CallerIDName = packet["CallerIDName"];
            Privilege = packet["Privilege"];
            CallerIDPresentation = packet["CID-CallingPres"];
        }
    }

    /// <summary>
    /// Event data for a NewCallerid packet. As in CallStartedEventArgs, only a channel name that
    /// contains "-" is trimmed.
    /// </summary>
    public class NewcalleridEventArgs : EventArgs
    {
        public readonly string UniqueID;
        public readonly string Privilege;
        public readonly string Channel;
        public readonly string ChannelID;
        public readonly string CallerIDNum;
        public readonly string CallerIDName;
        public readonly string CallerIDPresentation;

        public NewcalleridEventArgs(AsteriskPacket packet)
        {
            UniqueID = packet["Uniqueid"];
            Privilege = packet["Privilege"];
            Channel = packet["Channel"];
            if (Channel.Contains("-"))
                Channel = Channel.Substring(0, Channel.LastIndexOf("-"));
            ChannelID = packet["Channel"];
            CallerIDNum = packet["CallerIDNum"];
            CallerIDName = packet["CallerIDName"];
            CallerIDPresentation = packet["CID-CallingPres"];
        }
    }

    /// <summary>
    /// Event data for a Link packet that joins two channels. Each channel keeps a trimmed name and
    /// its full ID; a name without "-" is kept whole.
    /// </summary>
    public class LinkEventArgs : EventArgs
    {
        public readonly string UniqueID1;
        public readonly string UniqueID2;
        public readonly string Privilege;
        public readonly string Channel1;
        public readonly string Channel1ID;
        public readonly string Channel2;
        public readonly string Channel2ID;
        public readonly string CallerID1;
        public readonly string CallerID2;

        public LinkEventArgs(AsteriskPacket packet)
        {
            UniqueID1 = packet["Uniqueid1"];
            UniqueID2 = packet["Uniqueid2"];
            Privilege = packet["Privilege"];
            Channel1 = packet["Channel1"];
            if (Channel1.Contains("-"))
                Channel1 = Channel1.Substring(0, Channel1.LastIndexOf("-"));
            Channel1ID = packet["Channel1"];
            Channel2 = packet["Channel2"];
            if (Channel2.Contains("-"))
                Channel2 = Channel2.Substring(0, Channel2.LastIndexOf("-"));
            Channel2ID = packet["Channel2"];
            CallerID1 = packet["CallerID1"];
            CallerID2 = packet["CallerID2"];
        
        }
    }

    /// <summary>
    /// Event data for a Dial packet. Unlike the other classes, a Source or Destination without "-"
    /// becomes "" instead of being kept whole; SourceID and DestinationID hold the full names.
    /// </summary>
    public class DialEventArgs : EventArgs
    {
        public readonly string Privilege;
        public readonly string Source;
        public readonly string SourceID;
        public readonly string Destination;
        public readonly string DestinationID;
        public readonly string CallerID;
        public readonly string CallerIDName;
        public readonly string SrcUniqueID;
        public readonly string DestUniqueID;

        public DialEventArgs(AsteriskPacket packet)
        {
            Privilege = packet["Privilege"];
            Source = packet["Source"];
            // Example: "SIP/200-00ab" gives "SIP/200", while "Local" gives "" because IndexOf
            // returns -1.
            Source = Source.IndexOf("-") > -1 ? Source.Substring(0, Source.LastIndexOf("-")) : "";
            SourceID = packet["Source"];
            Destination = packet["Destination"];
            Destination = Destination.IndexOf("-") > -1 ? Destination.Substring(0, Destination.LastIndexOf("-")) : "";
            DestinationID = packet["Destination"];
            CallerID = packet["CallerID"];
            CallerIDName = packet["CallerIDName"];
            SrcUniqueID = packet["SrcUniqueID"];
            DestUniqueID = packet["DestUniqueID"];
        }
    }

    /// <summary>
    /// Event data for a Newstate packet; Channel here is the full name, not cut at "-" as in the
    /// other classes.
    /// </summary>
    public class CallStateChangeEventArgs : EventArgs
    {
        public readonly string UniqueID;
        public readonly string Channel;
        public readonly string ChannelState;
        public readonly string CallerID;
        public readonly string CallerIDName;

        public CallStateChangeEventArgs(AsteriskPacket packet)
        {
            UniqueID = packet["Uniqueid"];
            Channel = packet["Channel"];
            ChannelState = packet["ChannelState"];
            CallerID = packet["CallerID"];
            CallerIDName = packet["CallerIDName"];
        }
    }

    /// <summary>
    /// Event data for a PeerStatus packet. The packet lookup is case sensitive, so the keys are
    /// spelled as the server sends them.
    /// </summary>
    public class PeerStatusChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Prefix lookup: "Peer" matches the first line beginning with "Peer", which is the
        /// PeerStatus line if that one comes before the Peer line.
        /// </summary>
        public readonly string Peer;
        public readonly string PeerStatus;
        public readonly string Time;

        public PeerStatusChangeEventArgs(AsteriskPacket packet)
        {
            Peer = packet["Peer"];
            PeerStatus = packet["PeerStatus"];
            // A missing or empty Time line reads as "", which is stored as "-1".
            if (packet["Time"] == "")
            {
                Time = "-1";
            }
            else
            {
                Time = packet["Time"];
            }
        }
    }

    /// <summary>
    /// Event data for a Hangup packet; Cause is kept as text and not parsed, and CauseReason comes
    /// from the "Cause-txt" line.
    /// </summary>
    public class CallHangupEventArgs : EventArgs
    {
        public readonly string UniqueID;
        public readonly string Privilege;
        public readonly string Channel;
        public readonly string Cause;
        public readonly string CauseReason;

        public CallHangupEventArgs(AsteriskPacket packet)
        {
            UniqueID = packet["Uniqueid"];
            Channel = packet["Channel"];
            try
            {
                // With no "-", LastIndexOf gives -1 and Substring(0, -1) throws; the empty catch
                // then leaves the full name, giving the same result as the Contains check used in
                // the other classes.
                Channel = Channel.Substring(0, Channel.LastIndexOf("-"));
            }
            catch { }
            Privilege = packet["Privilege"];
            Cause = packet["Cause"];
            CauseReason = packet["Cause-txt"];
        }
    }

    public class CallNextPriorityEventArgs : EventArgs
    {
        public readonly string UniqueID;
        public readonly string Channel;
        public readonly string Extension;
        public readonly string Priority;
        public readonly string Context;
        public readonly string Application;
        public readonly string AppData;

        public CallNextPriorityEventArgs(AsteriskPacket packet)
        {
            UniqueID = packet["Uniqueid"];
            Channel = packet["Channel"];
            // A channel name without "-" is kept whole, as in NewcalleridEventArgs.
            if (Channel.Contains("-"))
                Channel =Channel.Substring(0, Channel.LastIndexOf("-"));
            Extension = packet["Extension"];
            Priority = packet["Priority"];
            Context = packet["Context"];
            Application = packet["Application"];
            AppData = packet["AppData"];
        }
    }

    /// <summary>
    /// Event data for a mailbox count reply, raised from HandlePacket's Message switch, not its
    /// Event switch.
    /// </summary>
    public class MailBoxCountEventArgs : EventArgs
    {
        public readonly string Mailbox;
        public readonly int New = -1;
        public readonly int Old = -1;

        public MailBoxCountEventArgs(AsteriskPacket packet)
        {
            Mailbox = packet["Mailbox"];
            try
            {
                // New is parsed first, so a bad New leaves Old at -1 even when Old's text is a
                // valid number. If New is "3" and Old is "", the result is New 3 and Old -1.
                New = int.Parse(packet["New"]);
                Old = int.Parse(packet["Old"]);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Event data for a MessageWaiting packet. Waiting has no initializer, so it defaults to 0,
    /// while New and Old default to -1.
    /// </summary>
    public class MessageWaitingEventArgs : EventArgs
    {
        public readonly string Mailbox;
        public readonly int Waiting;
        public readonly int New = -1;
        public readonly int Old = -1;

        public MessageWaitingEventArgs(AsteriskPacket packet)
        {
            Mailbox = packet["Mailbox"];
            try
            {
                // Parsing stops at the first value that fails. A non-numeric Waiting leaves all
                // three at their defaults, and an absent New line reads as "" and throws, leaving
                // New and Old at -1 while Waiting keeps its parsed value.
                Waiting = int.Parse(packet["Waiting"]);
                New = int.Parse(packet["New"]);
                Old = int.Parse(packet["Old"]);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Event data for a DBGet result. It is built both from a DBGetResponse event and from an Error
    /// response "Database entry not found"; in the second case Value is "" unless that packet has a
    /// Val line.
    /// </summary>
    public class DbGetResponseEventArgs : EventArgs
    {
        /// <summary>
        /// GetVariable and SetDatabaseVariable send ActionID as "family/key", so this field can tie
        /// a reply to the entry it was asked for when the reply carries that ActionID.
        /// </summary>
        public readonly string ActionID;
        public readonly string Family;
        public readonly string Key;
        public readonly string Value;
        
        public DbGetResponseEventArgs(AsteriskPacket packet)
        {
            ActionID = packet["ActionID"];
            Family = packet["Family"];
            Key = packet["Key"];
            Value = packet["Val"];
        }
    }

    /// <summary>
    /// Event data for the three parking packets that HandlePacket sends to OnChannelParked.
    /// </summary>
    public class ParkedEventArgs : EventArgs
    {
        public readonly string Extension;
        public readonly string Channel;
        public readonly string From;
        /// <summary>
        /// Timeout is the only field here that is not readonly, so a handler can overwrite it.
        /// </summary>
        public string Timeout;
        public readonly string CallerID;
        public readonly string CallerIDName;
        public readonly string Event;

        public ParkedEventArgs(AsteriskPacket packet)
        {
            // Prefix lookup: "Exten" also matches an "Extension" line if that line comes first.
            Extension = packet["Exten"];
            Channel = packet["Channel"];
            From = packet["From"];
            Timeout = packet["Timeout"];
            CallerID = packet["CallerID"];
            CallerIDName = packet["CallerIDName"];
            Event = packet["Event"];
        }
    }

    /// <summary>
    /// Event data for a Cdr packet, copied as strings with no parsing of times or durations.
    /// </summary>
    public class CdrEventArgs : EventArgs
    {
        public readonly string Privilege;
        public readonly string AccountCode;
        public readonly string Source;
        public readonly string Channel;
        public readonly string Destination;
        public readonly string DestinationContext;
        public readonly string DestinationChannel;
        public readonly string CallerID;
        public readonly string LastApplication;
        public readonly string LastData;
        public readonly string StartTime;
        public readonly string AnswerTime;
        public readonly string EndTime;
        public readonly string Duration;
        public readonly string BillableSeconds;
        public readonly string Disposition;
        public readonly string AMAFlags;
        public readonly string UniqueID;
        public readonly string UserField;

        public CdrEventArgs(AsteriskPacket packet)
        {
            Privilege = packet["Privilege"];
            AccountCode = packet["AccountCode"];
            Source = packet["Source"];
            Channel = packet["Channel"];
            // Prefix lookup: "Destination" takes the first line starting with that text, which can
            // be DestinationContext or DestinationChannel if either comes before the Destination
            // line.
            Destination = packet["Destination"];
            DestinationContext = packet["DestinationContext"];
            DestinationChannel = packet["DestinationChannel"];
            CallerID = packet["CallerID"];
            LastApplication = packet["LastApplication"];
            LastData = packet["LastData"];
            StartTime = packet["StartTime"];
            AnswerTime = packet["AnswerTime"];
            EndTime = packet["EndTime"];
            Duration = packet["Duration"];
            BillableSeconds = packet["BillableSeconds"];
            Disposition = packet["Disposition"];
            AMAFlags = packet["AMAFlags"];
            UniqueID = packet["UniqueID"];
            UserField = packet["UserField"];
        }
    }

    #endregion data objects

    /// <summary>
    /// One manager session bound to a single socket. Incoming packets are handled in the
    /// asynchronous receive callback, so every event is raised on the thread that completes the
    /// receive.
    /// </summary>
    public class AsteriskConnection
    {
        public event AuthenticatedHandler OnAuthenticated;
        public event ConnectedHandler OnConnected;
        public event DisconnectedHandler OnDisconnected;
        public event DBGetResponseHandler OnDBGetResponse;
        public event CallHangupHandler OnChannelHangup;
        public event ChannelStartedHandler OnChannelStarted;
        public event ChannelStateChangeHandler OnChannelStateChange;
        public event ChannelParkHandler OnChannelParked;
        public event CallNextPriorityHandler OnCallNextPriority;
        public event CdrHandler OnCdr;
        public event MailBoxCountHandler OnMailBoxCount;
        public event MessageWaitingHandler OnMessageWaiting;
        public event Newcallerid OnNewcallerid;
        public event DialHandler OnDial;
        public event PeerStatusChangeHandler OnPeerStatusChange;
        public event Link OnLink;

        public int ConnectionID = -1;
        /// <summary>
        /// Selects where OnDataReceived sends a finished packet: to HandleAuthenticateState while
        /// false and to HandlePacket while true. A successful login in either role sets it, and
        /// Disconnect clears it.
        /// </summary>
        public bool Authenticated = false;
        public int VoicemailOld = 0;
        public int VoicemailNew = 0;
        public int VoicemailWaiting = 0;
        public bool userdisconnect = false;

        string address = string.Empty;
        string username = string.Empty;
        string password = string.Empty;
        
        private Socket MySocket;
        /// <summary>
        /// Received text not yet consumed; a partial line stays here until a later receive
        /// completes it.
        /// </summary>
        private StringBuilder StringBuffer = new StringBuilder(1024);
        /// <summary>
        /// Replaced by the address that AuthenticateServer returns when a peer logs in to this
        /// side.
        /// </summary>
        public string AsteriskId = "0";
        /// <summary>
        /// Searched by getCallbyId.
        /// </summary>
        public List<Call> Calls = new List<Call>();
        /// <summary>
        /// Lines of the packet being assembled, each with its "\r\n". HandlePacket reads this field
        /// directly, so it must run before packetdata is reset.
        /// </summary>
        private string packetdata = "";
        public AsyncCallback pfnWorkerCallBack; 
        /// <summary>
        /// Reused by every receive. Only one receive is pending at a time because WaitForData is
        /// called again only after the previous data has been consumed.
        /// </summary>
        private byte[] ReceiveBuffer = new byte[1024];
        public bool Reconnect = false;

        /// <summary>
        /// Takes an already connected socket and arms the first receive before returning; a failure
        /// here is only written to the console.
        /// </summary>
        public AsteriskConnection(Socket socket)
        {
            pfnWorkerCallBack = new AsyncCallback(OnDataReceived);
            try
            {
                MySocket = socket;
                WaitForData();
            }
            catch (Exception ex)
            {
                Console.WriteLine("AsteriskConnection Socket Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Arms one asynchronous receive into ReceiveBuffer. OnDataReceived calls this again after
        /// each batch, which keeps the loop going, and a SocketException ends the session through
        /// Disconnect.
        /// </summary>
        public void WaitForData()
        {
            try
            {
                if (pfnWorkerCallBack == null)
                {
                    pfnWorkerCallBack = new AsyncCallback(OnDataReceived);
                }

                MySocket.BeginReceive(ReceiveBuffer, 0, ReceiveBuffer.Length, SocketFlags.None, pfnWorkerCallBack, null);
            }
            catch (SocketException se)
            {
                PRINONIAService.ServiceStatics.DebugOut("AsteriskConnection_WaitForData", se.Message);
                this.Disconnect("The connection to the server was lost.");
            }
        }

        /// <summary>
        /// Completion of each receive. Bytes are appended to StringBuffer, each complete CRLF line
        /// moves into packetdata, and a blank line ends a packet. For example, receiving "Event:
        /// Hangup\r\nUniqueid: 17.3\r\n\r\nEv" yields two lines and then a blank one that
        /// dispatches them as one packet, while "Ev" waits in StringBuffer for the next receive.
        /// </summary>
        private void OnDataReceived(IAsyncResult ar)
        {
            string line="";

            try
            { 
                // When the socket no longer reports connected, nothing is read and no new receive
                // is armed, which ends the loop.
                if (MySocket.Connected)
                {
                    int iRx = MySocket.EndReceive(ar);
                    // Zero bytes means the remote side closed the connection.
                    if (iRx == 0)
                    {
                        Disconnect("The connection to the server was lost.");
                        return;
                    }

                    if (iRx > 0)
                    {
                        // Decoded as ASCII, so bytes above 127 become "?".
                        StringBuffer.Append(ASCIIEncoding.ASCII.GetString(ReceiveBuffer, 0, iRx));
                        while (StringBuffer.ToString().IndexOf("\r\n") > -1)
                        {
                            // Only the first line is taken on each pass; it is removed with its
                            // "\r\n" at the bottom of the loop, so lines are consumed in order.
                            line = System.Text.RegularExpressions.Regex.Split(StringBuffer.ToString(), "\r\n")[0];
                            try
                            {
                                // Every line, the closing blank one included, is appended before
                                // the checks, so packetdata ends with "\r\n\r\n" when it is
                                // dispatched.
                                packetdata += line + "\r\n";
                                if (line == "")
                                {
                                    if (Authenticated)
                                    {
                                        HandlePacket();
                                    }
                                    else
                                    {
                                        HandleAuthenticateState(packetdata);
                                    }
                                    // Logged after dispatch. The value of any line starting
                                    // "Secret:" is replaced by asterisks, so a peer's login
                                    // password does not reach the log.
                                    Statics.DebugOut(Regex.Replace(packetdata, "(?m)^Secret:[^\r\n]*", "Secret: ********"));
                                    packetdata = "";
                                }
                                else if (line == "Asterisk Call Manager/1.0" ||
                                    line == "Asterisk Call Manager/1.1")
                                {
                                    // The greeting line is not a full packet; seeing it makes this
                                    // side log in with the configured credentials. The greeting
                                    // also stays in packetdata and becomes the first line of the
                                    // next packet, the login reply, where prefix lookup still
                                    // finds Response.
                                    SendPacket(AsteriskPackets.LoginPacket(PRINONIAService.ServiceStatics.Connections.ConnectUsername,
                                        PRINONIAService.ServiceStatics.Connections.ConnectPassword));
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while handling a line logs that line, disconnects
                                // and returns without arming another receive.
                                PRINONIAService.ServiceStatics.DebugOut("prinonia", "AsteriskConnection:\r\n" +
                                    line + "\r\nException is: " + ex.ToString());
                                this.Disconnect("PRINONIA encountered an error and needs to be reconnected.");
                                return;
                            }

                            // Removes the consumed line and its two-character "\r\n" from the
                            // front of the buffer.
                            StringBuffer.Remove(0, StringBuffer.ToString().IndexOf("\r\n") + 2);
                        }
                    }
                    // Re-arming only after the whole buffer is processed keeps ReceiveBuffer from
                    // being overwritten while it is still being read.
                    this.WaitForData();
                }
            }
            catch (ObjectDisposedException)
            {
                // Reached when the socket was closed, for example by Disconnect, while a receive
                // was pending; the loop ends without calling Disconnect again.
                PRINONIAService.ServiceStatics.DebugOut("OnDataReceived", "Socket has been closed\n");
            }
            catch (SocketException e)
            {
                if (e.ErrorCode == (int)SocketError.ConnectionReset)
                {
                    string.Concat("Client ", AsteriskId, " Disconnected\n");
                }
                else
                {
                    PRINONIAService.ServiceStatics.DebugOut("AsteriskListener", "Unknown error " + e.ErrorCode);
                }
                // A connection reset and any other socket error both end in Disconnect.
                this.Disconnect("The connection to the server was lost.");
            }
            catch (Exception exc)
            {
                PRINONIAService.ServiceStatics.DebugOut("AsteriskListener", "AsteriskConnection_AsynchReadCallback: " +
                    exc.ToString());
                // Other errors disconnect with a null reason, so OnDisconnected handlers can
                // receive null.
                this.Disconnect(null);
            }
        }

        /// <summary>
        /// Handles packets received before authentication, in one of two roles. A peer that sends
        /// Action: Login is checked with AuthenticateServer and answered with an accepted or
        /// rejected message. A Response: Success is taken as the reply to this side's own login and
        /// raises OnAuthenticated. Any other packet ends the connection.
        /// </summary>
        private void HandleAuthenticateState(string packetData)
        {
            AsteriskPacket apacket = new AsteriskPacket(packetData);

            if (apacket["Action"] == "Login")
            {
                string Username = apacket["Username"];
                string Password = apacket["Secret"];
                string AsteriskAddress = null;
                // On success, AuthenticateServer gives back the address that becomes AsteriskId.
                if (PRINONIAService.ServiceStatics.Data.AuthenticateServer(Username, Password, out AsteriskAddress))
                {
                    AsteriskId = AsteriskAddress;
                    Authenticated = true;
                    this.Send("Message: Authentication accepted\r\n\r\n");
                }
                else
                {
                    this.Send("Message: Authentication rejected\r\n\r\n");
                    // The rejection is sent before closing so the peer receives it.
                    Disconnect("Authentication was rejected.");
                }
            }
            else if (apacket["Response"] == "Success")
            {
                // Client path; OnAuthenticated is raised only here, not when a peer is accepted in
                // the Login branch.
                Authenticated = true;
                if (OnAuthenticated != null)
                {
                    OnAuthenticated(this, EventArgs.Empty);
                }
            }
            else
            {
                Disconnect("Please check the username and/or password you " +
                    "are attempting to sign on with.");
            }
        }

        private void HandleAuthenticatedState(string line)
        {
        }

        /// <summary>
        /// Dispatches one authenticated packet from packetdata. The three switches are independent,
        /// so one packet can match more than one, and a packet that matches none raises nothing.
        /// </summary>
        public void HandlePacket()
        {
            AsteriskPacket apacket = new AsteriskPacket(packetdata);

            switch (apacket["Message"])
            {
                case "Authentication accepted":
                    // Sets the flag, although OnDataReceived calls this method only once the flag
                    // is already true.
                    Authenticated = true;
                    break;
                case "Mailbox Message Count":
                    MailBoxCountEventArgs e = new MailBoxCountEventArgs(apacket);
                    if (OnMailBoxCount != null)
                    {
                        OnMailBoxCount(this, e);
                    }
                    break;
            }

            switch(apacket["Response"])
            {
                case "Error":
                    // A failed DBGet comes back as an Error response; it is also passed to
                    // OnDBGetResponse, so a lookup of a missing key still produces a handler call.
                    switch(apacket["Message"])
                    {
                        case "Database entry not found":
                            if (OnDBGetResponse != null)
                            {
                                OnDBGetResponse(this, new DbGetResponseEventArgs(apacket));
                            }
                            break;
                    }
                    break;
            }

            // Event names are matched exactly and case-sensitively; unlisted events are ignored.
            switch (apacket["Event"])
            {
                case "DBGetResponse":
                    if (OnDBGetResponse != null)
                    {
                        OnDBGetResponse(this, new DbGetResponseEventArgs(apacket));
                    }
                    break;

                case "Cdr":
                    if (OnCdr != null)
                    {
                        OnCdr(this, new CdrEventArgs(apacket));
                    }
                    break;

                case "Dial":
                    if (OnDial != null)
                    {
                        OnDial(this, new DialEventArgs(apacket));
                    }
                    break;

                case "Link":
                    if (OnLink != null)
                    {
                        OnLink(this, new LinkEventArgs(apacket));
                    }
                    break;

                case "MessageWaiting":
                    if (OnMessageWaiting != null)
                    {
                        OnMessageWaiting(this, new MessageWaitingEventArgs(apacket));
                    }
                    break;

                case "NewCallerid":
                    if (OnNewcallerid != null)
                    {
                        OnNewcallerid(this, new NewcalleridEventArgs(apacket));
                    }
                    break;

                case "Newchannel":
                    if (OnChannelStarted != null)
                    {
                        OnChannelStarted(this, new CallStartedEventArgs(apacket));
                    }
                    break;

                case "Newexten":
                    if (OnCallNextPriority != null)
                    {
                        OnCallNextPriority(this, new CallNextPriorityEventArgs(apacket));
                    }
                    break;

                case "Newstate":
                    if (OnChannelStateChange != null)
                    {
                        OnChannelStateChange(this, new CallStateChangeEventArgs(apacket));
                    }
                    break;

                case "Hangup":
                    if (OnChannelHangup != null)
                    {
                        OnChannelHangup(this, new CallHangupEventArgs(apacket));
                    }
                    break;

                // Three parking events share one handler; ParkedEventArgs.Event tells them apart.
                case "ParkedCall":
                case "ParkedCallGiveUp":
                case "UnParkedCall":
                    if (OnChannelParked != null)
                    {
                        OnChannelParked(this, new ParkedEventArgs(apacket));
                    }
                    break;

                case "PeerStatus":
                    if (OnPeerStatusChange != null)
                    {
                        OnPeerStatusChange(this, new PeerStatusChangeEventArgs(apacket));
                    }
                    break;
            }
            apacket = null;
        }

        /// <summary>
        /// Returns the text of the first line starting with propertyname, skipping the name plus
        /// two characters, which assumes a "Name: value" layout. GetValue("Key: 42\r\n", "Key")
        /// returns "42". Unlike AsteriskPacket it does not search for the colon, and it returns ""
        /// when no line matches.
        /// </summary>
        public string GetValue(string packet, string propertyname)
        {
            string[] props = Regex.Split(packet, "\r\n");

            for (int i = 0; i < props.Length; i++)
            {
                if (props[i].StartsWith(propertyname))
                {
                    return props[i].Substring(propertyname.Length + 2);
                }
            }

            return "";
        }

        /// <summary>
        /// Sends every packet except this one exact error text, which is dropped.
        /// </summary>
        public void SendPacket(string packet)
        {
            if (packet == "Response: Error\r\nMessage: Missing action in request\r\n\r\n")
            {
            }
            else
            {
                this.Send(packet);
            }
        }

        /// <summary>
        /// Removes CR and LF so a value cannot end its header line or insert the blank line that
        /// ends a packet. Null is returned as null, and string concatenation then turns it into an
        /// empty value.
        /// </summary>
        private static string HeaderValue(string value)
        {
            return value == null ? value : value.Replace("\r", "").Replace("\n", "");
        }

        /// <summary>
        /// Requests a database value with a DBGet action. The family is trimmed and lower-cased,
        /// while the key is only stripped of line breaks; a null family throws at Trim. Family "
        /// Blocked " with key "100" sends ActionID "blocked/100", Family "blocked" and Key "100".
        /// The answer arrives later through HandlePacket as OnDBGetResponse.
        /// </summary>
        public void GetVariable(string family, string key)
        {
            family = HeaderValue(family.Trim().ToLower());
            key = HeaderValue(key);
            string line = "ActionID: " + family + "/" + key + "\r\n" +
            "Action: DBGet\r\nFamily: " + family + "\r\nKey: " + key + "\r\n\r\n";
            this.Send(line);
        }

        /// <summary>
        /// An empty or null value deletes the key with DBDel. Otherwise the value is stored with
        /// DBPut. The family is lower-cased here, as in GetVariable.
        /// </summary>
        public void SetDatabaseVariable(string family, string key, string val)
        {
            family = HeaderValue(family.Trim().ToLower());
            key = HeaderValue(key);
            // The ActionID "family/key" is the same one GetVariable uses for that entry.
            string header = "ActionID: " + family + "/" + key + "\r\n";
            if (val == null || val == "")
            {
                header += "Action: DBDel\r\nFamily: " + family + "\r\nKey: "
                    + key + "\r\n\r\n";
            }
            else
            {
                header += "Action: DBPut\r\nFamily: " + family + "\r\nKey: " +
                          key + "\r\nVal: " + HeaderValue(val) + "\r\n\r\n";
            }
            this.Send(header);
        }

        /// <summary>
        /// Sends a Setvar action for one channel; the parameter order is variable, value, channel.
        /// </summary>
        public void SetChannelVariable(string variable, string value, string channel)
        {
            string header = "Action: Setvar\r\nVariable: " + HeaderValue(variable) + "\r\nValue: " + HeaderValue(value) +
                "\r\nChannel: " + HeaderValue(channel) + "\r\n\r\n";
            this.Send(header);
        }

        /// <summary>
        /// Sends a Command action that runs "dialplan show" for a context. An empty context is only
        /// logged and nothing is sent, while a null context throws at Length. HandlePacket raises
        /// no event for a successful reply, so its output appears only in the debug log.
        /// </summary>
        public void GetDialplan(string context)
        {
            if (context.Length < 1)
            {
                PRINONIAService.ServiceStatics.DebugOut("GetDialplan", "No context Passed.");
            }
            else
            {
                string header = "Action: Command\r\nCommand: dialplan show " + HeaderValue(context) + "\r\n\r\n";
                this.Send(header);
            }
        }

        /// <summary>
        /// Writes synchronously, and only while the socket reports connected. Text is
        /// ASCII-encoded, so characters outside ASCII are sent as "?", and any exception is
        /// swallowed, so callers get no sign of a failed write.
        /// </summary>
        private void Send(string line)
        {
            try
            {
                if (MySocket.Connected)
                {
                    Byte[] byData = System.Text.Encoding.ASCII.GetBytes(line);
                    MySocket.Send(byData);
                    byData = null;
                    line = null;
                }
            }
            catch { }
        }

        void SendComplete(IAsyncResult ar)
        {
        }

        /// <summary>
        /// Ends the session: clears Reconnect and Authenticated and closes the socket.
        /// OnDisconnected is raised afterwards with the given reason, which may be null, even if
        /// the steps before it throw.
        /// </summary>
        public void Disconnect(string disconnectreason)
        {
            try
            {

                this.Reconnect = false;
                PRINONIAService.ServiceStatics.DebugOut("AsteriskConnection_Disconnect", "Client disconnected from " +
                    this.MySocket.RemoteEndPoint.ToString());
                this.Authenticated = false;
                this.MySocket.Close();
            }
            catch { }
            if (OnDisconnected != null)
            {
                OnDisconnected(this, new ConnectionEventArgs(disconnectreason));
            }
        }

        /// <summary>
        /// Looks up a call in this connection's own list.
        /// </summary>
        public Call getCallbyId(string uniqueid)
        {
            return getCallbyId(this, uniqueid);
        }
         
        /// <summary>
        /// Reduces uniqueid to its part before the first "." and returns the first entry in
        /// connection.Calls whose Id equals it, or null if none does. "1234567890.42" is compared
        /// with the Id "1234567890".
        /// </summary>
        public Call getCallbyId(AsteriskConnection connection, string uniqueid)
        {
            string internalid=getCallId(uniqueid);
            for (int i=0;i<connection.Calls.Count;i++) {
                if (connection.Calls[i].Id == internalid) {
                    return connection.Calls[i];
                } 
            }
            return null;
        }

        /// <summary>
        /// Only a dot after the first character counts: ".5" and "77" are returned unchanged, while
        /// "77.5" gives "77".
        /// </summary>
        public string getCallId(string uniqueid)
        {
            if (uniqueid.IndexOf(".")>0)
            {
                return uniqueid.Substring(0, uniqueid.IndexOf("."));
            }
            else
            {
                return uniqueid;
            }
            
        }

    }
}
