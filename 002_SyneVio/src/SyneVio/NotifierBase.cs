using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using SyneVio.Connections;

namespace SyneVio
{
    /// <summary>
    /// Base for pop-up call alerts. The virtual setters do nothing here, so subclasses supply all
    /// display updates.
    /// </summary>
    public class NotifierBase : SkinnedForm
    {
        /// <summary>
        /// Reference to call that this caller is currently messing with
        /// </summary>
        public SyneVio.Objects.Call Call;
        /// <summary>
        /// Unique ID for this Channel
        /// </summary>
        public string ID;        
        /// <summary>
        /// For Notifier only. Where caller was moved to requested as false
        /// </summary>
        public bool Moved;
        /// <summary>
        /// offset when we arrange multiple notifiers
        /// </summary>
        public int Offset;

        public NotifierBase()
        {
            DoubleBuffered = true;
            Opacity = 0.99;
            ShowInTaskbar = false;
            Size = new System.Drawing.Size(333, 131);

            this.Resizable = false;

            TopMost = true;

            FormTitle.Left += 1;
            FormTitle.Top += 1;
            FormTitle.Text = "Alert";
            FormTitle.Font = new Font("Verdana", 8, FontStyle.Bold);
            // Leaves 15 pixels of the form width free, so at 333 wide the title is 318 wide.
            FormTitle.Width = this.Width - 15;

            FormTitle.Height = 12;

            this.pbClose.Visible = false;


            // Any location change, including one made when arranging by Offset, sets Moved, and
            // nothing here resets it.
            this.LocationChanged += new EventHandler(NotifierBase_LocationChanged);
        }

        void NotifierBase_LocationChanged(object sender, EventArgs e)
        {
            Moved = true;
        }

        #region imported from ClickToDialUI

        /// <summary>
        /// Created here but neither configured nor started.
        /// </summary>
        public System.Windows.Forms.Timer tmrCleanUp = new System.Windows.Forms.Timer();

        #endregion
        
        public virtual void SetState(object a)
        {

        }

        public virtual void SetCallerID(string name, string phonenumber)
        {

        }

        public virtual void SetState(SyneVio.Objects.ChannelStateEnum newstatus)
        {
        }

        public virtual void SetConnected()
        {
        }

    }
}
