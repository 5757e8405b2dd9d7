using System.Drawing;
using System.Windows.Forms;

namespace View
{
    /// <summary>
    /// 画像のタグ (メタデータ) の一覧を表示するウィンドウ。
    /// </summary>
    /// <remarks>
    /// PhotoViewScene が一つだけ作り、読み込みのたびに TagText を更新する。ユーザーが閉じたときは
    /// 破棄せずに隠すので、コンテキストメニューから何度でも表示できる。
    /// </remarks>
    class TagsForm : Form
    {
        private TextBox textBox;

        public TagsForm()
        {
            this.textBox = new TextBox();
            this.textBox.Multiline = true;
            this.textBox.ReadOnly = true;
            this.textBox.WordWrap = false;
            this.textBox.ScrollBars = ScrollBars.Both;
            this.textBox.Dock = DockStyle.Fill;
            this.Controls.Add(this.textBox);
            this.ClientSize = new Size(400, 300);
            this.ShowInTaskbar = false;
            this.Text = "Tags";
        }

        /// <summary>
        /// 表示するタグのテキストを取得または設定する。
        /// </summary>
        public string TagText
        {
            get { return this.textBox.Text; }
            set { this.textBox.Text = value; }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Closing by the user only hides the window; Dispose still ends it.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}
