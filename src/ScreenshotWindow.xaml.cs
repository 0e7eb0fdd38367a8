/*
 * Shows a full-screen frozen image of all monitors and lets the user drag a rectangle to upload as
 * a screenshot. The constructor grabs the virtual screen into a bitmap before the window is shown,
 * then displays it as a WPF image that fills the window. Mouse down starts a drag and captures the
 * mouse, and moves redraw the selection. Mouse up converts the rectangle from window units to
 * bitmap pixels, crops, writes a temporary PNG and submits it to the upload queue. Escape or a
 * finished drag closes the window, which frees the bitmap and clears the single instance.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Windroplr {
    /// <summary>
    /// Interaction logic for ScreenshotWindow.xaml. Covers the whole virtual screen with a still of
    /// it; the rectangle dragged over it is saved as a PNG and uploaded.
    /// </summary>
    public partial class ScreenshotWindow : Window {
        private static readonly object MUTEX = new object();
        private static ScreenshotWindow INSTANCE;

        private readonly Bitmap capture;
        private System.Windows.Point start;
        private bool dragging;

        public static ScreenshotWindow GetOrCreate() {
            lock(MUTEX) {
                if(INSTANCE == null) {
                    INSTANCE = new ScreenshotWindow();
                }

                INSTANCE.Show();
                INSTANCE.Activate();
                return INSTANCE;
            }
        }

        private ScreenshotWindow() {
            InitializeComponent();

            // the still is taken before the window shows, so the window is not in it
            Rectangle bounds = System.Windows.Forms.SystemInformation.VirtualScreen;
            capture = new Bitmap(bounds.Width, bounds.Height);
            using(Graphics g = Graphics.FromImage(capture)) {
                // Left and Top can be negative when a monitor sits left of or above the primary
                // one; the copy shifts that origin to 0,0 in the bitmap.
                g.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);
            }

            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;

            using(MemoryStream stream = new MemoryStream()) {
                capture.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, which is needed because the
                // stream is disposed when the using block ends.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                screenImage.Source = image;
            }
            screenImage.Width = Width;
            screenImage.Height = Height;
        }

        private void Window_Closed(object sender, EventArgs e) {
            lock(MUTEX) {
                INSTANCE = null;
            }

            // The bitmap is freed only here, so it stays alive for the crop in MouseLeftButtonUp.
            capture.Dispose();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Escape) {
                Close();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            start = e.GetPosition(canvas);
            dragging = true;
            // Mouse capture makes the moves and the release reach this window wherever the pointer
            // goes.
            CaptureMouse();
            UpdateSelection(start);
            selection.Visibility = Visibility.Visible;
        }

        private void Window_MouseMove(object sender, MouseEventArgs e) {
            if(dragging) {
                UpdateSelection(e.GetPosition(canvas));
            }
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if(!dragging) {
                return;
            }
            dragging = false;
            ReleaseMouseCapture();

            // the window is in device-independent units, the still in pixels
            System.Windows.Point end = e.GetPosition(canvas);
            // The horizontal ratio alone scales both axes. At 200% scaling, 3840 pixels over 1920
            // units gives 2, and a drag from (100,50) to (40,200) becomes left 80, top 100, right
            // 200, bottom 400.
            double scale = capture.Width / ActualWidth;
            Rectangle region = Rectangle.FromLTRB(
                (int)(Math.Min(start.X, end.X) * scale), (int)(Math.Min(start.Y, end.Y) * scale),
                (int)(Math.Max(start.X, end.X) * scale), (int)(Math.Max(start.Y, end.Y) * scale));
            // Clamps the region to the bitmap. A click without a drag leaves zero width, so
            // nothing is uploaded, but the window still closes.
            region.Intersect(new Rectangle(0, 0, capture.Width, capture.Height));

            if(region.Width > 0 && region.Height > 0) {
                string filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
                using(Bitmap cropped = capture.Clone(region, capture.PixelFormat)) {
                    cropped.Save(filename, ImageFormat.Png);
                }

                // The temporary file gets a random name, while the name sent to the service
                // carries the local time of the release.
                App.UPLOAD_QUEUE.SubmitUpload(new TemporaryFileUploadContext(filename, "screenshot_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png"));
            }

            Close();
        }

        private void UpdateSelection(System.Windows.Point point) {
            // Left and top take the smaller coordinate and the size takes the absolute difference,
            // so dragging up or left still draws a valid rectangle.
            Canvas.SetLeft(selection, Math.Min(start.X, point.X));
            Canvas.SetTop(selection, Math.Min(start.Y, point.Y));
            selection.Width = Math.Abs(point.X - start.X);
            selection.Height = Math.Abs(point.Y - start.Y);
        }
    }
}
