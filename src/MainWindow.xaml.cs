/*
 * Runs the drop target widget: dragged text, links and files become upload contexts submitted to
 * the shared upload queue. The queue reports back through the listener callbacks, which lock the
 * widget during a transfer, draw progress on the tray icon and keep finished links in the saved
 * last-drops list. A tray menu, three Win+Shift hotkeys and a timer-driven opacity fade control
 * visibility and open the other windows. The constructor builds the progress icons and the tray
 * icon before anything updates them. Window_Loaded then hides the taskbar button, places the
 * window and decides whether it starts shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Collections.Specialized;

using System.Drawing;

using Windroplr.Properties;
using Windroplr.Network;
using Windroplr.Util;

namespace Windroplr
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IUploadQueueEventListener, IApplicationUpdateEventListener
    {
        // use to check for last builds
        private UpdateChecker updateChecker;

        // global hotkeys
        private KeyboardHook hook;

        // for fade animations
        private bool fadingIn;
        /// <summary>
        /// Size cap for the saved last-drops list; AddToLastDrops trims anything beyond this many
        /// entries, oldest first.
        /// </summary>
        private static readonly int MAX_LAST_DROPS = 5;
        /// <summary>
        /// Opacity step per timer tick. At 50 ms per tick, fading from 0 to a full opacity of 1.0
        /// takes five ticks, about a quarter of a second.
        /// </summary>
        private static readonly float FADE_RATIO = 0.2f;

        /// <summary>
        /// Link from the last successful upload. A click on the next balloon copies it, then the
        /// click handler clears it. A failed upload clears it too.
        /// </summary>
        private string lastLink;

        // for tray icon
        private Hardcodet.Wpf.TaskbarNotification.TaskbarIcon trayIcon;
        /// <summary>
        /// Drives the fade. A Windows Forms timer raises Tick on the thread that created it, here
        /// the UI thread, so FadeTimerTick can set Opacity directly.
        /// </summary>
        private System.Windows.Forms.Timer fadeTimer;
        /// <summary>
        /// Built in SetupTrayIcon but kept out of the menu until UploadStarted inserts it at the
        /// top; completion and failure remove it again.
        /// </summary>
        private MenuItem cancelCurrentUpload;
        private MenuItem lastDrops;
        private MenuItem droplrWebsite;
        private MenuItem composeNote;
        private MenuItem takeScreenshot;
        private MenuItem resetPosition;
        private MenuItem settings;
        private MenuItem about;
        private MenuItem exit;

        #region images

        /// <summary>
        /// Both backgrounds load the same image; the disabled one is drawn at half opacity while an
        /// upload runs.
        /// </summary>
        private static ImageBrush ENABLED_BACKGROUND
            = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/windroplr;component/Images/dropzone.png")));

        private static ImageBrush DISABLED_BACKGROUND
            = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/windroplr;component/Images/dropzone.png"))) { Opacity = 0.5 };

        /// <summary>
        /// Tray icons for the idle and busy states; the ten progress icons live in PROGRESS.
        /// </summary>
        private static readonly Icon IDLE_ICON = Properties.Resources.active;
        private static readonly Icon DISABLED_ICON = Properties.Resources.busy;

        private static System.Windows.Media.Imaging.BitmapImage NOTE_ICON =
            new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/windroplr;component/Images/note.png"));

        private static System.Windows.Media.Imaging.BitmapImage FILE_ICON =
            new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/windroplr;component/Images/file.png"));

        private static System.Windows.Media.Imaging.BitmapImage LINK_ICON =
            new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/windroplr;component/Images/link.png"));

        private static System.Windows.Media.Imaging.BitmapImage IMAGE_ICON =
            new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/windroplr;component/Images/image.png"));

        private static System.Windows.Media.Imaging.BitmapImage ARCHIVE_ICON =
            new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/windroplr;component/Images/archive.png"));

        private static System.Windows.Media.Imaging.BitmapImage VIDEO_ICON =
            new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/windroplr;component/Images/video.png"));

        private static System.Windows.Media.Imaging.BitmapImage AUDIO_ICON =
            new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/windroplr;component/Images/audio.png"));

        #endregion


        /// <summary>
        /// Holds only the extended style bit that Window_Loaded sets; WS_EX_TOOLWINDOW keeps a
        /// window off the taskbar and out of the Alt+Tab list.
        /// </summary>
        [Flags()]
        public enum ExtendedWindowStyles
        {           
            WS_EX_TOOLWINDOW = 0x00000080,
        }

        public enum GetWindowLongFields
        {
            /// <summary>
            /// Index that makes GetWindowLong and SetWindowLong address the extended window style.
            /// </summary>
            GWL_EXSTYLE = (-20),
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Two entry points for the same call: SetWindowLong below picks IntSetWindowLong in a
        /// 32-bit process and IntSetWindowLongPtr in a 64-bit one.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern int IntSetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Lets SetWindowLong clear the thread's last error before the call, so a stale code is not
        /// taken for a new failure.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);

        /// <summary>
        /// Order matters: LoadTrayIcons fills PROGRESS and SetupTrayIcon creates trayIcon and the
        /// menu items, and the upload callbacks, the update callback and Window_Loaded all use
        /// them. The fade timer is created here but stays disabled until ToggleVisibility starts
        /// it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            LoadTrayIcons();

            this.Background = ENABLED_BACKGROUND;

            SetupTrayIcon();

            if (Settings.Default.CheckForUpdates)
            {
                // The window passes itself as the listener, so UpdateAvailable is called when a
                // newer build is found; with the setting off, no checker is created at all.
                updateChecker = new UpdateChecker(App.VERSION, this);
                updateChecker.CheckForUpdates();
            }

            // add listener for uploads
            App.UPLOAD_QUEUE.AddListener(this);

            SetupKeyboardHooks();

            // setup timer for fade in/out
            fadeTimer = new System.Windows.Forms.Timer();
            fadeTimer.Tick += new EventHandler(FadeTimerTick);
            // interval is in miliseconds, so 20fps -> 1000/20 = 50ms
            fadeTimer.Interval = 50;
        }

        #region UploadQueue listener callbacks

        /// <summary>
        /// Disables the widget and switches the icon to busy.
        /// </summary>
        /// <param name="queue"></param>
        /// <param name="context"></param>
        public void UploadStarted(UploadQueue queue, UploadContext context)
        {
            // Locks the widget first so that no second drop is accepted while this one uploads;
            // the cancel entry goes to position 0, above Last drops.
            DisableUpload();
            trayIcon.ContextMenu.Items.Insert(0, this.cancelCurrentUpload);
        }

        /// <summary>
        /// Enables the widget, switches the icon to idle and displays a balloon with the result.
        /// Also it adds the item to the 'last drops'.
        /// </summary>
        /// <param name="queue"></param>
        /// <param name="context"></param>
        public void UploadCompleted(UploadQueue queue, UploadContext context, string url)
        {
            // Set before ShowBalloonTip, so the link is already in place by the time the balloon
            // can be clicked.
            this.lastLink = url;
            trayIcon.ContextMenu.Items.Remove(this.cancelCurrentUpload);

            // The drop is recorded and saved before the widget is re-enabled and the balloon
            // appears.
            AddToLastDrops(context, url);
            EnableUpload();
            trayIcon.ShowBalloonTip(url, "Click to copy to clipboard", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
        }

        /// <summary>
        /// Updates the tray icon with a progress indicator.
        /// </summary>
        /// <param name="queue"></param>
        /// <param name="context"></param>
        /// <param name="progress"></param>
        public void ProgressUpdate(UploadQueue queue, UploadContext context, int progress)
        {
            UpdateIconWithProgress(progress);
        }

        /// <summary>
        /// Presents the error.
        /// </summary>
        /// <param name="queue"></param>
        /// <param name="context"></param>
        /// <param name="e"></param>
        public void UploadFailed(UploadQueue queue, UploadContext context, Exception e)
        {
            // Mirrors UploadCompleted: the cancel entry goes away and the widget unlocks, but
            // nothing is added to the last drops.
            trayIcon.ContextMenu.Items.Remove(this.cancelCurrentUpload);
            // so that a click on the error balloon copies no earlier link
            this.lastLink = null;

            EnableUpload();
            string errorTitle;

            // Only the balloon title depends on the context type. Any type not listed falls back
            // to the generic title, and the balloon text is always the exception message.
            switch (context.Type)
            {
                case UploadContextType.File: 
                    errorTitle = "File upload failed";
                    break;
                case UploadContextType.Archive:
                    errorTitle = "Archive upload failed";
                    break;
                case UploadContextType.Text:
                    errorTitle = "Text upload failed";
                    break;
                case UploadContextType.Link:
                    errorTitle = "Link upload failed";
                    break;
                default:
                    errorTitle = "Upload failed";
                    break;
            }

            trayIcon.ShowBalloonTip(errorTitle, e.Message, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
        }

        /// <summary>
        /// Called through the update checker. Yes opens the site in the default browser; No does
        /// nothing more.
        /// </summary>
        public void UpdateAvailable(string version)
        {
            String message = "Version " + version + " is available!\nWould you like to download it now?";
            String caption = "An update is available!";
            MessageBoxResult result;

            result = MessageBox.Show(message, caption, MessageBoxButton.YesNo);
            
            if (result == MessageBoxResult.Yes)
            {
                LaunchDroplrSite();
            }
        }
        #endregion

        /// <summary>
        /// Hides the window from the taskbar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // get window handle
            WindowInteropHelper wndHelper = new WindowInteropHelper(this);

            // The window handle exists only once the window is loaded, which is why this runs here
            // rather than in the constructor. The current extended style is read first, so the
            // tool-window bit is added without clearing the other bits.
            int exStyle = (int)GetWindowLong(wndHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);

            exStyle |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            SetWindowLong(wndHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);

            // Sets the idle tooltip and icon, the same ones SetupTrayIcon already applied.
            ResetTrayIcon();
            
            // Places the window from saved coordinates, or in the bottom-right corner when none
            // are saved.
            SetDragTargetPosition();

            if (Settings.Default.FirstRun)
            {
                // On first run the account window opens, and the widget only fades in after that
                // window closes.
                HandleFirstRun();
            }
            else
            {
                // default opacity is 0 (not visible)
                this.Opacity = 0;
                // With fadingIn false, the next ToggleVisibility call starts a fade in.
                fadingIn = false;

                if (Settings.Default.ShowStartupPopup)
                {
                    trayIcon.ShowBalloonTip("windroplr started", "Hit Win+Shift+W to hide/show.", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
                }

                if (!Settings.Default.StartHidden)
                {
                    // Starts the fade in from opacity 0. With StartHidden set, the window stays
                    // transparent until the hotkey or a tray click.
                    ToggleVisibility();
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The timer, tray icon and hotkeys are created in the constructor. All are null-checked
            // here anyway, so closing stays harmless if setup threw partway.
            if (fadeTimer != null)
            {
                fadeTimer.Dispose();
            }

            if (hook != null)
            {
                hook.Dispose();
            }

            if (trayIcon != null)
            {
                trayIcon.Dispose();
            }
        }

        /// <summary>
        /// Accepts text and file drops; any other format shows the no-drop cursor.
        /// </summary>
        private void Window_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            // enable drag/drop for all kinds of data
            if (e.Data.GetDataPresent(System.Windows.DataFormats.StringFormat)
                || e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                e.Effects = System.Windows.DragDropEffects.All;
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        private void Window_DragDrop(object sender, System.Windows.DragEventArgs e)
        {
            // check for account config before upload
            if (Settings.Default.Username == null || Settings.Default.Username.Length == 0)
            {
                // The drop is discarded, not queued; the user has to drop again after configuring
                // an account.
                HandleDropWithNoAccount();
                return;
            }

            if (Settings.Default.AutoHideTargetAfterDrop)
            {
                // ToggleVisibility reverses the fade direction, so this hides the widget when it
                // is currently shown.
                ToggleVisibility();
            }

            // dropped text data
            if (e.Data.GetDataPresent(System.Windows.DataFormats.StringFormat))
            {
                // Text takes priority: when a drag carries both text and files, only the text
                // branch runs.
                string text = e.Data.GetData(System.Windows.DataFormats.StringFormat).ToString();

                // Case-sensitive prefix test, so both http and https URLs are uploaded as links;
                // any other text opens the note composer with the text filled in.
                if (text.StartsWith("http"))
                {
                    // a link
                    UploadLink(text);
                }
                else
                {
                    // some text - show note composer
                    ShowComposer(text);
                }
            }
            else if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // dropped files
                string[] items = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);

                // FileDrop yields full paths, one per dragged item; UploadFiles decides between a
                // single-file upload and an archive upload.
                UploadFiles(items);
            }
        }

        /// <summary>
        /// A left click on the tray icon shows or hides the widget, the same as Win+Shift+W.
        /// </summary>
        private void TrayIcon_TrayLeftMouseUp(object sender, RoutedEventArgs e)
        {
            ToggleVisibility();
        }

        private void TrayIcon_TrayBalloonTipClicked(object sender, RoutedEventArgs e)
        {
            // A null link, as after a failed upload, makes a balloon click do nothing.
            if (this.lastLink != null)
            {
                CopyToClipboard(this.lastLink);
                this.lastLink = null;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Moves the window with the mouse while the left button is held; the new position is
            // saved on button release.
            DragMove();
        }

        /// <summary>
        /// Saves coordinates of the window when user releases the left button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Left and Top are truncated to whole pixels and saved at once, so the position
            // survives a restart and SetDragTargetPosition reads it on the next launch.
            Settings.Default.DropTargetX = (int)this.Left;
            Settings.Default.DropTargetY = (int)this.Top;

            Settings.Default.Save();
        }

        /// <summary>
        /// Switch case for hooks: Win+Shift+S, Win+Shift+W, Win+Shift+C
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyboardHook_KeyPressed(object sender, KeyPressedEventArgs e)
        {
            // Only the key is compared here; all three hotkeys are registered with Win+Shift in
            // SetupKeyboardHooks.
            switch (e.Key)
            {
                case System.Windows.Forms.Keys.S:
                    TakeScreenshot();
                    break;
                case System.Windows.Forms.Keys.W:
                    ToggleVisibility();
                    break;
                case System.Windows.Forms.Keys.C:
                    ShowComposer();
                    break;
            }
        }

        /// <summary>
        /// Uploads files to the service. 
        /// Multiple files are uploaded as an archive, so we need to check if we're uploading a single file or multiple ones.
        /// 
        /// If a single file is uploaded, check if it's actually a directory.
        /// </summary>
        /// <param name="files"></param>
        private void UploadFiles(String[] files)
        {
            // Example: dropping one folder gives an archive context whose files hold just that
            // folder, and dropping one file gives a single-file context. Dropping two items of any
            // kind gives one archive context with both paths. A single path that is neither an
            // existing file nor an existing folder submits nothing.
            if (files.Length == 1)
            {
                if (Directory.Exists(files[0]))
                {
                    App.UPLOAD_QUEUE.SubmitUpload(new ArchiveUploadContext(files));
                }
                else if (File.Exists(files[0]))
                {
                    App.UPLOAD_QUEUE.SubmitUpload(new SingleFileUploadContext(files[0]));
                }
            }
            else
            {
                App.UPLOAD_QUEUE.SubmitUpload(new ArchiveUploadContext(files));
            }
        }

        private void UploadLink(string text)
        {
            App.UPLOAD_QUEUE.SubmitUpload(new LinkUploadContext(text));
        }

        /// <summary>
        /// Always returns null; the return value carries nothing.
        /// </summary>
        private object ShowComposer()
        {
            ComposerWindow.GetOrCreate();

            return null;
        }

        private void ShowComposer(string text)
        {
            // Opens or reuses the composer with the dropped text.
            ComposerWindow.GetOrCreate(text);
        }

        #region Widget functions

        /// <summary>
        /// Updates the upload tray icon with a progress indicator.
        /// </summary>
        /// <param name="progress"></param>
        private void UpdateIconWithProgress(int progress)
        {
            // Maps 0 to 100 percent onto the ten icons with integer division. For example, 50%
            // gives 50*9/100 = 4, 99% gives 8, and only 100% reaches icon 9. Values above 100 are
            // clamped to the last icon.
            int maxIndex = PROGRESS.Length - 1;
            // compute the index of the icon
            int index = progress * maxIndex/ 100;

            if (index > maxIndex)
            {
                index = maxIndex;
            }

            // The tooltip shows the exact percentage, while the icon shows it in ten steps.
            trayIcon.ToolTipText = "windroplr " + App.VERSION + " - Uploading, " + progress + "%";
            trayIcon.Icon = PROGRESS[index];
        }

        /// <summary>
        /// Resets the upload tray icon to idle state.
        /// </summary>
        private void ResetTrayIcon()
        {
            trayIcon.ToolTipText = "windroplr " + App.VERSION;
            trayIcon.Icon = IDLE_ICON;
        }

        /// <summary>
        /// Enables the widget, resetting it's tray icon to idle.
        /// </summary>
        private void EnableUpload()
        {
            // Undoes DisableUpload: drops and the screenshot and compose menu entries are allowed
            // again.
            this.AllowDrop = true;
            takeScreenshot.IsEnabled = true;
            composeNote.IsEnabled = true;

            this.Background = ENABLED_BACKGROUND;

            ResetTrayIcon();
        }

        /// <summary>
        /// Blocks new drops and the screenshot and compose menu entries, and dims the widget while
        /// the queue is busy.
        /// </summary>
        private void DisableUpload()
        {
            this.AllowDrop = false;
            takeScreenshot.IsEnabled = false;
            composeNote.IsEnabled = false;

            this.Background = DISABLED_BACKGROUND;
            // Replaces the idle icon; progress updates then swap in progress icons, and
            // EnableUpload restores the idle icon through ResetTrayIcon.
            trayIcon.Icon = DISABLED_ICON;
        }

        #endregion

        #region Fading animations

        /// <summary>
        /// Switches-on the fade animation.
        /// </summary>
        private void ToggleVisibility()
        {
            // The window is raised above others and activated on every call, when fading out as
            // well as when fading in.
            this.Topmost = true;
            this.Activate();

            // Each call reverses the direction: a fade out if the last call faded in, a fade in
            // otherwise. A call in the middle of a fade turns the animation around from the
            // current opacity.
            if (fadingIn)
            {
                fadingIn = false;
                fadeTimer.Enabled = true;
            }
            else
            {
                fadingIn = true;
                fadeTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Runs every 50 ms while enabled and stops itself once the target is reached. Example with
        /// MaxOpacity 0.9: opacity goes to about 0.2, 0.4, 0.6, 0.8 and 1.0. That last tick
        /// disables the timer, because 1.0 is not below 0.9, and clamps the value to 0.9.
        /// </summary>
        private void FadeTimerTick(object sender, EventArgs e)
        {
            if (fadingIn)
            {
                Opacity += FADE_RATIO;

                fadeTimer.Enabled = this.Opacity < Settings.Default.MaxOpacity;

                if (this.Opacity > Settings.Default.MaxOpacity)
                {
                    this.Opacity = Settings.Default.MaxOpacity;
                }
            }
            else
            {
                this.Opacity -= FADE_RATIO;

                // The timer stops on the first tick that leaves opacity at or below 0, five ticks
                // down from 1.0.
                fadeTimer.Enabled = this.Opacity > 0;
            }
        }

        #endregion

        private object ShowAbout()
        {
            AboutWindow.GetOrCreate();

            return null;
        }

        private object ShowSettings()
        {
            // The handler below runs when the settings window closes, so changes made there are
            // applied to the widget at that point.
            SettingsWindow wnd = SettingsWindow.GetOrCreate();

            wnd.Closed += ((object s, EventArgs e) =>
            {
                // Applies a changed MaxOpacity at once, but only while the widget is visible; a
                // hidden widget stays at 0.
                if (this.Opacity > 0)
                {
                    this.Opacity = Settings.Default.MaxOpacity;
                }

                // A DropTargetX of -1 means no saved position, so the widget goes back to the
                // default corner.
                if (Settings.Default.DropTargetX == -1)
                {
                    SetDragTargetPosition();
                }
            });

            wnd.Show();

            return null;

        }

        private object ShowAccount()
        {
            AccountConfigWindow.GetOrCreate();

            return null;
        }

        /// <summary>
        /// Either positions the widget in the bottom right corner or makes sure it's visible.
        /// </summary>
        private void SetDragTargetPosition()
        {
            // if no saved position - position it in the bottom right corner
            if ((Settings.Default.DropTargetX == -1) || (Settings.Default.DropTargetY == -1))
            {
                // A -1 in either coordinate means unsaved. Example: a working-area right edge of
                // 1920 and a width of 200 give X = 1920 - 200 - 10 = 1710, a 10-pixel margin; Y is
                // found the same way from the bottom edge.
                Settings.Default.DropTargetX =
                    System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right - (int)this.Width - 10;
                Settings.Default.DropTargetY =
                    System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - (int)this.Height - 10;
                Settings.Default.Save();
            }
            else
            {
                // otherwise - make sure it's at least minimally visible
                if (Settings.Default.DropTargetX
                    < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left + 10)
                {
                    // Each axis gets at most one correction, toward one edge, with the same
                    // 10-pixel margin, and every correction is saved at once.
                    Settings.Default.DropTargetX = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left + 10;
                    Settings.Default.Save();
                }
                else if (Settings.Default.DropTargetX + (int)this.Width
                    > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right - 10)
                {
                    Settings.Default.DropTargetX = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right - (int)this.Width - 10;
                    Settings.Default.Save();
                }

                if (Settings.Default.DropTargetY
                    < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top + 10)
                {
                    Settings.Default.DropTargetY = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top + 10;
                    Settings.Default.Save();
                }
                else if (Settings.Default.DropTargetY + (int)this.Height
                    > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - 10)
                {
                    Settings.Default.DropTargetY = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - (int)this.Height - 10;
                    Settings.Default.Save();
                }
            }

            // The window moves only here, after the saved values are final.
            this.Left = Settings.Default.DropTargetX;
            this.Top = Settings.Default.DropTargetY;
        }

        /// <summary>
        /// Handling first run open.
        /// </summary>
        private void HandleFirstRun()
        {
            // Starts invisible with fadingIn false, so the ToggleVisibility call in the Closed
            // handler fades the widget in.
            this.Opacity = 0.0f;
            fadingIn = false;

            AccountConfigWindow wnd = AccountConfigWindow.GetOrCreate();

            wnd.Closed += ((object s, EventArgs e) =>
            {
                // Checked when the account window closes, so the balloon reflects whether a
                // username was saved there.
                if (Settings.Default.Username == null || Settings.Default.Username.Length == 0)
                {
                    trayIcon.ShowBalloonTip("Account not configured!", "You need to configure your account to be able to use Droplr.", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                }
                else
                {
                    trayIcon.ShowBalloonTip("windroplr started", "Hit Win+Shift+W to hide/show drop target.", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
                }

                // bring up the window
                ToggleVisibility();
            });

            // mark as not first run anymore
            Settings.Default.FirstRun = false;
            // Saved right away rather than on close, so the first-run path does not repeat on the
            // next launch, even if the account window is closed without an account.
            Settings.Default.Save();
        }

        private void HandleDropWithNoAccount()
        {
            // Unlike HandleFirstRun, closing this window does not change the widget's visibility;
            // it only shows a warning if there is still no username.
            AccountConfigWindow wnd = AccountConfigWindow.GetOrCreate();

            wnd.Closed += ((object s, EventArgs ev) =>
            {
                if (Settings.Default.Username == null || Settings.Default.Username.Length == 0)
                {
                    trayIcon.ShowBalloonTip("Account not configured!", "You need to configure your account to be able to use Droplr.", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                }
            });
            
            // bring up the account configuration window
            wnd.Show();
        }

        private object TakeScreenshot()
        {
            // Refused while the queue is locked, so a screenshot cannot be started during an
            // upload.
            if (App.UPLOAD_QUEUE.IsLocked)
            {
                MessageBox.Show("Please wait until the current upload finishes!", "Upload in progress");
                return null;
            }

            ScreenshotWindow.GetOrCreate();

            return null;
        }

        /// <summary>
        /// Adds text to Clipboard
        /// </summary>
        /// <param name="text"></param>
        private void CopyToClipboard(string text)
        {
            System.Windows.Clipboard.SetText(text);
        }

        /// <summary>
        /// Adds to the 'Last drops' menu.
        /// * Adds to beginning of collection (into position 0)
        /// * Downsizes to MAX_LAST_DROPS items.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="url"></param>
        private void AddToLastDrops(UploadContext context, String url)
        {
            // Settings may hold no collection yet, so one is created before the insert.
            if (Settings.Default.LastUploads == null)
            {
                Settings.Default.LastUploads = new StringCollection();
            }

            // Each entry is stored as the string form of a RecentDrop; the tray menu parses it
            // back with CreateFromString.
            Windroplr.Util.RecentDrop drop = Windroplr.Util.RecentDrop.CreateFromUploadContextAndUrl(context, url);

            Settings.Default.LastUploads.Insert(0, drop.ToString());

            // downsize to MAX
            while (Settings.Default.LastUploads.Count > MAX_LAST_DROPS)
            {
                // Index MAX_LAST_DROPS is the first entry past the limit, which is the oldest one.
                // Example: five entries plus the new one make six, and removing index 5 leaves the
                // newest five.
                Settings.Default.LastUploads.RemoveAt(MAX_LAST_DROPS);
            }

            Settings.Default.Save();
        }

        /// <summary>
        /// Creates the global hook.
        /// </summary>
        private void SetupKeyboardHooks()
        {
            hook = new KeyboardHook();
            hook.KeyPressed += new EventHandler<KeyPressedEventArgs>(KeyboardHook_KeyPressed);

            // Each hotkey is registered in its own try block, so one failed registration does not
            // stop the others; failures are only written to the console.
            try
            {
                hook.RegisterHotKey(KeyModifiers.Shift | KeyModifiers.Win, System.Windows.Forms.Keys.W);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to register hotkey for hide/show: " + e.Message);
            }

            try
            {
                hook.RegisterHotKey(KeyModifiers.Shift | KeyModifiers.Win, System.Windows.Forms.Keys.S);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to register global hotkey for screenshots: " + e.Message);
            }

            try
            {
                hook.RegisterHotKey(KeyModifiers.Shift | KeyModifiers.Win, System.Windows.Forms.Keys.C);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to register global hotkey for composer: " + e.Message);
            }
        }

        /// <summary>
        /// Loads the icons used for progress.
        /// </summary>
        private void LoadTrayIcons()
        {
            // Fills the static array in order from 0 to 9. UpdateIconWithProgress indexes into it,
            // so this must run before the first progress update.
            PROGRESS[0] = Properties.Resources.p0;
            PROGRESS[1] = Properties.Resources.p1;
            PROGRESS[2] = Properties.Resources.p2;
            PROGRESS[3] = Properties.Resources.p3;
            PROGRESS[4] = Properties.Resources.p4;
            PROGRESS[5] = Properties.Resources.p5;
            PROGRESS[6] = Properties.Resources.p6;
            PROGRESS[7] = Properties.Resources.p7;
            PROGRESS[8] = Properties.Resources.p8;
            PROGRESS[9] = Properties.Resources.p9;
        }

        /// <summary>
        /// Shared by all instances and sized to the ten progress steps; the index formula in
        /// UpdateIconWithProgress depends on this length.
        /// </summary>
        private static Icon[] PROGRESS = new Icon[10];

        /// <summary>
        /// Sets up the tray context menu.
        /// </summary>
        private void SetupTrayIcon()
        {
            // The tray icon is created in code and starts with the idle tooltip and icon.
            trayIcon = new Hardcodet.Wpf.TaskbarNotification.TaskbarIcon();
            trayIcon.ToolTipText = "windroplr " + App.VERSION;
            trayIcon.Icon = IDLE_ICON;

            ContextMenu mnu = new ContextMenu();

            cancelCurrentUpload = new MenuItem();
            cancelCurrentUpload.Header = "Cancel current upload";
            cancelCurrentUpload.Foreground = System.Windows.Media.Brushes.DarkRed;
            // Reachable only while an upload runs, since this entry is in the menu only then.
            cancelCurrentUpload.Click += ((object s2, RoutedEventArgs e2) =>
            {
                App.UPLOAD_QUEUE.CancelCurrentUpload();
            });

            lastDrops = new MenuItem();
            lastDrops.Header = "Last drops";
            // The Last drops submenu is rebuilt from settings each time the tray menu opens, so
            // new uploads and clears show on the next open without other bookkeeping.
            mnu.Opened += ((object s, RoutedEventArgs e) =>
            {
                lastDrops.Items.Clear();

                // A missing or empty list shows one disabled placeholder and no Clear entry.
                if (Settings.Default.LastUploads == null || Settings.Default.LastUploads.Count == 0)
                {
                    MenuItem item = new MenuItem();
                    item.Header = "No drops :(";
                    item.IsEnabled = false;

                    lastDrops.Items.Add(item);

                }
                else
                {
                    // The first item is a disabled hint; the saved entries follow newest first, in
                    // the order AddToLastDrops stores them.
                    MenuItem item = new MenuItem();
                    item.Header = "Click to copy to clipboard";
                    item.IsEnabled = false;

                    lastDrops.Items.Add(item);
                    lastDrops.Items.Add(new Separator());

                    foreach (string link in Settings.Default.LastUploads)
                    {
                        Windroplr.Util.RecentDrop drop = Windroplr.Util.RecentDrop.CreateFromString(link);

                        // Entries that CreateFromString cannot parse are skipped.
                        if (drop != null)
                        {
                            MenuItem mnuItem = new MenuItem();
                            mnuItem.Header = drop.Text;

                            // icon depends on the type of the link
                            switch (drop.Type)
                            {
                                case Windroplr.Util.RecentDrop.LinkType.Image:
                                    mnuItem.Icon = new System.Windows.Controls.Image() { Source = IMAGE_ICON };
                                    break;
                                case Windroplr.Util.RecentDrop.LinkType.Link:
                                    mnuItem.Icon = new System.Windows.Controls.Image() { Source = LINK_ICON };
                                    break;
                                case Windroplr.Util.RecentDrop.LinkType.Note:
                                    mnuItem.Icon = new System.Windows.Controls.Image() { Source = NOTE_ICON };
                                    break;
                                case Windroplr.Util.RecentDrop.LinkType.Archive:
                                    mnuItem.Icon = new System.Windows.Controls.Image() { Source = ARCHIVE_ICON };
                                    break;
                                case Windroplr.Util.RecentDrop.LinkType.Audio:
                                    mnuItem.Icon = new System.Windows.Controls.Image() { Source = AUDIO_ICON };
                                    break;
                                case Windroplr.Util.RecentDrop.LinkType.Video:
                                    mnuItem.Icon = new System.Windows.Controls.Image() { Source = VIDEO_ICON };
                                    break;
                                case Windroplr.Util.RecentDrop.LinkType.File:
                                // File and any unlisted type share the generic file icon.
                                default:
                                    mnuItem.Icon = new System.Windows.Controls.Image() { Source = FILE_ICON };
                                    break;
                            }

                            // set click handler
                            mnuItem.Click += ((object s2, RoutedEventArgs e2) =>
                            {
                                CopyToClipboard(drop.Url);
                            });

                            lastDrops.Items.Add(mnuItem);
                        }
                    }

                    lastDrops.Items.Add(new Separator());

                    MenuItem clear = new MenuItem();
                    clear.Header = "Clear";
                    clear.Click += ((object s3, RoutedEventArgs e3) =>
                    {
                        // Empties the saved list; the open submenu keeps showing the old items
                        // until the menu opens again.
                        Settings.Default.LastUploads.Clear();
                        Settings.Default.Save();
                    });

                    lastDrops.Items.Add(clear);
                }
            });

            droplrWebsite = new MenuItem();
            droplrWebsite.Header = "Droplr website";
            droplrWebsite.Click += ((object s, RoutedEventArgs e) =>
            {
                LaunchDroplrSite();
            });

            composeNote = new MenuItem();
            composeNote.Header = "Compose note...";
            composeNote.InputGestureText = "Win+Shift+C";
            composeNote.Click += ((object s, RoutedEventArgs e) =>
            {
                ShowComposer();
            });

            takeScreenshot = new MenuItem();
            takeScreenshot.Header = "Grab screenshot";
            takeScreenshot.InputGestureText = "Win+Shift+S";
            takeScreenshot.Click += ((object s, RoutedEventArgs e) =>
            {
                TakeScreenshot();
            });

            resetPosition = new MenuItem();
            resetPosition.Header = "Reset position";
            resetPosition.Click += ((object s, RoutedEventArgs e) =>
            {
                // Setting both to -1 marks the position as unsaved, so SetDragTargetPosition
                // computes and saves the bottom-right corner.
                Settings.Default.DropTargetX = -1;
                Settings.Default.DropTargetY = -1;
                SetDragTargetPosition();
            });

            settings = new MenuItem();
            settings.Header = "Settings...";
            settings.Click += ((object s, RoutedEventArgs e) =>
            {
                ShowSettings();
            });

            about = new MenuItem();
            about.Header = "About";
            about.Click += ((object s, RoutedEventArgs e) =>
            {
                ShowAbout();
            });

            exit = new MenuItem();
            exit.Header = "Exit";
            exit.Click += ((object s, RoutedEventArgs e) =>
            {
                System.Windows.Application.Current.Shutdown();
            });

            // add all items
            mnu.Items.Add(lastDrops);
            mnu.Items.Add(droplrWebsite);

            mnu.Items.Add(new Separator());

            mnu.Items.Add(composeNote);
            mnu.Items.Add(takeScreenshot);

            mnu.Items.Add(new Separator());

            mnu.Items.Add(resetPosition);
            mnu.Items.Add(settings);
            mnu.Items.Add(about);

            mnu.Items.Add(new Separator());

            mnu.Items.Add(exit);

            // set the menu
            trayIcon.ContextMenu = mnu;

            // Balloon clicks copy the last link, and left clicks toggle the widget.
            trayIcon.TrayBalloonTipClicked += new RoutedEventHandler(TrayIcon_TrayBalloonTipClicked);
            trayIcon.TrayLeftMouseUp += new RoutedEventHandler(TrayIcon_TrayLeftMouseUp);
        }

        private void LaunchDroplrSite()
        {
            try
            {
                // Starting a URL opens it through the shell in the default browser; any failure is
                // reported in a message box instead of ending the program.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://droplr.com/"));
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to launch the browser:" + e.Message);
                MessageBox.Show("Failed to launch default browser.");
            }
        }

        /// <summary>
        /// Converts the specified pointer into a 32-bit signed integer.
        /// </summary>
        /// <param name="intPtr">The pointer to convert.</param>
        /// <returns>32-bit signed integer equivalent of the pointer.</returns>
        private static int IntPtrToInt32(IntPtr intPtr)
        {
            // Keeps only the low 32 bits; unchecked stops a value outside the int range from
            // throwing.
            return unchecked((int)intPtr.ToInt64());
        }

        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;

            // A zero return can be a valid previous value, so the last error is cleared first, and
            // a zero result counts as failure only when an error code was then set.
            SetLastError(0);

            // IntPtr.Size is 4 in a 32-bit process, where the pointer-sized value is narrowed to
            // int for SetWindowLong.
            if (IntPtr.Size == 4)
            {
                int tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                // Read straight after the call, before other interop could overwrite the thread's
                // last error.
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // In a 64-bit process the full pointer-sized value is passed unchanged.
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            // Returns the previous value of the changed field.
            return result;
        }
    }
}
