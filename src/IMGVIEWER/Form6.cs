/*
 * A borderless, maximized window whose Close button stops Form1's timer and media player, then
 * closes itself.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using IMGVIEWER.My;

namespace IMGVIEWER
{
    public partial class Form6 : Form
    {
        [DebuggerNonUserCode()]
        public Form6()
        {
            InitializeComponent();
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            MyProject.Forms.Form1.Timer1.Stop();
            MyProject.Forms.Form1.AxWindowsMediaPlayer1.Ctlcontrols.stop();
            Close();
        }
    }
}
