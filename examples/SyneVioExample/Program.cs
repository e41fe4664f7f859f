using System;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using SyneVio.Connections;

namespace SyneVioExample
{
    /// <summary>
    /// SyneVio's example. With no arguments it opens a search window: a skinned form holding a
    /// search bar. With "host:port user secret" it signs in to an Asterisk manager, prints every
    /// event it receives and one database round trip, then disconnects.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Set only by OnDisconnected; Main blocks on it so the process stays alive while the
        /// connection's events arrive.
        /// </summary>
        static readonly ManualResetEvent done = new ManualResetEvent(false);

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the search window opened below.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                PRINONIA.Settings.UserSettings.InitSettings();
                SyneVio.SkinnedForm form = new SyneVio.SkinnedForm();
                form.FormTitle.Text = "Search";
                form.Size = new System.Drawing.Size(260, 60);
                form.Location = new System.Drawing.Point(40, 40);
                SyneVio.Interface.SearchBar bar = new SyneVio.Interface.SearchBar();
                bar.Location = new System.Drawing.Point(5, 25);
                bar.Width = 250;
                form.Controls.Add(bar);
                bar.BringToFront();
                System.Windows.Forms.Application.Run(form);
                return 0;
            }
            // args[0] must be "host:port": without a colon hostPort[1] throws, and a non-numeric
            // port makes int.Parse throw.
            string[] hostPort = args[0].Split(':');
            PRINONIAService.ServiceStatics.Connections = new ConnectionManager();
            PRINONIAService.ServiceStatics.Connections.ConnectUsername = args[1];
            PRINONIAService.ServiceStatics.Connections.ConnectPassword = args[2];

            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(hostPort[0], int.Parse(hostPort[1]));
            AsteriskConnection connection = new AsteriskConnection(socket);
            // Print must stay public and static. GetMethod("Print") finds only public members, and
            // CreateDelegate throws if Print does not fit each event's handler type.
            foreach (EventInfo e in typeof(AsteriskConnection).GetEvents())
                e.AddEventHandler(connection, Delegate.CreateDelegate(e.EventHandlerType, typeof(Program).GetMethod("Print")));
            connection.OnAuthenticated += delegate
            {
                Console.WriteLine("Logged in as " + args[1]);
                connection.SetDatabaseVariable("example", "greeting", "hello");
                connection.GetVariable("example", "greeting");
            };
            connection.OnDBGetResponse += (sender, e) =>
            {
                Console.WriteLine("Database example/greeting = " + e.Value);
                connection.Disconnect("Example finished.");
            };
            connection.OnDisconnected += (sender, e) => { Console.WriteLine("Disconnected: " + e.Reason); done.Set(); };
            // Exit code 1 means no disconnect arrived within 10 seconds.
            return done.WaitOne(10000) ? 0 : 1;
        }

        /// <summary>
        /// Prints an event with the fields its arguments hold.
        /// </summary>
        public static void Print(object sender, EventArgs e)
        {
            Console.WriteLine(e.GetType().Name + ": " + string.Join(", ",
                e.GetType().GetFields().Select(f => f.Name + "=" + f.GetValue(e))));
        }
    }
}
