/*
 * Exercises the persistence layer through its shared static stores: UserSettings, the service
 * database reached via ServiceStatics.Data, and the per-user store Statics.Data. Each test writes
 * through the public API and then reads the value back. A few tests also count rows with raw
 * SQLite queries on the service connection. Because the stores outlive a test, names are made
 * distinct with Unique and counts are checked as lower bounds. Tests that reach code which sends
 * or resolves endpoints first install a fresh ConnectionManager in ServiceStatics.Connections.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using agsXMPP;
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;
using Mono.Data.SqliteClient;
using PRINONIA.Settings;
using PRINONIAService;
using SyneVio;
using SyneVio.Connections;
using SyneVio.Objects;
using Xunit;
using static PRINONIA.Tests.TestSupport;

namespace PRINONIA.Tests
{
    public class SyneVioDataTests
    {
        /// <summary>
        /// Every call returns the same static instance, so rows written by one test stay visible to
        /// later ones.
        /// </summary>
        private static ServiceDataSet Service
        {
            get { return ServiceStatics.Data; }
        }

        /// <summary>
        /// Binds value to the single ":value" parameter, runs the query and converts the scalar to
        /// int. Only the command is disposed; the connection stays with the service.
        /// </summary>
        private static int CountRows(string sql, string value)
        {
            using (SqliteCommand command = new SqliteCommand(sql, Service.dbconnection))
            {
                command.Parameters.Add(":value", value);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        [Fact]
        public void UserSettingsSavedAreReadBackByTheNextInit()
        {
            // Clearing first makes InitSettings build fresh VariablePro objects rather than reuse
            // ones cached by an earlier test.
            UserSettings.Variables.Clear();
            UserSettings.InitSettings();
            VariablePro update = UserSettings.GetVariable("Update");
            // Flipping between "No" and "Yes" makes the new value differ from whatever is stored,
            // so HasChanged is set whatever an earlier run left.
            string next = update.Value == "No" ? "Yes" : "No";
            update.Value = next;
            string company = Unique("Company");
            UserSettings.GetVariable("LicenseCompany").Value = company;
            Assert.True(update.HasChanged);

            UserSettings.SaveSettings();

            Assert.False(update.HasChanged);
            // LicenseCompany is read back from the service database under "prinonia", while Update
            // is checked in the per-user store.
            Assert.Equal(company, Service.GetSetting("prinonia", "LicenseCompany"));
            // The per-user value is polled for up to five seconds instead of read once, because
            // background work makes this condition true.
            WaitFor(() => Statics.Data.GetSetting("Update") == next);
            UserSettings.Variables.Clear();
            UserSettings.InitSettings();
            VariablePro again = UserSettings.GetVariable("Update");
            // A different instance with the same value shows the second InitSettings really read
            // from storage.
            Assert.NotSame(update, again);
            Assert.True(again.IsSet);
            Assert.Equal(next, again.Value);
            Assert.Equal(company, UserSettings.GetVariable("LicenseCompany").Value);
        }

        [Fact]
        public void DropdownValueKeepsTheCurrentPartAndChangesAreTracked()
        {
            VariablePro v = new VariablePro();
            // Per the asserts, assigning the comma list "no,Yes,No" keeps only its first part,
            // "no", as Value and marks the variable changed.
            v.Value = "no,Yes,No";
            Assert.Equal("no", v.Value);
            Assert.True(v.HasChanged);
            v.SaveChanges();
            // After SaveChanges, assigning the saved value again is not a change; only a different
            // value sets HasChanged.
            v.Value = "no";
            Assert.False(v.HasChanged);
            v.Value = "Yes";
            Assert.True(v.HasChanged);
        }

        [Fact]
        public void UnknownSettingNameGivesOneNewVariable()
        {
            string name = Unique("Unknown");
            VariablePro created = UserSettings.GetVariable(name);
            Assert.Equal(name, created.SaveName);
            Assert.Null(created.Value);
            // The second lookup returns the same instance, so the first call registered the new
            // variable instead of creating one per call.
            Assert.Same(created, UserSettings.GetVariable(name));
        }

        [Fact]
        public void PerUserStoreKeepsSettingsAndConnections()
        {
            string name = Unique("conn");
            int id = Statics.Data.AddConnection(name, "asterisk");
            Assert.True(id > 0);
            Assert.Equal(id, Statics.Data.GetConnectionID(name));
            // Looking up a connection name that was never added gives -1, not an exception.
            Assert.Equal(-1, Statics.Data.GetConnectionID(Unique("none")));
            // Only a lower bound, since earlier tests leave connections in the shared store.
            Assert.True(Statics.Data.GetCount() >= 1);
            Assert.Equal(name, Statics.Data.GetConnectionSetting(id, "name"));
            Statics.Data.SetConnectionSetting(id, "type", "sip");
            Assert.Equal("sip", Statics.Data.GetConnectionSetting(id, "type"));
            Statics.Data.SetConnectionSetting(id, "host", "pbx1");
            // After two writes to the same key, the later value is the one read back.
            Statics.Data.SetConnectionSetting(id, "host", "pbx2");
            Assert.Equal("pbx2", Statics.Data.GetConnectionSetting(id, "host"));
            // The three-argument forms return the given default when the key is absent.
            Assert.Equal("fallback", Statics.Data.GetConnectionSetting(id, Unique("missing"), "fallback"));
            Assert.Equal("fallback", Statics.Data.GetSetting(Unique("missing"), "fallback"));
        }

        [Fact]
        public void ContactDirectoryFindsRemovesAndClears()
        {
            string source = Unique("Source");
            string name = Unique("Ann Example ");
            Service.SetContactData("id-1", "prinonia", source, name, "555 0100 77");
            Service.SetContactData("id-2", "prinonia", source, name, "555 0199 88");

            // Substring(4, 10) of "Ann Example xxxxxxxx" is "Example " plus two random characters,
            // so a fragment from inside the name finds both contacts.
            Assert.Equal(2, Service.ContactsGet(name.Substring(4, 10)).Rows.Count);
            // "0199 8" spans the space in the second number, so number search matches the text as
            // stored.
            DataTable byNumber = Service.ContactsGet("0199 8");
            Assert.Contains(byNumber.Rows.Cast<DataRow>(), r => (string)r["name"] == name);
            // A search with no match still returns a table, with zero rows.
            Assert.Empty(Service.ContactsGet(name + "%x").Rows);

            // Removal is by contact id, so the same-named id-1 remains.
            Service.ContactRemoveById("id-2");
            Assert.Single(Service.ContactsGet(name).Rows);
            // ContactsClear returns how many rows it removed for the source: one, since id-2 is
            // already gone.
            Assert.Equal(1, Service.ContactsClear(source));
            Assert.Empty(Service.ContactsGet(name).Rows);
        }

        [Fact]
        public void ServerCredentialsAuthenticateLogins()
        {
            string address = Unique("pbx");
            Service.UpdateServerCredentials(address, "secret");
            string serverid;
            Assert.True(Service.AuthenticateServer(address, "secret", out serverid));
            // A matching password yields server id "0"; the wrong one below returns false and a
            // null id.
            Assert.Equal("0", serverid);
            Assert.False(Service.AuthenticateServer(address, "wrong", out serverid));
            Assert.Null(serverid);
            string storedAddress, storedPassword;
            // GetServerCredentials reads back the pair stored just above.
            Assert.True(Service.GetServerCredentials(out storedAddress, out storedPassword));
            Assert.Equal(address, storedAddress);
            Assert.Equal("secret", storedPassword);
        }

        [Fact]
        public void EndpointsSettingsMobilesAndLogAreStoredPerAddress()
        {
            // A new manager with ConnectUsername "100" lets the "Automatic" endpoint below resolve
            // to a known value.
            ServiceStatics.Connections = new ConnectionManager();
            ServiceStatics.Connections.ConnectUsername = "100";
            string address = Unique("user") + "@example";
            // Recording the channel for server 0 makes it readable both forward (endpoint, active
            // endpoint, ConnectChannel setting) and backward (owner, watches).
            Service.UpdateChannel(0, address, "SIP/100", true, 1, "Desk", false);
            Assert.Equal("SIP/100", Service.GetEndPoint("0", address));
            Assert.Equal("SIP/100", Service.GetActiveEndPoint(address));
            Assert.Equal("SIP/100", Service.GetSetting(address, "ConnectChannel"));
            Assert.Equal("0", Service.GetServerId(address));
            Assert.Equal("0", Service.GetServerId("0", address));
            Assert.Equal(address, Service.GetOwner("0", "SIP/100"));
            Assert.Contains(Service.GetWatches("0", "SIP/100").Rows.Cast<DataRow>(), r => (string)r["address"] == address);

            Service.UpdateChannel(0, address, "Automatic", true, 1, "Desk", false);
            // "Automatic" resolves to "Local/" plus ConnectUsername plus "@prinonia", here
            // "Local/100@prinonia".
            Assert.Equal("Local/100@prinonia", Service.GetEndPoint("0", address));

            VariablePro v = new VariablePro();
            v.SaveName = "Color";
            v.Value = "blue";
            Service.SaveSetting(address, v);
            v.Value = "green";
            // A second save under the same SaveName replaces the value; settings are scoped by
            // address, so another address reads null.
            Service.SaveSetting(address, v);
            Assert.Equal("green", Service.GetSetting(address, "Color"));
            Assert.Equal("green", Service.GetConnectionSetting(address, "Color"));
            Assert.Null(Service.GetSetting(Unique("other"), "Color"));

            MobileDevice mobile = new MobileDevice();
            mobile.DeviceID = "dev1";
            mobile.Name = "Phone";
            mobile.Number = "5550100";
            mobile.ConnectedAction = "forward";
            mobile.ConnectedTimeOut = 20;
            mobile.DisconnectedAction = "voicemail";
            mobile.DisconnectedTimeOut = 30;
            mobile.Status = "on";
            Service.SaveMobile(address, mobile);
            mobile.Number = "5550199";
            mobile.Status = "off";
            // The second save for the same address and DeviceID updates that device; fields not
            // changed keep their first values.
            Service.SaveMobile(address, mobile);
            MobileDevice read = Service.GetMobile(address, "dev1");
            Assert.Equal("5550199", read.Number);
            Assert.Equal(20, read.ConnectedTimeOut);
            Assert.Equal("voicemail", read.DisconnectedAction);
            Assert.Equal(30, read.DisconnectedTimeOut);
            Assert.Null(Service.GetMobile(address, "dev2"));
            // Confirms that the second save's status reached the mobiles table for this address.
            Assert.Equal(1, CountRows("select count(*) from mobiles where status='off' and address=:value", address));

            string line = Unique("log line ");
            Service.DebugOut(address, line);
            // DebugOut with an address writes a row to the log table, found by its unique text.
            Assert.Equal(1, CountRows("select count(*) from log where output=:value", line));
        }

        [Fact]
        public void CallRecordsAreSentCountedAndListedNewestFirst()
        {
            IQ sent = null;
            ServiceStatics.Connections = new ConnectionManager();
            // The handler keeps the last IQ handed to the manager, so each check sees whatever was
            // sent most recently.
            ServiceStatics.Connections.OnSend += iq => sent = iq;
            string first = Unique("1"), second = Unique("2");

            Service.CallRecordAdd("0", "pbx", "Ann", first, "12", "outgoing", "");
            // Waiting over a second makes the second record strictly newer, even if times are kept
            // to whole seconds, so newest-first order is fixed.
            Thread.Sleep(1100);
            Service.CallRecordAdd("0", "pbx", "Bob", second, "34", "incoming", "");

            CallRecordIq added = Assert.IsType<CallRecordIq>(sent);
            CallRecord record = Assert.IsType<CallRecord>(added.Query.ChildNodes.Item(0));
            Assert.Equal(second, record.Number);
            // The duration passed as the string "34" comes back as the integer 34.
            Assert.Equal(34, record.Duration);
            Assert.Equal(second, Service.GetCallRecords().Rows[0]["number"]);
            // An unknown name gives the count as the string "0".
            Assert.Equal("0", Service.GetCallRecordCount("none"));

            IQ request = new IQ();
            request.From = new Jid("client@example/desk");
            request.To = new Jid("service@example");
            Element query = new Element();
            query.TagName = "query";
            request.Query = query;
            request.From = null;
            // SendCDR answers in place: the same request object is turned into a result, filled
            // with Total and records newest first, then sent.
            Service.SendCDR(request);

            Assert.Same(request, sent);
            Assert.Contains("type=\"result\"", request.ToString());
            // Total counts every stored record, so it is at least the two added here.
            Assert.True(int.Parse((string)request.Query.Attributes["Total"]) >= 2);
            CallRecord newest = (CallRecord)request.Query.ChildNodes.Item(0);
            CallRecord previous = (CallRecord)request.Query.ChildNodes.Item(1);
            Assert.Equal(second, newest.Number);
            Assert.Equal(34, newest.Duration);
            Assert.Equal(first, previous.Number);
        }

        [Fact]
        public void LoadSettingsGivesTheSendersVariablesNotesAndEndpoints()
        {
            ServiceStatics.Connections = new ConnectionManager();
            string address = Unique("client") + "@example";
            VariablePro v = new VariablePro();
            v.SaveName = "Ring";
            v.Value = "loud";
            Service.SaveSetting(address, v);
            // Notes are written with direct SQL, as the test has no API call for them.
            using (SqliteCommand command = new SqliteCommand("insert into notes (address, name, value) values (:address, 'todo', 'call back')", Service.dbconnection))
            {
                command.Parameters.Add(":address", address);
                command.ExecuteNonQuery();
            }
            Service.UpdateChannel(0, address, "SIP/200", true, 1, "Desk", false);
            IQ iq = new IQ();
            iq.From = new Jid(address + "/desk");

            // The result holds the sender's variables, its notes and its endpoint channel, checked
            // as XML text.
            string xml = Service.LoadSettings(iq, address).ToString();

            Assert.Contains("<variables xmlns=\"PRINONIA:variables\"><variable name=\"Ring\">loud</variable></variables>", xml);
            Assert.Contains("<note name=\"todo\">call back</note>", xml);
            Assert.Contains("channel=\"SIP/200\"", xml);
        }

        [Fact]
        public void AsteriskPacketLooksUpSetsAndFramesValues()
        {
            AsteriskPacket packet = new AsteriskPacket("Event: Newchannel\r\nChannel: SIP/100-1\r\n\r\n");
            Assert.Equal("SIP/100-1", packet["Channel"]);
            // A missing key gives an empty string.
            Assert.Equal("", packet["Missing"]);
            packet["Channel"] = "SIP/200-2";
            packet["Uniqueid"] = "17.1";
            // A new key is placed first; existing keys keep their place and take the new value.
            Assert.Equal("Uniqueid: 17.1\r\nEvent: Newchannel\r\nChannel: SIP/200-2\r\n", packet.ToString());
            // Body is ToString followed by the blank terminating line.
            Assert.Equal("Uniqueid: 17.1\r\nEvent: Newchannel\r\nChannel: SIP/200-2\r\n\r\n", packet.Body);
            // Leading blank lines are dropped and the terminator is added.
            Assert.Equal("A: 1\r\n\r\n", new AsteriskPacket("\r\n\r\nA: 1").Body);
        }

        [Fact]
        public void MobileIqVariablesAndSessionIds()
        {
            var iq = new SyneVio.Objects.Settings.MobileDeviceIq(IqType.set, new Jid("a@b"));
            iq.Query.Number = "555";
            // The typed Query and the IQ base's Query are the same element.
            Assert.Same(iq.Query, ((IQ)iq).Query);
            // Serialization adds a generated id attribute before type and to.
            Assert.Matches("^<iq id=\"[^\"]+\" type=\"set\" to=\"a@b\"><mobile number=\"555\"/></iq>$", iq.ToString());

            VariableManager variables = new VariableManager(new SettingsManager(), "variables", "variable");
            Variable created = variables.Get("x");
            // Get creates an empty variable on first use and returns it again afterwards, adding
            // only one child node.
            Assert.Equal("", created.Value);
            Assert.Same(created, variables.Get("x"));
            Assert.Equal(1, variables.ChildNodes.Count);

            // Session ids are eight lowercase hex characters.
            Assert.Matches("^[0-9a-f]{8}$", SyneVio.XMPP.SessionId.CreateNewId());
        }

        [Fact]
        public void ServiceKnowsItRunsOnMonoAndWritesDebugOutput()
        {
            Assert.True(ServiceStatics.RunningOnMono);
            var writer = new System.IO.StringWriter();
            var old = Console.Out;
            // Console output is captured and restored in finally, so later output is not
            // redirected even if DebugOut throws.
            Console.SetOut(writer);
            try { ServiceStatics.DebugOut("x", "hello"); }
            finally { Console.SetOut(old); }
            // Only the text and a newline are written; the address "x" does not appear.
            Assert.Equal("hello" + Environment.NewLine, writer.ToString());
        }
    }
}
