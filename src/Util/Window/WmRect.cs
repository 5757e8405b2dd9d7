using System.Drawing;
using System.Runtime.InteropServices;

namespace Util.Window {
	/// <summary>Win32 RECT, as WM_SIZING / WM_MOVING carry it in LParam.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct WmRect {
		public int Left, Top, Right, Bottom;
		public WmRect(Rectangle r) {
			Left = r.Left; Top = r.Top; Right = r.Right; Bottom = r.Bottom;
		}
	}

	/// <summary>The WMSZ_* edge that WM_SIZING carries in WParam.</summary>
	public enum WmSz { Left = 1, Right, Top, TopLeft, TopRight, Bottom, BottomLeft, BottomRight }
}
