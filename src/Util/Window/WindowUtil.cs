/*
 * Window helpers for WinForms built on Win32 calls. They provide cached caption and frame sizes, a
 * WM_SIZING handler that keeps a fixed aspect ratio while an edge or corner is dragged, and
 * routines that push a form or rectangle back inside a screen working area. They also start a
 * native caption drag from the cursor and do edge snapping. StickToBounds runs the private Check
 * helpers per axis, first against a target rectangle and then against a screen rectangle, and only
 * ever moves the rectangle, never resizes it.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Util.Window {

	public static class WindowUtil {

		/// <summary>
		/// A value of -1 means the metric has not been read yet; the first get asks
		/// GetSystemMetrics once and every later get reuses the cached value, and the two frame
		/// metrics below follow the same pattern.
		/// </summary>
		private static int windowTitlebarHeight = -1;
		public static int WindowTitlebarHeight {
			get {
				if (windowTitlebarHeight < 0) {
					windowTitlebarHeight = Win32.GetSystemMetrics(Win32.SystemMetric.SM_CYCAPTION);
				}
				return windowTitlebarHeight;
			}
		}

		private static int windowBorderWidth = -1;
		public static int WindowBoederWidth {
			get {
				if (windowBorderWidth < 0) {
					windowBorderWidth = Win32.GetSystemMetrics(Win32.SystemMetric.SM_CXFRAME);
				}
				return windowBorderWidth;
			}
		}

		private static int windowBorderHeight = -1;
		public static int WindowBoederHeight {
			get {
				if (windowBorderHeight < 0) {
					windowBorderHeight = Win32.GetSystemMetrics(Win32.SystemMetric.SM_CYFRAME);
				}
				return windowBorderHeight;
			}
		}

		/// <summary>
		/// Meant to be called from a form's WndProc. On WM_SIZING with a positive aspect (width
		/// divided by height), it rewrites the RECT that LParam points to so the dragged size keeps
		/// that ratio. When clientSize is true the ratio applies to the client area: the current
		/// non-client size (form.Size minus ClientSize) is removed before applying the ratio and
		/// added back after.
		/// </summary>
		public static void AspectRatioSizeWndProc(Form form, ref Message m, float aspect, bool clientSize) {
			if (m.Msg == (int)Win32.WinMsg.WM_SIZING && aspect > 0) {
				WmRect res = (WmRect)Marshal.PtrToStructure(m.LParam, typeof(WmRect));
				// WParam carries which edge or corner the user is dragging.
				WmSz sizingEdge = (WmSz)(m.WParam.ToInt32());

				switch (sizingEdge) {

				case WmSz.Left:
				case WmSz.Right: {
					// On a side edge the width leads and the bottom edge moves; for example aspect
					// 1.5, clientSize false and width 300 give height 200, so Bottom becomes Top +
					// 200.
					int width = res.Right - res.Left;
					int height;
					if (clientSize) {
						Size ncSize = Size.Subtract(form.Size, form.ClientSize);
						width -= ncSize.Width;
						height = (int)(width / aspect) + ncSize.Height;
					} else {
						height = (int)(width / aspect);
					}
					res.Bottom = res.Top + height;
				}
				Marshal.StructureToPtr(res, m.LParam, true);
				break;

				case WmSz.Top:
				case WmSz.Bottom: {
					// On a top or bottom edge the height leads and the right edge moves; for
					// example height 200 at aspect 1.5 gives width 300.
					int height = res.Bottom - res.Top;
					int width;
					if (clientSize) {
						Size ncSize = Size.Subtract(form.Size, form.ClientSize);
						height -= ncSize.Height;
						width = (int)(height * aspect) + ncSize.Width;
					} else {
						width = (int)(height * aspect);
					}
					res.Right = res.Left + width;
				}
				break;

				// At a corner both candidates are built, and the pair with the larger squared
				// diagonal wins, so the window follows the dimension pulled further. A width-led
				// result moves Top, keeping Bottom anchored; a height-led result moves Left for
				// TopLeft or Right for TopRight.
				case WmSz.TopLeft:
				case WmSz.TopRight: {
					int width = res.Right - res.Left;
					int height = res.Bottom - res.Top;

					int widthFromHeight;
					int heightFromWidth;
					if (clientSize) {
						Size ncSize = Size.Subtract(form.Size, form.ClientSize);
						width -= ncSize.Width;
						height -= ncSize.Height;
						widthFromHeight = (int)(height * aspect) + ncSize.Width;
						heightFromWidth = (int)(width / aspect) + ncSize.Height;
					} else {
						widthFromHeight = (int)(height * aspect);
						heightFromWidth = (int)(width / aspect);
					}

					// Squared lengths are compared, so no square root is needed. Example: aspect
					// 2, width 400, height 300 gives 400²+200²=200000 against 300²+600²=450000, so
					// the height leads and the width becomes 600.
					int distFromWidth = width * width + heightFromWidth * heightFromWidth;
					int distFromHeight = height * height + widthFromHeight * widthFromHeight;
					if (distFromWidth > distFromHeight) {
						res.Top = res.Bottom - heightFromWidth;
					} else {
						if (sizingEdge == WmSz.TopLeft) {
							res.Left = res.Right - widthFromHeight;
						} else if (sizingEdge == WmSz.TopRight) {
							res.Right = res.Left + widthFromHeight;
						}
					}
				}
				break;

				// Same rule as the top corners, except a width-led result moves Bottom and keeps
				// Top fixed.
				case WmSz.BottomLeft:
				case WmSz.BottomRight: {
					int width = res.Right - res.Left;
					int height = res.Bottom - res.Top;

					int widthFromHeight;
					int heightFromWidth;
					if (clientSize) {
						Size ncSize = Size.Subtract(form.Size, form.ClientSize);
						width -= ncSize.Width;
						height -= ncSize.Height;
						widthFromHeight = (int)(height * aspect) + ncSize.Width;
						heightFromWidth = (int)(width / aspect) + ncSize.Height;
					} else {
						widthFromHeight = (int)(height * aspect);
						heightFromWidth = (int)(width / aspect);
					}

					int distFromWidth = width * width + heightFromWidth * heightFromWidth;
					int distFromHeight = height * height + widthFromHeight * widthFromHeight;
					if (distFromWidth > distFromHeight) {
						res.Bottom = res.Top + heightFromWidth;
					} else {
						if (sizingEdge == WmSz.BottomLeft) {
							res.Left = res.Right - widthFromHeight;
						} else if (sizingEdge == WmSz.BottomRight) {
							res.Right = res.Left + widthFromHeight;
						}
					}
				}
				break;

			}
			// Writes the adjusted rectangle back into the message's buffer so Windows uses it for
			// the drag.
			Marshal.StructureToPtr(res, m.LParam, true);
		  }
		}

		/// <summary>
		/// フォーム位置の補正
		/// </summary>
		/// <param name="form"></param>
		/// <returns></returns>
		public static bool AdjustPositionInScreenBounds(Form form) {

			// Only a form in the normal state is moved; a maximized or minimized form returns
			// false.
			if (form.WindowState != System.Windows.Forms.FormWindowState.Normal) {
				return false;
			}

			// The working area excludes taskbars and docked toolbars of the screen that holds the
			// form.
			Rectangle screen = Screen.GetWorkingArea(form);
			Rectangle formBounds = form.Bounds;

			// A form larger than the work area in either dimension cannot fit, so it is left where
			// it is.
			if (screen.Width < formBounds.Width || screen.Height < formBounds.Height) {
				return false;			// 画面からはみ出してる
			}

			if (screen.Contains(formBounds)) {
				return false;			// 画面に収まってる
			}

			int x = formBounds.X;
			int y = formBounds.Y;
			int width = formBounds.Width;
			int height = formBounds.Height;

			// Each axis is clamped on its own; since the form fits, moving it to one edge cannot
			// push it past the other. Example: work area 0..1920, X 1800, width 300 gives X 1620.
			if (x < screen.Left) {
				x = screen.Left;
			} else if (screen.Right < x + width) {
				x = screen.Right - width;
			}

			if (y < screen.Top) {
				y = screen.Top;
			} else if (screen.Bottom < y + height) {
				y = screen.Bottom - height;
			}

			// Only the location changes, the size is kept, and true reports the move.
			form.Location = new Point(x, y);

			return true;
		}

		/// <summary>
		/// Same clamping as AdjustPositionInScreenBounds, but on a rectangle passed by ref and with
		/// no window-state check; only X and Y are written back, and the result says whether either
		/// changed.
		/// </summary>
		internal static bool AdjustBoundsInBounds(ref Rectangle formBounds, ref Rectangle screenBounds) {

			if (screenBounds.Width < formBounds.Width || screenBounds.Height < formBounds.Height) {
				return false;			// 画面からはみ出してる
			}

			if (screenBounds.Contains(formBounds)) {
				return false;			// 画面に収まってる
			}

			int x = formBounds.X;
			int y = formBounds.Y;
			int width = formBounds.Width;
			int height = formBounds.Height;

			bool changed = false;
			if (x < screenBounds.Left) {
				x = screenBounds.Left;
				changed = true;
			} else if (screenBounds.Right < x + width) {
				x = screenBounds.Right - width;
				changed = true;
			}

			if (y < screenBounds.Top) {
				y = screenBounds.Top;
				changed = true;
			} else if (screenBounds.Bottom < y + height) {
				y = screenBounds.Bottom - height;
				changed = true;
			}

			if (changed) {
				formBounds.X = x;
				formBounds.Y = y;
			}

			return changed;
		}

		/// <summary>
		/// Lets a form be dragged from any control: it releases mouse capture and sends
		/// WM_NCLBUTTONDOWN with HTCAPTION, so Windows runs its own title-bar drag loop.
		/// </summary>
		public static void DragMoveWindow(Form form) {

			if (form == null) {
				throw new ArgumentNullException("form");
			}

			Point cur = Cursor.Position;

			//ウィンドウのキャプチャを解除する
			Win32.ReleaseCapture();

			// Packs the screen cursor position into LParam with X in the low 16 bits and Y in the
			// high 16 bits, each masked to its low word so negative coordinates fit; (100, 50)
			// becomes 0x00320064.
			uint lParam = (uint)(((cur.Y & 0xFFFF) << 16) + (cur.X & 0xFFFF));

			Win32.SendMessage(form.Handle, (uint)Win32.WinMsg.WM_NCLBUTTONDOWN, (IntPtr)Win32.SendMessageParamHitTest.HTCAPTION, (IntPtr)(int)lParam);
		}

		/// <summary>
		/// ウィンドウサイズ補正
		/// </summary>
		/// <param name="formBounds"></param>
		/// <param name="targetBounds"></param>
		/// <param name="screenBounds"></param>
		/// <param name="distance"></param>
		/// <param name="innerMargin"></param>
		/// <returns></returns>
		public static StickBounds StickToBounds(ref Rectangle formBounds, Rectangle? targetBounds, Rectangle? screenBounds, int distance, int innerMargin) {

			// An empty rectangle never snaps. Otherwise each axis is snapped separately: a screen
			// edge replaces the target's match on an axis only when it is strictly closer. The
			// result ORs the chosen vertical and horizontal flags, or is None when nothing moved.
			if (formBounds.IsEmpty) {
				return StickBounds.None;
			}

			// 上下左右別々にスナップしてくので、
			// 上下左右同時のサポートは諦める。

			bool updatePos = false;
			int destX = formBounds.Left;
			int destY = formBounds.Top;

			// int.MaxValue means no target match on that axis, so any screen match within distance
			// wins.
			int minDistX = int.MaxValue;
			int minDistY = int.MaxValue;

			StickBounds snap = StickBounds.None;
			StickBounds snapX = StickBounds.None;
			StickBounds snapY = StickBounds.None;

			// 対象Bounds
			if (targetBounds.HasValue) {
				Rectangle tb = targetBounds.Value;

				// 上下
				int targetY;
				snapY = CheckBoundsTopBottom(ref formBounds, ref tb, distance, innerMargin, out targetY, out minDistY);
				if (snapY != StickBounds.None) {
					destY = targetY;
					updatePos = true;
				}

				// 左右
				int targetX;
				snapX = CheckBoundsLeftRight(ref formBounds, ref tb, distance, innerMargin, out targetX, out minDistX);
				if (snapX != StickBounds.None) {
					destX = targetX;
					updatePos = true;
				}

			}

			// 画面Bounds
			if (screenBounds.HasValue) {
				StickBounds snapOTB = StickBounds.None;
				StickBounds snapOLR = StickBounds.None;
				Rectangle sb = screenBounds.Value;

				// 上下
				int screenY;
				int screenDistY;
				snapOTB = CheckOuterBoundsTopBottom(ref formBounds, ref sb, distance, out screenY, out screenDistY);
				// The strict less-than keeps the target snap on a tie.
				if (snapOTB != StickBounds.None && screenDistY < minDistY) {
					destY = screenY;
					updatePos = true;
					snapY = snapOTB;
				}

				// 左右
				int screenX;
				int screenDistX;
				snapOLR = CheckOuterBoundsLeftRight(ref formBounds, ref sb, distance, out screenX, out screenDistX);
				if (snapOLR != StickBounds.None && screenDistX < minDistX) {
					destX = screenX;
					updatePos = true;
					snapX = snapOLR;
				}
			}

			if (updatePos) {
				formBounds.X = destX;
				formBounds.Y = destY;
				snap = snapX | snapY;
			} else {
				snap = StickBounds.None;
			}
			return snap;
		}

		/// <summary>
		/// Picks the closest pair of horizontal edges: 0 is top to top, 1 is bottom to bottom, 2 is
		/// rect1's top to rect2's bottom, and 3 is rect1's bottom to rect2's top. A tie keeps the
		/// lower index, and a nearest gap above distance returns None.
		/// </summary>
		private static StickBounds CheckBoundsTopBottom(ref Rectangle rect1, ref Rectangle rect2, int distance, int innerMargin, out int topDest, out int minDistance) {

			// 上下

			int r1t = rect1.Top;
			int r1b = rect1.Bottom;

			int r2t = rect2.Top;
			int r2b = rect2.Bottom;

			int pos = 0;

			int[] distance2 = { r1t - r2t, r1b - r2b, r1t - r2b, r1b - r2t, };
			for (int i = 0; i < distance2.Length; ++i) {
				if (distance2[i] < 0) {
					distance2[i] = -distance2[i];
				}
			}
			minDistance = distance2[0];
			for (int i = 1; i < distance2.Length; ++i) {
				if (distance2[i] < minDistance) {
					pos = i;
					minDistance = distance2[i];
				}
			}
			if (minDistance > distance) {
				topDest = rect1.Top;
				return StickBounds.None;
			}
			// The inner margin is capped at the snap distance.
			if (distance < innerMargin) {
				innerMargin = distance;
			}

			// 左右の交差上下原点は合わせる
			bool overlapping = ((rect2.Right + distance) >= rect1.Left && !(rect1.Right < rect2.Left - distance));
			if (!overlapping) {
				topDest = rect1.Top;
				minDistance = int.MaxValue;
				return StickBounds.None;
			}

			topDest = rect1.Top;
			StickBounds snap = StickBounds.None;
			switch (pos) {
			case 0:
				snap = StickBounds.FormInTop;
				// Inside alignment is flush when rect1 reaches less than distance into rect2
				// horizontally, and inset by innerMargin otherwise. Example: rect2 top 100, deep
				// overlap, margin 4 gives top 104.
				if ((rect1.Right - distance) < rect2.Left || (rect2.Right < rect1.Left + distance)) {
					topDest = r2t;
				} else {
					topDest = r2t + innerMargin;
				}
				break;
			case 1:
				snap = StickBounds.FormInBottom;
				if ((rect1.Right - distance) < rect2.Left || (rect2.Right < rect1.Left + distance)) {
					topDest = r2b - rect1.Height;
				} else {
					topDest = r2b - rect1.Height - innerMargin;
				}
				break;
			// Outside cases place rect1 right against rect2's edge with no margin: case 2 below
			// rect2, case 3 above it.
			case 2:
				snap = StickBounds.FormOutBottom;
				topDest = r2b;
				break;
			case 3:
				snap = StickBounds.FormOutTop;
				topDest = r2t - rect1.Height;
				break;
			default:
				return StickBounds.None;
			}

			return snap;
		}

		/// <summary>
		/// Horizontal mirror of CheckBoundsTopBottom: 0 is left to left, 1 is right to right, 2 is
		/// rect1's left to rect2's right, and 3 is rect1's right to rect2's left. A snap requires
		/// vertical overlap or a gap within distance.
		/// </summary>
		private static StickBounds CheckBoundsLeftRight(ref Rectangle rect1, ref Rectangle rect2, int distance, int innerMargin, out int leftDest, out int minDistance) {

			// 左右

			int r1l = rect1.Left;
			int r1r = rect1.Right;

			int r2l = rect2.Left;
			int r2r = rect2.Right;

			int pos = 0;

			int[] distance2 = { r1l - r2l, r1r - r2r, r1l - r2r, r1r - r2l, };
			for (int i = 0; i < distance2.Length; ++i) {
				if (distance2[i] < 0) {
					distance2[i] = -distance2[i];
				}
			}
			minDistance = distance2[0];
			for (int i = 1; i < distance2.Length; ++i) {
				if (distance2[i] < minDistance) {
					pos = i;
					minDistance = distance2[i];
				}
			}
			if (minDistance > distance) {
				leftDest = rect1.Top;
				return StickBounds.None;
			}

			if (distance < innerMargin) {
				innerMargin = distance;
			}

			// 上下の交差上下原点は合わせる
			bool overlapping = (rect2.Bottom + distance) > rect1.Top && rect1.Bottom > rect2.Top - distance;
			if (!overlapping) {
				leftDest = rect1.Left;
				minDistance = int.MaxValue;
				return StickBounds.None;
			}

			leftDest = rect1.Left;
			StickBounds snap = StickBounds.None;
			switch (pos) {
			case 0:
				snap = StickBounds.FormInLeft;
				if ((rect1.Bottom - distance) <= rect2.Top || (rect2.Bottom <= rect1.Top + distance)) {
					leftDest = r2l;
				} else {
					leftDest = r2l + innerMargin;
				}
				break;
			case 1:
				snap = StickBounds.FormInRight;
				if ((rect1.Bottom - distance) < rect2.Top || (rect2.Bottom < rect1.Top + distance)) {
					leftDest = r2r - rect1.Width;
				} else {
					leftDest = r2r - rect1.Width - innerMargin;
				}
				break;
			case 2:
				snap = StickBounds.FormOutRight;
				leftDest = r2r;
				break;
			case 3:
				snap = StickBounds.FormOutLeft;
				leftDest = r2l - rect1.Width;
				break;
			default:
				return StickBounds.None;
			}

			return snap;
		}

		/// <summary>
		/// Against the screen only inside matches count, top to top or bottom to bottom, with a tie
		/// going to the top. There is no overlap test, so minDistance is always the real gap.
		/// </summary>
		private static StickBounds CheckOuterBoundsTopBottom(ref Rectangle rect1, ref Rectangle rect2, int distance, out int topDest, out int minDistance) {

			// 上下

			int r1t = rect1.Top;
			int r1b = rect1.Bottom;

			int r2t = rect2.Top;
			int r2b = rect2.Bottom;

			int distT = r1t - r2t;
			if (distT < 0) {
				distT = -distT;
			}
			int distB = r1b - r2b;
			if (distB < 0) {
				distB = -distB;
			}

			int pos = 0;
			minDistance = distT;
			if (distB < distT) {
				pos = 1;
				minDistance = distB;
			}

			if (minDistance > distance) {
				topDest = rect1.Top;
				return StickBounds.None;
			}

			topDest = rect1.Top;
			StickBounds snap = StickBounds.None;

			switch (pos) {
			case 0:		// Top
				snap = StickBounds.ScreenTop;
				topDest = r2t;
				break;

			case 1:
				snap = StickBounds.ScreenBottom;
				topDest = r2b - rect1.Height;
				break;
			}

			return snap;
		}

		/// <summary>
		/// Left and right counterpart of CheckOuterBoundsTopBottom; ScreenRight places rect1 so its
		/// right edge meets the screen's right edge.
		/// </summary>
		private static StickBounds CheckOuterBoundsLeftRight(ref Rectangle rect1, ref Rectangle rect2, int distance, out int leftDest, out int minDistance) {

			// 左右

			int r1l = rect1.Left;
			int r1r = rect1.Right;

			int r2l = rect2.Left;
			int r2r = rect2.Right;

			int distL = r1l - r2l;
			if (distL < 0) {
				distL = -distL;
			}
			int distR = r1r - r2r;
			if (distR < 0) {
				distR = -distR;
			}

			int pos = 0;
			minDistance = distL;
			if (distR < distL) {
				pos = 1;
				minDistance = distR;
			}

			if (minDistance > distance) {
				leftDest = rect1.Top;
				return StickBounds.None;
			}

			leftDest = rect1.Left;
			StickBounds snap = StickBounds.None;

			switch (pos) {
			case 0:		// Left
				snap = StickBounds.ScreenLeft;
				leftDest = r2l;
				break;

			case 1:
				snap = StickBounds.ScreenRight;
				leftDest = r2r - rect1.Width;
				break;
			}

			return snap;
		}


	}
}
