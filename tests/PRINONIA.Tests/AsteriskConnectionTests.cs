/*
 * Drives AsteriskConnection and AsteriskListener over real loopback sockets. TestPeer plays the
 * manager side of the protocol, whose packets are CRLF-terminated header lines closed by an empty
 * line. Each connection test first calls SignIn, which installs fresh credentials in the shared
 * ServiceStatics.Connections, wraps the peer's client socket and sends the greeting line. The test
 * then reads the Login packet and answers it before sending anything else. Events are awaited
 * through wait handles with five-second limits rather than assumed to have fired when a send
 * returns, and every packet the code writes is compared as an exact string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PRINONIAService;
using SyneVio.Connections;
using Xunit;

namespace PRINONIA.Tests
{
    /// <summary>A scripted manager peer on loopback.</summary>
    sealed class TestPeer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port; the constructor reads the chosen one
        /// back from LocalEndpoint.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private Socket server;
        /// <summary>
        /// Client is the end handed to AsteriskConnection; the private server end is the one this
        /// peer scripts through Send, Read and Reset.
        /// </summary>
        public readonly Socket Client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        public TestPeer()
        {
            // Start must come before Connect so the connection is queued in the listener's
            // backlog; AcceptSocket then finds it waiting and returns the server end.
            listener.Start();
            Client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            server = listener.AcceptSocket();
        }

        public void Send(string text)
        {
            // Text goes out in one Send with no framing added, so callers supply the CRLF line
            // ends and the closing blank line themselves, or split a packet across calls on
            // purpose.
            server.Send(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>Reads one packet, up to and including its blank line.</summary>
        public string Read()
        {
            return ReadFrom(server);
        }

        public static string ReadFrom(Socket socket)
        {
            StringBuilder sb = new StringBuilder();
            byte[] one = new byte[1];
            socket.ReceiveTimeout = 5000;
            // Bytes are taken one at a time so nothing past the first CRLF CRLF is consumed, and
            // the next call starts at the next packet. The loop also ends when Receive returns 0
            // because the other side closed, returning whatever was read. The five-second
            // ReceiveTimeout makes a silent peer fail the test with a SocketException instead of
            // hanging it.
            while (!sb.ToString().EndsWith("\r\n\r\n") && socket.Receive(one) == 1)
                sb.Append((char)one[0]);
            return sb.ToString();
        }

        /// <summary>Drops the connection with a reset instead of a close.</summary>
        public void Reset()
        {
            // A linger time of zero makes Close abort the connection with a TCP reset rather than
            // an orderly shutdown, so the other end sees an abrupt failure instead of a clean end
            // of stream.
            server.LingerState = new LingerOption(true, 0);
            server.Close();
        }

        public void Dispose()
        {
            server.Close();
            Client.Close();
            listener.Stop();
        }
    }

    public class AsteriskConnectionTests
    {
        /// <summary>
        /// Replaces the global ConnectionManager so the login credentials come from this call, and
        /// wraps the client end. It hooks OnAuthenticated only when a wait handle is given, and
        /// attaches it before the greeting goes out so authentication cannot complete unobserved.
        /// </summary>
        private static AsteriskConnection SignIn(TestPeer peer, string secret, ManualResetEvent authenticated)
        {
            ServiceStatics.Connections = new ConnectionManager();
            ServiceStatics.Connections.ConnectUsername = "admin";
            ServiceStatics.Connections.ConnectPassword = secret;
            AsteriskConnection connection = new AsteriskConnection(peer.Client);
            if (authenticated != null)
                connection.OnAuthenticated += delegate { authenticated.Set(); };
            // Unlike every other packet, this greeting is one line with no closing blank line;
            // callers read the Login packet only after it has been sent.
            peer.Send("Asterisk Call Manager/1.1\r\n");
            return connection;
        }

        /// <summary>
        /// Checks the exact Login packet built from ConnectUsername and ConnectPassword, with
        /// headers in the order Action, Username, Secret. It then checks that a Success response
        /// raises OnAuthenticated and sets Authenticated.
        /// </summary>
        [Fact]
        public void ClientLogsInWithTheManagersAccount()
        {
            using (TestPeer peer = new TestPeer())
            {
                var authenticated = new ManualResetEvent(false);
                AsteriskConnection connection = SignIn(peer, "s3cret", authenticated);
                Assert.Equal("Action: Login\r\nUsername: admin\r\nSecret: s3cret\r\n\r\n", peer.Read());
                peer.Send("Response: Success\r\nMessage: Authentication accepted\r\n\r\n");
                Assert.True(authenticated.WaitOne(5000));
                Assert.True(connection.Authenticated);
            }
        }

        /// <summary>
        /// The mailbox count and Error packets here have no subscribed handler, so the test shows
        /// they are consumed without stopping the reader. Packets are handled in arrival order, so
        /// OnChannelStarted firing for the last one proves the earlier ones did not stall reading.
        /// </summary>
        [Fact]
        public void ConnectionWithoutHandlersKeepsReadingUntilThePeerResets()
        {
            using (TestPeer peer = new TestPeer())
            {
                AsteriskConnection c = SignIn(peer, "s3cret", null);
                var started = new ManualResetEvent(false);
                var disconnected = new ManualResetEvent(false);
                c.OnChannelStarted += delegate { started.Set(); };
                c.OnDisconnected += delegate { disconnected.Set(); };
                // Discards the Login packet, whose content ClientLogsInWithTheManagersAccount
                // checks.
                peer.Read();
                // A Success response without a Message line is enough to authenticate, as the
                // Authenticated check below confirms.
                peer.Send("Response: Success\r\n\r\n");
                peer.Send("Message: Mailbox Message Count\r\nMailbox: 100@default\r\nNew: 1\r\nOld: 0\r\n\r\n");
                peer.Send("Response: Error\r\nMessage: Database entry not found\r\n\r\n");
                peer.Send("Event: Newchannel\r\nChannel: SIP/100-01\r\n\r\n");
                Assert.True(started.WaitOne(5000));
                Assert.True(c.Authenticated);

                // After the reset the connection must raise OnDisconnected rather than keep
                // waiting on a dead socket.
                peer.Reset();
                Assert.True(disconnected.WaitOne(5000));
            }
        }

        /// <summary>
        /// A failed login must end the connection, give a reason addressed to the user and leave
        /// Authenticated false. The wait handle passed to SignIn is never checked; it only makes
        /// SignIn attach a handler.
        /// </summary>
        [Fact]
        public void RejectedLoginDisconnects()
        {
            using (TestPeer peer = new TestPeer())
            {
                string reason = null;
                var disconnected = new ManualResetEvent(false);
                AsteriskConnection connection = SignIn(peer, "wrong", new ManualResetEvent(false));
                connection.OnDisconnected += (s, e) => { reason = e.Reason; disconnected.Set(); };
                peer.Read();
                peer.Send("Response: Error\r\nMessage: Authentication failed\r\n\r\n");
                Assert.True(disconnected.WaitOne(5000));
                Assert.StartsWith("Please check the username", reason);
                Assert.False(connection.Authenticated);
            }
        }

        [Fact]
        public void EveryParsedEventIsRaisedWithItsFields()
        {
            using (TestPeer peer = new TestPeer())
            {
                var authenticated = new ManualResetEvent(false);
                AsteriskConnection c = SignIn(peer, "s3cret", authenticated);
                var seen = new List<string>();
                // 17 matches the packets sent below, with Newstate counted once though it is sent
                // in two pieces, and each must raise exactly one handler. Wait succeeds only after
                // all 17 signals.
                var all = new CountdownEvent(17);
                // The list is locked because handlers may run on a thread other than the test's.
                Action<string> got = text => { lock (seen) seen.Add(text); all.Signal(); };
                c.OnChannelStarted += (s, e) => got("start " + e.Channel + " " + e.ChannelID + " " + e.CallerIDName);
                c.OnChannelStateChange += (s, e) => got("state " + e.Channel + " " + e.ChannelState);
                c.OnChannelHangup += (s, e) => got("hangup " + e.Channel + " " + e.CauseReason);
                c.OnDial += (s, e) => got("dial " + e.Source + " " + e.Destination + " " + e.DestUniqueID);
                c.OnLink += (s, e) => got("link " + e.Channel1 + " " + e.Channel2);
                c.OnCallNextPriority += (s, e) => got("exten " + e.Channel + " " + e.Extension + " " + e.Application);
                c.OnNewcallerid += (s, e) => got("callerid " + e.Channel + " " + e.CallerIDNum);
                c.OnPeerStatusChange += (s, e) => got("peer " + e.Peer + " " + e.PeerStatus + " " + e.Time);
                c.OnCdr += (s, e) => got("cdr " + e.Source + " " + e.Destination + " " + e.Duration + " " + e.Disposition);
                c.OnMessageWaiting += (s, e) => got("mwi " + e.Mailbox + " " + e.Waiting + " " + e.New + " " + e.Old);
                c.OnChannelParked += (s, e) => got("park " + e.Event + " " + e.Extension + " " + e.Channel);
                // s == null records whether a sender was passed; both DB lines expect False.
                c.OnDBGetResponse += (s, e) => got("db " + (s == null) + " " + e.Family + "/" + e.Key + "=" + e.Value);
                c.OnMailBoxCount += (s, e) => got("count " + e.Mailbox + " " + e.New + " " + e.Old);
                peer.Read();
                peer.Send("Response: Success\r\nMessage: Authentication accepted\r\n\r\n");
                Assert.True(authenticated.WaitOne(5000));

                peer.Send("Event: Newchannel\r\nChannel: SIP/100-0000a1\r\nCallerIDName: Ann\r\nUniqueid: 1.1\r\n\r\n");
                // Newstate is cut mid-header and the rest sent 200 ms later, so the packet most
                // likely reaches the connection in separate reads and has to be joined before
                // parsing; the expected 'state ... 5' shows it was.
                peer.Send("Event: Newstate\r\nChannel: SIP/100-0000a1\r\nChann");
                Thread.Sleep(200);
                peer.Send("elState: 5\r\n\r\n");
                peer.Send("Event: Hangup\r\nChannel: SIP/100\r\nCause-txt: Normal Clearing\r\n\r\n");
                peer.Send("Event: Dial\r\nSource: SIP/100-01\r\nDestination: SIP/200-02\r\nDestUniqueID: 2.2\r\n\r\n");
                peer.Send("Event: Link\r\nChannel1: SIP/100-01\r\nChannel2: SIP/200-02\r\n\r\n");
                peer.Send("Event: Newexten\r\nChannel: SIP/100-01\r\nExtension: 200\r\nApplication: Dial\r\n\r\n");
                peer.Send("Event: NewCallerid\r\nChannel: SIP/100-01\r\nCallerIDNum: 555\r\n\r\n");
                peer.Send("Event: PeerStatus\r\nPeer: SIP/100\r\nPeerStatus: Registered\r\n\r\n");
                peer.Send("Event: Cdr\r\nSource: 100\r\nDestination: 200\r\nDuration: 42\r\nDisposition: ANSWERED\r\n\r\n");
                peer.Send("Event: MessageWaiting\r\nMailbox: 100@default\r\nWaiting: 1\r\nNew: 2\r\nOld: 3\r\n\r\n");
                peer.Send("Event: ParkedCall\r\nExten: 701\r\nChannel: SIP/100-01\r\n\r\n");
                // The Val header is what fills e.Value.
                peer.Send("Event: DBGetResponse\r\nFamily: f\r\nKey: k\r\nVal: v\r\n\r\n");
                // An Error response carrying a Family header is expected to surface as
                // OnDBGetResponse with empty Key and Value, giving 'db False f/='.
                peer.Send("Response: Error\r\nMessage: Database entry not found\r\nFamily: f\r\n\r\n");
                // Old: x is not a number and is expected to come out as -1.
                peer.Send("Message: Mailbox Message Count\r\nMailbox: 100@default\r\nNew: 4\r\nOld: x\r\n\r\n");
                // These three repeat Link, Newexten and NewCallerid with a Local/ channel to show
                // such names pass through unchanged.
                peer.Send("Event: Link\r\nChannel1: Local/100\r\nChannel2: SIP/200-02\r\n\r\n");
                peer.Send("Event: Newexten\r\nChannel: Local/100\r\nExtension: 201\r\nApplication: Dial\r\n\r\n");
                peer.Send("Event: NewCallerid\r\nChannel: Local/100\r\nCallerIDNum: 556\r\n\r\n");

                Assert.True(all.Wait(5000));
                // Traced from the packets, SIP channel names lose their trailing '-' part in the
                // start, dial, link, exten and callerid events, so SIP/100-0000a1 becomes SIP/100.
                // ChannelID, the Newstate channel and the parked channel keep the full name.
                // PeerStatus without a Time gives -1, Exten fills Extension, and Event keeps the
                // event name.
                Assert.Equal(new[] {
                    "start SIP/100 SIP/100-0000a1 Ann", "state SIP/100-0000a1 5", "hangup SIP/100 Normal Clearing",
                    "dial SIP/100 SIP/200 2.2", "link SIP/100 SIP/200", "exten SIP/100 200 Dial", "callerid SIP/100 555",
                    "peer SIP/100 Registered -1", "cdr 100 200 42 ANSWERED", "mwi 100@default 1 2 3", "park ParkedCall 701 SIP/100-01",
                    "db False f/k=v", "db False f/=", "count 100@default 4 -1",
                    "link Local/100 SIP/200", "exten Local/100 201 Dial", "callerid Local/100 556" }, seen);
            }
        }

        /// <summary>
        /// Each command is checked as the exact packet written to the socket, in the order the
        /// calls were made.
        /// </summary>
        [Fact]
        public void CommandsReachTheServer()
        {
            using (TestPeer peer = new TestPeer())
            {
                var authenticated = new ManualResetEvent(false);
                AsteriskConnection c = SignIn(peer, "s3cret", authenticated);
                peer.Read();
                peer.Send("Response: Success\r\n\r\n");
                Assert.True(authenticated.WaitOne(5000));

                // The family is trimmed and lower-cased, so ' Family ' becomes 'family', both in
                // its header and in the ActionID, which is built as family/key.
                c.GetVariable(" Family ", "key");
                Assert.Equal("ActionID: family/key\r\nAction: DBGet\r\nFamily: family\r\nKey: key\r\n\r\n", peer.Read());
                // CR and LF inside the value are expected to be removed, so 'v', CRLF, 'Action:
                // Logoff' arrives inside one Val header as 'vAction: Logoff' and never as a line
                // of its own.
                c.SetDatabaseVariable("Family", "key", "v\r\nAction: Logoff");
                Assert.Equal("ActionID: family/key\r\nAction: DBPut\r\nFamily: family\r\nKey: key\r\nVal: vAction: Logoff\r\n\r\n", peer.Read());
                // An empty value turns the request into DBDel with no Val header.
                c.SetDatabaseVariable("Family", "key", "");
                Assert.Equal("ActionID: family/key\r\nAction: DBDel\r\nFamily: family\r\nKey: key\r\n\r\n", peer.Read());
                // Arguments are variable, value, channel; the packet lists them as Variable,
                // Value, Channel.
                c.SetChannelVariable("DND", "yes", "SIP/100-01");
                Assert.Equal("Action: Setvar\r\nVariable: DND\r\nValue: yes\r\nChannel: SIP/100-01\r\n\r\n", peer.Read());
                // GetDialplan with an empty context is expected to send nothing; the single Read
                // that follows returns the packet for 'default', not one for the empty call.
                c.GetDialplan("");
                c.GetDialplan("default");
                Assert.Equal("Action: Command\r\nCommand: dialplan show default\r\n\r\n", peer.Read());
            }
        }

        [Fact]
        public void ListenerChecksPeerLoginsAgainstTheServersTable()
        {
            // Unique gives a login name no other test uses, so the credentials stored for it are
            // the only ones that apply.
            string address = TestSupport.Unique("pbx");
            ServiceStatics.Data.UpdateServerCredentials(address, "secret");
            // Binding a listener to port 0 and stopping it again yields a free port number for
            // AsteriskListener, whose Start takes an explicit port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            AsteriskListener listener = new AsteriskListener();
            listener.Start(port);
            try
            {
                // Each attempt uses a fresh connection: the stored secret must be accepted and a
                // wrong one rejected, each answered by a single Message packet.
                foreach (var attempt in new[] { Tuple.Create("secret", "accepted"), Tuple.Create("nope", "rejected") })
                {
                    using (Socket peer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                    {
                        peer.Connect(IPAddress.Loopback, port);
                        peer.Send(Encoding.ASCII.GetBytes("Action: Login\r\nUsername: " + address + "\r\nSecret: " + attempt.Item1 + "\r\n\r\n"));
                        Assert.Equal("Message: Authentication " + attempt.Item2 + "\r\n\r\n", TestPeer.ReadFrom(peer));
                    }
                }
            }
            finally
            {
                // Stopped in finally so a failed assertion does not leave the port bound for later
                // tests.
                listener.Stop();
            }
        }
    }
}
