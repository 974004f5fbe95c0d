/*
 * A layered popup window whose image reaches the screen with alpha blending. Setting
 * BackgroundImage only marks it changed. The next ShowWindow shows the window if needed and moves
 * it; if the image changed, it also resizes the window to the image and uploads it through
 * UpdateLayeredBitmap. Dispose releases the image before the base cleanup.
 */
using Nevron.Interop.Win32;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace PCSWMM
{
    internal class LayeredWindow : NLayeredWindow
    {
        public override Image BackgroundImage
        {
            get
            {
                return base.BackgroundImage;
            }
            set
            {
                base.BackgroundImage = value;

                // Nothing is redrawn until ShowWindow sees this flag.
                imageChanged = true;
            }
        }


        internal LayeredWindow()
        {

        }


        protected override void Dispose(bool disposing)
        {

            if (this.BackgroundImage != null)
            {
                // The window disposes the assigned image, so ownership passes to it. The null
                // assignment below sets the flag again through the setter, which is why the flag
                // is cleared afterward.
                this.BackgroundImage.Dispose();
                this.BackgroundImage = null;
                this.imageChanged = false;
            }



            base.Dispose(disposing);
        }

        public override void ShowWindow(Point screenLocation)
        {
            try
            {
                // A zero-sized or hidden window is shown through the native call before moving. A
                // zero size is what Collapse leaves behind.
                if (this.Size == Size.Empty || !this.Visible)
                {
                    NUser32.ShowWindow(this.Handle, 4);
                }
                this.Location = screenLocation;


                if (this.imageChanged)
                {

                    if (this.BackgroundImage != null)
                    {
                        this.Size = this.BackgroundImage.Size;
                        this.UpdateLayeredBitmap((Bitmap)this.BackgroundImage);
                    }
                    this.imageChanged = false;
                }

            }
            catch (Exception ex)
            {
                // Logged to the console, then rethrown with its original stack.
                Console.Write(ex.ToString());
                throw;
            }
        }



        /// <summary>
        /// Selects an HBITMAP of the image into a memory DC and has UpdateLayeredWindow draw it at
        /// the window's current bounds. The old object is then reselected and every handle is
        /// released.
        /// </summary>
        internal void UpdateLayeredBitmap(Bitmap bitmap)
        {
            NWin32.SIZE psize;
            NWin32.POINT POINT;
            NWin32.POINT POINT2;
            NUser32.BLENDFUNCTION blendfunction;
            IntPtr wndDC = NUser32.GetDC(IntPtr.Zero);
            IntPtr intPtr = NGdi32.CreateCompatibleDC(wndDC);
            // The background colour passed is fully transparent black.
            IntPtr intPtr2 = bitmap.GetHbitmap(Color.FromArgb(0));
            IntPtr obj = NGdi32.SelectObject(intPtr, intPtr2);
            psize.cx = this.Width;
            psize.cy = this.Height;
            POINT.x = this.Left;
            POINT.y = this.Top;
            POINT2.x = 0;
            POINT2.y = 0;
            blendfunction.BlendOp = 0;
            blendfunction.BlendFlags = 0;
            // Constant alpha is 255, so transparency comes only from the bitmap and the blend
            // settings.
            blendfunction.SourceConstantAlpha = byte.MaxValue;
            blendfunction.AlphaFormat = 1;
            NUser32.UpdateLayeredWindow(this.Handle, wndDC, ref POINT, ref psize, intPtr, ref POINT2, 0, ref blendfunction, 2);
            // The old object is restored before the bitmap and DC are deleted, so the bitmap is
            // not deleted while still selected.
            NGdi32.SelectObject(intPtr, obj);
            NUser32.ReleaseDC(IntPtr.Zero, wndDC);
            NGdi32.DeleteObject(intPtr2);
            NGdi32.DeleteDC(intPtr);
        }

        /// <summary>
        /// The zero size makes the next ShowWindow take its show branch again.
        /// </summary>
        internal void Collapse()
        {
            base.Size = new Size(0, 0);
        }


        private bool imageChanged;
    }
}
