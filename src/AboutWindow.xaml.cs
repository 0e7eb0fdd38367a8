/*
 * Shows the about window with the running version and keeps at most one open. GetOrCreate builds
 * the window only when none exists; otherwise it brings the existing one forward. Closing the
 * window clears the instance, so the next call builds a new one. The Close button and Escape both
 * close it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Windroplr {
    /// <summary>
    /// Interaction logic for AboutWindow.xaml. One window at a time, as SettingsWindow keeps it.
    /// </summary>
    public partial class AboutWindow : Window {
        private static readonly object MUTEX = new object();
        private static AboutWindow INSTANCE;

        public static AboutWindow GetOrCreate() {
            lock(MUTEX) {
                if(INSTANCE == null) {
                    INSTANCE = new AboutWindow();
                }

                INSTANCE.Show();
                INSTANCE.Activate();
                return INSTANCE;
            }
        }

        private AboutWindow() {
            InitializeComponent();
            versionLabel.Content = "Version " + App.VERSION;
        }

        private void Window_Closed(object sender, EventArgs e) {
            lock(MUTEX) {
                INSTANCE = null;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Escape) {
                Close();
            }
        }
    }
}
