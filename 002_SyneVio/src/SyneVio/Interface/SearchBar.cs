/*
 * Provides a skinned search box that looks up contacts as the user types and shows the matches in
 * a separate results window driven by script. Each text change queues RenderMatches on the thread
 * pool with the text at that moment. The built HTML goes back to the UI thread, is dropped if the
 * text has changed since, and is passed to the results page's RenderItems function. Key presses go
 * to the page's HandleKey function. The dial button and StartCall hand a number to a PRINONIA
 * process over IPC remoting. SetControlLocations does the layout, and OnPaintBackground paints the
 * white field that the cursor logic reads back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

using System.Threading;
using System.Runtime.InteropServices;

using System.Drawing;

using System.Drawing.Drawing2D;

using SyneVio;

using SyneVio.Contacts;

namespace SyneVio.Interface
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SearchBar : Panel
    {
        private bool modeset = false;
        private ContextMenuStrip MenuOther = new ContextMenuStrip();
        public PRINONIA.SearchResultsForm searchresults = new PRINONIA.SearchResultsForm();
        PictureBox pbBackground = new PictureBox();
        PictureBox pbPRINONIALogo = new PictureBox();
        PRINONIA.dPictureBox pbCloseBox = new PRINONIA.dPictureBox();

        PRINONIA.dPictureBox pbDial = new PRINONIA.dPictureBox();
        public TextBox tbSearch = new TextBox();

        private Rectangle boundingRect = Rectangle.Empty;
        private Point dragPoint = Point.Empty;
        DateTime LastClick = DateTime.Now;

        Label status = new Label();
        public DataView SearchResults
        {
            get { return filteredData; }
        }

        /// <summary>
        /// Area painted white behind the text box, set in OnPaintBackground and read by
        /// SearchBar_MouseMove; it stays empty until the first paint.
        /// </summary>
        Rectangle WhiteBounds = Rectangle.Empty;

        public DataView filteredData = new DataView();

        bool _FullMode = false;
        /// <summary>
        /// Full mode lets the text box start at the left edge and drops the icon, and setting it
        /// reruns the layout at once; layout only hides the logo, and other handlers show it again.
        /// </summary>
        public bool FullMode
        {
            get { return _FullMode; }
            set
            {
                _FullMode = value;
                SetControlLocations();
            }
        }

        public SearchBar()
        {
            searchresults.Owner = this;
            BackColor = Color.Black;

            BorderStyle = BorderStyle.FixedSingle;
            DoubleBuffered = true;
            Width = 200;
            Height = 20;

            tbSearch.BorderStyle = BorderStyle.None;
            tbSearch.MouseClick += new MouseEventHandler(tbSearch_MouseClick);
            tbSearch.KeyPress += new KeyPressEventHandler(tbSearch_KeyPress);
            tbSearch.KeyUp += new KeyEventHandler(tbSearch_KeyUp);
            tbSearch.TextChanged += new EventHandler(tbSearch_TextChanged);
            Controls.Add(tbSearch);

            pbPRINONIALogo.Name = "pbLogo";
            pbPRINONIALogo.Cursor = Cursors.IBeam;
            pbPRINONIALogo.Image = Common.GetResourceSharedImage("SearchLogo");
            pbPRINONIALogo.Size = new Size(100, 16);
            pbPRINONIALogo.TabStop = false;
            pbPRINONIALogo.MouseClick += new MouseEventHandler(pbPRINONIALogo_MouseClick);
            Controls.Add(pbPRINONIALogo);
            pbPRINONIALogo.BringToFront();

            pbCloseBox.SetImages(
                Common.GetResourceSharedImage("x-up"),
                Common.GetResourceSharedImage("x-over"),
                Common.GetResourceSharedImage("x-down"));
            pbCloseBox.SizeMode = PictureBoxSizeMode.StretchImage;
            pbCloseBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pbCloseBox.Cursor = Cursors.Arrow;
            pbCloseBox.Visible = false;
            Controls.Add(pbCloseBox);
            pbCloseBox.BringToFront();
            pbCloseBox.MouseClick += new MouseEventHandler(pbCloseBox_MouseClick);
            pbCloseBox.VisibleChanged += new EventHandler(pbCloseBox_VisibleChanged);

            // The dial button starts disabled, with the disabled image for all three states;
            // tbSearch_TextChanged swaps in the live images once there is text.
            pbDial.Enabled = false;
            pbDial.Cursor = Cursors.Arrow;
            pbDial.SetImages(
            Common.GetResourceSharedImage("DialDisabled"),
            Common.GetResourceSharedImage("DialDisabled"),
            Common.GetResourceSharedImage("DialDisabled")
            );
            pbDial.MouseClick += new MouseEventHandler(buttonDial_MouseClick);
            Controls.Add(pbDial);



            MenuOther.ShowImageMargin = false;
            MenuOther.ShowCheckMargin = false;
            MenuOther.Items.Add("Place Holder");

            MenuOther.Opening += new System.ComponentModel.CancelEventHandler(MenuOther_Opening);
            MenuOther.ItemClicked += new ToolStripItemClickedEventHandler(MenuOther_ItemClicked);

            // Key presses in the results window reach the same handler as key presses in the text
            // box.
            searchresults.KeyPress += new KeyPressEventHandler(tbSearch_KeyPress);

            Resize += new EventHandler(SearchBar_Resize);
            this.AllowDrop = true;
            // Any drag is accepted as a copy; SearchBar_DragDrop then decides whether it holds
            // usable text.
            this.DragEnter += delegate(object sender, DragEventArgs e) { e.Effect = DragDropEffects.Copy; };
            this.DragDrop += new DragEventHandler(SearchBar_DragDrop);
            this.ParentChanged += new EventHandler(SearchBar_ParentChanged);
            this.MouseMove += new MouseEventHandler(SearchBar_MouseMove);

            // Lays out once at the default 200 by 20 size; the Resize handler reruns the layout
            // for any later size.
            SetControlLocations();
            this.VisibleChanged += new EventHandler(SearchBar_VisibleChanged);
        }

        public void SetControlLocations()
        {
            pbBackground.Location = new Point(0, 0);
            pbBackground.Width = this.Width;
            pbBackground.Height = this.Height;

            pbDial.Location = new Point(Width - 50, -1);

            // The text box sits 27 pixels in, past the icon painted in OnPaintBackground, and is
            // centred vertically, then raised one pixel.
            tbSearch.Location = new Point(27, (Height / 2) - (tbSearch.Height / 2)-1);
            if (FullMode)
            {
                tbSearch.Left = 0;
                pbPRINONIALogo.Visible = false;
            }

            // Space kept for the close box is 25 pixels when it is shown, else 1. At the default
            // width of 200 the dial is at 150, so the text box is 150 - 27 - 25 = 98 wide with the
            // close box and 122 wide without it.
            int CloseWidth = pbCloseBox.Visible ? 25 : 1;
            tbSearch.Size = new Size(pbDial.Left - tbSearch.Left-CloseWidth, 20);

            // Centres the logo over the text box as a hint over the empty field: 27 + 98/2 - 100/2
            // = 26 in the example above.
            pbPRINONIALogo.Location = new Point(tbSearch.Left + tbSearch.Width / 2-  pbPRINONIALogo.Width/2, (Height / 2) - 9);
            // The close box starts 2 pixels past the text box, at 127 in the example, and its
            // 23-pixel width ends it at 150, where the dial begins.
            pbCloseBox.Location = new Point(tbSearch.Right+2, 0);
            pbCloseBox.Size = new Size(23, Height - 2);

            status.BringToFront();
        }

        /// <summary>
        /// Can be called from any thread: off the UI thread it re-posts itself through BeginInvoke
        /// and returns at once. Null focuses and selects the current text without changing it. The
        /// value "s" clears the field and shows the logo. Any other text replaces the field, which
        /// starts a search through tbSearch_TextChanged.
        /// </summary>
        public void SetText(string text)
        {
            if (this.InvokeRequired)
            {
                MethodInvoker d =
                    new MethodInvoker(() => SetText(text));
                this.BeginInvoke(d);
            }
            else if (text == null)
            {
                pbPRINONIALogo.Visible = false;
                tbSearch.Focus();
                tbSearch.SelectAll();
            }
            else if (text == "s")
            {
                // Clearing runs tbSearch_TextChanged first, which can leave the logo hidden, so
                // the logo is shown after it.
                tbSearch.Text = "";
                pbPRINONIALogo.Visible = true;
            }
            else
            {
                tbSearch.Focus();
                tbSearch.Text = text;
                tbSearch.SelectAll();
            }
        }

        void SearchBar_VisibleChanged(object sender, EventArgs e)
        {
            // The results window is separate from the bar, so it has to be hidden explicitly when
            // the bar is.
            if (!this.Visible && searchresults.Visible)
            {
                searchresults.Visible = false;
            }
        }

        void pbCloseBox_MouseClick(object sender, MouseEventArgs e)
        {
            // Clearing the text runs tbSearch_TextChanged, which hides the results and the close
            // box.
            tbSearch.Text = "";
        }

        void pbCloseBox_VisibleChanged(object sender, EventArgs e)
        {
            // Showing or hiding the close box changes how much width the text box gets.
            SetControlLocations();
        }

        void SearchBar_ParentChanged(object sender, EventArgs e)
        {
            pbPRINONIALogo.Visible = !FullMode;
        }

        void SearchBar_MouseMove(object sender, MouseEventArgs e)
        {
            // The I-beam cursor shows only over the white field painted in OnPaintBackground.
            Cursor = WhiteBounds.Contains(PointToClient(System.Windows.Forms.Cursor.Position))
                        ? Cursors.IBeam
                        : Cursors.Arrow;
        }

        void MenuOther_Opening(object sender, CancelEventArgs e)
        {
            // The menu is rebuilt each time it opens and holds a single informational item.
            MenuOther.Items.Clear();
            MenuOther.Items.Add("No phones are available.");

        }

        void MenuOther_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Tag != null)
            {
                SyneVio.Objects.EndPoint endpoint = (SyneVio.Objects.EndPoint)e.ClickedItem.Tag;

            }
        }

        void tbSearch_MouseClick(object sender, MouseEventArgs e)
        {
            pbPRINONIALogo.Visible = false;
            tbSearch.Focus();
        }

        void tbSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        void tbSearch_KeyUp(object sender, KeyEventArgs e)
        {
            // These keys are marked handled before anything is forwarded; with an empty field no
            // key reaches the results page.
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Right || e.KeyValue == 14)
                e.Handled = true;

            if (tbSearch.Text != "")
            {
                if (e.KeyCode == Keys.Return)
                {
                    
                    // Return sends code 13 together with the full text so the page can act on the
                    // typed entry; other keys send only their key value.
                    searchresults.Browser.Document.InvokeScript("HandleKey", new object[] { 13, tbSearch.Text });
                    e.Handled = true;
                    return;
                }
                searchresults.Browser.Document.InvokeScript("HandleKey", new object[] { e.KeyValue });

            }
        }
        void pbPRINONIALogo_MouseClick(object sender, MouseEventArgs e)
        {
            pbPRINONIALogo.Visible = false;
            tbSearch.Focus();
        }

        void SearchBar_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                // Only the first line of the dropped text is kept, cut to 30 characters and
                // trimmed; for example "Sales Desk\r\nFloor 2" becomes "Sales Desk".
                string text = (string)e.Data.GetData("Text");

                if (text.IndexOf("\r") > -1)
                    text = text.Substring(0, text.IndexOf("\r"));

                if (text.IndexOf("\n") > -1)
                    text = text.Substring(0, text.IndexOf("\n"));

                if (text.Length > 30)
                    text = text.Substring(0, 30);

                tbSearch.Text = text.Trim();
                pbPRINONIALogo.Visible = false;
                tbSearch.Focus();
            }
            catch (Exception ex)
            {
                // A drop without text, or one holding a non-string object, fails above and is only
                // logged; the field is left unchanged.
                Statics.DebugOut("SearchBar_DragDrop: " + ex.ToString());
            }
        }

        void tbSearch_TextChanged(object sender, EventArgs e)
        {
            pbDial.Enabled = tbSearch.Text != "";
            // The logo stays visible only while the text is empty and the logo was already
            // visible, so typing hides it and clearing does not bring it back; SetText and
            // HideSearchResults do that.
            pbPRINONIALogo.Visible = tbSearch.Text == "" && pbPRINONIALogo.Visible;

            if (tbSearch.Text == "")
            {
                searchresults.Visible = false;
            }
            else
            {
                // Each change queues its own lookup with the text at that moment; RenderMatches
                // discards results whose text no longer matches, so only the latest lookup is
                // shown.
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(RenderMatches), tbSearch.Text);
            }

            if (tbSearch.Text == "")
            {
                // Hiding the close box reruns the layout through pbCloseBox_VisibleChanged, which
                // widens the text box.
                pbCloseBox.Visible = false;
                pbDial.Enabled = false;
                pbDial.SetImages(
                    Common.GetResourceSharedImage("DialDisabled"),
                    Common.GetResourceSharedImage("DialDisabled"),
                    Common.GetResourceSharedImage("DialDisabled"));

                searchresults.Hide();
            }
            else
            {
                pbCloseBox.Visible = true;
                pbDial.Enabled = true;
                pbDial.SetImages(
                        Common.GetResourceSharedImage("Dial"),
                        Common.GetResourceSharedImage("Dial"),
                        Common.GetResourceSharedImage("DialDown"));

            }
        }

        /// <summary>
        /// Runs on a thread-pool thread so the contact lookup and HTML building stay off the UI
        /// thread; text is the search text as it was typed. The finished HTML is handed back
        /// through BeginInvoke, because the results browser may only be touched on the UI thread,
        /// and is dropped there when the text has changed since.
        /// </summary>
        private void RenderMatches(object text)
        {

            string HTMLPass;

            string ItemHTML;

            // The text as typed goes straight into the contact query; each row is read through its
            // contactid, name and value columns.
            DataTable contacts = PRINONIAService.ServiceStatics.Data.ContactsGet((string)text);

            HTMLPass = "";

            Statics.DebugOut("Total contacts: " + contacts.Rows.Count.ToString());

            // Placeholders: {0} is the item id, {1} the name, {2} the value shown as the phone
            // number and {3} extra style. Every element carries the itemid attribute.
            ItemHTML = "<div id=\"{0}_item\" itemid=\"{0}\" class=\"item\" style=\"{3}\">";
            ItemHTML += "<div id=\"{0}_phonenumber\" itemid=\"{0}\" class=\"phonenumber\"><nobr itemid=\"{0}\">{2}</nobr></div>";

            ItemHTML += "<div id=\"{0}_name\" itemid=\"{0}\" class=\"name\"><nobr itemid=\"{0}\">{1}</nobr></div>";
            ItemHTML += "</div>";

            for (int count = 0; count < contacts.Rows.Count; count++)
            {
                string contactid = contacts.Rows[count]["contactid"].ToString();
                string name = contacts.Rows[count]["name"].ToString();
                string value = contacts.Rows[count]["value"].ToString();
                string bottomborder = "";
                // Only the last row gets a bottom border, which closes off the list.
                if (count == contacts.Rows.Count - 1)
                    bottomborder = "border-bottom: 1px solid #CCCCCC;";

                // The item id is the contact id plus the row index, so a contact that appears in
                // several rows gets distinct ids, such as 7_0 and 7_1. Every value is HTML-encoded
                // before it goes into the markup.
                HTMLPass += string.Format(ItemHTML,
                            System.Net.WebUtility.HtmlEncode(contactid + "_" + count.ToString()),
                            System.Net.WebUtility.HtmlEncode(name),
                            System.Net.WebUtility.HtmlEncode(value),
                            bottomborder);
            }


            // With no rows the HTML stays empty, and RenderMatchesSafely then hides the results
            // instead of rendering them.
            this.BeginInvoke((MethodInvoker)delegate { if ((string)text == tbSearch.Text) RenderMatchesSafely(HTMLPass); });
        }

        private void RenderMatchesSafely(string data)
        {
            // Empty markup means there are no matches, so the window is hidden rather than showing
            // an empty list.
            if (data != null && data != "")
            {
                try
                {

                    searchresults.Browser.Document.InvokeScript("RenderItems", new object[] { data });
                    data = null;

                }
                catch (Exception ex)
                {
                    // Script failures are only logged and leave the results window as it was.
                    Statics.DebugOut(ex);
                }
            }
            else
            {
                HideSearchResults();
            }
        }

        /// <summary>
        /// Can be called from any thread: off the UI thread it re-posts itself. The logo comes back
        /// only when the field is empty and the bar is not in full mode.
        /// </summary>
        public void HideSearchResults()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate { HideSearchResults(); });
                return;
            }
            searchresults.Hide();

            if (tbSearch.Text == "")
                pbPRINONIALogo.Visible = !FullMode;
        }

        void buttonDial_MouseClick(object sender, MouseEventArgs e)
        {
            // The typed text is used as both the destination name and the destination number.
            if (pbDial.Enabled == true && tbSearch.Text != "")
                StartCall(null, tbSearch.Text, tbSearch.Text);
        }

        void SearchBar_Resize(object sender, EventArgs e)
        {
            SetControlLocations();
        }

        /// <summary>
        /// The endpoint is passed through as given; the dial button and the results page pass null.
        /// </summary>
        internal void StartCall(string endpointid, string destinationname, string destinationnumber)
        {
            if (searchresults.Visible) searchresults.Hide();

            try
            {
                // Activator.GetObject only builds a remoting proxy for the per-user IPC channel. A
                // PRINONIA process that is not running shows up as an exception on the call below,
                // which is caught here.
                PRINONIAService.PRINONIAInterface iface = (PRINONIAService.PRINONIAInterface)Activator.GetObject(typeof(PRINONIAService.PRINONIAInterface), "ipc://PRINONIA_" + Common.NormalizedUsername + "/Remoting");
                iface.StartCall(endpointid, destinationname, destinationnumber);
            }
            catch
            {
                MessageBox.Show("Please start PRINONIA to continue.", "PRINONIA is not running");
            }
            // Selecting the text afterwards lets the next typed entry replace it.
            tbSearch.SelectAll();
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            Bitmap bmpBackground = Common.GetResourceSharedImage("Skin");
            // A single strip of the skin bitmap, 1 pixel wide and 27 high, is stretched over the
            // whole control to form the bar's background.
            g.DrawImage(bmpBackground, new Rectangle(0, 0, Width, Height),
                        new Rectangle(73, 0, 1, 27), GraphicsUnit.Pixel);
            bmpBackground.Dispose();
            // The white field reaches 1 pixel left of the text box and 2 pixels past its right
            // edge. It is stored for the cursor check in SearchBar_MouseMove.
            WhiteBounds = new Rectangle(tbSearch.Left - 1, 0, tbSearch.Width + 3, Height - 1);
            g.FillRectangle(Brushes.White, WhiteBounds);
            if (!FullMode)
            {
                // The icon fills the 27-pixel gap left of the text box; in full mode that gap goes
                // to the text box instead.
                Bitmap bmpPRINONIAIcon = Common.GetResourceSharedImage("PRINONIAIcon");
                g.DrawImage(bmpPRINONIAIcon, new Rectangle(2, 2, 23, 15));
                bmpPRINONIAIcon.Dispose();
            }

        }
    }
}
