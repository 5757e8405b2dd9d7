// Stands in for the GLSharp library (on OpenTK): a scene and the frame controller that draws it.
using System;
using System.Windows.Forms;

namespace GLSharp
{
    // Content drawn in a rendering control; the control hands it input and size changes.
    public class Scene
    {
        public Scene(ImmediateFrameController frameController)
        {
            FrameController = frameController ?? throw new ArgumentNullException(nameof(frameController));
            frameController.Scene = this;
        }

        public ImmediateFrameController FrameController { get; }

        // The control the scene is joined to (set by GLSForm.RenderingScene).
        public Control RenderingControl { get; internal set; }

        // The GL context; null until the control has made it (on its first paint).
        public RenderingContext Context { get; internal set; }

        // Asks the frame controller to draw a frame now; true when one was drawn.
        public virtual bool UpdateFrame()
        {
            return Context != null && FrameController.OnFrameRenderingRequested();
        }

        protected internal virtual void RenderScene() { }
        protected internal virtual void OnSetToRenderingControl(EventArgs e) { }
        protected internal virtual void OnPreRemovedFromRenderingControl(EventArgs e) { }

        public virtual void OnMouseDown(MouseEventArgs e) { }
        public virtual void OnMouseUp(MouseEventArgs e) { }
        public virtual void OnMouseMove(MouseEventArgs e) { }
        public virtual void OnMouseWheel(MouseEventArgs e) { }
        public virtual void OnMouseClick(MouseEventArgs e) { }
        public virtual void OnMouseDoubleClick(MouseEventArgs e) { }
        public virtual void OnKeyDown(KeyEventArgs e) { }
        public virtual void OnDragEnter(DragEventArgs e) { }
        public virtual void OnDragDrop(DragEventArgs e) { }
        public virtual void OnClientSizeChanged() { }
    }

    // Draws a frame as soon as one is asked for.
    public class ImmediateFrameController
    {
        public Scene Scene { get; internal set; }

        // Makes the context current, renders the scene and swaps; false when nothing was drawn.
        protected internal virtual bool OnFrameRenderingRequested()
        {
            RenderingContext c = Scene?.Context;
            if (c == null) { return false; }
            c.MakeCurrent();
            c.BeginFrame();
            Scene.RenderScene();
            c.SwapBuffers();
            return true;
        }
    }
}
