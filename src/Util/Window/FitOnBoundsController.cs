using System;
using System.Drawing;
using System.Windows.Forms;

namespace Util.Window {
    public class FitOnBoundsController {
        /// <summary>
        /// Snapping starts once an edge is within this many pixels of a bound.
        /// </summary>
        int distance = 15;
        int innerMargin = WindowUtil.WindowBoederWidth;
        ScreenBounds screenBounds = ScreenBounds.WorkingArea;
        StickBounds stickingBounds;
        /// <summary>
        /// Offset of the cursor from the form's top-left at the moment the title bar was grabbed
        /// (or at a keyboard move's first step), kept between the two messages.
        /// </summary>
        Point wndGrabbedPos = Point.Empty;
        /// <summary>
        /// Whether wndGrabbedPos belongs to the move under way; cleared when a move ends.
        /// </summary>
        bool grabbed;

        public int Distance { get { return distance; } set { distance = value; } }
        public int InnerMargin { get { return innerMargin; } set { innerMargin = value; } }
        public ScreenBounds OutsideFitBounds { get { return screenBounds; } set { screenBounds = value; } }
        public StickBounds StickingTo { get { return stickingBounds; } }
        public enum ScreenBounds {
            None,
            DisplayBounds,
            WorkingArea,
        }

        public void WndProcStickToBounds(ref Message m, Form form, Form target) {
            // Snapping a form to itself would always match its own edges.
            if (form == target) {
                throw new ArgumentException("引数 target に 引数 form と同一のインスタンスを指定することはできません。");
            }
            if (m.Msg == (int)Win32.WinMsg.WM_NCLBUTTONDOWN) {
                // Only a press on the caption records the grab offset; other hit areas leave the
                // previous offset in place.
                if ((int)m.WParam == (int)Win32.SendMessageParamHitTest.HTCAPTION) {
                    int lparm = (int)m.LParam;
                    // Low and high words of LParam hold the signed screen X and Y of the press
                    // (negative on a monitor left of or above the primary one).
                    wndGrabbedPos.X = (short)(lparm & 0xffff) - form.Left;
                    wndGrabbedPos.Y = (short)((lparm & 0xffff0000) >> 16) - form.Top;
                    grabbed = true;
                }
            } else if (m.Msg == 0x216) {
                // A maximized or minimized form is left to the system's own placement.
                if (form.WindowState != FormWindowState.Normal) {
                    return;
                }
                if (!grabbed) {
                    // A move not begun by a caption press (a keyboard move): the offset is taken
                    // from the system's first rectangle in LParam.
                    WmRect first = (WmRect)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(WmRect));
                    wndGrabbedPos = new Point(Cursor.Position.X - first.Left, Cursor.Position.Y - first.Top);
                    grabbed = true;
                }
                var pos = Cursor.Position;
                // The next location comes from the cursor minus the grab offset, not from the
                // rectangle in LParam.
                Point current = new Point(pos.X - wndGrabbedPos.X, pos.Y - wndGrabbedPos.Y);
                Rectangle next = new Rectangle(current, form.Size);
                Rectangle? formBounds = target != null ? new Rectangle?(target.Bounds) : null;
                Rectangle? screenBounds = null;
                switch (this.screenBounds) {
                    case ScreenBounds.DisplayBounds:
                    screenBounds = Screen.GetBounds(form);
                    break;
                    case ScreenBounds.WorkingArea:
                    screenBounds = Screen.GetWorkingArea(form);
                    break;
                }
                // next is adjusted in place; the returned flags say which edges it snapped to.
                stickingBounds = WindowUtil.StickToBounds(ref next, formBounds, screenBounds, distance, innerMargin);
                WmRect rect = new WmRect(next);
                // Writing the adjusted rectangle back into LParam is what makes the system move
                // the form there.
                System.Runtime.InteropServices.Marshal.StructureToPtr(rect, m.LParam, true);
            } else if (m.Msg == 0x232) {
                // WM_EXITSIZEMOVE: the grab offset belonged to the move that has ended.
                grabbed = false;
            }
        }
    }
    /// <summary>
    /// Flags combine, so a form can snap to a window edge and a screen edge at once.
    /// </summary>
    [Flags()]
    public enum StickBounds {
        None = 0x0,
        FormInTop = 1,
        FormInBottom = 2,
        FormInLeft = 4,
        FormInRight = 8,
        FormOutTop = 0x10,
        FormOutBottom = 0x20,
        FormOutLeft = 0x40,
        FormOutRight = 0x80,
        ScreenTop = 0x100,
        ScreenBottom = 0x200,
        ScreenLeft = 0x400,
        ScreenRight = 0x800,
    }
}
