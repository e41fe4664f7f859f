/*
 * Swaps the PictureBox's Image as the mouse enters, presses, releases and leaves, using the three
 * images that SetImages stores; until SetImages is called, each of these states sets Image to
 * null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRINONIA
{
    /// <summary>
    /// A picture button with three images: normal, under the mouse, and pressed.
    /// </summary>
    public class dPictureBox : PictureBox
    {
        private Image normal;
        private Image over;
        private Image down;

        /// <summary>
        /// Shows the normal image at once, so the control is not blank before the mouse first
        /// enters it.
        /// </summary>
        public void SetImages(Image normal, Image over, Image down)
        {
            this.normal = normal;
            this.over = over;
            this.down = down;
            Image = normal;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            Image = over;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            Image = normal;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Image = down;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // A release goes back to the hover image, not the normal one; only leaving the control
            // brings the normal image back.
            Image = over;
            base.OnMouseUp(e);
        }
    }
}
