/*
 * Drives WinForms controls and the external client program to check searching, dialing, launching
 * and window behaviour. Tests build forms, set text or call protected mouse handlers through
 * reflection, then pump messages or poll files until the result shows. The client runs under mono
 * and leaves a pid file and a log beside the tests; StopClient and Logged use these. Every test
 * that starts the client stops it again in finally, so a leftover process does not satisfy the
 * next test's wait.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PRINONIAService;
using SyneVio;
using SyneVio.Interface;
using Xunit;
using static PRINONIA.Tests.TestSupport;

namespace PRINONIA.Tests
{
    public class UiTests
    {
        /// <summary>The desktop client stand-in, copied beside the tests.</summary>
        internal static readonly string ClientFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The client appends a line per command it receives; Logged checks for the exact line.
        /// </summary>
        internal static readonly string ClientLog = Path.Combine(ClientFolder, "PRINONIA.log");
        /// <summary>
        /// Exists while the client runs; StopClient kills that process and deletes the file.
        /// </summary>
        private static readonly string ClientPid = Path.Combine(ClientFolder, "PRINONIA.pid");

        /// <summary>
        /// Starts PRINONIA.exe under mono and waits for it to exit, except with "/silent", which
        /// leaves it running for the test to talk to.
        /// </summary>
        internal static void RunClient(string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(ClientFolder, "PRINONIA.exe") + "\" " + args) { UseShellExecute = false }))
            {
                if (args != "/silent")
                    p.WaitForExit();
            }
        }

        private static void StopClient()
        {
            if (File.Exists(ClientPid))
            {
                // ArgumentException means the process has already gone; the file is deleted either
                // way so a later wait for it sees only a new client.
                try { Process.GetProcessById(int.Parse(File.ReadAllText(ClientPid))).Kill(); } catch (ArgumentException) { }
                File.Delete(ClientPid);
            }
        }

        internal static bool Logged(string line)
        {
            // False when no log exists yet; otherwise a whole-line match.
            return File.Exists(ClientLog) && File.ReadAllLines(ClientLog).Contains(line);
        }

        private static void Pump(Func<bool> condition)
        {
            // DoEvents on every poll lets queued window messages run, since the result only
            // appears after they are handled.
            WaitFor(() => { Application.DoEvents(); return condition(); });
        }

        private static void Raise(Control control, string method, EventArgs e)
        {
            // Calls the named non-public instance handler directly with e, imitating user input
            // without a real mouse.
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        [Fact]
        public void TypingSearchesTheDirectoryAndRendersEncodedMatches()
        {
            // Characters such as <, & and > in the name check that rendered results are
            // HTML-encoded.
            string name = Unique("<Ann & Co> ");
            ServiceStatics.Data.SetContactData("ui1", "prinonia", "UiTest", name, "555 <0100>");
            ServiceStatics.Data.SetContactData("ui2", "prinonia", "UiTest", name, "555 0101");
            try
            {
                using (Form form = new Form())
                {
                    SearchBar bar = new SearchBar();
                    form.Controls.Add(bar);
                    form.Show();
                    string html = null;
                    // Keeps the argument of the RenderItems script call, which is the HTML of the
                    // result list.
                    bar.searchresults.Browser.Document.Invoked += (script, args) => { if (script == "RenderItems") html = (string)args[0]; };

                    bar.tbSearch.Text = name;

                    Pump(() => html != null);
                    // Splitting on the item class marker gives one more piece than there are
                    // items: 3 pieces, 2 items.
                    Assert.Equal(2, html.Split(new[] { "class=\"item\"" }, StringSplitOptions.None).Length - 1);
                    Assert.Contains(System.Net.WebUtility.HtmlEncode(name), html);
                    Assert.Contains("&lt;Ann &amp; Co&gt;", html);
                    Assert.Contains("555 &lt;0100&gt;", html);
                }
            }
            finally
            {
                // Removes this test's contacts by source even when an assert fails.
                ServiceStatics.Data.ContactsClear("UiTest");
            }
        }

        [Fact]
        public void DialButtonCallsTheRunningClient()
        {
            // Any leftover client is stopped first so the pid file awaited below belongs to the
            // new one.
            StopClient();
            RunClient("/silent");
            try
            {
                WaitFor(() => File.Exists(ClientPid));
                using (Form form = new Form())
                {
                    SearchBar bar = new SearchBar();
                    form.Controls.Add(bar);
                    form.Show();
                    string number = new Random().Next(1000000, 9999999).ToString();
                    bar.tbSearch.Text = number;
                    // The last dPictureBox in the bar is taken as the dial button.
                    Control dial = bar.Controls.OfType<PRINONIA.dPictureBox>().Last();
                    Assert.True(dial.Enabled);

                    Raise(dial, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));

                    // The client logs the call with an empty endpoint and the typed digits as both
                    // name and number.
                    WaitFor(() => Logged("StartCall endpoint= name=" + number + " number=" + number));
                }
            }
            finally
            {
                StopClient();
            }
        }

        [Fact]
        public void HelperStartsTheRegisteredClient()
        {
            // Without the registry key AppFolder falls back to its default; "/register" then
            // stores the client's folder as the path.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Cyvato\\PRINONIA", false);
            Assert.Equal("C:\\Program Files\\Cyvato\\PRINONIA", Helper.AppFolder);
            RunClient("/register");
            // The base directory ends in '/', which is trimmed before joining.
            Assert.Equal(Path.Combine(ClientFolder.TrimEnd('/'), "PRINONIA.exe"), Helper.AppPath);
            string number = Unique("555 ");
            StopClient();
            try
            {
                Helper.Dial(number, "Ann \"A\"", true);
                // Quotes are removed from the name, so Ann "A" arrives as Ann A, and true adds
                // "/prompt".
                WaitFor(() => Logged("/dial \"" + number + "\" /destname \"Ann A\" /prompt"));
                Helper.Dial(number + "1", "", false);
                // An empty name and false give only "/dial" with the number.
                WaitFor(() => Logged("/dial \"" + number + "1\""));
                Helper.StartPRINONIA();
                WaitFor(() => File.Exists(ClientPid));
            }
            finally
            {
                StopClient();
            }
        }

        [Fact]
        public void OffscreenWindowIsPulledBackOnce()
        {
            using (SkinnedForm form = new SkinnedForm())
            {
                int changes = 0;
                form.BoundsChanged += delegate { changes++; };
                form.Show();
                Rectangle area = Screen.FromControl(form).WorkingArea;
                // Places the form 50 px right of and 80 px above the working area.
                form.Location = new Point(area.Right + 50, area.Top - 80);

                // Pulls the form back so its top meets area.Top and its right edge meets
                // area.Right, raising BoundsChanged once; the second call changes nothing.
                form.VerifyInScreenBounds();

                Assert.Equal(1, changes);
                Assert.Equal(area.Top, form.Top);
                Assert.Equal(area.Right - form.Width, form.Left);
                form.VerifyInScreenBounds();
                Assert.Equal(1, changes);
            }
        }

        [Fact]
        public void DraggingTheBottomRightCornerResizes()
        {
            using (SkinnedForm form = new SkinnedForm())
            {
                int changes = 0;
                form.BoundsChanged += delegate { changes++; };
                form.Location = new Point(10, 10);
                form.Show();
                Size start = form.Size;

                // Pressing 5 px from the right and 3 px from the bottom hits the resize corner;
                // the move then shifts the pointer by 40 and 20.
                Raise(form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, start.Width - 5, start.Height - 3, 0));
                Raise(form, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, start.Width + 35, start.Height + 17, 0));
                // Moving alone raises no BoundsChanged; it is raised once on mouse up.
                Assert.Equal(0, changes);
                Raise(form, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, start.Width + 35, start.Height + 17, 0));

                // The size grows by the pointer's travel: width from W-5 to W+35 is +40, height
                // from H-3 to H+17 is +20.
                Assert.Equal(new Size(start.Width + 40, start.Height + 20), form.Size);
                Assert.Equal(1, changes);
                Assert.False(form.resizing);
            }
        }

        [Fact]
        public void TitleClickOpensTheMenuAndNotifiersOnlyMove()
        {
            using (SkinnedForm form = new SkinnedForm())
            {
                form.FormMenu.Items.Add("Settings");
                form.Show();
                Assert.Equal(Path.GetDirectoryName(typeof(SkinnedForm).Assembly.Location) + Path.DirectorySeparatorChar, form.LocalBasePath);
                // Mouse down on the title and up on the form without moving counts as a click and
                // opens the menu.
                Raise(form.FormTitle, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 3, 3, 0));
                Raise(form, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 3, 3, 0));
                Pump(() => form.FormMenu.Visible);
                form.FormMenu.Close();
                Pump(() => !form.FormMenu.Visible);

                // A drag that starts on the title, then a plain click on the form: no menu.
                Raise(form.FormTitle, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 3, 3, 0));
                // Moving 27 px between down and up turns the title press into a drag, so no menu
                // opens.
                Raise(form, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 30, 3, 0));
                Raise(form, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 30, 3, 0));
                Raise(form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 40, 60, 0));
                Raise(form, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 40, 60, 0));
                // Ten rounds of DoEvents give any pending menu message a chance to run before the
                // menu is checked as hidden.
                for (int i = 0; i < 10; i++)
                    Application.DoEvents();
                Assert.False(form.FormMenu.Visible);
            }
            using (NotifierBase notifier = new NotifierBase())
            {
                notifier.Show();
                // On a notifier, pressing in the bottom-right corner starts a drag, not a resize.
                Raise(notifier, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, notifier.Width - 2, notifier.Height - 2, 0));
                Assert.False(notifier.resizing);
                Assert.True(notifier.dragging);
            }
        }
    }
}
