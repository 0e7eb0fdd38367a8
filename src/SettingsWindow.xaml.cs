/*
 * Settings dialog, kept to one open window at a time. GetOrCreate builds the window or brings the
 * existing one forward, and closing the window clears the instance so the next call builds a fresh
 * one. LoadValues copies the stored settings and the autostart registry state into the controls
 * when the window loads. The Save button writes them back, persists them and then closes the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Windroplr.Properties;
using Windroplr.Util;

namespace Windroplr {
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window {
        /// <summary>
        /// Guards INSTANCE so that window creation and the reset on close do not overlap.
        /// </summary>
        private static readonly object MUTEX = new object();
        private static SettingsWindow INSTANCE;

        public static SettingsWindow GetOrCreate() {
            lock(MUTEX) {
                if(INSTANCE == null) {
	                INSTANCE = new SettingsWindow();
                }

                INSTANCE.Show();
                INSTANCE.Activate();
                return INSTANCE;
            }
        }

        private SettingsWindow() {
            InitializeComponent();
        }

        private void SettingsWindow_Loaded(object sender, RoutedEventArgs e) {
            LoadValues();
        }

        private void SettingsWindow_Closed(object sender, EventArgs e) {
            lock(MUTEX) {
                INSTANCE = null;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e) {
            SaveValues();
            Close();
        }

        private void ChangeAccountButton_Click(object sender, RoutedEventArgs e) {
            AccountConfigWindow accountWindow = AccountConfigWindow.GetOrCreate();
            // The account label is refreshed only after the account window closes, so a change
            // made there shows up here.
            accountWindow.Closed += delegate(object s, EventArgs ev) {
                UpdateAccountLabel();
            };
        }

        private void OpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            UpdateOpacityLabel();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Escape) {
                Close();
            }
        }

        private void SaveValues() {
            Settings.Default.StartHidden = startHiddenCheckbox.IsChecked.Value;
            Settings.Default.AutoHideTargetAfterDrop = autohideCheckbox.IsChecked.Value;
            // The slider stores whole percentages (10 to 100 in steps of 10), while the setting is
            // a fraction, so 80 is saved as 0.8.
            Settings.Default.MaxOpacity = (float) opacitySlider.Value / 100f;
            Settings.Default.CheckForUpdates = checkUpdatesCheckbox.IsChecked.Value;
            Settings.Default.ShowStartupPopup = startupNotificationCheckbox.IsChecked.Value;
            Settings.Default.Save();

            // A checked box writes this executable's path into the autostart entry. An unchecked
            // box removes the entry.
            if(autoStartup.IsChecked != null && autoStartup.IsChecked.Value) {
                String exeLocation = GetAppExeLocation();
                RegistryUtil.SetAutoStart(exeLocation);
            }else {
                RegistryUtil.UnsetAutoStart();
            }
        }

        private void LoadValues() {
            startHiddenCheckbox.IsChecked = Settings.Default.StartHidden;
            autohideCheckbox.IsChecked = Settings.Default.AutoHideTargetAfterDrop;
            checkUpdatesCheckbox.IsChecked = Settings.Default.CheckForUpdates;
            startupNotificationCheckbox.IsChecked = Settings.Default.ShowStartupPopup;

            // The box starts unchecked, so it is set only when an autostart entry already exists.
            if(RegistryUtil.IsAutoStartEnabled()) {
                autoStartup.IsChecked = true;
            }
            
            // Snaps the stored fraction to the nearest tenth and turns it into a percentage: 0.83
            // becomes Math.Round(8.3) * 10 = 80.
            opacitySlider.Value = Math.Round(Settings.Default.MaxOpacity * 10f) * 10;

            UpdateAccountLabel();
            UpdateOpacityLabel();
        }

        private void UpdateOpacityLabel() {
            // The slider's ValueChanged can fire while the XAML is still loading, before the label
            // field has been set.
            if(opacityLabel == null) {
                return;
            }

            opacityLabel.Content = (int) opacitySlider.Value + "%";
        }

        private void UpdateAccountLabel() {
            if(Settings.Default.Username == null || Settings.Default.Username.Length == 0) {
                accountLoginLabel.Content = "Not configured!";
                return;
            }
            
            accountLoginLabel.Content = Settings.Default.Username;
        }

        private void ResetTargetButton_Click(object sender, RoutedEventArgs e) {
            // -1 is the setting's default value for both coordinates.
            Settings.Default.DropTargetX = -1;
            Settings.Default.DropTargetY = -1;
        }

        private String GetAppExeLocation() {
            Uri uriPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            return uriPath.LocalPath;
        }
    }
}
