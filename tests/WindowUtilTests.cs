/*
 * Exercises WindowUtil's window-placement helpers: edge snapping with StickToBounds, pulling
 * rectangles and forms back inside bounds, and aspect-ratio handling of WM_SIZING. The Stick and
 * Sizing helpers wrap each call, so the assertions compare either a "flags x,y" string or the
 * rectangle the handler wrote back. Cases that need a real Form run inside Ui.Run.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Util.Window;
using Xunit;

namespace View.Tests
{
    public class WindowUtilTests
    {
        /// <summary>
        /// Spans 300 to 700 on both axes, so its edges sit at 300 and 700.
        /// </summary>
        static readonly Rectangle Target = new Rectangle(300, 300, 400, 400);

        /// <summary>StickToBounds on a 1280x1024 screen (or none), distance 15: "flags x,y".</summary>
        static string Stick(Rectangle r, Rectangle? target, bool screen, int margin = 4)
        {
            // With no screen bounds, only the target's edges can catch the rectangle.
            Rectangle? sb = screen ? new Rectangle(0, 0, 1280, 1024) : (Rectangle?)null;
            StickBounds b = WindowUtil.StickToBounds(ref r, target, sb, 15, margin);
            return b + " " + r.X + "," + r.Y;
        }

        [Fact]
        public void StickToBoundsSnapsToTheNearestEdge()
        {
            // The bottom is at 1018, which is within 15 of 1024, so it moves to 924. The left edge
            // at 10 is within 15 of 0, so it moves to 0.
            Assert.Equal("ScreenBottom, ScreenLeft 0,924", Stick(new Rectangle(10, 918, 200, 100), null, true));
            // Inside the target: inset by the inner margin, which is capped at the distance.
            Assert.Equal("FormInTop, FormInLeft 304,304", Stick(new Rectangle(305, 305, 100, 100), Target, false));
            // The margin is 30 but the distance is 15, so the inset is 15: 300 + 15 = 315.
            Assert.Equal("FormInTop, FormInLeft 315,315", Stick(new Rectangle(305, 305, 100, 100), Target, false, 30));
            // Just left of the target (its top aligned exactly, no margin) and just right of it.
            Assert.Equal("FormInTop, FormOutLeft 200,300", Stick(new Rectangle(195, 305, 100, 100), Target, false));
            // The left edge at 705 snaps to 700. Top 500 and bottom 600 are 100 or more from both
            // 300 and 700, so only one flag is set.
            Assert.Equal("FormOutRight 700,500", Stick(new Rectangle(705, 500, 100, 100), Target, false));
            // Target's right edge (x 10) and the screen's left edge (x 0): a tie keeps the target.
            Rectangle left = new Rectangle(-200, 400, 210, 300);
            // The target spans -200 to 10. The left edge at 5 is 5 from both 10 and 0.
            Assert.Equal("FormOutRight 10,450", Stick(new Rectangle(5, 450, 100, 100), left, true));
            // The left edge at 3 is 3 from the screen and 7 from the target, so the screen wins.
            Assert.Equal("ScreenLeft 0,450", Stick(new Rectangle(3, 450, 100, 100), left, true));
            // Every edge is 200 from the nearest edge, which is beyond 15, so nothing moves.
            Assert.Equal("None 500,500", Stick(new Rectangle(500, 500, 100, 100), Target, true));
            Assert.Equal("None 0,0", Stick(Rectangle.Empty, Target, true));
        }

        [Fact]
        public void AdjustPositionPullsAFormIntoTheScreen()
        {
            Ui.Run(() =>
            {
                using (Form f = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual })
                {
                    f.Bounds = new Rectangle(-50, -40, 200, 100);
                    // The form starts 50 left of and 40 above the screen, so it is pulled to the
                    // working area's origin.
                    Assert.True(WindowUtil.AdjustPositionInScreenBounds(f));
                    Assert.Equal(Screen.GetWorkingArea(f).Location, f.Location);
                }
            });
            Rectangle screen = new Rectangle(0, 0, 1000, 800);
            Rectangle r = new Rectangle(950, 780, 100, 50);
            Assert.True(WindowUtil.AdjustBoundsInBounds(ref r, ref screen));
            // 950 + 100 overshoots 1000 by 50 and 780 + 50 overshoots 800 by 30, so both axes
            // shift back.
            Assert.Equal(new Rectangle(900, 750, 100, 50), r);
            r = new Rectangle(10, 10, 100, 50);
            Assert.False(WindowUtil.AdjustBoundsInBounds(ref r, ref screen));
            r = new Rectangle(-10, 10, 1001, 50);
            // A width of 1001 cannot fit in 1000, so this returns false and leaves r untouched.
            Assert.False(WindowUtil.AdjustBoundsInBounds(ref r, ref screen));
            Assert.Equal(new Rectangle(-10, 10, 1001, 50), r);
        }

        /// <summary>Sends WM_SIZING for edge with the rectangle r (0,0,400,300 by default) and returns the result.</summary>
        static Rectangle Sizing(Form f, WmSz edge, bool client, float aspect = 2f, int height = 300)
        {
            // Unmanaged memory stands in for WM_SIZING's lParam, which the handler reads and
            // rewrites in place. The finally block frees it.
            System.IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WmRect)));
            try
            {
                Marshal.StructureToPtr(new WmRect(new Rectangle(0, 0, 400, height)), p, false);
                Message m = Message.Create(System.IntPtr.Zero, (int)Win32.WinMsg.WM_SIZING, (System.IntPtr)(int)edge, p);
                WindowUtil.AspectRatioSizeWndProc(f, ref m, aspect, client);
                WmRect w = (WmRect)Marshal.PtrToStructure(p, typeof(WmRect));
                return Rectangle.FromLTRB(w.Left, w.Top, w.Right, w.Bottom);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        [Fact]
        public void AspectRatioSizingMovesTheFollowingSide()
        {
            Ui.Run(() =>
            {
                using (Form f = new Form { Size = new Size(500, 400) })
                {
                    // The frame size, which client mode subtracts before applying the aspect and
                    // adds back afterwards.
                    Size nc = f.Size - f.ClientSize;
                    Assert.True(nc.Width > 0 && nc.Height > 0);
                    // Dragging the right side keeps width 400 and derives height 400 / 2 = 200.
                    Assert.Equal(new Rectangle(0, 0, 400, 200), Sizing(f, WmSz.Right, false));
                    Assert.Equal(new Rectangle(0, 0, 400, (400 - nc.Width) / 2 + nc.Height), Sizing(f, WmSz.Right, true));
                    // Corner: the candidate with the larger diagonal wins (600 wide from the height, 200 high from the width).
                    Assert.Equal(Rectangle.FromLTRB(-200, 0, 400, 300), Sizing(f, WmSz.TopLeft, false));
                    // Height 100 gives 200x100 and width 400 gives 400x200. The larger one wins,
                    // so the top moves up to -100.
                    Assert.Equal(Rectangle.FromLTRB(0, -100, 400, 100), Sizing(f, WmSz.TopLeft, false, 2f, 100));
                    Assert.Equal(Rectangle.FromLTRB(400 - (2 * (300 - nc.Height) + nc.Width), 0, 400, 300), Sizing(f, WmSz.TopLeft, true));
                    // With aspect 0 the rectangle comes back unchanged.
                    Assert.Equal(new Rectangle(0, 0, 400, 300), Sizing(f, WmSz.Right, false, 0f));
                }
            });
        }
    }
}
