/*
 * Shows one borderless splash window and hides it when a shared timer elapses or when the user
 * clicks it, then raises a static event so listeners know it is gone. ShowSplash creates the form,
 * moves the shared timer's subscription to the new instance, and starts the timer at 2000 ms or 1
 * ms. The timer fires off the UI thread, so closing and status redraws marshal back to the form's
 * thread with Invoke. Static state is the current instance and the timer, and every static member
 * works through that instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using DiskStat.Properties;
using Graphics = System.Drawing.Graphics;

namespace DiskStat {
    public class SplashForm : PerPixelAlphaForm {
        /// <summary>
        /// Set by each ShowSplash and never cleared here, so static members still reach the form
        /// after it has been hidden.
        /// </summary>
        private static SplashForm _instance;
        private string _statusInfo;
        private IContainer components;
        /// <summary>
        /// Static, so every form shares it; a System.Timers.Timer with no SynchronizingObject
        /// raises Elapsed on a thread-pool thread.
        /// </summary>
        private static readonly System.Timers.Timer tmrCloseSplash = new System.Timers.Timer();

        public static event EventHandler<EventArgs> SplashFormClosed;

        public SplashForm() {
            this.InitializeComponent();
            // Sizes the window to the splash image so the bitmap set on load fills it.
            this.ClientSize = Resources.mirozo_splash.Size;
            this.Size = this.ClientSize;
            this.Enabled = true;

            this.Load += RenrilioSplashForm_Load;
            // Each new form adds its handler to the static timer; ShowSplash removes the previous
            // form's handler so one elapse closes only once.
            tmrCloseSplash.Elapsed += tmrClose_Elapsed;
            this.Click += this.SplashForm_Click;
        }

        public static void ShowSplash(bool twoSecMinimumDisplayDuration) {
            // Only the newest form stays subscribed to the shared timer.
            if (_instance != null) {
                tmrCloseSplash.Elapsed -= _instance.tmrClose_Elapsed;
            }
            _instance = new SplashForm();
            _instance.Show();

            // Without the minimum, the 1 ms interval closes the splash almost at once, for example
            // right after a 1 ms wait instead of 2000 ms.
            tmrCloseSplash.Interval = twoSecMinimumDisplayDuration ? 2000 : 1;

            tmrCloseSplash.Start();
        }

        private void tmrClose_Elapsed(object sender, ElapsedEventArgs e) {
            // Stopped first because the timer repeats by default and would otherwise call
            // CloseSplash on every interval.
            tmrCloseSplash.Stop();
            CloseSplash();
        }

        /// <summary>
        /// Off the UI thread it calls itself through Invoke, which blocks until the nested call has
        /// hidden the form and raised the event. It hides _instance rather than this, and any
        /// exception is swallowed.
        /// </summary>
        private void CloseSplash() {
            bool raisedOnUiThread = false;
            try {
                if (this.InvokeRequired) {
                    Invoke(new MethodInvoker(CloseSplash));
                    raisedOnUiThread = true;
                    return;
                }

                _instance.Hide();
            }
            catch { }
            finally {
                // Raised from finally so listeners still hear about the close when Hide throws,
                // once: not again after the call on the UI thread raised it. The sender is null
                // because the event is static.
                if (!raisedOnUiThread) {
                    SplashFormClosed?.Invoke(null, new EventArgs());
                }
            }
        }

        private void SplashForm_Click(object sender, EventArgs e) {
            // Stops the timer so its later elapse does not close the form and raise the event a
            // second time.
            tmrCloseSplash.Stop();
            this.CloseSplash();
        }

        private string StatusInfo {
            get { return _statusInfo; }
            set {
                _statusInfo = value;
                this.ChangeStatusText();
            }
        }
        /// <summary>
        /// Marshals to the UI thread, then draws the text right-aligned into a copy of the splash
        /// image and shows it. For example, a 400-wide image and text measuring 120 give x = 400 −
        /// 120 − 2 = 278 at a fixed y of 50. If anything throws, the previous image stays.
        /// </summary>
        private void ChangeStatusText() {
            try {
                if (this.InvokeRequired) {
                    Invoke(new MethodInvoker(ChangeStatusText));
                    return;
                }

                var image = Resources.mirozo_splash;

                var graphics = Graphics.FromImage(image);
                var font = new System.Drawing.Font("Tahoma", 10);
                var brush = new SolidBrush(Color.Black);
                var width = graphics.MeasureString(_statusInfo, font);
                int rightIndent = 2;
                float endX = image.Width - width.Width - rightIndent;
                graphics.DrawString(_statusInfo, font, brush, endX, 50);
                this.SetBitmap(image);
                font.Dispose();
                brush.Dispose();
                graphics.Dispose();
                image.Dispose();
            }
            catch (Exception) { }
        }

        private void RenrilioSplashForm_Load(object sender, EventArgs e) {
            this.SetBitmap(Resources.mirozo_splash);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            SuspendLayout();

            Name = "SplashForm";
            ShowIcon = false;
            Load += RenrilioSplashForm_Load;
            ResumeLayout(false);
        }

        /// <summary>
        /// Reading with no splash ever shown throws, while writing is silently ignored, so status
        /// updates are safe to send before ShowSplash.
        /// </summary>
        public static string StatusText {
            get {
                if (_instance == null) {
                    throw new InvalidOperationException("Splash Form not on screen");
                }
                return _instance.StatusInfo;
            }
            set {
                if (_instance == null) return;
                _instance.StatusInfo = value;
            }
        }

    }
}
