// Stands in for the GLSharp library (on OpenTK): a form that draws a Scene through its own GL context.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Platform;

namespace GLSharp
{
#pragma warning disable CS8981
    public static class wgl
    {
        public enum ContextAttribProfileMask { CoreProfile = 1, CompatibilityProfile = 2 }
    }
#pragma warning restore CS8981

    // Asked-for context attributes (kept for callers; OpenTK makes a compatibility context).
    public class ContextAttributes
    {
        public wgl.ContextAttribProfileMask Profiles { get; set; } = wgl.ContextAttribProfileMask.CompatibilityProfile;
    }

    public class GraphicsFormat
    {
        public int Samples { get; set; }
    }

    // A GL context made on a GLSForm's window.
    public sealed class RenderingContext : IDisposable
    {
        readonly GraphicsContext gc;
        readonly IWindowInfo window;
        readonly GLSForm form;
        HashSet<string> extensions;
        Size drawn;
        Rectangle moved;

        internal RenderingContext(GLSForm form, IWindowInfo window, GraphicsMode mode)
        {
            this.form = form;
            this.window = window;
            gc = new GraphicsContext(mode, window);
            gc.MakeCurrent(window);
            gc.LoadAll();
            Match m = Regex.Match(GL.GetString(StringName.Version) ?? "", @"\d+\.\d+(\.\d+)?");
            Version = m.Success ? new Version(m.Value) : new Version(1, 0);
        }

        public Version Version { get; }

        public int SwapInterval
        {
            get { return gc.SwapInterval; }
            set { gc.SwapInterval = value; }
        }

        public void MakeCurrent() => gc.MakeCurrent(window);

        public void SwapBuffers() => gc.SwapBuffers();

        public bool SupportsExtension(string name)
        {
            if (extensions == null)
            {
                string all = GL.GetString(StringName.Extensions);
                extensions = new HashSet<string>((all ?? "").Split(' '));
                if (all == null)
                {
                    GL.GetInteger(GetPName.NumExtensions, out int n);
                    for (int i = 0; i < n; i++)
                    {
                        extensions.Add(GL.GetString(StringNameIndexed.Extensions, i));
                    }
                }
            }
            return extensions.Contains(name);
        }

        // Before a frame. After a resize on X11 an extra swap makes Mesa take the new window size
        // (it keeps the old one until a swap). A viewport the scene set to the client rectangle is
        // moved onto the part of the window that shows (GLSForm.GetDrawable); Mono resizes the
        // window and its parent one after the other, so a change of that part asks for one more paint.
        internal void BeginFrame()
        {
            Size real = form.GetDrawable(out Rectangle shown);
            if (real != drawn)
            {
                if (form.Display != IntPtr.Zero) { gc.SwapBuffers(); }
                drawn = real;
            }
            int[] v = new int[4];
            GL.GetInteger(GetPName.Viewport, v);
            Rectangle vp = new Rectangle(v[0], v[1], v[2], v[3]);
            if ((vp == form.ClientRectangle || vp == moved) && vp != shown) { GL.Viewport(shown); }
            if (shown != moved) { moved = shown; form.BeginInvoke((Action)form.Invalidate); }
        }

        public void Dispose() => gc.Dispose();
    }

    // A form whose client area is drawn with OpenGL by its RenderingScene.
    public class GLSForm : Form
    {
        static readonly Type X11 = Type.GetType("System.Windows.Forms.XplatUIX11, System.Windows.Forms");
        Scene scene;
        RenderingContext context;
        int swapInterval = 1;
        bool settingUp;
        Size notified;

        [DllImport("libX11")]
        static extern int XGetGeometry(IntPtr display, IntPtr d, out IntPtr root, out int x, out int y, out int w, out int h, out int border, out int depth);

        [DllImport("libX11")]
        static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);

        [DllImport("libX11")]
        static extern int XFree(IntPtr data);

        public GLSForm()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.DoubleBuffer, false);
        }

        public ContextAttributes InitialContextAttributes { get; } = new ContextAttributes();

        public GraphicsFormat InitialGraphicsFormat { get; } = new GraphicsFormat();

        public int SwapInterval
        {
            get { return swapInterval; }
            set { swapInterval = value; if (context != null) { context.SwapInterval = value; } }
        }

        // The scene drawn here (set it before the form is shown); it is set up on the first paint.
        public Scene RenderingScene
        {
            get { return scene; }
            set
            {
                if (context != null) { throw new InvalidOperationException("The scene is set before the first paint."); }
                if (scene != null) { scene.RenderingControl = null; }
                scene = value;
                if (scene != null) { scene.RenderingControl = this; }
            }
        }

        // Mono's X display; zero when not on X11.
        internal IntPtr Display { get; private set; }

        bool Ready => scene != null && context != null && !settingUp;

        static object X11Field(string name) => X11.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

        // The size of the window GL draws to, and the part of it that shows (GL window coordinates).
        // On Mono/X11 a bordered form's client window is Form.Size large, clipped by its parent to
        // the top-left part; elsewhere both are the client rectangle.
        internal Size GetDrawable(out Rectangle shown)
        {
            shown = ClientRectangle;
            if (Display == IntPtr.Zero || XGetGeometry(Display, Handle, out _, out _, out _, out int w, out int h, out _, out _) == 0)
            {
                return ClientSize;
            }
            int vw = w, vh = h;
            if (XQueryTree(Display, Handle, out _, out IntPtr parent, out IntPtr children, out _) != 0)
            {
                if (children != IntPtr.Zero) { XFree(children); }
                if (XGetGeometry(Display, parent, out _, out _, out _, out int pw, out int ph, out _, out _) != 0)
                {
                    vw = Math.Min(w, pw);
                    vh = Math.Min(h, ph);
                }
            }
            shown = new Rectangle(0, h - vh, vw, vh);
            return new Size(w, h);
        }

        void SetUpScene()
        {
            settingUp = true;
            try
            {
                scene.Context = context;
                scene.OnSetToRenderingControl(EventArgs.Empty);
            }
            finally
            {
                settingUp = false;
            }
            // A message box shown while the scene was set up can leave the form without focus (Mono).
            if (Visible && !ContainsFocus && (ActiveForm == null || ActiveForm == this)) { Focus(); }
            NotifySize();
        }

        void NotifySize()
        {
            notified = ClientSize;
            context.MakeCurrent();
            scene.OnClientSizeChanged();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        // The first paint makes the context and sets the scene up; every paint draws a frame.
        protected override void OnPaint(PaintEventArgs e)
        {
            if (settingUp || scene == null || !IsHandleCreated) { return; }
            if (context == null)
            {
                Display = X11 == null ? IntPtr.Zero : (IntPtr)X11Field("DisplayHandle");
                IWindowInfo info = Display == IntPtr.Zero ? Utilities.CreateWindowsWindowInfo(Handle)
                    : Utilities.CreateX11WindowInfo(Display, (int)X11Field("ScreenNo"), Handle, (IntPtr)X11Field("RootWindow"), IntPtr.Zero);
                GraphicsMode d = GraphicsMode.Default;
                context = new RenderingContext(this, info, new GraphicsMode(d.ColorFormat, d.Depth, d.Stencil, Math.Max(0, InitialGraphicsFormat.Samples)));
                context.SwapInterval = swapInterval;
                SetUpScene();
            }
            else if (ClientSize != notified)
            {
                NotifySize();
            }
            scene.FrameController.OnFrameRenderingRequested();
        }

        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            if (Ready) { NotifySize(); }
        }

        // Mono changes the client size for a new border without raising ClientSizeChanged.
        protected override void OnStyleChanged(EventArgs e)
        {
            base.OnStyleChanged(e);
            Invalidate();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (context != null)
            {
                try
                {
                    context.MakeCurrent();
                    scene?.OnPreRemovedFromRenderingControl(EventArgs.Empty);
                }
                finally
                {
                    if (scene != null) { scene.Context = null; }
                    context.Dispose();
                    context = null;
                }
            }
            base.OnHandleDestroyed(e);
        }

        void Pass(Action own, Action<Scene> toScene)
        {
            own();
            if (Ready) { toScene(scene); }
        }

        // A click gives the form the keyboard back from an owned window (Mono doesn't on its own).
        protected override void OnMouseDown(MouseEventArgs e) => Pass(() => { Focus(); base.OnMouseDown(e); }, s => s.OnMouseDown(e));
        protected override void OnMouseUp(MouseEventArgs e) => Pass(() => base.OnMouseUp(e), s => s.OnMouseUp(e));
        protected override void OnMouseMove(MouseEventArgs e) => Pass(() => base.OnMouseMove(e), s => s.OnMouseMove(e));
        protected override void OnMouseWheel(MouseEventArgs e) => Pass(() => base.OnMouseWheel(e), s => s.OnMouseWheel(e));
        protected override void OnMouseClick(MouseEventArgs e) => Pass(() => base.OnMouseClick(e), s => s.OnMouseClick(e));
        protected override void OnMouseDoubleClick(MouseEventArgs e) => Pass(() => base.OnMouseDoubleClick(e), s => s.OnMouseDoubleClick(e));
        protected override void OnKeyDown(KeyEventArgs e) => Pass(() => base.OnKeyDown(e), s => s.OnKeyDown(e));
        protected override void OnDragEnter(DragEventArgs e) => Pass(() => base.OnDragEnter(e), s => s.OnDragEnter(e));
        protected override void OnDragDrop(DragEventArgs e) => Pass(() => base.OnDragDrop(e), s => s.OnDragDrop(e));
    }
}
