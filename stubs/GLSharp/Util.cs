// Stands in for the GLSharp library (on OpenTK): small helpers (powers of two, key sets, full screen).
using System.Drawing;
using System.Windows.Forms;
using OpenTK;

namespace GLSharp
{
    public static class MathUtil
    {
        // The power of two at or above (roundUp) or at or below value; 1 for values under 2.
        public static int NearestPow2(int value, bool roundUp)
        {
            int p = 1;
            while (p < value && p < (1 << 30)) { p <<= 1; }
            return p > value && !roundUp ? p >> 1 : p;
        }
    }

    // A key with modifiers, compared with a KeyEventArgs' KeyData.
    public class KeySet
    {
        public KeySet(Keys keyData)
        {
            KeyData = keyData;
        }

        public Keys KeyData { get; }

        public static bool operator ==(KeyEventArgs e, KeySet k)
        {
            return (object)e != null && (object)k != null && e.KeyData == k.KeyData;
        }

        public static bool operator !=(KeyEventArgs e, KeySet k)
        {
            return !(e == k);
        }

        public override bool Equals(object obj)
        {
            return obj is KeySet k && k.KeyData == KeyData;
        }

        public override int GetHashCode()
        {
            return KeyData.GetHashCode();
        }
    }

    // Switches a form between its window and borderless full screen on a display.
    public class FullScreenModeController
    {
        readonly Form form;
        Rectangle bounds;
        FormBorderStyle border;
        FormWindowState state;
        DisplayDevice changed;

        public FullScreenModeController(Form form)
        {
            this.form = form;
        }

        // Whether full screen also sets the display to the resolution nearest the client size.
        public bool ChangeResolution { get; set; }

        public bool IsFullScreen { get; private set; }

        public void SwitchScreenMode(DisplayDevice device)
        {
            if (!IsFullScreen)
            {
                bounds = form.Bounds;
                border = form.FormBorderStyle;
                state = form.WindowState;
                if (ChangeResolution && device != null)
                {
                    device.ChangeResolution(device.SelectResolution(form.ClientSize.Width, form.ClientSize.Height, device.BitsPerPixel, device.RefreshRate));
                    changed = device;
                }
                form.WindowState = FormWindowState.Normal;
                form.FormBorderStyle = FormBorderStyle.None;
                form.Bounds = device != null ? device.Bounds : Screen.FromControl(form).Bounds;
            }
            else
            {
                if (changed != null) { changed.RestoreResolution(); changed = null; }
                form.FormBorderStyle = border;
                form.Bounds = bounds;
                form.WindowState = state;
            }
            IsFullScreen = !IsFullScreen;
        }
    }

    // Blend factors (kept for callers; GL blending is set with GL.BlendFunc).
    public class BlendFunction
    {
    }
}
