using System;
using System.Drawing;
using System.Windows.Forms;
using Util.Window;
using Xunit;

namespace View.Tests
{
    public class SingletonWindowManagerTests
    {
        static Form NewForm()
        {
            return new Form { FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, Size = new Size(200, 150) };
        }

        [Fact]
        public void ShowsOneWindowAndShowsItAgainAfterHide()
        {
            Ui.Run(() =>
            {
                int made = 0;
                SingletonWindowManager<Form> m = new SingletonWindowManager<Form>(() => { made++; return NewForm(); });
                m.ShowWindow(null);
                Form w = m.Window;
                m.ShowWindow(null);
                Assert.Same(w, m.Window);
                m.HideWindow();
                Assert.False(w.Visible);
                Assert.True(m.IsWindowRunning);
                m.ShowWindow(null);
                Assert.Same(w, m.Window);
                Assert.True(w.Visible);
                Assert.Equal(1, made);
                m.CloseWindow();
                Assert.False(m.IsWindowRunning);

                SingletonWindowManager<Form> none = new SingletonWindowManager<Form>(() => null);
                Assert.Throws<InvalidOperationException>(() => none.ShowWindow(null));
            });
        }

        [Fact]
        public void RestoresAClosedWindowAbsolutelyOrRelativeToItsOwner()
        {
            Ui.Run(() =>
            {
                SingletonWindowManager<Form> m = new SingletonWindowManager<Form>(NewForm);
                m.PositionRestoreMode = SingletonWindowManager<Form>.WindowPositionRestoreMode.Absolute;
                m.ShowWindow(null);
                m.Window.Bounds = new Rectangle(300, 200, 250, 180);
                m.CloseWindow();
                m.ShowWindow(null);
                Assert.Equal(new Rectangle(300, 200, 250, 180), m.Window.Bounds);
                m.CloseWindow();

                using (Form owner = NewForm())
                {
                    owner.StartPosition = FormStartPosition.Manual;
                    owner.Location = new Point(100, 50);
                    owner.Show();
                    SingletonWindowManager<Form> r = new SingletonWindowManager<Form>(NewForm);
                    r.ShowWindow(owner);
                    r.Window.Location = new Point(400, 70);
                    r.CloseWindow();
                    owner.Location = new Point(200, 100);
                    r.ShowWindow(owner);
                    Assert.Equal(new Point(500, 120), r.Window.Location);
                    r.CloseWindow();
                }
            });
        }
    }
}
