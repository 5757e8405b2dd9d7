/*
 * Shows one image at a time as an OpenGL textured quad in a WinForms window, with mouse and
 * keyboard handlers to zoom the image, resize or drag the window, and step through image files in
 * the same folder. LoadImageCore is the central path: FreeImage decodes the file, its metadata
 * fills the context menu and tag window, the bitmap is fitted to a texture size the driver
 * accepts, and a display list for a unit quad is compiled. ResetWindowSize then builds a table of
 * window sizes keyed by scale index. There are two separate zoom levels: wndSizeParams.scaleIndex
 * picks a row of wndSizeTable for the client size, while imgScaleIndex and camScale zoom the
 * camera inside that window. SetupGL must run before the first load, which OnSetToRenderingControl
 * ensures, and RenderScene draws nothing until the first size table exists.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Text;

using GLSharp;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK;

using FreeImageAPI;
using FreeImageAPI.Metadata;

using Util.Window;

namespace View
{
    /// <summary>
    /// Scene that owns the camera, the current texture, the display list, the context menu and the
    /// tag window, and routes every input event of the rendering control. Dispose releases only the
    /// WinForms objects; the display list is released in OnPreRemovedFromRenderingControl.
    /// </summary>
    class PhotoViewScene : Scene, IDisposable
    {
        /// <summary>
        /// Windows shell comparison that orders strings the way Explorer sorts names, comparing
        /// runs of digits by numeric value, so "img2.png" sorts before "img10.png".
        /// GetFilesOfDirectory uses it to sort a folder listing.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "StrCmpLogicalW", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string x, string y);

        #region スクリーンモード
        /// <summary>
        /// Created only when the rendering control's top-level control is a Form, so it can stay
        /// null; the F1 handler checks for that before switching modes.
        /// </summary>
        private FullScreenModeController screenModeController;
        #endregion

        #region カメラ
        // カメラ
        private Camera cam;
        #endregion

        #region ビュー描画コントロール
        /// <summary>
        /// シーンのフレームコントローラ。ビューの描画を制御するのに使用する。
        /// </summary>
        PhotoViewSceneFrameController photoViewFrameController;

        /// <summary>
        /// PhotoViewScene の描画を制御するためのフレームコントローラを提供する。
        /// </summary>
        /// <remarks>
        /// ImmediateFrameController を元に描画を行うかどうかの制御を行えるように
        /// したもの。
        /// </remarks>
        private class PhotoViewSceneFrameController : ImmediateFrameController
        {
            /// <summary>
            /// While true, frame requests are refused. PhotoViewScene exposes this flag as
            /// SuspendRendering, and the resize code sets it around changes to form.ClientSize.
            /// </summary>
            public bool SuspendUpdatingFrame { get; set; }

            public PhotoViewSceneFrameController()
            {
            }

            /// <summary>
            /// Returns false without calling the base, so no frame is drawn while suspended.
            /// Otherwise it lets the base render and reports true.
            /// </summary>
            protected override bool OnFrameRenderingRequested()
            {
                if (this.SuspendUpdatingFrame) { return false; }
                base.OnFrameRenderingRequested();
                return true;
            }
        }
        #endregion

        #region コンテキストメニュ
        /// <summary>
        /// Built once in the constructor. Later code finds its label items by their Name through
        /// Items[...], so those names and the order of the items matter.
        /// </summary>
        private ContextMenuStrip contextMenu;
        #endregion

        #region フレーム描画
        // ディスプレイリスト
        private DisplayList displayList;

        // 描画する四角形の頂点座標配列
        private float[][] verts;

        // デバッグ用、描画したフレーム数
        private int frameCount = 0;

        // フレーム更新イベント
        public event EventHandler FrameUpdated;

        /// <summary>
        /// シーンの BgColor を取得または設定する
        /// </summary>
        public Color BgColor
        {
            // Each channel is scaled back to 0–255 and truncated, not rounded. For example, a
            // stored 0.5 comes back as (int)127.5 = 127, so a get after a set can differ by one.
            get { return Color.FromArgb((int)(255f * bgColor[0]), (int)(255f * bgColor[1]), (int)(255f * bgColor[2]), (int)(255f * bgColor[3])); }
            set
            {
                bgColor[0] = value.R / 255f; bgColor[1] = value.G / 255f; bgColor[2] = value.B / 255f; bgColor[3] = value.A / 255f;
            }
        }

        // 背景色。(r, g, b, a)、各要素は 0～1 の範囲。
        private float[] bgColor = new float[4];

        /// <summary>
        /// mipmap を使用するかどうかを取得または設定する。
        /// </summary>
        public bool UseMipmap { get { return this.useMipmap; } set { this.useMipmap = value; } }
        /// <summary>
        /// Read only by SetTextureParams when an image is loaded, so a change takes effect on the
        /// next load. Mipmaps are built either way; this flag only chooses whether the min filter
        /// may sample them.
        /// </summary>
        private bool useMipmap = true;

        // アニソ有効/無効
        private bool useAnisotropicFilter = true;

        /// <summary>
        /// フレームを更新し、更新された場合は FrameUpdated イベントを通知する。
        /// </summary>
        /// <seealso cref="Scene.UpdateFrame"/>
        public override bool UpdateFrame()
        {
            // Raises FrameUpdated only when the base reports that a frame was actually produced,
            // so listeners are not called for refused or skipped frames.
            bool r = base.UpdateFrame();
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            if (r) { EventHandler e = FrameUpdated; if (e != null) { e(this, new EventArgs()); } }
            return r;
        }
        #endregion

        #region イベントハンドラ...

        /// <summary>
        /// RenderingControl の ClientSizeChanged で通知されるイベントハンドラ。
        /// </summary>
        /// <seealso cref="OpenTK.GLRenderingControl.ClientSizeChanged" />
        public override void OnClientSizeChanged()
        {
            // The viewport must follow the new client rectangle before rendering. Otherwise the
            // projection would map into the old area and the image would look stretched or
            // clipped.
            GL.Viewport(RenderingControl.ClientRectangle);
            RenderScene();
        }

        // ウィンドウドラッグ操作中か？
        private bool windowGrabbed = false;
        // ウィンドウでのマウス押下位置
        private Point cMouseDownPos = Point.Empty;
        // コントロール上でのマウス押下位置
        private float[] wMouseDownPos = null;

        // ウィンドウドラッグボタン
        private MouseButtons windowDragButton = MouseButtons.Left;
        // 次の画像へ移動するボタン
        private MouseButtons nextImageButton = MouseButtons.XButton2;
        // 前の画像へ移動するボタン
        private MouseButtons prevImageButton = MouseButtons.XButton1;
        // 画像のドラックボタン
        private MouseButtons camPanButton = MouseButtons.Middle;
        // ウィンドウサイズのリセットボタン
        private MouseButtons resetSizeAndScaleByWClick = MouseButtons.Left;

        // キー割り当て
        private KeySet keyClose = new KeySet(Keys.Escape);
        private KeySet keySwitchScreenMode = new KeySet(Keys.F1);
        private KeySet keySwitchWindowBorder = new KeySet(Keys.F2);
        private KeySet keyNextImg = new KeySet(Keys.Next);
        private KeySet keyNextImg2 = new KeySet(Keys.Right);
        private KeySet keyNextImg3 = new KeySet(Keys.Down);
        private KeySet keyPrevImg = new KeySet(Keys.Prior);
        private KeySet keyPrevImg2 = new KeySet(Keys.Left);
        private KeySet keyPrevImg3 = new KeySet(Keys.Up);

        // コンテキストメニューを抑止する
        private bool cancelContextMenu = false;


        /// <summary>
        /// RenderingControl の MouseDown イベントから呼ばれる。
        /// </summary>
        /// <param name="e"></param>
        public override void OnMouseDown(MouseEventArgs e)
        {
            // Input is ignored while LoadImageCore runs, because its Application.DoEvents calls
            // can deliver events that would otherwise change camera or window state partway
            // through a load.
            if (isLoading) { return; }
            // ウィンドウドラッグボタン
            if (Form.MouseButtons == windowDragButton)
            {
                // Form.MouseButtons is the set of buttons held at this moment. Equality therefore
                // means the drag button is the only one held, and any chord cancels the window
                // grab.
                windowGrabbed = true;
                RenderingControl.Cursor = Cursors.SizeAll;
                cMouseDownPos = e.Location;
            }
            else
            {
                windowGrabbed = false;
            }
            // 画像パンボタン
            if (Form.MouseButtons == camPanButton)
            {
                // The pan start and the window-drag start share cMouseDownPos. OnMouseMove tells
                // the two apart by the button and the windowGrabbed flag.
                cMouseDownPos = e.Location;
                RenderingControl.Cursor = Cursors.NoMove2D;
            }
            // 画像を次へ
            if (Form.MouseButtons == nextImageButton)
            {
                // Back and forward side buttons step through the folder. The else keeps one press
                // from doing both.
                LoadNextImage();
            }
            // 画像を前へ
            else if (Form.MouseButtons == prevImageButton)
            {
                LoadPrevImage();
            }
            // コンテキストメニュの制御
            if (Form.MouseButtons == System.Windows.Forms.MouseButtons.Right)
            {
                // Each new right press re-arms the context menu. OnMouseWheel sets
                // cancelContextMenu when the wheel is turned with right held, and OnMouseClick
                // then skips showing the menu for that press.
                cancelContextMenu = false;
            }
        }

        /// <summary>
        /// RenderingControl の MouseUp イベントから呼ばれる。
        /// </summary>
        /// <param name="e"></param>
        public override void OnMouseUp(MouseEventArgs e)
        {
            // This handler has no isLoading guard, so a release always restores the cursor even if
            // a load started during the drag.
            if (windowGrabbed)
            {
                // ウィンドウドラッグ終了
                windowGrabbed = false;
                RenderingControl.Cursor = Cursors.Default;
            }
            else
            {
                // ドラッグ系操作のカーソルを元にもどす
                if (Form.MouseButtons == MouseButtons.None)
                {
                    RenderingControl.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// RenderingControl の MouseMove イベントから呼ばれる。
        /// </summary>
        /// <param name="e"></param>
        public override void OnMouseMove(MouseEventArgs e)
        {
            // Both conditions are needed: e.Button alone is also true for a left drag that began
            // during a load or with a chord, when OnMouseDown did not set windowGrabbed.
            if (e.Button == this.windowDragButton && windowGrabbed)
            {
                // ウィンドウドラッグ処理
                Form form = RenderingControl.TopLevelControl as Form;
                // 画面上の座標に変換する。
                Point cursorPos = Cursor.Position;
                // cMouseDownPos is the press point in control coordinates, so the new form origin
                // is the current screen cursor minus that offset, and the form keeps its current
                // width and height.
                Rectangle r = new Rectangle(cursorPos.X - cMouseDownPos.X, cursorPos.Y - cMouseDownPos.Y, form.Width, form.Height);
                Rectangle screenRect = Screen.GetWorkingArea(form);
                int thld = 15;
                // Passes the working area and a threshold of 15 pixels to
                // WindowUtil.StickToBounds, which may adjust r before the form is moved to
                // r.Location.
                WindowUtil.StickToBounds(ref r, null, screenRect, thld, 0);
                form.Location = r.Location;
            }
            else if (e.Button == camPanButton)
            {
                // 画像のドラック処理
                Point down = cMouseDownPos;
                Point cur = e.Location;
                float diffX = cur.X - down.X;
                float diffY = cur.Y - down.Y;
                // Converts pixels to world units. Example: orthoHeight 0.5, aspect 1 and a
                // 1000-pixel-wide control give 0.0005 units per pixel, so a 100-pixel drag moves
                // the camera 0.05.
                float unitX = (float)cam.orthoHeight * (float)cam.aspect / RenderingControl.Width;
                float unitY = (float)cam.orthoHeight / RenderingControl.Height;
                // X is negated so the image follows the cursor. Y is not negated because screen Y
                // grows downward while world Y grows upward.
                cam.TranslateWithCenter(-diffX * unitX, diffY * unitY, 0);
                MoveImageInView();

                // Moving the reference point to the current position makes each move event apply
                // only the delta since the previous event, rather than the total since the press.
                cMouseDownPos = e.Location;

                UpdateFrame();
            }
        }

        /// <summary>
        /// RenderingControl の MouseWheel イベントから呼ばれる
        /// </summary>
        /// <param name="e"></param>
        public override void OnMouseWheel(MouseEventArgs e)
        {
            // While loading, the wheel neither scales nor triggers a redraw.
            if (isLoading) { return; }
            // Right button held plus wheel zooms the image inside the window. The wheel with no
            // button held resizes the window through the size table. Any other chord only redraws.
            if (Form.MouseButtons == System.Windows.Forms.MouseButtons.Right)
            {
                // Marks this right press as used for zooming, so releasing the right button does
                // not open the context menu.
                cancelContextMenu = true;
                ScaleImageOneStep(e.Delta);
            }
            else if (Form.MouseButtons == MouseButtons.None)
            {
                // Delta carries the wheel direction. ScaleWindowOneStep moves one row up for
                // negative Delta and one row down for positive Delta.
                ScaleWindowOneStep(e.Delta);
            }
            // 再描画
            UpdateFrame();
        }

        /// <summary>
        /// RenderingControl の MouseDoubleClick イベントから呼ばれる。
        /// </summary>
        /// <param name="e"></param>
        public override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (isLoading) { return; }
            // A double-click resets both zoom levels. InitCamera returns the image zoom to index
            // 0, and ResetWindowSize rebuilds the size table and returns the window to row 0.
            if (e.Button == resetSizeAndScaleByWClick)
            {
                InitCamera();
                ResetWindowSize();
                RenderingControl.Invalidate();
            }
        }

        /// <summary>
        /// RenderingControl の MouseClick イベントから呼ばれる。
        /// </summary>
        /// <param name="e"></param>
        public override void OnMouseClick(MouseEventArgs e)
        {
            if (isLoading) { return; }
            if (e.Button == MouseButtons.Right)
            {
                // The menu opens at the click point only when no right-wheel zoom happened during
                // this press.
                if (!cancelContextMenu)
                {
                    contextMenu.Show(RenderingControl, e.Location);
                }
            }
        }

        /// <summary>
        /// カメラの移動やスケール変更で表示範囲が画像の範囲外にはみ出した場合、
        /// 画像が表示範囲に収まるようにカメラを移動する。
        /// </summary>
        private void MoveImageInView()
        {
            // ビュー範囲チェック (回転なしを前提とする)
            float l, r, t, b, hf;
            // Builds the visible world rectangle. orthoHeight is its full height and orthoHeight ×
            // cam.aspect its full width, both centered on the camera position. There is no
            // rotation.
            hf = (float)cam.orthoHeight * 0.5f;
            r = hf * (float)cam.aspect;
            l = -r;
            t = hf;
            b = -hf;
            float[] campos = cam.GetPosition();
            l += campos[0];
            r += campos[0];
            t += campos[1];
            b += campos[1];

            // verts[0] is the bottom-left corner and verts[2] the top-right corner of the image
            // quad, as compiled by LoadImageCore (±0.5).
            float[][] tverts = Verts;
            float rx, ry, rr, rt;
            rx = tverts[0][0];
            ry = tverts[0][1];
            rr = tverts[2][0];
            rt = tverts[2][1];

            float dx = 0, dy = 0;

            // Left is tested before right and bottom before top, so a view larger than the image
            // sticks to its left or bottom edge. Example: orthoHeight 1, aspect 1, camera x 0.2
            // gives r 0.7 > 0.5, dx 0.2, and the camera moves back to x 0.
            if (l < rx)
            {
                dx = l - rx;
            }
            else if (r > rr)
            {
                dx = r - rr;
            }
            if (b < ry)
            {
                dy = b - ry;
            }
            else if (t > rt)
            {
                dy = t - rt;
            }

            if (dx != 0 || dy != 0)
            {
                // Translating by minus the overhang puts the offending view edge exactly on the
                // image edge.
                cam.TranslateWithCenter(-dx, -dy, 0);
            }
        }

        /// <summary>
        /// RenderingControl の KeyDown イベントから呼ばれる。
        /// </summary>
        /// <param name="e"></param>
        public override void OnKeyDown(KeyEventArgs e)
        {
            if (isLoading) { return; }
            // The base handler runs before the key tests, and after the isLoading check, so no key
            // is handled during a load.
            base.OnKeyDown(e);
            // Each KeySet is compared with the event through the KeySet equality used here. The
            // else-if chain makes a key match at most one of close, screen mode, next or previous.
            if (e == keyClose)
            {
                Application.Exit();
            }
            else if (e == keySwitchScreenMode)
            {
                if (screenModeController != null)
                {
                    // Switches between windowed and full-screen mode on the default display.
                    // ChangeResolution was turned off when the controller was created.
                    screenModeController.SwitchScreenMode(DisplayDevice.Default);
                }
            }
            else if (e == keyNextImg || e == keyNextImg2 || e == keyNextImg3)
            {
                LoadNextImage();
            }
            else if (e == keyPrevImg || e == keyPrevImg2 || e == keyPrevImg3)
            {
                LoadPrevImage();
            }
            // ウィンドウ枠の表示切り替え
            if (e.KeyData == Keys.F2)
            {
                // The border toggle tests e.KeyData against F2 directly, separately from the chain
                // above, and flips between no border and a sizable border.
                Form form = RenderingControl.TopLevelControl as Form;
                if (form != null)
                {
                    if (form.FormBorderStyle == FormBorderStyle.None)
                    {
                        form.FormBorderStyle = FormBorderStyle.Sizable;
                    }
                    else
                    {
                        form.FormBorderStyle = FormBorderStyle.None;
                    }
                }
            }
        }

        /// <summary>
        /// When false, any dropped file is accepted at drag-enter, and an unreadable file is
        /// reported later by LoadImageCore's error message.
        /// </summary>
        private static bool checkFileExtentionOnFileDrop = false;

        /// <summary>
        /// RenderingControl の Drag-Enter イベントから呼ばれる。
        /// </summary>
        /// <param name="e"></param>
        public override void OnDragEnter(DragEventArgs e)
        {
            // Checks that the drag carries a file list. An empty list is refused.
            bool fileIsOk = e.Data.GetDataPresent(DataFormats.FileDrop);
            if (fileIsOk)
            {
                string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (paths.Length == 0) { fileIsOk = false; }
                if (checkFileExtentionOnFileDrop)
                {
                    fileIsOk = IsImageFilePath(paths[0]);
                }
            }
            // A drop is refused while loading, so OnDragDrop sees DragDropEffects.None and
            // returns.
            e.Effect = fileIsOk && !isLoading ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// RenderingControl の Drag-Drop イベントから呼ばれる。
        /// </summary>
        /// <param name="e"></param>
        public override void OnDragDrop(DragEventArgs e)
        {
            // The base handler runs first. The isLoading and effect checks then stop a refused
            // drop.
            base.OnDragDrop(e);
            if (isLoading) { return; }
            if (e.Effect == DragDropEffects.None) { return; }

            bool contains = e.Data.GetDataPresent(DataFormats.FileDrop);
            if (!contains) { return; }
            string[] fileList = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (fileList.Length == 0) { return; }
            // Only the first dropped file is used. A missing file is reported here, because
            // LoadImageCore throws rather than returning false for it.
            if (!File.Exists(fileList[0]))
            {
                MessageBox.Show("指定されたファイルが見つかりません。"); return;
            }
            // 読み込み前のウィンドウのスケールを保存
            int scaleIndex = wndSizeParams.scaleIndex;
            string errMsg;
            // The window row index was saved before this call because LoadImageCore rebuilds the
            // size table and resets wndSizeParams.scaleIndex to 0. With keepWindowScale the window
            // is then returned to the saved row of the new table.
            bool success = LoadImageCore(fileList[0], out errMsg, !this.keepWindowScale);
            if (success) { SetWindowTitle(Path.GetFileName(fileList[0])); }
            // スケールを元にウィンドウサイズをリセット
            if (!success)
            {
                MessageBox.Show(errMsg);
            }
            else if (this.IsTextureCreated)
            {
                // ScaleWindow does nothing if the new image's table has no row with the saved
                // index, so the window then stays at row 0 of the new table.
                if (this.keepWindowScale)
                {
                    ScaleWindow(scaleIndex);
                }
                else
                {
                    ResetWindowSize();
                }
            }
            RenderingControl.Invalidate();
        }

        /// <summary>
        /// True makes drops and next/previous navigation keep the window's row index instead of
        /// resizing the window to the new image's default size.
        /// </summary>
        private bool keepWindowScale = true;
        #endregion
        #region ウィンドウサイズ画像スケール関連

        /// <summary>
        /// ウィンドウサイズやスケールのパラメタ
        /// </summary>
        private class WindowSizeParams
        {
            // 0 が標準スケール、正の値で拡大、負の値で縮小したウィンドウサイズを示す。
            internal int scaleIndex;
            // 縮小側のスケールインデックスの下限。
            internal int scaleIndexMin;
            // 拡大側のスケールインデックスの上限。
            internal int scaleIndexMax;
            // 初期化時のウィンドウのサイズ。既定値のサイズとも言える。
            internal Size defaultWindowSize = Size.Empty;
            // スクリーンサイズにウィンドウが収まるように、調整させることを示すフラグ。
            internal bool fitOnScreenBorder;

            /// <summary>
            /// scaleIndexMin and scaleIndexMax record the key range that CreateWindowSizeTable
            /// filled in wndSizeTable. scaleIndex is the row currently applied to the window.
            /// </summary>
            public WindowSizeParams() { }
            public WindowSizeParams(Size defaultWindowSize)
            {
                this.defaultWindowSize = defaultWindowSize;
            }
            /// <summary>
            /// Called by ResetWindowSize before the table is rebuilt. The bounds go back to 0 and
            /// are then written by CreateWindowSizeTable through its out parameters.
            /// </summary>
            public void Reset(Size defaultWindowSize)
            {
                this.defaultWindowSize = defaultWindowSize;
                this.scaleIndex = 0;
                this.scaleIndexMax = 0;
                this.scaleIndexMin = 0;
                this.fitOnScreenBorder = false;
            }
        }
        /// <summary>
        /// Shared by ResetWindowSize, ScaleWindow and the load paths. Callers that want to keep the
        /// window zoom must read scaleIndex before loading, because loading resets it.
        /// </summary>
        private WindowSizeParams wndSizeParams = new WindowSizeParams();

        /// <summary>
        /// ウィンドウサイズの下限のサイズ
        /// </summary>
        private Size minSize = new Size(100, 100);
        /// <summary>
        /// Lower bound for reduced window sizes. CreateWindowSizeTable clamps shrinking rows to it.
        /// </summary>
        public Size MinSize { get { return this.minSize; } }

        /// <summary>
        /// ウィンドウサイズの情報
        /// </summary>
        private class WindowSizeInfo
        {
            /// <summary>
            /// 板サイズ
            /// </summary>
            public Size size;

            /// <summary>
            /// 板の幅がスクリーンの幅を超えているかどうか
            /// スクリーンの<em>幅</em>を超えているかどうかなので、高さは場合による。
            /// </summary>
            public bool wOver;

            /// <summary>
            /// 板の高さがスクリーンの高さを超えているかどうか
            /// スクリーンの<em>高さ</em>を超えているかどうかなので、幅は場合による。
            /// </summary>
            public bool hOver;

            /// <summary>
            /// 板がスクリーンサイズを超えないようにシュリンクされているかどうか。true の場合
            /// アスペクトを保存するため幅と高さのどちらかはシュリンクしていない。
            /// </summary>
            public bool fitOnScreenSize;

            public WindowSizeInfo() { }
            public WindowSizeInfo(Size size, bool wOver, bool hOver, bool fitOnScreenSize)
            {
                this.size = size;
                this.wOver = wOver;
                this.hOver = hOver;
                this.fitOnScreenSize = fitOnScreenSize;
            }
        }

        /// <summary>
        /// Keys run contiguously from scaleIndexMin to scaleIndexMax: 0 is the default size,
        /// positive keys are enlarged rows and negative keys are reduced rows. It is cleared and
        /// refilled on every ResetWindowSize.
        /// </summary>
        private Dictionary<int, WindowSizeInfo> wndSizeTable = new Dictionary<int, WindowSizeInfo>();
        /// <summary>
        /// Stays null until the first ResetWindowSize. RenderScene checks this, and
        /// DisplayCurrentScale reads its over-screen flags.
        /// </summary>
        private WindowSizeInfo wndSizeInfo = null;

        /// <summary>
        /// Image zoom factor from GetScale(imgScaleIndex). AdjustCamAspect divides orthoHeight by
        /// it, so 2 shows half the world height and doubles the image on screen.
        /// </summary>
        public float camScale = 1f;
        /// <summary>
        /// Width ÷ height of the decoded image before any rescale, or -1 while no texture exists.
        /// </summary>
        private float aspect = -1;
        private string filePath = "";
        private string currentDir = "";
        private Size imgSize = Size.Empty;
        /// <summary>
        /// Image zoom step, kept at 0 or above. The image is never zoomed out below the size of the
        /// window's default fit.
        /// </summary>
        private int imgScaleIndex = 0;

        // 現在のフォルダのファイル一覧
        private string[] files;

        // RenderingControl の ClientSize が変更されたとき、表示を更新するかどうかのフラグ。
        public bool SuspendRendering
        {
            // Wraps the frame controller's flag, so suspending here blocks both RenderScene and
            // any frame the controller would schedule.
            get { return this.photoViewFrameController.SuspendUpdatingFrame; }
            set { this.photoViewFrameController.SuspendUpdatingFrame = value; }
        }

        /// <summary>
        /// Index k &gt; 0 maps to upScales[k]. For example, 1 gives 1.1 and 3 gives 1.25. Index 0
        /// returns 1 directly in GetScale, so the leading 1.0 is never read.
        /// </summary>
        private static readonly float[] upScales = {
				1.0f, 1.1f, 1.2f, 1.25f, 1.3f, 1.4f, 1.5f,
				1.6f, 1.7f, 1.75f, 1.8f, 1.9f, 2.0f, 2.1f,
				2.2f, 2.3f, 2.4f, 2.5f, 2.6f, 2.7f, 2.8f,
				2.9f, 3.0f, 3.1f, 3.2f, 3.3f, 3.4f, 3.5f,
				3.6f, 3.7f, 3.8f, 3.9f, 4.0f, 4.25f, 4.5f,
				4.75f, 5.0f, 5.25f, 5.5f, 5.75f, 6.0f, 6.5f,
				7.0f, 7.5f, 8.0f, 8.5f, 9.0f, 9.5f, 10.0f,
				11.0f, 12.0f, 13.0f, 14.0f, 15.0f, 16.0f, 17.0f,
				18.0f, 19.0f, 20.0f, 22.5f, 25.0f, 27.5f, 30.0f,
				32.5f, 35.0f, 37.5f, 40.0f, 42.5f, 45.0f, 47.5f,
				50.0f, 60.0f, 70.0f, 80.0f, 90.0f, 100.0f,
		};
        /// <summary>
        /// Index -k maps to smallScales[k - 1]. For example, -1 gives 0.98 and -20 gives 0.15.
        /// </summary>
        private static readonly float[] smallScales = {
				0.98f, 0.975f, 0.95f, 0.925f, 0.9f, 0.85f, 0.8f,
				0.75f, 0.7f, 0.65f, 0.6f, 0.55f, 0.5f, 0.45f,
				0.4f, 0.35f, 0.3f, 0.25f, 0.2f, 0.15f, 0.1f,
				0.075f, 0.05f, 0.025f, 0.01f, 0.0075f, 0.005f,
				0.0025f, 0.001f, 0.00075f, 0.0005f, 0.00025f, 0.0001f,
				0.000075f, 0.00005f, 0.000025f, 0.00001f
		};
        /// <summary>
        /// Highest positive key GetScale returns without clamping.
        /// </summary>
        private static int ScaleIndexMax { get { return upScales.Length - 1; } }
        /// <summary>
        /// Lowest negative key GetScale accepts. It maps to the last and smallest entry of
        /// smallScales.
        /// </summary>
        private static int SmallScaleIndexMin { get { return -smallScales.Length; } }

        // 長すぎるタグの文字列を省略するかどうか
        internal static bool omitTooLongTagText = false;

        // 2D テクスチャー
        private Texture2D texture = null;

        // NPOTサイズのテクスチャーの使用の可否。
        private bool npotSupported = false;

        // NPOTサイズのテクスチャーの使用の可否の設定値。
        private bool useNpot = true;

        /// <summary>
        /// FreeImageBitmap の読み込みオプション。
        /// </summary>
        /// <see cref="FreeImageBitmap.FreeImageBitmap(string, FreeImageAPI.FREE_IMAGE_LOAD_FLAGS)"/>
        private FREE_IMAGE_LOAD_FLAGS fiLoadFlags = FREE_IMAGE_LOAD_FLAGS.PNG_IGNOREGAMMA | FREE_IMAGE_LOAD_FLAGS.JPEG_ACCURATE | FREE_IMAGE_LOAD_FLAGS.JPEG_EXIFROTATE;


        /// <summary>
        /// テクスチャに割り当てる TextureMinFilter 型の値。
        /// </summary>
        TextureMinFilter texMinFilter = TextureMinFilter.Linear;

        /// <summary>
        /// テクスチャに割り当てる TextureMagFilter 型の値。
        /// </summary>
        TextureMagFilter texMagFilter = TextureMagFilter.Linear;



        /// <summary>
        /// Set for the whole of LoadImageCore and checked by the input handlers so that events
        /// pumped by Application.DoEvents during a load are ignored.
        /// </summary>
        private bool isLoading = false;


        /// <summary>
        /// カメラを正投影の初期状態に設定する。
        /// </summary>
        public void InitCamera()
        {
            // The orthographic view starts one world unit high with aspect 1, centered on the
            // origin, which frames the ±0.5 quad exactly. AdjustCamAspect replaces these values on
            // the next frame.
            this.cam.ProjectionMode = ProjectionMode.Orthographic;
            this.cam.orthoHeight = 1;
            this.cam.aspect = 1;
            this.cam.position[0] = 0;
            this.cam.position[1] = 0;
            this.cam.center[0] = 0;
            this.cam.center[1] = 0;
            // Goes through the setter. It returns immediately when the index is already 0, in
            // which case camScale is already 1, because the setter and ScaleImage always write
            // both together.
            this.ImgScaleIndex = 0;
        }

        /// <summary>
        /// テクスチャが作成されているかどうかを取得する。
        /// </summary>
        public bool IsTextureCreated { get { return this.texture != null && this.texture.TextureGened; } }

        private TagsForm tagsForm = new TagsForm();

        private List<MetaDataText> tags;
        #endregion

        #region 初期化・コンストラクタ
        /// <summary>
        /// The base receives a new PhotoViewSceneFrameController. It is read back through
        /// FrameController so that SuspendRendering can reach its flag.
        /// </summary>
        public PhotoViewScene()
            : base(new PhotoViewSceneFrameController())
        {
            // This must be set before anything reads SuspendRendering, which dereferences this
            // field.
            photoViewFrameController = this.FrameController as PhotoViewSceneFrameController;

            cam = new Camera();
            InitCamera();
            this.contextMenu = CreateContextMenu();
        }
        #endregion

        /// <summary>
        /// RenderingControl に Scene が関連づけられたときに通知されるイベントハンドラ。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSetToRenderingControl(EventArgs e)
        {
            // GL state and npotSupported must be in place before the first LoadImage below, which
            // queries texture limits and uses npotSupported to pick the texture size.
            SetupGL();
            Form parent = this.RenderingControl.TopLevelControl as Form;
            if (parent != null)
            {
                this.screenModeController = new FullScreenModeController(parent);
                // Full-screen switching keeps the display's current resolution.
                screenModeController.ChangeResolution = false;
            }
            string imagePath = null;
            string[] args = Program.Args;
            if (args != null && args.Length > 0)
            {
                // A "-f" option takes priority. Otherwise the first argument is taken as the image
                // path. The trimmed value is then checked for existence.
                imagePath = Program.GetOption(args, "-f");
                if (imagePath == null) { imagePath = args[0]; }
            }
            if (imagePath != null) { imagePath = imagePath.Trim(); }
            bool loadingOk = false;
            // With no path, or with a path that does not exist, NoImage.png from the startup
            // folder is shown so that a texture and a size table exist from the start.
            if (String.IsNullOrEmpty(imagePath))
            {
                loadingOk = LoadImage(Application.StartupPath + "\\NoImage.png", true);
            }
            else if (File.Exists(imagePath))
            {
                loadingOk = LoadImage(imagePath, true);
                SetWindowTitle(Path.GetFileName(imagePath));
            }
            else
            {
                loadingOk = LoadImage(Application.StartupPath + "\\NoImage.png", true);
            }
            if (loadingOk) { RenderingControl.Invalidate(); }
        }

        /// <summary>
        /// RenderingControl との関連づけが解除されるときに通知されるイベントハンドラ。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRemovedFromRenderingControl(EventArgs e)
        {
            // The context must be current before the display list is deleted, because GL objects
            // belong to their context. Setting the field to null lets CompileDisplayList create a
            // new list on a later load.
            Context.MakeCurrent();
            displayList.Dispose();
            displayList = null;
        }

        /// <summary>
        /// OpenGLの初期設定をする
        /// </summary>
        private void SetupGL()
        {
            // 裏面描画減
            GL.Disable(EnableCap.DepthTest);
            // Depth testing and culling are off because the scene is a single flat quad. That quad
            // can face either way depending on the camera.
            GL.Disable(EnableCap.CullFace);
            // 透過の有効化
            GL.Enable(EnableCap.Blend);
            // Standard alpha blending, so transparent pixels of PNG or 32-bit images show the
            // cleared background color. bgColor is read for the clear color only here, when the
            // scene is attached to its control.
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            // Texture のチェック
            this.npotSupported = this.Context.SupportsExtension("GL_ARB_texture_non_power_of_two");
            // 背景色でクリア
            GL.ClearColor(this.bgColor[0], this.bgColor[1], this.bgColor[2], this.bgColor[3]);
            // 垂直同期の無効
            this.Context.SwapInterval = 0;
        }

        /// <summary>
        /// 描画する四角形の頂点座標配列を取得または設定する。設定時は複製を保持する。
        /// </summary>
        private float[][] Verts
        {
            get { return this.verts; }
            set
            {
                // Each row is cloned, so arrays the caller still holds cannot change the stored
                // corners that MoveImageInView reads.
                float[][] copy = new float[value.Length][];
                for (int i = 0; i < value.Length; i++)
                {
                    copy[i] = (float[])value[i].Clone();
                }
                this.verts = copy;
            }
        }


        /// <summary>
        /// 指定した頂点とテクスチャ座標でディスプレイリストを更新する。
        /// </summary>
        /// <param name="verts">頂点座標リストを示す4行3列を要素とした float の配列。</param>
        /// <param name="texCoords">テクスチャ座標リストを示す4行2列を要素とした float 配列。</param>
        private void CompileDisplayList(float[][] verts, float[][] texCoords)
        {
            // The list is created on first use and reused afterward. Each call recompiles it in
            // place, replacing the previous quad.
            if (this.displayList == null) { this.displayList = new DisplayList("DrawRectangle"); }
            // Compile mode records the calls without drawing them. RenderScene replays them with
            // CallList.
            displayList.NewList(ListMode.Compile);
            try
            {
                GL.Begin(BeginMode.Quads);

                GL.TexCoord2(texCoords[0]); GL.Vertex3(verts[0]);
                GL.TexCoord2(texCoords[1]); GL.Vertex3(verts[1]);
                GL.TexCoord2(texCoords[2]); GL.Vertex3(verts[2]);
                GL.TexCoord2(texCoords[3]); GL.Vertex3(verts[3]);

                GL.End();
                // Verts is updated only when the whole quad was recorded without an exception.
                // EndList in the finally closes the list even when recording failed.
                this.Verts = verts;
            }
            catch (Exception) { }
            finally { displayList.EndList(); }
        }


        protected override void RenderScene()
        {
            // Both guards make RenderScene a no-op. One applies while a resize is in progress; the
            // other applies before the first image has produced a size table.
            if (SuspendRendering) { return; }
            // Nothing is drawn until the window table exists, which happens in ResetWindowSize
            // after the first load.
            if (this.wndSizeInfo == null) { return; }
            // The camera aspect is recomputed on every frame from the current client size, so no
            // separate resize step has to keep it in sync.
            AdjustCamAspect();
            frameCount++;
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            // The projection is loaded fresh each frame, then the view, so no previous frame's
            // matrices accumulate.
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            this.cam.ApplyProjection();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            this.cam.ApplyView();
            // White vertex color leaves the texture colors untouched under the default modulate
            // texture mode.
            GL.Color4(1f, 1f, 1f, 1f);
            // Without a created texture, texturing is turned off and the quad is drawn plain
            // white.
            if (this.texture != null && this.texture.TextureGened) { GL.Enable(EnableCap.Texture2D); this.texture.Bind(true); }
            else { GL.Disable(EnableCap.Texture2D); }
            if (displayList != null && !displayList.IsDisposed) { displayList.CallList(); }

            // Reads and discards any pending GL error.
            GL.GetError();
        }

        private void AdjustCamAspect()
        {
            // wndAspect is the client width ÷ height. cam.aspect becomes its ratio to the image
            // aspect, because the quad is square in world units while the image is not.
            Size cs = RenderingControl.ClientSize;
            float wndAspect = (float)cs.Width / (float)cs.Height;
            float aspect = Aspect;
            cam.aspect = wndAspect / aspect;
            if (aspect < wndAspect)
            {
                // When the window is wider than the image, the height is cut so the image fills
                // the width. Example: image 4:3 (1.333), window 2:1 gives cam.aspect 1.5 and
                // orthoHeight 0.667 ÷ camScale, so at camScale 1 the view is 0.667 × 1.5 = 1.0
                // wide.
                cam.orthoHeight = aspect / wndAspect / camScale;
            }
            else
            {
                cam.orthoHeight = 1f / camScale;
            }
        }

        /// <summary>
        /// 画像が画面に収まる場合、カメラとウィンドウサイズを初期状態に戻して再描画する。
        /// </summary>
        private void SetOriginalScale()
        {
            // Uses the full screen bounds, not the working area, and only resets the camera and
            // the window when the image fits on both sides. Otherwise it does nothing.
            Form form = this.RenderingControl.TopLevelControl as Form;
            // RectangleはX,Y,WIDTH,HEIGHTであって、X+WIDTH,Y+HEIGHTではないので注意。
            Rectangle screenRect = Screen.GetBounds(form);
            Size imageSize = ImageSize;
            bool wOverScreen = screenRect.Width < imageSize.Width;
            bool hOverScreen = screenRect.Height < imageSize.Height;

            if (!wOverScreen && !hOverScreen)
            {
                InitCamera();
                ResetWindowSize();
                UpdateFrame();
            }
        }


        /// <summary>
        /// 画像を読み込み、テクスチャを作成してウィンドウサイズを調整する。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="errMsg"></param>
        /// <param name="resetWindowSize"></param>
        /// <returns></returns>
        public bool LoadImageCore(string path, out string errMsg, bool resetWindowSize = true)
        {
            // A missing file throws here, before isLoading is set and outside the try, so this
            // method's own error message never covers this case.
            if (!File.Exists(path)) { throw new FileNotFoundException("指定されたファイルが見つかりません。"); }
            errMsg = null;

            // 読み込み中フラグ。読み込み中に画像が変更されて操作が妙になるのを抑止する
            this.isLoading = true;

            bool success = false;
            FreeImageBitmap bmp = null;
            // The wait cursor is set and Application.DoEvents pumps messages so the cursor change
            // shows before the blocking decode. The input handlers check isLoading because of this
            // pump.
            this.RenderingControl.Cursor = Cursors.WaitCursor;
            Application.DoEvents();
            try
            {
                // The OpenGL state variables such as the current error state are only valid after an OpenGL rendering context was made active using wglMakeCurrent.
                ErrorCode ec = GL.GetError();
                // テクスチャの最大サイズを取得し、画像を読み込む。
                int maxSize; GL.GetInteger(GetPName.MaxTextureSize, out maxSize);
                // The load flags ask FreeImage to ignore PNG gamma, decode JPEG accurately and
                // rotate JPEG images by their EXIF orientation.
                bmp = new FreeImageBitmap(path, this.fiLoadFlags);
                // テクスチャを生成している場合
                if (this.texture != null)
                {
                    // The previous texture is dropped before any checks on the new image. After a
                    // failed load, IsTextureCreated is false and Aspect returns -1.
                    this.texture.Dispose();
                    this.texture = null;
                    this.imgSize = Size.Empty;
                    this.aspect = -1;
                }

                int imgWidth = bmp.Width;
                int imgHeight = bmp.Height;

                // A zero-sized image is rejected before aspect is computed, which would otherwise
                // divide by zero.
                if (imgHeight == 0 || imgWidth == 0)
                {
                    bmp.Dispose();
                    throw new InvalidDataException("サイズが 0 の画像を表示することはできません。");
                }
                string[] comments = null;
                this.tags = new List<MetaDataText>();
                try
                {
                    // The comment tag is looked up separately from the general tag list. If that
                    // lookup throws, comments falls back to null, and the whole list is still
                    // collected by GetTags.
                    if (bmp.Metadata.Count > 0)
                    {
                        ImageMetadata md = bmp.Metadata;
                        try
                        {
                            // Only the "Comment" tag of the comments model is used. Embedded null
                            // characters are removed so the menu text does not end early.
                            MetadataModel model = md[FREE_IMAGE_MDMODEL.FIMD_COMMENTS];
                            if (model != null && model.Exists)
                            {
                                MetadataTag tag = model.GetTag("Comment");
                                if (tag != null && tag.Count > 0)
                                {
                                    string comment = tag.Value.ToString();
                                    comment = comment.Replace("\0", "");
                                    comments = new string[1] { comment };
                                }
                            }
                        }
                        catch { comments = null; }
                        // The tag list is taken from the freshly decoded bitmap. It stays an empty
                        // list when the image has no metadata.
                        this.tags = GetTags(bmp);
                    }

                    // メタデータからコメントが取れない場合の代替
                    if (comments == null) { comments = new string[] { bmp.Comment }; }

                    // Any exception while collecting metadata is caught below and replaced by
                    // placeholder text, so missing or unreadable metadata never stops the image
                    // from loading.
                    DisplayImageTags(this.tags);
                    DisplayImageComment(comments);
                }
                catch
                {
                    // The same placeholder text is shown when reading metadata fails.
                    DisplayImageTags("(can not get tags)");
                    DisplayImageComment(null);
                }

                // Convert palette images to 32bit (except for JPEG)
                if (bmp.HasPalette && bmp.ImageFormat != FREE_IMAGE_FORMAT.FIF_JPEG)
                {
                    // Convert the image colordepth to 32bit
                    if (!bmp.ConvertColorDepth(FREE_IMAGE_COLOR_DEPTH.FICD_32_BPP))
                    {
                        throw new Exception("Converting indexed color to RGBA failed.");
                    }
                }
                // ビットマップ画像の実際のアスペクト比を取得する。
                this.aspect = (float)imgWidth / (float)imgHeight;
                // maxSize is the driver's largest texture side. Each image side is tested on its
                // own, so only the side that exceeds it is capped.
                bool widthIsLarger = imgWidth > maxSize;
                bool heightIsLarger = imgHeight > maxSize;
                // Once NPOT is found unsupported, useNpot stays false for every later load.
                // Texture2D.SizeNonPowerOfTwoEnabled is a shared setting and is updated to match.
                this.useNpot = this.useNpot && this.npotSupported;
                Texture2D.SizeNonPowerOfTwoEnabled = this.useNpot;
                int texWidth, texHeight;
                // With NPOT, the texture matches the image size, capped at maxSize per side. For
                // example, a 3000×2000 image with maxSize 8192 gets a 3000×2000 texture.
                if (this.npotSupported && this.useNpot == true)
                {
                    texWidth = !widthIsLarger ? imgWidth : maxSize;
                    texHeight = !heightIsLarger ? imgHeight : maxSize;
                }
                else
                {
                    // NPOT オフのときは 2 のべき乗のサイズが必要で、最も近い 2 のべき乗のサイズを設定する。
                    texWidth = widthIsLarger ? maxSize : MathUtil.NearestPow2(imgWidth, true);
                    // Without NPOT, a side that fits is converted by MathUtil.NearestPow2, and a
                    // side that exceeds the limit is set to maxSize.
                    texHeight = heightIsLarger ? maxSize : MathUtil.NearestPow2(imgHeight, true);
                }

                PixelFormat texFormat;
                PixelType texType;
                // Maps the bitmap's pixel layout to a GL format and type. The switch below uses
                // them to pick pif.
                Texture.ToGlPixelFormat(bmp.PixelFormat, out texFormat, out texType);

                // pif is used only for the proxy test below. The texture itself is created with
                // PixelInternalFormat.Rgba.
                PixelInternalFormat pif = PixelInternalFormat.Rgba8;

                // Index-color data is accepted only with byte or short components and is then
                // treated as luminance. Other index types throw, which the outer catch turns into
                // errMsg.
                switch (texFormat)
                {
                    case PixelFormat.ColorIndex:
                        {
                            if (texType == PixelType.UnsignedByte)
                            {
                                texFormat = PixelFormat.Luminance;
                                pif = PixelInternalFormat.Luminance;
                            }
                            else if (texType == PixelType.UnsignedShort)
                            {
                                texFormat = PixelFormat.Luminance;
                                pif = PixelInternalFormat.Luminance;
                            }
                            else { throw new Exception("インデックスカラーはサポートされていません。"); }
                        }
                        break;
                    case PixelFormat.Alpha:
                    case PixelFormat.Luminance:
                    case PixelFormat.LuminanceAlpha:
                        pif = PixelInternalFormat.Luminance;
                        break;
                    case PixelFormat.Red:
                    case PixelFormat.Green:
                    case PixelFormat.Blue:
                        pif = PixelInternalFormat.Luminance;
                        break;
                    case PixelFormat.Rgba:
                    case PixelFormat.Bgra:
                        pif = PixelInternalFormat.Rgba;
                        break;
                    case PixelFormat.Rgb:
                    case PixelFormat.Bgr:
                        pif = PixelInternalFormat.Rgb;
                        break;
                    case PixelFormat.StencilIndex:
                        break;
                    case PixelFormat.DepthComponent:
                        break;
                    default: break;
                }

                Texture.GetNumCompornentsOfFormat(pif);

                {
                    ec = GL.GetError();
                    if (ec != ErrorCode.NoError) { throw new Exception(ec.ToString()); }

                    // A proxy texture asks the driver whether a texture of this size and format
                    // can be created, without allocating it. A result of 0 means it cannot.
                    int proxyResult = Texture2D.ProxyTexture2D(pif, texWidth, texHeight, 0, 0, texFormat, texType);
                    while (proxyResult == 0)
                    {
                        // Both sides are halved together until the driver accepts the size. For
                        // example, 8192×4096 rejected becomes 4096×2048. The load fails only once
                        // both sides are below 32.
                        texWidth /= 2; texHeight /= 2;
                        if (texWidth < 32 && texHeight < 32) { throw new InsufficientMemoryException("メモリが不足している可能性があります。"); }
                        proxyResult = Texture2D.ProxyTexture2D(pif, texWidth, texHeight, 0, 0, texFormat, texType);
                    }

                    ec = GL.GetError();
                    if (ec != ErrorCode.NoError) { throw new Exception(ec.ToString()); }

                    //////
                    // rescale the image if it's larger than the texture
                    //
                    // When loading the image it may be rescaled if it is larger than the max size the
                    // video card can use for a texture.
                    bool smallerWidth = texWidth < imgWidth;
                    // When the texture is smaller than the image on either side, the bitmap is
                    // resampled bicubically to the exact texture size, so the upload fits.
                    bool smallerHeight = texHeight < imgHeight;

                    // テクスチャが元スケールより小さい場合
                    if (smallerWidth || smallerHeight)
                    {
                        bmp.Rescale(texWidth, texHeight, FREE_IMAGE_FILTER.FILTER_BICUBIC);

                        // When both sides shrank, imgSize is rebuilt from the smaller texture side
                        // and the original aspect. Example: 10000×5000 halved to 4096×2500 has
                        // texWidth ≥ texHeight, so imgSize = (int)(2500 × 2) × 2500 = 5000×2500.
                        if (smallerWidth && smallerHeight)
                        {
                            if (texWidth < texHeight)
                            {
                                imgSize = new System.Drawing.Size(texWidth, (int)((float)texWidth / this.aspect));
                            }
                            else
                            {
                                imgSize = new System.Drawing.Size((int)((float)texHeight * this.aspect), texHeight);
                            }
                        }
                        else
                        {
                            // When only one side shrank, imgSize keeps the original image size, so
                            // window sizing is based on the image's full resolution.
                            imgSize = new System.Drawing.Size(imgWidth, imgHeight);
                        }
                    }
                    else
                    {
                        imgSize = new System.Drawing.Size(imgWidth, imgHeight);
                    }
                }

                ec = GL.GetError();
                if (ec != ErrorCode.NoError) { throw new Exception(ec.ToString()); }

                // The bitmap, possibly rescaled, becomes the texture. It can be smaller than the
                // texture when power-of-two sizes pad it, which is why u and v are computed below.
                Texture2D tex = new Texture2D("img", bmp, texFormat, texType, PixelInternalFormat.Rgba, 0, false);
                // Mipmaps are always built. useMipmap only decides in SetTextureParams whether the
                // min filter uses them.
                tex.BuildMipmap(bmp, FREE_IMAGE_FILTER.FILTER_BICUBIC);

                ec = GL.GetError();
                if (ec != ErrorCode.NoError) { throw new Exception(ec.ToString()); }

                // Filters and wrap mode are set while this texture is bound. SetTextureFilter
                // binds it first.
                SetTextureParams(tex);

                // テクスチャ座標と頂点座標決定
                float u = (float)bmp.Width / (float)texWidth;
                // u and v are the filled part of the texture. Example: a 600-pixel-wide bitmap in
                // a 1024-wide texture gives u = 0.586, so the quad samples only the image and not
                // the padding.
                float v = (float)bmp.Height / (float)texHeight;

                // テクスチャー座標リスト
                float[][] texCoords = new float[][] {
					new float[] { 0, 0 },
					new float[] { u, 0 },
					new float[] { u, v },
					new float[] { 0, v }
				};
                // 頂点座標リスト

                float half = 0.5f;
                // A unit square centered on the origin in the z = 0 plane. AdjustCamAspect and the
                // camera stretch it to the image's aspect, and MoveImageInView reads its corners.
                float[][] verts = new float[][] {
					new float[] { -half, -half, 0 },
					new float[] { half, -half, 0 },
					new float[] { half, half, 0 },
					new float[] { -half, half, 0 },
				};

                // The display list is compiled before this.texture is set. RenderScene binds
                // whichever texture is current when it replays the list.
                CompileDisplayList(verts, texCoords);

                // Only from here does IsTextureCreated report true, so ImageSize and Aspect become
                // valid for ResetWindowSize below.
                this.texture = tex;

                // A full path, so a bare file name has its folder listed and is found in that list.
                this.filePath = Path.GetFullPath(path);

                // 現在のフォルダのパスを取得する。変わったか初めてならファイルの一覧を更新する。
                string fileDir = Path.GetDirectoryName(this.filePath);
                // The folder is listed again only when the directory string differs from the last
                // one, so files added to the current folder later are not seen until another
                // folder is loaded.
                if (String.Compare(currentDir, fileDir) != 0)
                {
                    currentDir = fileDir;
                    // The list holds every file in the folder, naturally sorted. LoadNextImage and
                    // LoadPrevImage filter it by extension.
                    this.files = GetFilesOfDirectory(currentDir);
                }

                string fileName = Path.GetFileName(path);

                // The menu shows the size of the bitmap as it was uploaded, which is the rescaled
                // size when the texture had to shrink.
                DisplayFileNameOnContextMenu(fileName, bmp.Width, bmp.Height);
                SetWindowTitle(Path.GetFileName(fileName));


                success = true;
            }
            catch (FileNotFoundException)
            {
                // Catches a FileNotFoundException raised inside the try, for example by the
                // decoder, and gives it a fixed message.
                errMsg = "指定されたファイルはファイルが見つかりません。";
            }
            catch (Exception ex)
            {
                // Any other failure reports its message, plus the inner exception's message on a
                // new line when there is one.
                errMsg = ex.Message;
                if (ex.InnerException != null) { errMsg += "\r\n" + ex.InnerException.Message; }
            }
            finally
            {
                // The decoded bitmap is always released, because the texture holds its own copy of
                // the pixels.
                if (bmp != null) { bmp.Dispose(); }
            }

            if (success)
            {
                try
                {
                    // Runs only after a successful load. It rebuilds the size table and resets the
                    // window row to 0, resizing the form only when resetWindowSize is true.
                    // Exceptions here are swallowed so the load still reports success.
                    ResetWindowSize(resetWindowSize);
                }
                catch (Exception)
                { }
            }
            // A final message pump happens before isLoading clears, so input queued during the
            // load arrives while it is still ignored.
            Application.DoEvents();
            this.RenderingControl.Cursor = Cursors.Default;
            this.isLoading = false;
            return success;
        }

        /// <summary>
        /// 画像を読み込む。失敗した場合はメッセージを表示する。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="resetWindowSize"></param>
        /// <returns></returns>
        public bool LoadImage(string path, bool resetWindowSize)
        {
            // The row index is read before loading because LoadImageCore resets it to 0.
            int scaleIndex = wndSizeParams.scaleIndex;
            string errMsg;
            bool success = LoadImageCore(path, out errMsg, resetWindowSize);
            if (success)
            {
                // With resetWindowSize false the form kept its size, but the table was rebuilt for
                // the new image. Applying the saved row again sets the window from the new table.
                // If the row is missing, the window stays as it was.
                if (!resetWindowSize)
                {
                    ScaleWindow(scaleIndex);
                }
            }
            else
            {
                MessageBox.Show(errMsg);
            }
            return success;
        }

        private void SetWindowTitle(string text)
        {
            Form form = this.RenderingControl.TopLevelControl as Form;
            // The top-level control is assumed to be a Form here.
            form.Text = text;
        }


        /// <summary>
        /// bmp から画像情報を取得する
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        private static List<MetaDataText> GetTags(FreeImageBitmap bmp)
        {
            // Returns one MetaDataText per non-empty metadata model. Its Name is a bracketed label
            // for the model, and Tags holds one "key : value" string per tag.
            ImageMetadata tags = bmp.Metadata;

            List<MetaDataText> retList = new List<MetaDataText>();

            foreach (MetadataModel model in tags)
            {
                // Empty or absent models are skipped, so they add no heading to the tag text.
                if (!model.Exists || model.Count == 0)
                {
                    continue;
                }

                MetaDataText mdText = new MetaDataText();

                mdText.Model = model.Model;
                // Each known FreeImage model gets a fixed bracketed label, and anything else is
                // labeled "[unknown]".
                switch (model.Model)
                {
                    case FREE_IMAGE_MDMODEL.FIMD_NODATA:
                        mdText.Name = "[no data]";
                        break;
                    case FREE_IMAGE_MDMODEL.FIMD_COMMENTS:
                        mdText.Name = "[Comments]";
                        break;
                    case FREE_IMAGE_MDMODEL.FIMD_EXIF_MAIN:
                        mdText.Name = "[Exif Main]";
                        break;
                    case FREE_IMAGE_MDMODEL.FIMD_EXIF_EXIF:
                        mdText.Name = "[Exif]";
                        break;
                    case FREE_IMAGE_MDMODEL.FIMD_EXIF_GPS:
                        mdText.Name = "[GPS]";
                        break;
                    case FREE_IMAGE_MDMODEL.FIMD_EXIF_MAKERNOTE:
                        mdText.Name = "[Exif Makernote]";
                        break;
                    case FREE_IMAGE_MDMODEL.FIMD_EXIF_INTEROP:
                        mdText.Name = "[Interop]";
                        break;
                    case FREE_IMAGE_MDMODEL.FIMD_IPTC:
                        mdText.Name = "[IPTC]";
                        break;
                    case FREE_IMAGE_MDMODEL.FIMD_XMP:
                        mdText.Name = "[XMP]";
                        break;
                    case FREE_IMAGE_MDMODEL.FIMD_GEOTIFF:
                        mdText.Name = "[GeoTIFF]";
                        break;
                    case FREE_IMAGE_MDMODEL.FIMD_ANIMATION:
                        mdText.Name = "[Animation]";
                        break;
                    case FREE_IMAGE_MDMODEL.FIMD_CUSTOM:
                        mdText.Name = "[Custom]";
                        break;
                    default:
                        mdText.Name = "[unknown]";
                        break;
                }

                foreach (MetadataTag tag in model)
                {
                    string tagValue = "";

                    try
                    {
                        switch (tag.Type)
                        {
                            case FREE_IMAGE_MDTYPE.FIDT_NOTYPE:
                                break;
                            case FREE_IMAGE_MDTYPE.FIDT_BYTE:
                                // Byte arrays print up to ten bytes as lowercase hex without
                                // padding. Example: 15 bytes gives " a 1f ..." for the first ten,
                                // followed by " ...(+5bytes)".
                                if (tag.Value is byte[])
                                {
                                    byte[] values = tag.Value as byte[];
                                    for (int i = 0; i < values.Length; i++)
                                    {
                                        if (i >= 10)
                                        {
                                            tagValue += " ...(+" + (values.Length - i) + "bytes)";
                                            break;
                                        }
                                        tagValue += " " + values[i].ToString("x");
                                    }
                                    tagValue = tag.Key + " :" + tagValue;
                                }
                                else if (tag.Value is Byte)
                                { tagValue = tag.Key + " : 0x" + Convert.ToByte(tag.Value).ToString("x"); }
                                else
                                { tagValue = tag.Key + " : " + tag.Value.ToString(); }
                                break;
                            case FREE_IMAGE_MDTYPE.FIDT_ASCII:
                                string tagValueStr = tag.Value.ToString();
                                // Shortening applies only when omitTooLongTagText is set. Example:
                                // an 80-character value keeps 50 characters and gets " ...
                                // (+30chars)" appended.
                                if (tagValueStr.Length > 50 && omitTooLongTagText)
                                {
                                    int cut = tagValueStr.Length - 50;
                                    tagValueStr = tagValueStr.Substring(0, 50) + " ... (+" + cut + "chars)";
                                }
                                tagValue = tag.Key + " : " + tagValueStr;
                                break;
                            case FREE_IMAGE_MDTYPE.FIDT_SHORT:
                            case FREE_IMAGE_MDTYPE.FIDT_LONG:
                            case FREE_IMAGE_MDTYPE.FIDT_SBYTE:
                            case FREE_IMAGE_MDTYPE.FIDT_SSHORT:
                            case FREE_IMAGE_MDTYPE.FIDT_SLONG:
                            case FREE_IMAGE_MDTYPE.FIDT_FLOAT:
                            case FREE_IMAGE_MDTYPE.FIDT_DOUBLE:
                                tagValue = tag.Key + " : " + TagValueToString(tag);
                                break;
                            case FREE_IMAGE_MDTYPE.FIDT_RATIONAL:
                                tagValue = tag.Key + " : " + TagValueToString(tag);
                                break;
                            case FREE_IMAGE_MDTYPE.FIDT_UNDEFINED:
                                tagValue = tag.Key + " : " + TagValueToString(tag);
                                break;
                            case FREE_IMAGE_MDTYPE.FIDT_SRATIONAL:
                                tagValue = tag.Key + " : " + TagValueToString(tag);
                                break;
                            case FREE_IMAGE_MDTYPE.FIDT_IFD:
                                // IFD tags show their value as a lowercase hex offset.
                                tagValue = tag.Key + " : 0x" + Convert.ToUInt32(tag.Value).ToString("x");
                                break;
                            case FREE_IMAGE_MDTYPE.FIDT_PALETTE:
                                tagValue = tag.Key + " : " + TagValueToString(tag);
                                break;
                            default:
                                if (tag.Value != null)
                                { tagValue = tag.Key + " : " + tag.Value.ToString(); }
                                else { tagValue = tag.Key; }
                                break;
                        }

                    }
                    catch { tagValue = tag.Key + " : (can not get data)"; }
                    // Empty results are dropped, which happens for FIDT_NOTYPE tags. Null
                    // characters are removed from every kept line.
                    if (!String.IsNullOrEmpty(tagValue))
                    {
                        mdText.Tags.Add(tagValue.Replace("\0", ""));
                    }
                }

                retList.Add(mdText);
            }

            return retList;
        }

        private static string TagValueToString(MetadataTag tag)
        {
            string res = "";
            // A null value prints as nothing. Arrays print up to nine elements, then "... (+k
            // elements)". Example: 12 elements gives " 1, 2, …, 9,... (+3elements)".
            if (tag.Value == null)
            {
                res = "";
            }
            else if (tag.Value is System.Array)
            {
                Array a = tag.Value as Array;
                for (int n = 0; n < a.Length; n++)
                {
                    if (n > 0) { res += ","; }
                    if (n > 8)
                    {
                        res += "... (+" + (a.Length - n) + "elements)";
                        break;
                    }
                    res += " " + a.GetValue(n).ToString();
                }
            }
            else { res = tag.Value.ToString(); }
            return res;
        }
        #region テクスチャ
        /// <summary>
        /// 現在描画している画像のサイズを取得する。
        /// </summary>
        public Size ImageSize
        {
            get
            {
                // While no texture object exists, an empty size is returned. imgSize is only
                // meaningful after a successful load.
                if (texture == null) { return Size.Empty; }
                return this.imgSize;
            }
        }

        /// <summary>
        /// 画像の縦横の比を取得する。
        /// </summary>
        public float Aspect
        {
            get
            {
                // Returns -1 until a texture is actually created, so code that divides by it must
                // run only after a successful load.
                if (this.IsTextureCreated) { return this.aspect; }
                else { return -1; }
            }
        }



        /// <summary>
        /// テクスチャのパラメータを設定する。
        /// </summary>
        /// <param name="tex">対象テクスチャ</param>
        private void SetTextureParams(Texture2D tex)
        {
            // The configured filters are applied, adjusted by SetTextureFilter when mipmaps are
            // disabled.
            SetTextureFilter(tex, this.texMinFilter, this.texMagFilter, useMipmap);
            // ClampToEdge が使用できる場合は端の補間を無効化する
            if (Context.Version >= new Version(1, 2) || Context.SupportsExtension("GL_SGIS_texture_edge_clamp"))
            {
                // Clamping stops linear filtering at the quad's border from sampling the opposite
                // edge of the texture. It is set only where GL 1.2 or the edge-clamp extension
                // provides it.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)OpenTK.Graphics.OpenGL.All.ClampToEdge);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)OpenTK.Graphics.OpenGL.All.ClampToEdge);
            }
        }

        /// <summary>
        /// テクスチャのフィルターモードを設定する。
        /// </summary>
        /// <param name="tex">対象テクスチャ</param>
        /// <param name="minFilter">縮小時のフィルタ</param>
        /// <param name="magFilter">拡大時のフィルタ</param>
        /// <param name="useMipmap">mipmap を使用するかどうか</param>
        private static void SetTextureFilter(Texture2D tex, TextureMinFilter minFilter, TextureMagFilter magFilter, bool useMipmap)
        {
            // Binding first makes the GL.TexParameter calls below apply to tex and not to whatever
            // texture was bound before.
            tex.Bind(true);
            // mipmap がオフの場合
            if (!useMipmap)
            {
                // minFilter で mip map が使用されているフィルタの場合は、mipmap 無しのフィルタへ
                switch (minFilter)
                {
                    // Without mipmaps, a mipmap min filter would leave the texture incomplete.
                    // Each such filter is replaced by its plain counterpart: LinearMipmapLinear
                    // and NearestMipmapLinear become Linear, the two MipmapNearest filters become
                    // Nearest, and unknown values also become Nearest.
                    case TextureMinFilter.Nearest: break;
                    case TextureMinFilter.Linear: break;
                    case TextureMinFilter.NearestMipmapLinear:
                    case TextureMinFilter.LinearMipmapLinear:
                        minFilter = TextureMinFilter.Linear;
                        break;
                    case TextureMinFilter.NearestMipmapNearest:
                    case TextureMinFilter.LinearMipmapNearest:
                        minFilter = TextureMinFilter.Nearest;
                        break;
                    default:
                        minFilter = TextureMinFilter.Nearest;
                        break;
                }
            }
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)minFilter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)magFilter);
        }
        #endregion


        #region ウィンドウサイズ調整メソッド

        /// <summary>
        /// 画像のスケール値を一段階変更する。
        /// </summary>
        /// <param name="scale"></param>
        private void ScaleImageOneStep(int scale)
        {
            // Negative wheel delta zooms in (index + 1) and positive delta zooms out (index − 1).
            // A zero delta changes nothing.
            int index = ImgScaleIndex;
            if (scale == 0) return;
            else if (scale < 0) index++;
            else if (scale > 0) index--;
            // The image zoom never goes below index 0. At the default window fit, turning the
            // wheel further out has no effect.
            if (index < 0) index = 0;
            this.ImgScaleIndex = index;
        }

        /// <summary>
        /// テクスチャの倍率を取得または設定する。
        /// </summary>
        private int ImgScaleIndex
        {
            get => imgScaleIndex;
            set
            {
                if (value == imgScaleIndex) { return; }
                int index = value;
                if (index < 0) { index = 0; }
                // 指定したインデックスに基づき、スケールを調整する。
                float scale = GetScale(ref index);
                // The clamped index and its scale are stored together. At index 0 the setter calls
                // InitCamera, whose own ImgScaleIndex = 0 then hits the early return because
                // imgScaleIndex is already 0, so the call does not recurse.
                this.imgScaleIndex = index;
                this.camScale = scale;
                DisplayCurrentScale(this.ImageSize, this.wndSizeInfo, this.camScale);
                // スケールインデックスが0ならば等倍表示なので、
                if (index == 0)
                {
                    // 初期化。
                    InitCamera();
                }
                else
                {
                    // At any other index the view is refitted to the new orthoHeight and pushed
                    // back inside the image. A zoom-out step can otherwise leave the view past an
                    // edge.
                    AdjustCamAspect();
                    MoveImageInView();
                }
            }
        }

        /// <summary>
        /// Same as the ImgScaleIndex setter but without the equality shortcut or the InitCamera
        /// reset at 0, so the camera position is kept. LoadNextImage uses it to keep the image zoom
        /// on a new file.
        /// </summary>
        private void ScaleImage(int index)
        {
            int i = index;
            // 指定したインデックスに基づき、スケールを調整する。
            if (i < 0) { i = 0; }

            float scale = GetScale(ref i);
            this.imgScaleIndex = i;
            this.camScale = scale;
            DisplayCurrentScale(this.ImageSize, this.wndSizeInfo, this.camScale);
            AdjustCamAspect();
            MoveImageInView();
        }


        /// <summary>
        /// ウィンドウを指定したステップアップ/ダウンする。
        /// </summary>
        /// <param name="scale">スクロール数。マイナスならステップアップ、プラスならステップダウンになる。</param>
        private void ScaleWindowOneStep(int scale)
        {
            // Moves one row of wndSizeTable per wheel notch. ScaleWindow ignores indexes outside
            // the table, so the window stops at scaleIndexMin and scaleIndexMax.
            int index = wndSizeParams.scaleIndex;
            if (scale == 0) return;
            else if (scale < 0) index++;
            else if (scale > 0) index--;
            ScaleWindow(index);
        }

        /// <summary>
        /// 指定したインデックスのスケールに従い、ウィンドウサイズを変更する。ウィンドウサイズはテーブルにあるスケール
        /// を探し出して変更する。
        /// </summary>
        /// <param name="scaleIndex"></param>
        private void ScaleWindow(int scaleIndex)
        {
            WindowSizeInfo newWndSizeInfo = null;
            // An index with no row leaves the window, wndSizeInfo and wndSizeParams.scaleIndex
            // unchanged.
            if (!this.wndSizeTable.TryGetValue(scaleIndex, out newWndSizeInfo)) { return; }

            // The previous suspend state is saved and restored in the finally, so a caller that
            // had already suspended rendering stays suspended afterward.
            bool suspended = SuspendRendering;
            try
            {
                SuspendRendering = true;
                Form form = RenderingControl.TopLevelControl as Form;
                Size oldSize = form.Size;
                Point oldLocation = form.Location;
                // Setting ClientSize raises ClientSizeChanged. Rendering is suspended here so that
                // handler does not draw with the old camera values.
                form.ClientSize = newWndSizeInfo.size;
                this.wndSizeInfo = newWndSizeInfo;
                // The outer size is read after the change because it includes the borders. Half
                // the growth is taken off the location to keep the window centered. Example:
                // 800×600 to 880×660 growth moves the window 40 left and 30 up.
                Size newFormSize = form.Size;
                int diffWidth = newFormSize.Width - oldSize.Width;
                int diffHeight = newFormSize.Height - oldSize.Height;
                int newWidthAlign = oldLocation.X - diffWidth / 2;
                int newHeightAlign = oldLocation.Y - diffHeight / 2;
                form.Location = new Point(newWidthAlign, newHeightAlign);
                WindowUtil.AdjustPositionInScreenBounds(form);
                // The row index is committed only after the resize, and the camera is then
                // refitted and clamped to the new client shape.
                wndSizeParams.scaleIndex = scaleIndex;
                AdjustCamAspect();
                MoveImageInView();
                DisplayCurrentScale(ImageSize, wndSizeInfo, camScale);
            }
            finally
            {
                this.SuspendRendering = suspended;
            }
        }

        /// <summary>
        /// 画像サイズを元にウィンドウサイズを初期化し、ウィンドウサイズのテーブルを作成する。
        /// </summary>
        /// <param name="setWindowSize">ウィンドウのサイズを変更するかどうか。</param>
        private void ResetWindowSize(bool setWindowSize = true)
        {
            // Rebuilds everything from the current image size. It fits the size to the working
            // area, optionally applies it to the form, recenters the form, rebuilds wndSizeTable
            // and selects row 0.
            Form form = this.RenderingControl.TopLevelControl as Form;
            Rectangle screenRect = Screen.GetWorkingArea(form);
            Size wndSize = ImageSize;
            Point oldLocation = form.Location;
            Size oldSize = form.Size;
            // Example: a 4000×3000 image on a 1920×1040 working area overflows both sides and
            // becomes 1386×1040. A 640×480 image fits and is left as it is.
            AdjustSizeInScreen(ref wndSize, Aspect, screenRect.Width, screenRect.Height);
            bool suspended = SuspendRendering;
            try
            {
                // Suspending here keeps the ClientSizeChanged triggered by the resize from
                // rendering a half-updated state.
                SuspendRendering = true;
                if (setWindowSize)
                {
                    // When setWindowSize is false the form keeps its size, but wndSizeInfo is
                    // still set to row 0, whose size can differ from the current client size until
                    // ScaleWindow is called.
                    form.ClientSize = wndSize;
                }
                // Resetting the params sets scaleIndex to 0, which is why callers that keep the
                // window zoom read it before loading.
                wndSizeParams.Reset(wndSize);
                Size newClientSize = form.ClientSize;
                // 元のウィンドウの中心に合わせて配置する
                int centerX = oldLocation.X + oldSize.Width / 2;
                int centerY = oldLocation.Y + oldSize.Height / 2;
                centerX -= newClientSize.Width / 2;
                centerY -= newClientSize.Height / 2;
                form.Location = new Point(centerX, centerY);
                WindowUtil.AdjustPositionInScreenBounds(form);
                // The table is built from the fitted default size and the image's own size, with
                // the current minSize. The filled key range goes to the params.
                CreateWindowSizeTable(wndSize, imgSize, Aspect, screenRect, minSize, wndSizeTable, out wndSizeParams.scaleIndexMin, out wndSizeParams.scaleIndexMax);
                // Row 0 always exists after CreateWindowSizeTable, so this lookup cannot miss.
                this.wndSizeInfo = wndSizeTable[0];
                DisplayCurrentScale(ImageSize, wndSizeInfo, camScale);
            }
            finally
            {
                this.SuspendRendering = suspended;
            }
        }

        /// <summary>
        /// Fills row 0 with the default size, then positive rows growing by upScales until both
        /// sides reach the screen, then negative rows shrinking by smallScales until a side reaches
        /// the minimum. Row sizes are scaled from the default size and then clamped.
        /// </summary>
        private static void CreateWindowSizeTable(Size defaultWindowSize, Size originalSize, float aspect, Rectangle screenRect, Size minimumSize, Dictionary<int, WindowSizeInfo> windowSizeTable, out int scaleIndexMin, out int scaleIndexMax)
        {
            windowSizeTable.Clear();
            scaleIndexMin = 0;
            scaleIndexMax = 0;

            int scalesIndexMax = ScaleIndexMax;
            int smallIndexMin = SmallScaleIndexMin;

            bool wSizeOver, hSizeOver, wSizeUnderMinimum, hSizeUnderMinimum, fitOnScreenSize;
            bool wOverScreenSize = false, hOverScreenSize = false;
            fitOnScreenSize = false;
            Size wndSize;
            int lastScaleIndex = 0;

            // Over means reaching or exceeding the screen side (>=), so a side fitted to the
            // screen exactly counts as over.
            wOverScreenSize = defaultWindowSize.Width >= screenRect.Width;
            hOverScreenSize = defaultWindowSize.Height >= screenRect.Height;
            // Entry 0 counts as fitted to the screen when one side equals the screen exactly. That
            // happens when AdjustSizeInScreen shrank the default size earlier in ResetWindowSize.
            windowSizeTable.Add(0, new WindowSizeInfo(defaultWindowSize, wOverScreenSize, hOverScreenSize, defaultWindowSize.Width == screenRect.Width || defaultWindowSize.Height == screenRect.Height));
            // When the default already covers the screen on both sides, no enlarged rows are made
            // and scaleIndexMax stays 0.
            if (wOverScreenSize)
            {
                if (hOverScreenSize)
                {
                    scaleIndexMax = 0;
                    scalesIndexMax = 0;
                }
            }
            // These flags are false only when the default is smaller than the image, which happens
            // when the image was shrunk to fit the screen.
            bool reachedOriginalWidth = defaultWindowSize.Width >= originalSize.Width;
            bool reachedOriginalHeight = defaultWindowSize.Height >= originalSize.Height;

            // lastScaleIndex offsets the ratio lookup. Each row replaced by the original size, or
            // shrunk onto the screen, lowers it by one, so the next row reuses the ratio that row
            // did not use.
            for (int i = 1; i <= scalesIndexMax; i++)
            {
                // Example: default width 1000 and original width 1150. Ratio 1.1 gives 1100 and
                // the row is kept. Ratio 1.2 gives 1200 > 1150, so that row becomes 1150 and the
                // next row is made with 1.2 again.
                int index = i + lastScaleIndex;
                float ratio = GetScale(ref index);
                wndSize = new Size((int)(defaultWindowSize.Width * ratio), (int)(defaultWindowSize.Height * ratio));
                fitOnScreenSize = false;
                if (!reachedOriginalWidth)
                {
                    if (wndSize.Width == originalSize.Width)
                    {
                        wndSize = originalSize;
                        reachedOriginalWidth = true;
                        reachedOriginalHeight = true;
                    }
                    else if (wndSize.Width > originalSize.Width)
                    {
                        // Stepping past the image's own size is replaced by exactly that size, so
                        // one row always shows the image at its full pixel size.
                        wndSize = originalSize;
                        reachedOriginalWidth = true;
                        reachedOriginalHeight = true;
                        lastScaleIndex--;
                    }
                }
                if (!reachedOriginalHeight)
                {
                    if (wndSize.Height == originalSize.Height)
                    {
                        wndSize = originalSize;
                        reachedOriginalWidth = true;
                        reachedOriginalHeight = true;
                    }
                    else if (wndSize.Height > originalSize.Height)
                    {
                        wndSize = originalSize;
                        reachedOriginalWidth = true;
                        reachedOriginalHeight = true;
                        lastScaleIndex--;
                    }
                }
                wSizeOver = wndSize.Width >= screenRect.Width;
                hSizeOver = wndSize.Height >= screenRect.Height;
                // Once a side has reached the screen, each side that would exceed it is clipped to
                // the screen on its own, and aspect is no longer kept. Example: default 1386×1040
                // on 1920×1040 gives rows of 1524×1040 and so on, up to 1920×1040 at ratio 1.4.
                if (wOverScreenSize || hOverScreenSize)
                {
                    // Each over side is set to the screen size, and the over flags carry forward
                    // to the next row.
                    if (hSizeOver) { wndSize.Height = screenRect.Height; }
                    if (wSizeOver) { wndSize.Width = screenRect.Width; }
                    wOverScreenSize = wSizeOver;
                    hOverScreenSize = hSizeOver;
                }
                else
                {
                    if (wSizeOver || hSizeOver)
                    {
                        // On the first step that crosses the screen, the size is shrunk with the
                        // aspect kept. One side then equals the screen and the other side stays
                        // within it. Only a shrunk step is reused by the next row; a step that
                        // lands exactly on the screen is kept as it is.
                        fitOnScreenSize = AdjustSizeInScreen(ref wndSize, aspect, screenRect.Width, screenRect.Height);
                        wSizeOver = wndSize.Width >= screenRect.Width;
                        hSizeOver = wndSize.Height >= screenRect.Height;
                        wOverScreenSize = wSizeOver;
                        hOverScreenSize = hSizeOver;
                        if (fitOnScreenSize) { lastScaleIndex--; }
                    }
                }
                // Keys equal i, so positive keys run 1..scaleIndexMax without gaps, and
                // ScaleWindow's +1 and −1 steps always land on a row or on a missing key.
                windowSizeTable.Add(i, new WindowSizeInfo(wndSize, wSizeOver, hSizeOver, fitOnScreenSize));
                scaleIndexMax = i;
                // The loop ends at the first row that covers the screen on both sides. That row is
                // the largest window.
                if (wSizeOver)
                    if (hSizeOver)
                        break;
            }

            // If the default is already below the minimum on both sides, no reduced rows are made
            // and scaleIndexMin stays 0.
            wSizeUnderMinimum = defaultWindowSize.Width < minimumSize.Width;
            hSizeUnderMinimum = defaultWindowSize.Height < minimumSize.Height;

            if (wSizeUnderMinimum && hSizeUnderMinimum)
            {
                smallIndexMin = 0;
                scaleIndexMin = 0;
            }
            // Shrink rows use key i, which always matches the index GetScale returns, because
            // smallIndexMin is never below the table's lower bound.
            for (int i = -1; i >= smallIndexMin; i--)
            {
                int index = i;
                float ratio = GetScale(ref index);
                // Stops if GetScale had to clamp the index, so no key is ever written twice.
                if (index != i) { break; }
                wndSize = new Size((int)(defaultWindowSize.Width * ratio), (int)(defaultWindowSize.Height * ratio));

                wSizeUnderMinimum = wndSize.Width < minimumSize.Width;
                hSizeUnderMinimum = wndSize.Height < minimumSize.Height;
                // A row below the minimum on one side is raised to the minimum on that side, and
                // the other side is rebuilt from the aspect.
                if (wSizeUnderMinimum && !hSizeUnderMinimum)
                {
                    wndSize.Width = minimumSize.Width;
                    wndSize.Height = (int)((float)wndSize.Width / aspect);
                }
                else if (!wSizeUnderMinimum && hSizeUnderMinimum)
                {
                    wndSize.Height = minimumSize.Height;
                    wndSize.Width = (int)((float)wndSize.Height * aspect);
                }
                else if (wSizeUnderMinimum && hSizeUnderMinimum)
                {
                    // When both sides are under the minimum, the aspect is kept with one side at
                    // the minimum. Example: 80×60 with aspect 1.333 gives testWidth 75 < 100 and
                    // testHeight 133 ≥ 100, so the row becomes 133×100.
                    int testWidth = (int)((float)minimumSize.Width / aspect);
                    int testHeight = (int)((float)minimumSize.Height * aspect);
                    if (testWidth >= minimumSize.Height)
                    {
                        wndSize.Width = minimumSize.Width;
                        wndSize.Height = testWidth;
                    }
                    else if (testHeight >= minimumSize.Width)
                    {
                        wndSize.Width = testHeight;
                        wndSize.Height = minimumSize.Height;
                    }
                    else
                    {
                        wndSize.Width = minimumSize.Width;
                        wndSize.Height = minimumSize.Height;
                    }
                }

                // Shrink rows are never over the screen and never count as fitted.
                windowSizeTable.Add(index, new WindowSizeInfo(wndSize, false, false, false));
                scaleIndexMin = i;

                // The first row that hits the minimum is the last one. Example: default 800×600
                // with minimum 100×100 stops at key −20 (ratio 0.15 → 120×90, clamped to 133×100).
                if (wSizeUnderMinimum) break;
                if (hSizeUnderMinimum) break;
            }
        }


        /// <summary>
        /// 指定したサイズが画面よりも大きい場合、指定したアスペクトに
        /// 保証されるように、指定したサイズが指定したスクリーンサイズに収まるように調整する。
        /// </summary>
        /// <param name="s"></param>
        /// <param name="aspect"></param>
        /// <param name="screenWidth"></param>
        /// <param name="screenHeight"></param>
        /// <returns>サイズが調整された場合は true, サイズがもともと収まっていた場合は false が返る。</returns>
        private static bool AdjustSizeInScreen(ref Size s, float aspect, int screenWidth, int screenHeight)
        {
            // Returns true and rewrites s only when a side strictly exceeds the screen. A side
            // equal to the screen counts as fitting.
            bool wOverScreenSize = screenWidth < s.Width;
            bool hOverScreenSize = screenHeight < s.Height;
            if (wOverScreenSize)
            {
                if (hOverScreenSize)
                {
                    // 幅と高さのそれぞれを基準に、アスペクトを保ってスクリーンからはみ出さないサイズを出して比較する
                    int wHeight = (int)((float)screenHeight * aspect);
                    // With both sides over, two candidates keep the aspect: full screen height
                    // with the width it implies, or full screen width with the height it implies.
                    // The first is taken when its width fits. Example: aspect 1.333 on 1920×1040
                    // gives 1386×1040.
                    int hWidth = (int)((float)screenWidth / aspect);
                    if (wHeight <= screenWidth) { s.Width = wHeight; s.Height = screenHeight; }
                    else { s.Width = screenWidth; s.Height = hWidth; }
                    return true;
                }
            }
            // With only the width over, the width is set to the screen and the height follows the
            // aspect. Example: 3000×800 (aspect 3.75) on 1920×1040 gives 1920×512.
            if (wOverScreenSize)
            {
                s.Width = screenWidth;
                s.Height = (int)((float)screenWidth / aspect);
                return true;
            }
            else if (hOverScreenSize)
            {
                s.Width = (int)((float)screenHeight * aspect);
                s.Height = screenHeight;
                return true;
            }
            return false;
        }
        #endregion


        /// <summary>
        /// 指定したスケールインデックスに対応する倍率を取得する。範囲外のインデックスは範囲内に補正される。
        /// </summary>
        /// <param name="index">スケールインデックス</param>
        /// <returns></returns>
        private static float GetScale(ref int index)
        {
            // Index 0 always gives 1. Indexes past either end are written back clamped through the
            // ref parameter, so the caller learns which row the scale really belongs to.
            float scale = 1;
            if (index > 0)
            {
                // Example: index 200 is clamped to upScales.Length − 1, and the scale is the
                // table's last entry, 100.
                if (index >= upScales.Length) { index = upScales.Length - 1; scale = upScales[index]; }
                else { scale = upScales[index]; }
            }
            else if (index < 0)
            {
                int i = -index;
                // Index -1 is smallScales[0]; below the table, the index is clamped to
                // -smallScales.Length, whose scale is the last element.
                if (i >= smallScales.Length) { index = -smallScales.Length; scale = smallScales[smallScales.Length - 1]; }
                else { scale = smallScales[i - 1]; }
            }
            return scale;
        }

        /// <summary>
        /// Maps each negative index from SmallScaleIndexMin up to −1 to the smallScales entries in
        /// order, then each index 0 upward to upScales by position. Both branches of overHangImage
        /// fill the positive part in the same way.
        /// </summary>
        private static Dictionary<int, float> CreateScaleTable(Size imgSize, Size defaultSize, Size screenSize)
        {
            Dictionary<int, float> table = new Dictionary<int, float>();

            float[] scales;
            int scaleIndex;
            int j;

            scales = smallScales;
            scaleIndex = SmallScaleIndexMin;
            j = 0;
            while (scaleIndex < 0)
            {
                table.Add(scaleIndex, scales[j]);
                scaleIndex++; j++;
            }

            scales = upScales;
            bool overHangImage = imgSize.Width > screenSize.Width || imgSize.Height > screenSize.Height;
            if (overHangImage)
            {
                int l = 0, k = 0;
                while (l < scales.Length)
                {
                    table.Add(l, scales[k]);
                    l++; k++;
                }
            }
            else
            {
                int l = 0, k = 0;
                while (l < scales.Length)
                {
                    table.Add(l, scales[k]);
                    l++; k++;
                }
            }

            return table;
        }

        #region ファイル操作

        /// <summary>
        /// Compares the extension in lower case, so ".JPG" matches. A path with no extension gives
        /// an empty string and returns false.
        /// </summary>
        private static bool IsImageFilePath(string path)
        {
            return IsImageFileExtension(Path.GetExtension(path).ToLower());
        }

        private static bool IsImageFileExtension(string extension)
        {
            // Only these six extensions are treated as images when stepping through a folder.
            switch (extension)
            {
                case ".jpg":
                case ".jpe":
                case ".jpeg":
                case ".gif":
                case ".png":
                case ".bmp":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 指定したフォルダのファイル一覧を自然順で並べて取得する。
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        private static string[] GetFilesOfDirectory(string directory)
        {
            // Lists only the top folder and includes every file. Extension filtering happens later
            // in LoadNextImage and LoadPrevImage.
            string[] result = Directory.GetFiles(directory, "*", SearchOption.TopDirectoryOnly);
            if (result.Length == 0) { return new string[0]; }
            // Sorts the full paths with the shell's natural-order comparison. The paths share one
            // folder, so the file names decide the order.
            Array.Sort<string>(result, (x, y) => StrCmpLogicalW(x, y));
            return result;
        }

        /// <summary>
        /// 文字列を数字の部分と文字の部分に分割して比較可能な値の配列にする。
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static IComparable[] SplitAsComparables(string text)
        {
            // Splits the text into runs of digits, runs of letters and single other characters.
            // Digit runs become long when they parse. Example: "ab12-c" gives ["ab", 12, "-",
            // "c"].
            if (string.IsNullOrEmpty(text)) { return new IComparable[0]; }
            List<IComparable> list = new List<IComparable>();
            int start = 0;
            // The first character only sets the starting state, so the loop begins at index 1 and
            // flushes the pending run when the character class changes.
            bool inDigit = char.IsDigit(text, 0);
            bool inLetter = !inDigit && char.IsLetter(text, 0);
            for (int i = 1; i < text.Length; i++)
            {
                if (char.IsDigit(text, i))
                {
                    if (!inDigit)
                    {
                        list.Add(text.Substring(start, i - start));
                        start = i;
                    }
                    inDigit = true;
                    inLetter = false;
                }
                else if (char.IsLetter(text, i))
                {
                    if (!inLetter)
                    {
                        if (inDigit)
                        {
                            // A digit run too long for a long stays a string, so comparison falls
                            // back to text for that part.
                            long number = 0;
                            string part = text.Substring(start, i - start);
                            if (long.TryParse(part, out number)) { list.Add(number); }
                            else { list.Add(part); }
                            start = i;
                        }
                        else
                        {
                            list.Add(text.Substring(start, i - start));
                            start = i;
                        }
                    }
                    inDigit = false;
                    inLetter = true;
                }
                else
                {
                    // Every character that is neither digit nor letter closes the pending run and
                    // starts a new one, so each such character becomes its own element.
                    if (inDigit)
                    {
                        long number = 0;
                        string part = text.Substring(start, i - start);
                        if (long.TryParse(part, out number)) { list.Add(number); }
                        else { list.Add(part); }
                        start = i;
                    }
                    else if (inLetter)
                    {
                        list.Add(text.Substring(start, i - start));
                        start = i;
                    }
                    else
                    {
                        list.Add(text.Substring(start, i - start));
                        start = i;
                    }
                    inDigit = false;
                    inLetter = false;
                }
            }
            // The last run is always added, so a non-empty text gives at least one element.
            list.Add(text.Substring(start, text.Length - start));
            return list.ToArray();
        }

        /// <summary>
        /// Orders one pair of elements from SplitAsComparables. Numbers compare by value. A number
        /// sorts before an empty string or a word, and after a symbol. Two strings compare with
        /// string.CompareTo.
        /// </summary>
        private static int CompareSplitted(IComparable x, IComparable y)
        {
            if (x is long)
            {
                if (y is long) { return x.CompareTo(y); }
                string ys = y as string;
                // Example: 12 against "abc" returns −1 (number first), and 12 against "-" returns
                // 1 (symbol first).
                if (string.IsNullOrEmpty(ys)) { return -1; }
                if (char.IsLetter(ys[0])) { return -1; }
                return 1;
            }
            // The mirror case: a string starting with a letter sorts after the number, and any
            // other string sorts before it.
            if (y is long)
            {
                string xs = x as string;
                if (char.IsLetter(xs[0])) { return 1; }
                return -1;
            }
            return x.CompareTo(y);
        }

        /// <summary>
        /// 同じフォルダ内の次の画像を読み込む。
        /// </summary>
        /// <returns></returns>
        private bool LoadNextImage()
        {
            // Navigation needs a loaded file and a non-empty folder listing. Otherwise it returns
            // false without loading.
            if (string.IsNullOrEmpty(filePath)) { return false; }
            if (files == null) { return false; }
            if (files.Length == 0) { return false; }
            string next = null;
            int index = 0;
            for (; index < files.Length; index++)
            {
                // filePath is a full path, matching the entries Directory.GetFiles produced from
                // the full folder path. If no entry matches, index ends past the end and the
                // search goes straight to the wrap-around.
                if (files[index] == filePath) { index++; break; }
            }
            for (; index < files.Length; index++)
            {
                // The forward search takes the next entry with an image extension that still
                // exists on disk.
                if (IsImageFilePath(files[index]) && File.Exists(files[index]))
                {
                    next = files[index];
                    break;
                }
            }
            // 末尾まで見つからなければ先頭から探す
            if (next == null)
            {
                // With nothing after the current file, the search restarts from the first image in
                // the list. When the current file is the only image, it is reloaded.
                for (index = 0; index < files.Length; index++)
                {
                    if (IsImageFilePath(files[index]))
                    {
                        next = files[index];
                        break;
                    }
                }
            }
            if (next == null) { return false; }
            // Loads through the overload that keeps both zoom levels, then redraws.
            LoadNextImage(next);
            UpdateFrame();
            return true;
        }

        /// <summary>
        /// 同じフォルダ内の前の画像を読み込む。
        /// </summary>
        /// <returns></returns>
        private bool LoadPrevImage()
        {
            if (string.IsNullOrEmpty(filePath)) { return false; }
            if (files == null) { return false; }
            if (files.Length == 0) { return false; }
            string prev = null;
            // The backward search mirrors LoadNextImage. It starts from the end, steps to the
            // entry before the current file, and wraps to the last image in the list.
            int index = files.Length - 1;
            for (; index >= 0; index--)
            {
                if (files[index] == filePath) { index--; break; }
            }
            // This search picks the previous entry by extension only.
            for (; index >= 0; index--)
            {
                if (IsImageFilePath(files[index]))
                {
                    prev = files[index];
                    break;
                }
            }
            // 先頭まで見つからなければ末尾から探す
            if (prev == null)
            {
                // If nothing image-like precedes the current file, the last image-like entry in
                // the list is used.
                for (index = files.Length - 1; index >= 0; index--)
                {
                    if (IsImageFilePath(files[index]))
                    {
                        prev = files[index];
                        break;
                    }
                }
            }
            if (prev == null) { return false; }
            LoadNextImage(prev);
            UpdateFrame();
            return true;
        }

        /// <summary>
        /// 指定した画像を現在のウィンドウスケールと画像スケールを保って読み込む。
        /// </summary>
        /// <param name="nextFilePath"></param>
        private void LoadNextImage(string nextFilePath)
        {
            // Both zoom levels are read before loading, because the load resets the window row to
            // 0 and rebuilds the table for the new image.
            int wndScaleIndex = wndSizeParams.scaleIndex;
            int imageScaleIndex = ImgScaleIndex;
            // With keepWindowScale the form size is left alone during the load, and LoadImage
            // itself reapplies the saved row.
            bool success = LoadImage(nextFilePath, !keepWindowScale);
            if (success)
            {
                // The image zoom is applied first, then the window row, then the view is clamped
                // again, so the camera matches the final client size.
                ScaleImage(imageScaleIndex);
                ScaleWindow(wndScaleIndex);
                MoveImageInView();
            }
        }
        #endregion

        #region コンテキストメニュ表示
        private void DisplayFileNameOnContextMenu(string fileName, int w, int h)
        {
            // Finds the labels by the Names given in CreateContextMenu.
            contextMenu.Items["FileNameLabel"].Text = fileName;
            contextMenu.Items["ImageSizeLabel"].Text = w.ToString() + "x" + h.ToString() + "px";
        }

        /// <summary>
        /// The shown scale compares the window to the image on one side, times camScale. The width
        /// is used unless only the width reaches the screen, in which case the height is used.
        /// Example: 4000×3000 shown at 1386×1040 (hOver only) gives 1386/4000 = 0.347.
        /// </summary>
        private void DisplayCurrentScale(Size imgSize, WindowSizeInfo wndSize, float cameraScale)
        {
            float scale = 1f;
            if (wndSize.hOver && wndSize.wOver)
            {
                scale = (float)wndSize.size.Width / (float)imgSize.Width * cameraScale;
            }
            else if (wndSize.hOver && !wndSize.wOver)
            {
                scale = (float)wndSize.size.Width / (float)imgSize.Width * cameraScale;
            }
            else if (!wndSize.hOver && wndSize.wOver)
            {
                scale = (float)wndSize.size.Height / (float)imgSize.Height * cameraScale;
            }
            else
            {
                scale = (float)wndSize.size.Width / (float)imgSize.Width * cameraScale;
            }
            // "g3" keeps three significant digits, so the label reads like "scale 0.347
            // (1386x1040px)".
            contextMenu.Items["ScaleLabel"].Text = string.Format("scale {0} ({1}x{2}px)", scale.ToString("g3"), wndSize.size.Width.ToString(), wndSize.size.Height.ToString());
        }

        private void DisplayImageComment(string[] comments)
        {
            string text = "";
            // Null or all-empty comments leave the text empty. Non-empty comments are joined with
            // CRLF.
            if (comments == null)
            {
                text = "";
            }
            else
            {
                foreach (string comment in comments)
                {
                    if (!string.IsNullOrEmpty(comment))
                    {
                        if (text.Length > 0) { text += "\r\n"; }
                        text += comment;
                    }
                }
            }
            // The comment item and its separator are hidden together when there is no text, so the
            // menu shows no empty row.
            bool visible = !string.IsNullOrEmpty(text);
            // The Items lookup by key returns the first item with that Name. That is the comment
            // item, because it is added before the version item, which reuses the same Name.
            ToolStripMenuItem item = contextMenu.Items["menuCommentText"] as ToolStripMenuItem;
            item.Text = text;
            item.Visible = visible;
            contextMenu.Items["menuCommentSep"].Visible = visible;
        }

        /// <summary>
        /// Writes each model label followed by its tag lines, all separated by CRLF, and passes the
        /// result to the string overload.
        /// </summary>
        private void DisplayImageTags(IEnumerable<MetaDataText> tags)
        {
            StringBuilder sb = new StringBuilder();
            if (tags != null)
            {
                foreach (MetaDataText mdText in tags)
                {
                    if (sb.Length > 0) { sb.Append("\r\n"); }
                    sb.Append(mdText.Name);
                    foreach (string tag in mdText.Tags)
                    {
                        if (sb.Length > 0) { sb.Append("\r\n"); }
                        sb.Append(tag);
                    }
                }
            }
            DisplayImageTags(sb.ToString());
        }

        private void DisplayImageTags(string text)
        {
            // An empty result, such as an image without metadata, is shown as "(no tag)".
            if (string.IsNullOrEmpty(text)) { text = "(no tag)"; }
            tagsForm.TagText = text;
        }

        /// <summary>
        /// Builds the menu in display order. The read-only label rows are disabled, and the rows
        /// that are updated later get Names for lookup.
        /// </summary>
        private ContextMenuStrip CreateContextMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip();

            ToolStripMenuItem closeItem = new ToolStripMenuItem();
            closeItem.Text = "Close";
            closeItem.Click += (sender, e) => { Application.Exit(); };
            menu.Items.Add(closeItem);
            menu.Items.Add(new ToolStripSeparator());

            ToolStripMenuItem topMostItem = new ToolStripMenuItem();
            topMostItem.Text = "Top most";
            topMostItem.CheckOnClick = true;
            // CheckOnClick toggles the check before Click runs, so TopMost follows the new check
            // state.
            topMostItem.Click += (sender, e) =>
            {
                Form form = this.RenderingControl.TopLevelControl as Form;
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                if (form != null) { form.TopMost = item.Checked; }
            };
            menu.Items.Add(topMostItem);
            menu.Items.Add(new ToolStripSeparator());

            ToolStripMenuItem fileNameItem = new ToolStripMenuItem();
            fileNameItem.Text = "[No Image]";
            // This Name is used by DisplayFileNameOnContextMenu. ImageSizeLabel and ScaleLabel
            // below are found the same way.
            fileNameItem.Name = "FileNameLabel";
            fileNameItem.Enabled = false;
            menu.Items.Add(fileNameItem);

            ToolStripMenuItem imageSizeItem = new ToolStripMenuItem();
            imageSizeItem.Text = "--- x --- px";
            imageSizeItem.Name = "ImageSizeLabel";
            imageSizeItem.Enabled = false;
            menu.Items.Add(imageSizeItem);

            ToolStripMenuItem scaleItem = new ToolStripMenuItem();
            scaleItem.Text = "x ";
            scaleItem.Name = "ScaleLabel";
            scaleItem.Enabled = false;
            menu.Items.Add(scaleItem);

            ToolStripSeparator commentSep = new ToolStripSeparator();
            commentSep.Name = "menuCommentSep";
            menu.Items.Add(commentSep);

            ToolStripMenuItem commentItem = new ToolStripMenuItem();
            commentItem.Name = "menuCommentText";
            commentItem.Text = "(no commnent)";
            commentItem.Enabled = false;
            menu.Items.Add(commentItem);

            ToolStripSeparator tagSep = new ToolStripSeparator();
            tagSep.Name = "menuTagSep";
            menu.Items.Add(tagSep);

            ToolStripMenuItem tagItem = new ToolStripMenuItem();
            tagItem.Name = "menuTagParent";
            tagItem.Text = "Tags";
            tagItem.Enabled = true;
            menu.Items.Add(tagItem);
            tagItem.Click += new EventHandler(menuTagText_Click);

            ToolStripMenuItem tagCopyItem = new ToolStripMenuItem();
            tagCopyItem.Name = "menuTagCopy";
            tagCopyItem.Text = "Copy tags";
            menu.Items.Add(tagCopyItem);
            tagCopyItem.Click += new EventHandler(menuTagCopy_Click);

            ToolStripSeparator versionSep = new ToolStripSeparator();
            versionSep.Name = "menuVersionSep";
            menu.Items.Add(versionSep);

            ToolStripMenuItem versionItem = new ToolStripMenuItem();
            // Shares its Name with the comment item. Name lookups return the comment item, so this
            // row keeps its version text.
            versionItem.Name = "menuCommentText";
            versionItem.Text = "ver. " + Application.ProductVersion;
            versionItem.Enabled = false;
            menu.Items.Add(versionItem);

            return menu;
        }

        private void menuTagText_Click(object sender, EventArgs e)
        {
            // The tag window is created once and reused. When hidden, it is shown at a point
            // derived from the control's location plus half its size, owned by the rendering
            // control. When visible, it is brought to the front.
            if (!tagsForm.Visible)
            {
                Control control = this.RenderingControl;
                // control.Location is relative to the control's parent, so this point is computed
                // from parent coordinates.
                int x = control.Location.X + control.Width / 2;
                int y = control.Location.Y + control.Height / 2;
                tagsForm.StartPosition = FormStartPosition.Manual;
                tagsForm.Location = new Point(x, y);
                tagsForm.Show(this.RenderingControl);
            }
            else
            {
                tagsForm.Activate();
            }
        }

        private void menuTagCopy_Click(object sender, EventArgs e)
        {
            // Nothing is copied when the current image has no metadata models.
            if (tags == null || tags.Count == 0) { return; }
            StringBuilder sb = new StringBuilder();
            if (tags != null)
            {
                foreach (MetaDataText mdText in tags)
                {
                    if (sb.Length > 0) { sb.AppendLine(); }
                    sb.AppendLine(mdText.Name);
                    foreach (string tag in mdText.Tags)
                    {
                        sb.AppendLine(tag);
                    }
                }
            }
            // Each model label and each tag is written on its own line, with a blank line between
            // models. Null characters are removed before the text goes to the clipboard.
            sb = sb.Replace("\0", "");
            // The text is placed on the clipboard as Unicode text.
            Clipboard.SetText(sb.ToString(), TextDataFormat.UnicodeText);
        }
        #endregion

        /// <summary>
        /// Releases the tag window and the context menu.
        /// </summary>
        public void Dispose()
        {
            tagsForm.Dispose();
            contextMenu.Dispose();
        }

    }
}
