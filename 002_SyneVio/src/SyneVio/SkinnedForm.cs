/*
 * Provides a borderless form that paints its own skin, shows its title as a label and moves and
 * resizes by hand. Mouse events from the background picture and the title label are forwarded into
 * the form's own events. The form's handlers, hooked on itself, then run the drag and resize logic
 * on the flags dragging and resizing, the offset dragPoint and the current cursor. The cursor set
 * while hovering chooses the resize axis. A mouse-up raises BoundsChanged after a move or resize.
 * It can also open FormMenu after a click on the title, or pull the form back inside the screen.
 * Painting chooses skin pieces by the form's Text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SyneVio
{
    public delegate void OnBoundsChanged(object sender, EventArgs e);
    [System.Runtime.InteropServices.ComVisible(true)]
public class SkinnedForm : Form
    {
        /// <summary>
        /// A private delegate field backs the event so the form itself can test it for null and
        /// raise it.
        /// </summary>
        private OnBoundsChanged boundsChanged;
        public event OnBoundsChanged BoundsChanged
        {
            add
            {
                boundsChanged += value;
            }
            remove
            {
                boundsChanged -= value;
            }
        }
        public enum FormMode
        {
            SearchBar, FullMode
        }
        /// <summary>
        /// When false, a form titled "PRINONIA" gets the 103 px right-hand skin piece in Gen.
        /// </summary>
        public bool SupportBar = false;
        /// <summary>
        /// When true, the title is underlined while the pointer is over it.
        /// </summary>
        public bool MenuAvailable = false;
        public Control formBackgrounddd
        {
            get
            {
                return this;
            }
        }
        public ContextMenuStrip FormMenu = new ContextMenuStrip();
        public PictureBox formBackground = new PictureBox();
        public PRINONIA.dPictureBox pbMinimize = new PRINONIA.dPictureBox();
        public PRINONIA.dPictureBox pbClose = new PRINONIA.dPictureBox();
        public bool Resizable = true;
        public bool Moveable = true;
        public Label FormTitle = new Label();
        /// <summary>
        /// Width in pixels of the right-hand skin piece that Gen copies when RenderControlBack is
        /// set.
        /// </summary>
        public int RenderControlBackWidth = 55;
        private Rectangle boundingRect = Rectangle.Empty;
        /// <summary>
        /// Holds the cursor offset from the form's corner while dragging, or the distance from the
        /// pointer to the right and bottom edges while resizing.
        /// </summary>
        private Point dragPoint = Point.Empty;
        public bool dragging = false;
        public bool resizing = false;
        public bool RenderControlBack = false;
        public string LocalBasePath = "";
        private PRINONIA.dPictureBox pbBluetooth = new PRINONIA.dPictureBox();
        private Font myFontBold;
        private Font labelfont;
        /// <summary>
        /// Only SearchBar mode pulls the form back inside the screen after a mouse-up.
        /// </summary>
        public FormMode Mode = FormMode.SearchBar;

        public SkinnedForm()
            : base()
        {
            // Reading Handle makes the window handle exist before the remaining setup runs.
            IntPtr Handle = this.Handle;
            this.Icon = Common.GetResourceIcon("PRINONIA");

            this.MinimumSize = new Size(10, 10);
            this.Size = new Size(177, 300);
            this.StartPosition = FormStartPosition.Manual;
            this.BackColor = Color.FromArgb(97, 97, 97);
            this.FormBorderStyle = FormBorderStyle.None;
            // The skin is painted over the whole client area, so a full repaint is requested on
            // every size change.
            this.ResizeRedraw = true;
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.StartPosition = FormStartPosition.Manual;

            FormMenu.ShowImageMargin = false;
            FormMenu.ShowCheckMargin = false;
            // Reduces the module path to its folder, keeping the trailing separator, '\\' or '/'.
            LocalBasePath = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            LocalBasePath = LocalBasePath.Substring(0, LocalBasePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);

            FormTitle.Size = new Size(50, 20);
            FormTitle.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
            FormTitle.Text = "PRINONIA Demo";
            FormTitle.AutoSize = true;
            FormTitle.BackColor = Color.Transparent;
            FormTitle.ForeColor = Color.White;
            FormTitle.Location = new Point(5, 4);
            // The form's Text follows the label text, and Gen chooses skin pieces from that Text.
            FormTitle.TextChanged += new EventHandler(this.FormTitle_TextChanged);
            FormTitle.MouseEnter += new EventHandler(this.FormTitle_MouseEnter);
            FormTitle.MouseLeave += new EventHandler(this.FormTitle_MouseLeave);
            formBackground.Controls.Add(FormTitle);
            FormTitle.SendToBack();

            formBackground.Width = this.Width;
            formBackground.Height = this.Height;
            // The picture fills the form and covers it, so most clicks land on it; hooking it
            // below lets those clicks reach the drag logic.
            formBackground.Dock = DockStyle.Fill;
            formBackground.BackColor = Color.Transparent;
            this.Controls.Add(formBackground);
            formBackground.SendToBack();

            pbClose.SetImages(Common.GetResourceSharedImage("Close"), Common.GetResourceSharedImage("CloseOver"), Common.GetResourceSharedImage("CloseDown"));
            // The close button sits 4 px from the right edge, and its top-right anchor keeps it
            // there when the form is resized.
            pbClose.Location = new Point(formBackground.Width - pbClose.Image.Width - 4, 2);
            pbClose.Size = new Size(23, 22);
            pbClose.SizeMode = PictureBoxSizeMode.StretchImage;
            pbClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            formBackground.Controls.Add(pbClose);

            pbMinimize.SetImages(Common.GetResourceSharedImage("Minimize"), Common.GetResourceSharedImage("MinimizeOver"), Common.GetResourceSharedImage("MinimizeDown"));
            pbMinimize.Size = new Size(23, 22);
            pbMinimize.SizeMode = PictureBoxSizeMode.StretchImage;
            // The minimize button goes 3 px left of the close button and starts hidden.
            pbMinimize.Location = new Point(pbClose.Left - pbMinimize.Width - 3, 2);
            pbMinimize.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pbMinimize.Visible = false;
            formBackground.Controls.Add(pbMinimize);

            // The form and the two child controls that cover it are hooked, so a press on any of
            // them ends up in the form's handlers with the form as sender.
            this.HookControl(this);
            this.HookControl(formBackground);
            this.HookControl(FormTitle);
            this.Resize += new EventHandler(this.SkinnedForm_Resize);
        }


        public void HookControl(Control control)
        {
            control.MouseUp += new MouseEventHandler(this.SkinnedForm_MouseUp);
            control.MouseLeave += new EventHandler(this.SkinnedForm_MouseLeave);
            control.MouseEnter += new EventHandler(this.SkinnedForm_MouseEnter);
            control.MouseDown += new MouseEventHandler(this.SkinnedForm_MouseDown);
            control.MouseMove += new MouseEventHandler(this.SkinnedForm_MouseMove);
        }

        public void SkinnedForm_MouseEnter(object sender, EventArgs e)
        {
            // Passes a child's enter on as the form's own MouseEnter; the form's own event is not
            // sent again, which prevents a loop.
            if (sender != this)
            {
                this.OnMouseEnter(e);
            }
        }

        public void SkinnedForm_MouseLeave(object sender, EventArgs e)
        {
            if (sender != this)
            {
                this.OnMouseLeave(e);
            }
            else
            {
                // The cursor is left alone while the mouse is captured, so a drag or resize that
                // goes past the edge keeps its cursor.
                if (!this.Capture)
                {
                    this.Cursor = Cursors.Arrow;
                }
            }
        }

        private void FormTitle_TextChanged(object sender, EventArgs e)
        {
            this.Text = FormTitle.Text;
        }

        private void FormTitle_MouseEnter(object sender, EventArgs e)
        {
            if (MenuAvailable)
            {
                // Keeps a plain copy of the current font to restore on leave, then shows an
                // underlined copy.
                myFontBold = new Font(FormTitle.Font.FontFamily, FormTitle.Font.Size, (FormTitle.Font.Bold ? FontStyle.Bold : FontStyle.Regular));
                labelfont = new Font(FormTitle.Font.FontFamily, FormTitle.Font.Size, (FormTitle.Font.Bold ? FontStyle.Bold : FontStyle.Regular) | FontStyle.Underline);
                FormTitle.Font = labelfont;
            }
        }

        private void FormTitle_MouseLeave(object sender, EventArgs e)
        {
            if (MenuAvailable)
            {
                FormTitle.Font = myFontBold;
            }
        }

        private void SkinnedForm_MouseMove(object sender, MouseEventArgs e)
        {
            // A child's move is passed on as the form's own MouseMove and handled there. Moves
            // from children are passed on only while dragging, resizing or resizable.
            if (this.dragging || this.resizing || this.Resizable)
            {
                if (sender != this)
                {
                    this.OnMouseMove(e);
                    return;
                }
            }

            if (this.dragging)
            {
                formmoved = true;
                // Keeps the grab point under the cursor. Example: Left 100 and a press at screen X
                // 130 give dragPoint.X 30, so the cursor at 200 sets Left to 170.
                Left = Cursor.Position.X - dragPoint.X;
                Top = Cursor.Position.Y - dragPoint.Y;
            }
            else if (this.resizing)
            {
                // The cursor chosen on hover or press decides which size follows the pointer.
                // Example: Width 177 and a press at X 170 give dragPoint.X 7, so X 220 sets Width
                // to 227.
                if (this.Cursor == Cursors.SizeNS)
                {
                    this.Height = e.Y + dragPoint.Y;
                }
                else if (this.Cursor == Cursors.SizeWE)
                {
                    this.Width = e.X + dragPoint.X;
                }
                else if (this.Cursor == Cursors.SizeNWSE)
                {
                    this.Width = e.X + dragPoint.X;
                    this.Height = e.Y + dragPoint.Y;
                }

            }
            else
            {
                // Hover zones: 15 px at the bottom-right corner for a diagonal resize, 15 px on
                // the right for width, and the bottom 5 px for height. Example: with Width 177 the
                // right zone starts past X 162.
                if (this.Resizable)
                {
                    if (e.X > this.Width - 15 && e.Y > this.Height - 15)
                    {
                        this.Cursor = Cursors.SizeNWSE;
                    }
                    else if (e.X > this.Width - 15)
                    {
                        this.Cursor = Cursors.SizeWE;
                    }
                    else if (e.Y > this.Height - 5 && e.Y <= this.Height)
                    {
                        this.Cursor = Cursors.SizeNS;
                    }
                    else
                    {
                        this.Cursor = Cursors.Default;
                    }
                }
            }
        }

        private bool formmoved = false;
        private bool formtitleclicked = false;
        private void SkinnedForm_MouseUp(object sender, MouseEventArgs e)
        {
            if (sender != this)
            {
                this.OnMouseUp(e);
            }
            else
            {
                if (this.resizing || this.dragging)
                {
                    // The event is raised once, when a move or resize ends, not for each mouse
                    // move.
                    if (boundsChanged != null) boundsChanged(this, new EventArgs());
                }
                dragging = false;
                resizing = false;
                // A title press without any drag movement counts as a click and opens the menu.
                // formmoved is set only by the drag branch of MouseMove.
                if (formtitleclicked && !formmoved)
                {
                    formmoved = false;
                    formtitleclicked = false;

                    Point formmenupos;
                    {
                        // Screen point 1 px in from the form's left and 1 px below the title.
                        // Example: form at (100, 200) with the title at Top 4 and Height 20 gives
                        // (101, 225).
                        Point pbPos = new Point(Location.X, Location.Y);
                        pbPos.X += 1;
                        pbPos.Y += FormTitle.Top + FormTitle.Height + 1;
                        formmenupos = pbPos;
                    }


                    FormMenu.Show(formmenupos);
                }
                else
                {
                    if (Mode == FormMode.SearchBar)
                    {
                        this.VerifyInScreenBounds();
                    }
                    formmoved = false;
                    formtitleclicked = false;
                }
            }
        }

        public void SkinnedForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (sender != this)
            {
                if (sender == FormTitle)
                {
                    // Records a press on the title. The press still starts a drag, and mouse-up
                    // uses formmoved to tell a click from a move.
                    formtitleclicked = true;
                }
                this.OnMouseDown(e);
            }
            else
            {
                if (e.Button == MouseButtons.Left)
                {
                    Control control = (Control)sender;
                    // Capture keeps move and up events coming to the form when the pointer leaves
                    // it during a drag or resize. It is released again when the press starts
                    // neither.
                    control.Capture = true;
                    if (this.Resizable)
                    {
                        if (e.X > this.Width - 15 && e.Y > this.Height - 15)
                        {
                            this.Cursor = Cursors.SizeNWSE;
                            resizing = true;
                            // Stores the distance from the pointer to the right and bottom edges;
                            // MouseMove adds it back to the pointer position to get the new size.
                            dragPoint.X = this.Width - e.X;
                            dragPoint.Y = this.Height - e.Y;
                        }
                        else if (e.X > this.Width - 15)
                        {
                            this.Cursor = Cursors.SizeWE;
                            resizing = true;
                            dragPoint.X = this.Width - e.X;
                            dragPoint.Y = 0;
                        }
                        else if (e.Y > this.Height - 5)
                        {
                            // No cursor is set here; the height axis comes from the SizeNS cursor
                            // that hovering over the bottom edge already set.
                            dragPoint.Y = this.Height - e.Y;
                            resizing = true;
                        }
                        else if (this.Moveable)
                        {
                            // Offset of the cursor from the form's top-left corner in screen
                            // coordinates, taken so MouseMove can keep that offset during the
                            // drag.
                            dragPoint.X = Cursor.Position.X - this.Left;
                            dragPoint.Y = Cursor.Position.Y - this.Top;
                            dragging = true;
                        }
                        else
                        {
                            control.Capture = false;
                        }
                    }
                    else if (this.Moveable)
                    {
                        dragPoint.X = Cursor.Position.X - this.Left;
                        dragPoint.Y = Cursor.Position.Y - this.Top;
                        dragging = true;
                    }
                    else
                    {
                        control.Capture = false;
                    }
                }
            }
        }

        private void SkinnedForm_Resize(object sender, EventArgs e)
        {
        }

        #region Painting
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Paints the skin straight onto the screen graphics each time the background is
            // needed.
            Gen(e.Graphics);
        }

        Bitmap memoryBitmap;
        Graphics memG;
        public void GenerateBackground()
        {
            // Disposes the earlier off-screen bitmap and its graphics before making a new pair at
            // the current size.
            if (memoryBitmap != null && memG != null)
            {
                memoryBitmap.Dispose();
                memG.Dispose();
                memoryBitmap = null;
                memG = null;
            }
            memoryBitmap = new Bitmap(Width, Height);
            memG = Graphics.FromImage(memoryBitmap);
            this.Gen(memG);
        }
        public void Gen(Graphics memG)
        {
            Bitmap bmpSkin = Common.GetResourceSharedImage("Skin");
            // A 1x26 slice of the skin used as a tiled texture for the search-style title strip.
            Bitmap bmpSkinMenu = bmpSkin.Clone(new Rectangle(73, 1, 1, 26), bmpSkin.PixelFormat);
            TextureBrush skinmenuTexture = new TextureBrush(bmpSkinMenu);
            using (Brush backbrush = new SolidBrush(this.BackColor))
            {
                memG.FillRectangle(backbrush, 0, 0, this.Width, this.Height);
            }

            // A title starting with "Search" gets a 20 px tiled strip. Any other title gets a 27
            // px bar built from a left cap and a stretched middle column.
            if (this.Text.StartsWith("Search"))
            {
                memG.FillRectangle(skinmenuTexture, new Rectangle(0, 0, Width, 20));
            }
            else
            {
                memG.DrawImage(bmpSkin, new Rectangle(0, 0, Width, 27), new Rectangle(70, 2, 5, 23), GraphicsUnit.Pixel);
                // Stretches a one-pixel-wide column of the skin across the middle of the title.
                memG.DrawImage(bmpSkin, new Rectangle(73, 0, Width - 73 - 130, 27), new Rectangle(73, 0, 1, 27), GraphicsUnit.Pixel);
            }
            skinmenuTexture.Dispose();
            bmpSkinMenu.Dispose();
            // The right-hand piece depends on the exact Text. "PRINONIA" gets a 103 px piece
            // unless SupportBar is set, plus a 72 px band stretched from a 1x40 column. Login,
            // Recent Calls and Settings get a 27 px piece. Any other title except the deskbar gets
            // RenderControlBackWidth px, but only when RenderControlBack is set.
            if (this.Text == "PRINONIA")
            {
                if (!SupportBar)
                {
                    int barwidth = 103;
                    memG.DrawImage(bmpSkin, new Rectangle(Width - barwidth, 0, barwidth, 27), new Rectangle(bmpSkin.Width - barwidth, 2, barwidth, 24), GraphicsUnit.Pixel);
                }
                memG.DrawImage(bmpSkin, new Rectangle(1, 25, this.Width - 2, 72), new Rectangle(45, 30, 1, 40), GraphicsUnit.Pixel);
            }
            else if (this.Text == "Login" || this.Text == "Recent Calls" || this.Text == "Settings")
            {
                int barwidth = 27;
                memG.DrawImage(bmpSkin, new Rectangle(Width - barwidth - 1, 1, barwidth, 23), new Rectangle(bmpSkin.Width - barwidth, 1, barwidth, 24), GraphicsUnit.Pixel);
            }
            else if (this.Text != "PRINONIA Deskbar" && RenderControlBack)
            {
                memG.DrawImage(bmpSkin, new Rectangle(Width - RenderControlBackWidth, 0, RenderControlBackWidth, 27), new Rectangle(bmpSkin.Width - RenderControlBackWidth, 2, RenderControlBackWidth, 24), GraphicsUnit.Pixel);
            }
            bmpSkin.Dispose();

            if (!FormTitle.Text.StartsWith("Search"))
            {
                Rectangle bounds = new Rectangle(0, 25, this.Width, 2);
                Brush brush = new LinearGradientBrush(bounds, Color.FromArgb(124, 130, 130), Color.FromArgb(13, 13, 13), LinearGradientMode.Horizontal);

                // A gray frame is drawn around the area below the title unless the title label
                // starts with "Search".
                memG.DrawRectangle(Pens.Gray, new Rectangle(0, 26, this.Width - 1, this.Height - 27));
                brush.Dispose();
            }
        }
        #endregion

        #region Setting form in screen bounds
        /// <summary>
        /// Takes the screen the form is on and pulls the form back inside that screen's working
        /// area. It raises BoundsChanged only if the form moved.
        /// </summary>
        public void VerifyInScreenBounds()
        {
            //check to make sure form is visible

            Screen formScreen = Screen.FromControl(this);

            this.SuspendLayout();
            bool offscreen = false;
            // The top and left edges are clamped first and the bottom and right edges after. If
            // the form is taller or wider than the working area, the later clamp decides its final
            // position. Example: working area top 0 and height 1040, form Top 900 and Height 300
            // gives Top 740.
            if (this.Top < formScreen.WorkingArea.Top)
            {
                this.Top = formScreen.WorkingArea.Top;
                offscreen = true;
            }
            if (this.Left < formScreen.WorkingArea.Left)
            {
                this.Left = formScreen.WorkingArea.Left;
                offscreen = true;
            }
            if (this.Top + this.Height > formScreen.WorkingArea.Y + formScreen.WorkingArea.Height)
            {
                this.Top = formScreen.WorkingArea.Bottom - this.Height;
                offscreen = true;
            }
            if (this.Left + this.Width > formScreen.WorkingArea.X + formScreen.WorkingArea.Width)
            {
                this.Left = formScreen.WorkingArea.Right - this.Width;
                offscreen = true;
            }
            this.ResumeLayout();

            if (offscreen && boundsChanged != null)
            {
                boundsChanged(this, new EventArgs());
            }
        }
        #endregion
    }
}
