using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using FreeImageAPI;
using GLSharp;
using Xunit;

namespace View.Tests
{
    public class SceneRuleTests
    {
        static readonly Type S = typeof(PhotoViewScene);

        /// <summary>CreateWindowSizeTable's sizes by index; lo and hi are its scaleIndexMin and Max.</summary>
        static Dictionary<int, Size> Table(Size def, Size orig, int sw, int sh, out int lo, out int hi)
        {
            Type info = S.GetNestedType("WindowSizeInfo", System.Reflection.BindingFlags.NonPublic);
            IDictionary d = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(int), info));
            object[] a = { def, orig, (float)orig.Width / orig.Height, new Rectangle(0, 0, sw, sh), new Size(100, 100), d, 0, 0 };
            Ui.Call(S, "CreateWindowSizeTable", a);
            lo = (int)a[6];
            hi = (int)a[7];
            Dictionary<int, Size> t = new Dictionary<int, Size>();
            foreach (DictionaryEntry e in d)
            {
                t[(int)e.Key] = (Size)info.GetField("size").GetValue(e.Value);
            }
            return t;
        }

        [Fact]
        public void WindowSizeTableGrowsToTheScreenAndShrinksToTheMinimum()
        {
            int lo, hi;
            Dictionary<int, Size> t = Table(new Size(400, 300), new Size(400, 300), 1300, 1000, out lo, out hi);
            // 3.3 crosses the width: shrunk with the aspect kept, then the next step reuses 3.3.
            Assert.Equal(new Size(1300, 975), t[25]);
            Assert.Equal(new Size(1300, 990), t[26]);
            Assert.Equal(27, hi);
            Assert.Equal(new Size(1300, 1000), t[hi]);
            // 0.3 gives 120x90: the height is lifted to 100, the width follows the aspect, and shrinking stops.
            Assert.Equal(-17, lo);
            Assert.Equal(new Size(133, 100), t[lo]);
            Assert.Equal(t.Count, hi - lo + 1);
            // 3.2 lands exactly on the screen's width: kept, and the next step is 3.3, not 3.2 again.
            t = Table(new Size(400, 300), new Size(400, 300), 1280, 1024, out lo, out hi);
            Assert.Equal(new Size(1280, 960), t[24]);
            Assert.Equal(new Size(1280, 990), t[25]);
            // A tall one: the width is lifted instead.
            t = Table(new Size(300, 400), new Size(300, 400), 1300, 1000, out lo, out hi);
            Assert.Equal(-17, lo);
            Assert.Equal(new Size(100, 133), t[lo]);

            Table(new Size(1300, 1000), new Size(2600, 2000), 1300, 1000, out lo, out hi);
            Assert.Equal(0, hi);
            t = Table(new Size(90, 80), new Size(90, 80), 1300, 1000, out lo, out hi);
            Assert.Equal(0, lo);
            Assert.False(t.ContainsKey(-1));
            // Both sides under the minimum at once: pinned to it.
            t = Table(new Size(101, 101), new Size(101, 101), 1300, 1000, out lo, out hi);
            Assert.Equal(-1, lo);
            Assert.Equal(new Size(100, 100), t[-1]);
        }

        [Fact]
        public void WindowSizeTableSnapsOneStepToTheImageSize()
        {
            int lo, hi;
            // Width passed (1.25 gives 500 > 490): snapped, and the next step reuses 1.25.
            Dictionary<int, Size> t = Table(new Size(400, 300), new Size(490, 367), 1280, 1024, out lo, out hi);
            Assert.Equal(new Size(480, 360), t[2]);
            Assert.Equal(new Size(490, 367), t[3]);
            Assert.Equal(new Size(500, 375), t[4]);
            Assert.Equal(new Size(520, 390), t[5]);
            // A tall image whose height is reached first, exactly: snapped, the next step is 1.3.
            t = Table(new Size(299, 400), new Size(374, 500), 1280, 1024, out lo, out hi);
            Assert.Equal(new Size(374, 500), t[3]);
            Assert.Equal(new Size(388, 520), t[4]);
            // ... and passed (500 > 490): snapped, the next step reuses 1.25.
            t = Table(new Size(299, 400), new Size(374, 490), 1280, 1024, out lo, out hi);
            Assert.Equal(new Size(374, 490), t[3]);
            Assert.Equal(new Size(373, 500), t[4]);
            Assert.Equal(new Size(388, 520), t[5]);
        }

        [Fact]
        public void AdjustSizeInScreenKeepsTheAspect()
        {
            Func<Size, float, object[]> fit = (s, aspect) =>
            {
                object[] a = { s, aspect, 1280, 1024 };
                return new[] { Ui.Call(S, "AdjustSizeInScreen", a), a[0] };
            };
            Assert.Equal(new object[] { true, new Size(1280, 640) }, fit(new Size(2400, 1200), 2f));
            Assert.Equal(new object[] { true, new Size(512, 1024) }, fit(new Size(1200, 2400), 0.5f));
            Assert.Equal(new object[] { true, new Size(1280, 320) }, fit(new Size(2000, 500), 4f));
            Assert.Equal(new object[] { true, new Size(256, 1024) }, fit(new Size(500, 2000), 0.25f));
            Assert.Equal(new object[] { false, new Size(400, 300) }, fit(new Size(400, 300), 4f / 3));
        }

        [Fact]
        public void GetScaleClampsTheIndexAtBothEnds()
        {
            object[] a = { 1000 };
            Assert.Equal(100f, Ui.Call(S, "GetScale", a));
            Assert.Equal(75, a[0]);
            a[0] = -1000;
            Assert.Equal(0.00001f, Ui.Call(S, "GetScale", a));
            Assert.Equal(-37, a[0]);
            a[0] = 12;
            Assert.Equal(2f, Ui.Call(S, "GetScale", a));
            Assert.Equal(12, a[0]);
        }

        static void OnForm(string file, Action<PhotoViewScene> body)
        {
            Ui.Run(() =>
            {
                Form1 form = Ui.Start(TestImages.Path1(file));
                try
                {
                    body(Ui.Scene(form));
                }
                finally
                {
                    form.Close();
                    form.Dispose();
                }
            });
        }

        static string Current(PhotoViewScene s)
        {
            return Path.GetFileName(Ui.Get<string>(s, "filePath"));
        }

        [Fact]
        public void NextAndPreviousWrapAndSkipNonImages()
        {
            OnForm("img10.jpg", s =>
            {
                Ui.Call(s, "LoadNextImage");
                Assert.Equal("a.png", Current(s));
                Ui.Call(s, "LoadPrevImage");
                Assert.Equal("img10.jpg", Current(s));
                Ui.Call(s, "LoadNextImage");
                Ui.Call(s, "LoadNextImage");
                Assert.Equal("b.gif", Current(s));
                // bad.jpg has an image extension: it is tried, its error shown, and b.gif stays.
                Assert.Contains("bad.jpg", Ui.CloseMessageBox(() => Ui.Call(s, "LoadNextImage")));
                Assert.Equal("b.gif", Current(s));
            });
        }

        [Fact]
        public void MoveImageInViewPullsTheCameraBackToTheImageEdges()
        {
            OnForm("img1.jpg", s =>
            {
                Ui.Call(s, "ScaleImage", 12);
                Camera cam = Ui.Get<Camera>(s, "cam");
                float hw = cam.orthoHeight * 0.5f * cam.aspect, hh = cam.orthoHeight * 0.5f;
                Assert.InRange(hw, 0.1f, 0.4f);
                cam.TranslateWithCenter(5, 5, 0);
                Ui.Call(s, "MoveImageInView");
                Assert.Equal(0.5f - hw, cam.position[0], 4);
                Assert.Equal(0.5f - hh, cam.position[1], 4);
                cam.TranslateWithCenter(-10, -10, 0);
                Ui.Call(s, "MoveImageInView");
                Assert.Equal(hw - 0.5f, cam.position[0], 4);
                Assert.Equal(hh - 0.5f, cam.position[1], 4);
            });
        }

        // The zero-size rule cannot be reached: libfreeimage returns no bitmap for a 0-wide BMP or GIF,
        // so the load fails in the decoder before the size is read.
        [Fact]
        public void AFailedLoadKeepsTheShownImage()
        {
            OnForm("img1.jpg", s =>
            {
                string msg;
                Assert.Throws<FileNotFoundException>(() => s.LoadImageCore(TestImages.Path1("nothere.jpg"), out msg));
                Assert.False(s.LoadImageCore(TestImages.Path1("bad.jpg"), out msg));
                Assert.Contains("bad.jpg", msg);
                // The decoder fails before the old texture is released.
                Assert.True(s.IsTextureCreated);
                Assert.Equal(new Size(400, 300), s.ImageSize);
                Assert.Equal("img1.jpg", Current(s));
            });
        }

        [Fact]
        public void MetaDataTextPrintsANullName()
        {
            Assert.Equal("(null), FIMD_COMMENTS (2 items)", new MetaDataText(null, FREE_IMAGE_MDMODEL.FIMD_COMMENTS, new[] { "a", "b" }).ToString());
        }
    }
}
