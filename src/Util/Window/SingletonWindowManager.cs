/*
 * Keeps one instance of a window type behind a weak reference, creating it through
 * CreateWindowCallback or the type's parameterless constructor when none is running, and otherwise
 * bringing the existing one forward. ShowWindow is the entry point: it subscribes OnFormClosing to
 * every window it creates, and that handler records the location, size and owner-relative offset
 * that the next ShowWindow applies, depending on RestoreWindowPosition and PositionRestoreMode.
 * Window, IsWindowRunning and ShowWindow take lockObj, while the settings properties and the
 * closing handler do not. HideWindow and CloseWindow act on the current instance only while it
 * exists and is not disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Util.Window {
    /// <summary>
    /// シングルトンウィンドウを管理するクラスを表します。
    /// </summary>
    /// <typeparam name="TWindow">ウィンドウの型。Form による派生クラスである必要があります。</typeparam>
    public class SingletonWindowManager<TWindow> where TWindow : Form {
        /// <summary>
        /// ウィンドウを生成するメソッドを表します。
        /// </summary>
        /// <returns>生成されたウィンドウ。null を返すべきではありません。</returns>
        public delegate TWindow CreateWindow();

        /// <summary>
        /// ウィンドウの表示復元の方法を表す値を指定します。
        /// </summary>
        public enum WindowPositionRestoreMode {
            /// <summary>
            /// ウィンドウの表示位置を、ウィンドウを閉じた時の画面の左上を基準とする絶対位置として取得・復元します。
            /// </summary>
            Absolute,
            /// <summary>
            /// ウィンドウの表示位置を、親のウィンドウの左上を基準とした相対位置で取得・復元します。
            /// </summary>
            Relational,
        }

        /// <summary>
        /// A weak reference, so the manager does not keep the window alive; once it is collected,
        /// Window returns null and ShowWindow builds a new one.
        /// </summary>
        WeakReference refWindow;
        /// <summary>
        /// Guards reads and replacement of refWindow and the whole create-and-show path.
        /// </summary>
        object lockObj = new object();

        /// <summary>
        /// Null until a window closes or WindowStartSize is set; applied only when
        /// restoreWindowPosition is true.
        /// </summary>
        Size? size;
        bool restoreWindowPosition = true;
        WindowPositionRestoreMode closedPosSaveMode = WindowPositionRestoreMode.Relational;
        /// <summary>
        /// Used by Absolute mode and overwritten by each closing.
        /// </summary>
        Point? closedPosition = null;
        /// <summary>
        /// Used by Relational mode; set to null when the closing window had no owner, so the next
        /// relational restore leaves the position to the form's own StartPosition.
        /// </summary>
        Point? closedRelPos = null;

        CreateWindow createWindow;

        #region -init-
        /// <summary>
        /// <see cref="SingletonWindowManager{TWindow}"/> クラスのインスタンスを初期化します。
        /// </summary>
        public SingletonWindowManager() {
        }

        /// <summary>
        /// 引数に指定されたメソッドを <see cref="SingletonWindowManager{TWindow}.CreateWindowCallback"/> として割り当て、 <see cref="SingletonWindowManager{TWindow}"/> クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="createWindow"><see cref="SingletonWindowManager{TWindow}.CreateWindowCallback"/> として割り当てられるメソッド。</param>
        public SingletonWindowManager(CreateWindow createWindow) {
            // May be null, in which case ShowWindow falls back to TWindow's parameterless
            // constructor.
            CreateWindowCallback = createWindow;
        }
        #endregion
        #region -public-
        /// <summary>
        /// ウィンドウの位置を、前回閉じたときの位置を基に復元するかどうかを
        /// 示す値を取得または設定します。（非同期に変更しないでください。）
        /// </summary>
        public bool RestoreWindowPosition { get { return restoreWindowPosition; } set { restoreWindowPosition = value; } }
        /// <summary>
        /// ウィンドウの位置の保存・復元方法を取得または設定します。（非同期に変更しないでください。）
        /// </summary>
        public WindowPositionRestoreMode PositionRestoreMode { get { return closedPosSaveMode; } set { closedPosSaveMode = value; } }
        /// <summary>
        /// ウィンドウが起動時に表示される位置を取得または設定します。（非同期に変更しないでください。）
        /// </summary>
        /// <remarks>
        /// ここで指定された位置は単に初期位置としてだけ機能します。
        /// ウィンドウを表示し一度閉じた場合は、<see cref="RestoreWindowPosition"/> プロパティの値や、保存された位置に応じて、変更される可能性があります。
        /// </remarks>
        public Point WindowStartPosition { get { return closedPosition.HasValue ? closedPosition.Value : Point.Empty; } set { closedPosition = value; } }
        /// <summary>
        /// ウィンドウが起動時に表示される相対位置を取得または設定します。（非同期に変更しないでください。）
        /// </summary>
        public Point WindowStartRelationalPosition { get { return closedRelPos.HasValue ? closedRelPos.Value : Point.Empty; } set { closedRelPos = value; } }
        /// <summary>
        /// ウィンドウが起動時に表示される大きさを取得または設定します。（非同期に変更しないでください。）
        /// </summary>
        public Size WindowStartSize { get { return size.HasValue ? size.Value : Size.Empty; } set { size = value; } }
        /// <summary>
        /// 管理対象のウィンドウを取得します。
        /// </summary>
        public TWindow Window {
            get {
                lock (lockObj) {
                    if (refWindow == null) {
                        return null;
                    }
                    if (refWindow.Target == null) {
                        return null;
                    }
                    if (!refWindow.IsAlive) {
                        return null;
                    }
                    return refWindow.Target as TWindow;
                }
            }
        }
        /// <summary>
        /// 管理対象のウィンドウが現在の時刻に始まっているかどうかを示す値を取得します。（IsDisposed プロパティ値を含みません）
        /// </summary>
        public bool IsWindowRunning {
            get {
                lock (lockObj) {
                    if (refWindow == null) {
                        return false;
                    }
                    // Drops the dead reference so later calls return early on the null check.
                    if (!refWindow.IsAlive) {
                        refWindow = null;
                        return false;
                    }
                    var window = refWindow.Target as TWindow;
                    // Created is false before Show and after the handle is destroyed, so a
                    // constructed but never shown window counts as not running and is replaced. A
                    // window collected after the IsAlive check reads as null and is not running.
                    return window != null && window.Created && !window.IsDisposed;
                }
            }
        }
        /// <summary>
        /// ウィンドウのインスタンスが存在しない場合に使用される、ウィンドウのインスタンスを生成するメソッドの参照を取得または設定します。（非同期に変更しないでください。）
        /// </summary>
        public CreateWindow CreateWindowCallback { get { return createWindow; } set { createWindow = value; } }
        /// <summary>
        /// 管理対象のウィンドウが存在し、かつ表示可能である場合、それに処理を切り替え。そうでない場合は、ウィンドウを新規作成します。
        /// </summary>
        /// <param name="owner">オーナー ウィンドウとして機能するウィンドウ。</param>
        public void ShowWindow(Form owner) {
            // IsWindowRunning takes and releases lockObj on its own, so this check and the block
            // below are separate critical sections.
            if (IsWindowRunning) {
                lock (lockObj) {
                    TWindow window = refWindow.Target as TWindow;
                    // Restored from minimized first so that the Focus call below lands on a window
                    // the user can see.
                    if (window.WindowState == FormWindowState.Minimized) {
                        window.WindowState = FormWindowState.Normal;
                    }
                    // Reassigned on every call, so the window follows whichever form asked for it
                    // last; a null owner detaches it.
                    window.Owner = owner;
                    if (!window.Visible) {
                        window.Visible = true;
                    }
                    window.Focus();
                }
            } else {
                lock (lockObj) {
                    TWindow window;
                    if (createWindow != null) {
                        window = createWindow.Invoke();
                        if (window == null) {
                            // The callback's method name is put in the message to show which
                            // factory returned null.
                            throw new InvalidOperationException(createWindow.Method.Name + " returned null.");
                        }
                    } else {
                        // Without a callback, TWindow needs a public parameterless constructor;
                        // GetConstructor with an empty type list finds only that one.
                        window = (TWindow)typeof(TWindow).GetConstructor(new Type[0]).Invoke(null);
                    }
                    // Subscribed before Show so that closing state is captured for this instance
                    // as well.
                    window.FormClosing += new FormClosingEventHandler(OnFormClosing);
                    // Replaces any earlier reference; a previous window is no longer tracked by
                    // the manager.
                    refWindow = new WeakReference(window);
                    if (restoreWindowPosition) {
                        if (size.HasValue) {
                            window.Size = size.Value;
                        }
                        switch (closedPosSaveMode) {
                        case WindowPositionRestoreMode.Absolute: {
                            if (closedPosition.HasValue) {
                                // Manual is needed, or the form's default start placement would
                                // override the DesktopLocation set before Show.
                                window.StartPosition = FormStartPosition.Manual;
                                window.DesktopLocation = closedPosition.Value;
                                WindowUtil.AdjustPositionInScreenBounds(window);
                            }
                            break;
                        }
                        // Example: owner at (100, 50) and closedRelPos (30, 20) put the window at
                        // (130, 70), then AdjustPositionInScreenBounds adjusts it against the
                        // screen bounds.
                        case WindowPositionRestoreMode.Relational: {
                            // With no owner, nothing is positioned here even if an offset was
                            // saved.
                            if (owner != null&& closedRelPos.HasValue) {
                                window.StartPosition = FormStartPosition.Manual;
                                window.DesktopLocation = Point.Add(owner.DesktopLocation, (Size)closedRelPos.Value);
                                WindowUtil.AdjustPositionInScreenBounds(window);
                            }
                            break;
                        }
                        }
                    }
                    if (owner == null) {
                        window.Show();
                    } else {
                        window.Show(owner);
                    }
                }
            }
        }
        /// <summary>
        /// 管理対象のウィンドウを非表示にします。ウィンドウが存在しない場合や、IsDisposed、Disposing プロパティが true である場合、何も行いません。
        /// </summary>
        public void HideWindow() {
            var window = this.Window;
            if (window == null) {
                return;
            }
            // Setting Visible on a window being disposed is avoided; the call simply does nothing
            // then.
            if (window.IsDisposed || window.Disposing) {
                return;
            }
            window.Visible = false;
        }
        #endregion
        #region -private-
        private void OnFormClosing(object sender, FormClosingEventArgs e) {
            var window = sender as Form;
            if (window == null) {
                return;
            }
            // Stored without looking at e.Cancel, so a close that another handler cancels still
            // updates the saved location and size.
            closedPosition = window.DesktopLocation;
            size = window.Size;
            if (window.Owner != null) {
                // Example: window at (130, 70) and owner at (100, 50) store (30, 20), the offset
                // that Relational mode adds back to the owner's location.
                closedRelPos = Point.Subtract(window.DesktopLocation, (Size)window.Owner.DesktopLocation);
            } else {
                closedRelPos = null;
            }
        }
        /// <summary>
        /// 管理対象のウィンドウが表示されている場合、閉じます。
        /// </summary>
        public void CloseWindow() {
            var window = this.Window;
            if (window == null) {
                return;
            }
            if (window.IsDisposed || window.Disposing) {
                return;
            }
            // A hidden window is not closed, stays alive in refWindow, and its position is not
            // recorded until it is later closed.
            if (window.Visible) {
                window.Close();
            }
        }
        #endregion
    }
}
