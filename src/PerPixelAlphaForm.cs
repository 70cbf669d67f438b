using System;
using System.Drawing;
using System.Windows.Forms;

namespace DiskStat {
    /// <summary>
    /// Borderless layered window drawn from a bitmap with per-pixel alpha. SetBitmap puts the
    /// bitmap on screen through UpdateLayeredWindow.
    /// </summary>
    public class PerPixelAlphaForm : Form {
        public PerPixelAlphaForm() {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        protected override CreateParams CreateParams {
            get {
                CreateParams createParams = base.CreateParams;
                createParams.ExStyle |= Native.WsExLayered;
                return createParams;
            }
        }

        /// <summary>
        /// The bitmap's GDI handle is selected into a DC compatible with the screen and blended
        /// onto the window with its own alpha; every handle is released again.
        /// </summary>
        public void SetBitmap(Bitmap bitmap) {
            IntPtr screenDc = Native.GetDC(IntPtr.Zero);
            IntPtr memDc = Native.CreateCompatibleDC(screenDc);
            IntPtr hBitmap = IntPtr.Zero;
            IntPtr oldBitmap = IntPtr.Zero;
            try {
                // A transparent background keeps the bitmap's alpha channel in the GDI handle.
                hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
                oldBitmap = Native.SelectObject(memDc, hBitmap);

                var size = new Native.Size { cx = bitmap.Width, cy = bitmap.Height };
                var source = new Native.Point { x = 0, y = 0 };
                var topPos = new Native.Point { x = this.Left, y = this.Top };
                var blend = new Native.BlendFunction {
                    BlendOp = Native.AcSrcOver,
                    BlendFlags = 0,
                    SourceConstantAlpha = 255,
                    AlphaFormat = Native.AcSrcAlpha
                };
                Native.UpdateLayeredWindow(this.Handle, screenDc, ref topPos, ref size, memDc, ref source, 0, ref blend, Native.UlwAlpha);
            }
            finally {
                Native.ReleaseDC(IntPtr.Zero, screenDc);
                if (hBitmap != IntPtr.Zero) {
                    Native.SelectObject(memDc, oldBitmap);
                    Native.DeleteObject(hBitmap);
                }
                Native.DeleteDC(memDc);
            }
        }
    }
}
