// Stand-in for the Asterisk PBX's manager interface (a phone server that cannot run here).
// Usage: mono Asterisk.exe <port> <user> <secret> [events-file]
// Listens on 127.0.0.1:<port>, greets with "Asterisk Call Manager/1.1", answers Login for the one
// account given, keeps DBPut/DBDel/DBGet in memory, answers Setvar, Command and Logoff, and after a
// good login sends each packet of the events file (packets separated by a blank line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Asterisk
{
    class Program
    {
        static string user;
        static string secret;
        static string[] events = new string[0];
        static readonly Dictionary<string, string> database = new Dictionary<string, string>();

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Asterisk.exe <port> <user> <secret> [events-file]");
                return 2;
            }
            user = args[1];
            secret = args[2];
            if (args.Length > 3)
                events = File.ReadAllText(args[3]).Replace("\r\n", "\n").Trim().Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                // The version in the greeting is fixed here; Asterisk reports the version of its
                // own manager interface.
                Send(stream, "Asterisk Call Manager/1.1\r\n");
                Dictionary<string, string> packet;
                while ((packet = ReadPacket(reader)) != null)
                {
                    bool goOn;
                    lock (database)
                        goOn = Answer(stream, packet);
                    if (!goOn)
                        return;
                }
            }
        }

        /// <summary>Answers one action; false ends the session.</summary>
        static bool Answer(NetworkStream stream, Dictionary<string, string> p)
        {
            string action = Get(p, "Action").ToLowerInvariant();
            string id = p.ContainsKey("ActionID") ? "ActionID: " + p["ActionID"] + "\r\n" : "";
            string key = Get(p, "Family") + "/" + Get(p, "Key");
            Console.WriteLine("Action: " + Get(p, "Action"));
            switch (action)
            {
                case "login":
                    if (Get(p, "Username") != user || Get(p, "Secret") != secret)
                    {
                        Send(stream, "Response: Error\r\n" + id + "Message: Authentication failed\r\n\r\n");
                        return false;
                    }
                    Send(stream, "Response: Success\r\n" + id + "Message: Authentication accepted\r\n\r\n");
                    foreach (string e in events)
                        Send(stream, e.Replace("\n", "\r\n") + "\r\n\r\n");
                    return true;
                case "dbput":
                    database[key] = Get(p, "Val");
                    Send(stream, "Response: Success\r\n" + id + "Message: Updated database successfully\r\n\r\n");
                    return true;
                case "dbdel":
                    Send(stream, database.Remove(key)
                        ? "Response: Success\r\n" + id + "Message: Key deleted successfully\r\n\r\n"
                        : "Response: Error\r\n" + id + "Message: Database entry not found\r\n\r\n");
                    return true;
                case "dbget":
                    string val;
                    if (!database.TryGetValue(key, out val))
                    {
                        Send(stream, "Response: Error\r\n" + id + "Message: Database entry not found\r\n\r\n");
                        return true;
                    }
                    Send(stream, "Response: Success\r\n" + id + "Message: Result will follow\r\n\r\n");
                    Send(stream, "Event: DBGetResponse\r\nFamily: " + Get(p, "Family") + "\r\nKey: " + Get(p, "Key") + "\r\nVal: " + val + "\r\n" + id + "\r\n");
                    return true;
                // Setvar and Command only answer Success here. Nothing is set or run, whereas
                // Asterisk sets the variable or returns the command's output.
                case "setvar":
                case "command":
                    Send(stream, "Response: Success\r\n" + id + "\r\n");
                    return true;
                case "logoff":
                    Send(stream, "Response: Goodbye\r\n" + id + "\r\n");
                    return false;
                default:
                    Send(stream, "Response: Error\r\n" + id + "Message: Invalid/unknown command\r\n\r\n");
                    return true;
            }
        }

        static string Get(Dictionary<string, string> p, string name)
        {
            string value;
            return p.TryGetValue(name, out value) ? value : "";
        }

        /// <summary>Reads "Key: Value" lines up to a blank line; null at the end of the stream.</summary>
        static Dictionary<string, string> ReadPacket(StreamReader reader)
        {
            Dictionary<string, string> packet = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line == "")
                {
                    if (packet.Count > 0)
                        return packet;
                    continue;
                }
                int colon = line.IndexOf(':');
                if (colon > 0)
                    packet[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return null;
        }

        static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
