/*
 * A borderless OpenGL window that renders a PhotoViewScene and titles itself with the file name
 * from the first command-line argument. After the form has loaded, each client-size change
 * repaints at once. Every window message is first passed to a FitOnBoundsController together with
 * the form and its owner. Arrow keys are claimed as input keys for the form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using GLSharp;
using Util.Window;

namespace View
{
    public class Form1 : GLSForm
    {
        PhotoViewScene viewScene;
        internal bool wndProcHitCaption;
        BlendFunction blendFunc = new BlendFunction();
        internal FitOnBoundsController fobc = new FitOnBoundsController();
        Size prevSize;
        bool keepAspect = true;
        bool isLoaded = false;
        private System.ComponentModel.IContainer components;

        public Form1()
        {
            InitializeComponent();

            // Program.Args returns a copy of the arguments, so reading it here leaves the stored
            // array unchanged.
            if (Program.Args != null) {
                if (Program.Args.Length > 0) {
                    try {
                        // Any exception from reading the path is swallowed, so the designer title
                        // stays in place.
                        string fileName = System.IO.Path.GetFileName(Program.Args[0]);
                        if (!string.IsNullOrEmpty(fileName)) {
                            this.Text = fileName;
                        }
                    }
                    catch (Exception) {
                    }
                }
            }

            this.BackColor = Color.Transparent;

            viewScene = new PhotoViewScene();
            // The form owns the scene and disposes it in Dispose.
            this.RenderingScene = viewScene;

            // Caps the form at the largest size the system lets a window be dragged or resized to.
            Size maxSize = SystemInformation.MaxWindowTrackSize;
            this.MaximumSize = maxSize;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Until this flag is set, OnClientSizeChanged skips repainting, so resizes made before
            // the form has loaded draw nothing.
            isLoaded = true;
        }
        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            if (!IsHandleCreated)
                return;
            if (!isLoaded)
                return;

            // Paints synchronously with a Graphics covering the whole client area, so the view is
            // redrawn during the resize. The Graphics is disposed afterwards.
            using (Graphics g = this.CreateGraphics()) {
                this.OnPaint(new PaintEventArgs(g, this.ClientRectangle));
            }
        }
        protected override void WndProc(ref Message m) {
            // The message is passed by reference before the default handling runs, so any change
            // fobc makes to m is what base.WndProc sees.
            fobc.WndProcStickToBounds(ref m, this, Owner);
            base.WndProc(ref m);
        }
        void SetSize()
        {
            if (keepAspect) {
                float aspect = 1.0f;
                Size siz = this.ClientSize;
                int dw = prevSize.Width - siz.Width;
                int dh = prevSize.Height - siz.Height;
                keepAspect = false;
                if (dw == 0 || dh == 0) {
                    if (dw != 0) {
                        Size s = new Size(siz.Width, (int)(siz.Height / aspect));
                        ClientSize = s;
                    }
                    else if (dh != 0) {
                        Size s = new Size((int)(siz.Width * aspect), siz.Height);
                        ClientSize = s;
                    }
                }
                keepAspect = true;
            }
            prevSize = this.ClientSize;
        }
        protected override bool IsInputKey(Keys keyData)
        {
            // Without this, the arrow keys would be consumed by dialog navigation and never reach
            // the form's key events.
            switch (keyData) {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }


        Bitmap buff;
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // The scene is disposed on both the disposing and finalizer paths, before the designer
            // components and the base form.
            viewScene.Dispose();
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.SuspendLayout();
            // 
            // Form1
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 464);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.InitialContextAttributes.Profiles = GLSharp.wgl.ContextAttribProfileMask.CompatibilityProfile;
            this.InitialGraphicsFormat.Samples = 0;
            this.KeyPreview = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.SwapInterval = 1;
            this.Text = "ImgView";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
