using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Util.Window;
using Xunit;

namespace View.Tests
{
    /// <summary>One test for each thing a user does with the viewer, driving a real Form1 as the window system would.</summary>
    public class ViewerTests
    {
        static readonly string Img1 = TestImages.Path1("img1.jpg");

        static void With(string[] args, Action<Form1, PhotoViewScene> body)
        {
            Ui.Run(() =>
            {
                Form1 f = Ui.Start(args);
                try { body(f, Ui.Scene(f)); }
                finally { Ui.Hold(MouseButtons.None); f.Close(); f.Dispose(); }
            });
        }

        static MouseEventArgs M(MouseButtons b, int x = 10, int y = 10, int delta = 0)
        {
            return new MouseEventArgs(b, 1, x, y, delta);
        }

        static void Wheel(Form1 f, MouseButtons held, int delta)
        {
            Ui.Hold(held);
            Ui.Call(f, "OnMouseWheel", M(MouseButtons.None, 10, 10, delta));
            Ui.Hold(MouseButtons.None);
        }

        static void Key(Form1 f, Keys k) { Ui.Call(f, "OnKeyDown", new KeyEventArgs(k)); }

        static void RightClick(Form1 f)
        {
            Ui.Hold(MouseButtons.Right);
            Ui.Call(f, "OnMouseDown", M(MouseButtons.Right));
            Ui.Hold(MouseButtons.None);
            Ui.Call(f, "OnMouseUp", M(MouseButtons.Right));
            Ui.Call(f, "OnMouseClick", M(MouseButtons.Right));
        }

        static void Drop(Form1 f, string path)
        {
            DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 10, 10, DragDropEffects.Copy, DragDropEffects.None);
            Ui.Call(f, "OnDragEnter", e);
            Ui.Call(f, "OnDragDrop", e);
        }

        /// <summary>The colour on screen at the centre of the form's client area, once it is drawn.</summary>
        static Color Centre(Form f, Func<Color, bool> expected)
        {
            Color c = Color.Empty;
            Ui.Pump(() =>
            {
                using (Bitmap b = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.CopyFromScreen(f.PointToScreen(new Point(f.ClientSize.Width / 2, f.ClientSize.Height / 2)), Point.Empty, new Size(1, 1));
                    c = b.GetPixel(0, 0);
                }
                return expected(c);
            }, 3000);
            return c;
        }

        static string File(PhotoViewScene s) { return Path.GetFileName(Ui.Get<string>(s, "filePath")); }

        static ContextMenuStrip Menu(PhotoViewScene s) { return Ui.Get<ContextMenuStrip>(s, "contextMenu"); }

        static float[] CamPos(PhotoViewScene s) { return Ui.Get<GLSharp.Camera>(s, "cam").position; }

        [Fact]
        public void StartOpensTheImageFittedToTheWorkingAreaTitledAndDrawn()
        {
            With(new[] { "-f", TestImages.Path1("img10.jpg") }, (f, s) =>
            {
                Rectangle wa = Screen.GetWorkingArea(f);
                Assert.Equal("img10.jpg", f.Text);
                Assert.True(f.ClientSize.Width <= wa.Width && f.ClientSize.Height <= wa.Height, f.ClientSize.ToString());
                Assert.True(f.ClientSize.Width == wa.Width || f.ClientSize.Height == wa.Height, f.ClientSize.ToString());
                Assert.Equal(2.0, (double)f.ClientSize.Width / f.ClientSize.Height, 2);
                Color c = Centre(f, p => p.B > 200);
                Assert.True(c.B > 200 && c.R < 50 && c.G < 50, c.ToString());
            });
        }

        [Fact]
        public void NoOrMissingFileShowsNoImage()
        {
            Color blank;
            using (Bitmap b = new Bitmap(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "NoImage.png")))
            {
                blank = b.GetPixel(b.Width / 2, b.Height / 2);
            }
            foreach (string[] args in new[] { new string[0], new[] { "nothere.jpg" } })
            {
                With(args, (f, s) =>
                {
                    Assert.EndsWith("NoImage.png", Ui.Get<string>(s, "filePath"));
                    Assert.Equal(new Size(320, 240), f.ClientSize);
                    Color c = Centre(f, p => p.ToArgb() == blank.ToArgb());
                    Assert.Equal(blank.ToArgb(), c.ToArgb());
                });
            }
        }

        [Fact]
        public void UndecodableFileGivesAMessageBoxAndTheProgramGoesOn()
        {
            Ui.Run(() =>
            {
                typeof(Program).GetProperty("Args", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new[] { TestImages.Path1("bad.jpg") });
                Form1 f = new Form1();
                try
                {
                    string text = Ui.CloseMessageBox(() => { f.Show(); Ui.Pump(() => Ui.Scene(f).Context != null); });
                    Assert.Contains("bad.jpg", text);
                    Assert.True(f.Visible && !f.IsDisposed);
                    Drop(f, Img1);
                    Assert.True(Ui.Scene(f).IsTextureCreated);
                    Assert.Equal("img1.jpg", f.Text);
                }
                finally { f.Close(); f.Dispose(); }
            });
        }

        [Fact]
        public void NextAndPreviousGoInNaturalOrderSkipNonImagesWrapAndKeepScales()
        {
            With(new[] { Img1 }, (f, s) =>
            {
                Wheel(f, MouseButtons.None, -120);
                Wheel(f, MouseButtons.Right, -120);
                Action<Action, string, Size> step = (act, name, size) =>
                {
                    act();
                    Assert.Equal(name, File(s));
                    Assert.Equal(name, f.Text);
                    Assert.Equal(size, f.ClientSize);
                    Assert.Equal(1.1f, s.camScale);
                };
                Action<MouseButtons> x = b =>
                {
                    Ui.Hold(b);
                    Ui.Call(f, "OnMouseDown", M(b));
                    Ui.Hold(MouseButtons.None);
                };
                step(() => Key(f, Keys.Right), "img2.jpg", new Size(330, 440));
                step(() => Key(f, Keys.PageDown), "img10.jpg", new Size(1280, 704));
                step(() => Key(f, Keys.Down), "a.png", new Size(220, 110));
                step(() => Key(f, Keys.Up), "img10.jpg", new Size(1280, 704));
                step(() => Key(f, Keys.Left), "img2.jpg", new Size(330, 440));
                step(() => Key(f, Keys.PageUp), "img1.jpg", new Size(440, 330));
                step(() => x(MouseButtons.XButton2), "img2.jpg", new Size(330, 440));
                step(() => x(MouseButtons.XButton1), "img1.jpg", new Size(440, 330));
            });
        }

        [Fact]
        public void WheelResizesTheWindowThroughTheTableCentredAndOnScreen()
        {
            With(new[] { Img1 }, (f, s) =>
            {
                f.Location = new Point(300, 300);
                Point centre = new Point(f.Left + f.Width / 2, f.Top + f.Height / 2);
                Wheel(f, MouseButtons.None, -120);
                Assert.Equal(new Size(440, 330), f.ClientSize);
                Assert.Equal(centre, new Point(f.Left + f.Width / 2, f.Top + f.Height / 2));
                Rectangle wa = Screen.GetWorkingArea(f);
                f.Location = new Point(wa.Right - f.Width, wa.Bottom - f.Height);
                Wheel(f, MouseButtons.None, -120);
                Assert.Equal(new Size(480, 360), f.ClientSize);
                Assert.True(wa.Contains(f.Bounds), f.Bounds.ToString());
                Wheel(f, MouseButtons.None, 120);
                Wheel(f, MouseButtons.None, 120);
                Assert.Equal(new Size(400, 300), f.ClientSize);
            });
        }

        [Fact]
        public void RightHeldWheelZoomsClampsTheViewAndCancelsTheMenu()
        {
            With(new[] { Img1 }, (f, s) =>
            {
                Ui.Hold(MouseButtons.Right);
                Ui.Call(f, "OnMouseDown", M(MouseButtons.Right));
                Ui.Call(f, "OnMouseWheel", M(MouseButtons.None, 10, 10, -120));
                Assert.Equal(1.1f, s.camScale);
                Ui.Get<GLSharp.Camera>(s, "cam").TranslateWithCenter(1, -1, 0);
                Ui.Call(f, "OnMouseWheel", M(MouseButtons.None, 10, 10, -120));
                Assert.Equal(1.2f, s.camScale);
                Assert.Equal(0.5f - 0.5f / 1.2f, CamPos(s)[0], 4);
                Assert.Equal(-(0.5f - 0.5f / 1.2f), CamPos(s)[1], 4);
                Ui.Hold(MouseButtons.None);
                Ui.Call(f, "OnMouseUp", M(MouseButtons.Right));
                Ui.Call(f, "OnMouseClick", M(MouseButtons.Right));
                Assert.False(Menu(s).Visible);
            });
        }

        [Fact]
        public void MiddleDragPansTheImageClampedToItsEdges()
        {
            With(new[] { Img1 }, (f, s) =>
            {
                for (int i = 0; i < 12; i++) { Wheel(f, MouseButtons.Right, -120); }
                Assert.Equal(2f, s.camScale);
                Ui.Hold(MouseButtons.Middle);
                Ui.Call(f, "OnMouseDown", M(MouseButtons.Middle, 200, 150));
                Ui.Call(f, "OnMouseMove", M(MouseButtons.Middle, 160, 180));
                Assert.Equal(40 * 0.5f / 400, CamPos(s)[0], 4);
                Assert.Equal(30 * 0.5f / 300, CamPos(s)[1], 4);
                Ui.Call(f, "OnMouseMove", M(MouseButtons.Middle, -2000, 2000));
                Assert.Equal(0.25f, CamPos(s)[0], 4);
                Assert.Equal(0.25f, CamPos(s)[1], 4);
                Ui.Hold(MouseButtons.None);
                Ui.Call(f, "OnMouseUp", M(MouseButtons.Middle));
            });
        }

        [Fact]
        public void DoubleClickResetsWindowSizeAndZoom()
        {
            With(new[] { Img1 }, (f, s) =>
            {
                Wheel(f, MouseButtons.None, -120);
                Wheel(f, MouseButtons.Right, -120);
                Assert.NotEqual(new Size(400, 300), f.ClientSize);
                Ui.Call(f, "OnMouseDoubleClick", M(MouseButtons.Left));
                Assert.Equal(new Size(400, 300), f.ClientSize);
                Assert.Equal(1f, s.camScale);
            });
        }

        [Fact]
        public void LeftDragMovesTheWindowAndSnapsToTheWorkingArea()
        {
            With(new[] { Img1 }, (f, s) =>
            {
                Ui.Hold(MouseButtons.Left);
                Ui.Call(f, "OnMouseDown", M(MouseButtons.Left, 10, 20));
                Cursor.Position = new Point(300, 300);
                Ui.Call(f, "OnMouseMove", M(MouseButtons.Left, 10, 20));
                Assert.Equal(new Point(290, 280), f.Location);
                Cursor.Position = new Point(22, 300);
                Ui.Call(f, "OnMouseMove", M(MouseButtons.Left, 10, 20));
                Assert.Equal(new Point(Screen.GetWorkingArea(f).Left, 280), f.Location);
                Ui.Hold(MouseButtons.None);
                Ui.Call(f, "OnMouseUp", M(MouseButtons.Left, 10, 20));
            });
        }

        [Fact]
        public void DroppedFileOpensKeepingTheWindowScaleAndAMissingOneGivesAMessage()
        {
            With(new[] { Img1 }, (f, s) =>
            {
                Wheel(f, MouseButtons.None, -120);
                Drop(f, TestImages.Path1("img2.jpg"));
                Assert.Equal("img2.jpg", File(s));
                Assert.Equal("img2.jpg", f.Text);
                Assert.Equal(new Size(330, 440), f.ClientSize);
                string text = Ui.CloseMessageBox(() => Drop(f, TestImages.Path1("nothere.jpg")));
                Assert.False(string.IsNullOrEmpty(text));
                Assert.Equal("img2.jpg", File(s));
            });
        }

        [Fact]
        public void RightClickOpensTheContextMenu()
        {
            With(new[] { Img1 }, (f, s) =>
            {
                RightClick(f);
                ContextMenuStrip m = Menu(s);
                Assert.True(m.Visible);
                Assert.Equal("img1.jpg", m.Items["FileNameLabel"].Text);
                Assert.Equal("400x300px", m.Items["ImageSizeLabel"].Text);
                Assert.Equal("scale 1 (400x300px)", m.Items["ScaleLabel"].Text);
                Assert.Equal("a test comment", m.Items["menuCommentText"].Text);
                Assert.True(m.Items["menuCommentText"].Visible);
                m.Items[2].PerformClick();
                Assert.Equal("Top most", m.Items[2].Text);
                Assert.True(f.TopMost);
                m.Items[2].PerformClick();
                Assert.False(f.TopMost);
                Assert.Equal("Close", m.Items[0].Text);
                m.Items[0].PerformClick();
                Assert.True(f.IsDisposed);
            });
        }

        [Fact]
        public void TagsItemShowsTheTagsWindowByModel()
        {
            With(new[] { Img1 }, (f, s) =>
            {
                RightClick(f);
                Menu(s).Items["menuTagParent"].PerformClick();
                TagsForm tags = Ui.Get<TagsForm>(s, "tagsForm");
                Assert.True(tags.Visible);
                foreach (string t in new[] { "[Exif Main]", "Make : Canon", "[GPS]", "GPSLatitude :  48/1, 51/1, 747/25", "[Comments]", "Comment : a test comment" })
                {
                    Assert.Contains(t, tags.TagText);
                }
                Key(f, Keys.Left);
                Assert.Equal("c.bmp", File(s));
                Assert.Equal("(no tag)", tags.TagText);
            });
        }

        [Fact]
        public void CopyTagsPutsTheTagTextOnTheClipboard()
        {
            With(new[] { Img1 }, (f, s) =>
            {
                Clipboard.SetText("before");
                RightClick(f);
                Menu(s).Items["menuTagCopy"].PerformClick();
                string text = Clipboard.GetText();
                foreach (string t in new[] { "[Exif Main]", "Make : Canon", "[GPS]", "GPSLatitude :  48/1, 51/1, 747/25", "[Comments]", "Comment : a test comment" })
                {
                    Assert.Contains(t, text);
                }
            });
        }

        [Fact]
        public void F1FullScreenF2BorderEscCloses()
        {
            With(new[] { Img1 }, (f, s) =>
            {
                Rectangle before = f.Bounds;
                Key(f, Keys.F1);
                Assert.Equal(Screen.GetBounds(f), f.Bounds);
                Key(f, Keys.F1);
                Assert.Equal(before, f.Bounds);
                Key(f, Keys.F2);
                Assert.Equal(FormBorderStyle.Sizable, f.FormBorderStyle);
                Key(f, Keys.F2);
                Assert.Equal(FormBorderStyle.None, f.FormBorderStyle);
                Key(f, Keys.Escape);
                Assert.True(f.IsDisposed);
            });
        }

        [Fact]
        public void WndProcSticksAMovedWindowToTheScreenEdge()
        {
            With(new[] { Img1 }, (f, s) =>
            {
                // The second press is on a monitor left of and above the primary one: negative
                // coordinates, packed in LParam's words as DragMoveWindow packs them.
                foreach (Point at in new[] { new Point(200, 200), new Point(-300, -200) })
                {
                    f.Location = at;
                    int x = at.X + 10, y = at.Y + 10;
                    Message down = Message.Create(f.Handle, (int)Win32.WinMsg.WM_NCLBUTTONDOWN, (IntPtr)Win32.SendMessageParamHitTest.HTCAPTION, (IntPtr)(((y & 0xFFFF) << 16) | (x & 0xFFFF)));
                    Ui.Call(f, "WndProc", down);
                    Cursor.Position = new Point(18, 310);
                    IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WmRect)));
                    try
                    {
                        Marshal.StructureToPtr(new WmRect(new Rectangle(8, 300, f.Width, f.Height)), p, false);
                        Message moving = Message.Create(f.Handle, 0x216, IntPtr.Zero, p);
                        Ui.Call(f, "WndProc", moving);
                        WmRect r = (WmRect)Marshal.PtrToStructure(p, typeof(WmRect));
                        Assert.Equal(Screen.GetWorkingArea(f).Left, r.Left);
                        Assert.Equal(300, r.Top);
                        Assert.Equal(f.Width, r.Right - r.Left);
                    }
                    finally { Marshal.FreeHGlobal(p); }
                }
            });
        }
    }
}
