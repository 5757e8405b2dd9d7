/*
 * Declares the user32 imports for reading system frame and caption metrics, releasing mouse
 * capture and sending window messages, with the metric, message and hit-test codes these calls
 * take.
 */
using System;
using System.Runtime.InteropServices;

namespace Util.Window {
	internal static class Win32 {
		public enum SystemMetric { SM_CYCAPTION = 4, SM_CXFRAME = 32, SM_CYFRAME = 33 }
		public enum WinMsg { WM_NCLBUTTONDOWN = 0xA1, WM_SIZING = 0x214 }
		public enum SendMessageParamHitTest { HTCAPTION = 2 }

		[DllImport("user32.dll")]
		public static extern int GetSystemMetrics(SystemMetric smIndex);

		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
	}
}
