/*
 * Runs a single shared account setup window that moves the user through five panels: an optional
 * first-run intro, a credentials form, a verifying state, and success or failure. Validating the
 * form copies the username and password into fields and starts a DroplrHandshakeHelper, which
 * reports back through HandshakeComplete or HandshakeFailed. Those callbacks switch panels on the
 * UI thread through the Dispatcher. The helper field holds the current handshake and also lets
 * callbacks from cancelled or replaced helpers be ignored. On success the returned API key is
 * saved in settings and passed to App.UPLOAD_QUEUE.
 */
namespace Windroplr
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Windroplr.Network;

    /// <summary>
    /// Interaction logic for AccountConfigWindow.xaml
    /// </summary>
    public partial class AccountConfigWindow : Window, IDroplrHandshakeListener
    {
        /// <summary>
        /// Every read and write of INSTANCE, in GetOrCreate and Window_Closed, happens under this
        /// lock.
        /// </summary>
        private static readonly Object MUTEX = new Object();

        /// <summary>
        /// These hold the values from the moment validation passed, so later edits to the textboxes
        /// do not change them; username is what gets saved on success and by CloseButton_Click.
        /// </summary>
        private string username;
        private string password;
        /// <summary>
        /// The handshake now in flight, or null when none is running; callbacks compare against it
        /// to drop results from helpers that are no longer current.
        /// </summary>
        private DroplrHandshakeHelper helper;
        /// <summary>
        /// Captured from the username box only, and used to restore both the username and password
        /// boxes after a red error border.
        /// </summary>
        private Thickness originalTextThickness;
        private Brush originalTextBoxBrush;

        /// <summary>
        /// The open window, or null after it has closed, so the next GetOrCreate builds a new one.
        /// </summary>
        private static AccountConfigWindow INSTANCE;

        /// <summary>
        /// Show and Activate run on every call, so a second call brings the existing window to the
        /// front instead of opening another.
        /// </summary>
        public static AccountConfigWindow GetOrCreate()
        {
            lock (MUTEX)
            {
                if (INSTANCE == null)
                {
                    INSTANCE = new AccountConfigWindow();
                }
                INSTANCE.Show();
                INSTANCE.Activate();
                return INSTANCE;
            }
        }

        private AccountConfigWindow()
        {
            this.InitializeComponent();

            // given padding for appearance
            this.credentialsPanel.Margin = new Thickness(10, 10, 10, 10);
            this.verifyingPanel.Margin = new Thickness(10, 10, 10, 10);
            this.successPanel.Margin = new Thickness(10, 10, 10, 10);
            this.failurePanel.Margin = new Thickness(10, 10, 10, 10);
            this.firstRunPanel.Margin = new Thickness(10, 10, 10, 10);

            // These are read before any validation has changed the border, so they hold the look
            // from the XAML.
            this.originalTextThickness = this.usernameTextbox.BorderThickness;
            this.originalTextBoxBrush = this.usernameTextbox.BorderBrush;

            // A true FirstRun setting starts on the intro panel, whose Next button leads to the
            // credentials form; otherwise the form is shown directly.
            if (Properties.Settings.Default.FirstRun)
            {
                this.ShowFirstRun();
            }
            else
            {
                this.ShowCredentials();
            }
        }

        /// <summary>
        /// Runs on whatever thread the helper calls back on, so UI work is sent through the
        /// Dispatcher below, while settings and the queue are updated on the calling thread.
        /// </summary>
        public void HandshakeComplete(DroplrHandshakeHelper helper, string apiKey)
        {
            if (helper != this.helper)
            {
                // outdated
                return;
            }

            // Cleared before the UI update so a later cancel or close does not try to cancel a
            // handshake that has already finished.
            this.helper = null;

            Properties.Settings.Default.Username = this.username;
            Properties.Settings.Default.DroplrApiKey = apiKey;
            Properties.Settings.Default.Save();

            App.UPLOAD_QUEUE.ApiKey = apiKey;

            // Invoke is synchronous: the calling thread waits until ShowSuccess has run on the UI
            // thread.
            this.Dispatcher.Invoke(new Action(() => { this.ShowSuccess(); }), DispatcherPriority.Normal);
        }

        public void HandshakeFailed(DroplrHandshakeHelper helper, Exception e)
        {
            if (helper != this.helper)
            {
                // outdated
                return;
            }

            this.helper = null;

            // Only the exception's Message reaches the user, shown in errorTextBlock on the
            // failure panel.
            this.Dispatcher.Invoke(new Action(() => { this.ShowFailure(e.Message); }), DispatcherPriority.Normal);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting Text here also fires UsernameTextbox_TextChanged, which just reapplies the
            // original border.
            this.usernameTextbox.Text = Properties.Settings.Default.Username;
            this.loading.Left = 90;
            this.loading.Image = Properties.Resources.loader;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            lock (MUTEX)
            {
                // Once this is null, a later GetOrCreate creates a new window instead of showing
                // this closed one.
                INSTANCE = null;
            }

            // Read once: a handshake that finishes meanwhile sets this.helper to null.
            DroplrHandshakeHelper helper = this.helper;
            if (helper != null)
            {
                helper.Cancel();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowCredentials();
        }

        private void ValidateButton_Click(object sender, RoutedEventArgs e)
        {
            // Both fields are checked before returning, so an empty username and an empty password
            // are highlighted together.
            bool error = false;

            // Only an empty value counts as missing; a value of spaces passes and goes on to the
            // handshake.
            if (this.usernameTextbox.Text.Length == 0)
            {
                this.usernameTextbox.BorderThickness = new Thickness(2);
                this.usernameTextbox.BorderBrush = Brushes.Red;
                error = true;
            }
            if (this.passwordTextbox.Password.Length == 0)
            {
                this.passwordTextbox.BorderThickness = new Thickness(2);
                this.passwordTextbox.BorderBrush = Brushes.Red;
                error = true;
            }

            if (error)
            {
                return;
            }

            this.username = this.usernameTextbox.Text;
            this.password = this.passwordTextbox.Password;

            // The verifying panel is shown before the handshake starts, so a result callback that
            // runs early cannot have its panel replaced by this one.
            this.ShowVerifying();
            this.VerifyCredentials();
        }

        private void UsernameTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit clears the red error border set by ValidateButton_Click.
            this.usernameTextbox.BorderThickness = this.originalTextThickness;
            this.usernameTextbox.BorderBrush = this.originalTextBoxBrush;
        }

        private void PasswordTextbox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.passwordTextbox.BorderThickness = this.originalTextThickness;
            this.passwordTextbox.BorderBrush = this.originalTextBoxBrush;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CancelVerificationButton_Click(object sender, RoutedEventArgs e)
        {
            // After Cancel, this.helper is set to null so any late callback from the old helper
            // fails the identity check. It is read once, as a handshake that finishes meanwhile
            // sets it to null itself.
            DroplrHandshakeHelper helper = this.helper;
            if (helper != null)
            {
                helper.Cancel();
            }
            this.helper = null;
            this.ShowCredentials();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // This saves the username held in the field, not the textbox's current text.
            Properties.Settings.Default.Username = this.username;
            Properties.Settings.Default.Save();
            this.Close();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowCredentials();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape is handled; it closes the window from any panel, like the Cancel button.
            switch(e.Key)
            {
                case Key.Escape:
                    this.Close();
                    break;
            }
        }

        private void ShowFirstRun()
        {
            // Each Show method makes one panel Visible and the other four Hidden; Hidden keeps
            // their layout space, so the window size does not jump between panels.
            this.firstRunPanel.Visibility = Visibility.Visible;
            this.credentialsPanel.Visibility = Visibility.Hidden;
            this.verifyingPanel.Visibility = Visibility.Hidden;
            this.successPanel.Visibility = Visibility.Hidden;
            this.failurePanel.Visibility = Visibility.Hidden;

            this.nextButton.Focus();
        }

        private void ShowCredentials()
        {
            this.firstRunPanel.Visibility = Visibility.Hidden;
            this.credentialsPanel.Visibility = Visibility.Visible;
            this.verifyingPanel.Visibility = Visibility.Hidden;
            this.successPanel.Visibility = Visibility.Hidden;
            this.failurePanel.Visibility = Visibility.Hidden;

            this.usernameTextbox.Focus();
        }

        private void ShowVerifying()
        {
            // Unlike the other panels, no control takes focus here.
            this.firstRunPanel.Visibility = Visibility.Hidden;
            this.credentialsPanel.Visibility = Visibility.Hidden;
            this.verifyingPanel.Visibility = Visibility.Visible;
            this.successPanel.Visibility = Visibility.Hidden;
            this.failurePanel.Visibility = Visibility.Hidden;
        }

        private void ShowSuccess()
        {
            this.firstRunPanel.Visibility = Visibility.Hidden;
            this.credentialsPanel.Visibility = Visibility.Hidden;
            this.verifyingPanel.Visibility = Visibility.Hidden;
            this.successPanel.Visibility = Visibility.Visible;
            this.failurePanel.Visibility = Visibility.Hidden;

            this.closeButton.Focus();
        }

        private void ShowFailure(string message)
        {
            this.firstRunPanel.Visibility = Visibility.Hidden;
            this.credentialsPanel.Visibility = Visibility.Hidden;
            this.verifyingPanel.Visibility = Visibility.Hidden;
            this.successPanel.Visibility = Visibility.Hidden;
            this.failurePanel.Visibility = Visibility.Visible;

            this.backButton.Focus();

            // The text is set after the panel is visible; an empty message leaves the error area
            // blank.
            this.errorTextBlock.Text = message;
        }

        private void VerifyCredentials()
        {
            // The helper is stored before DoHandshake runs, so the identity check in the callbacks
            // matches even if the helper reports back before DoHandshake returns.
            this.helper = new DroplrHandshakeHelper(this.username, this.password, this);
            this.helper.DoHandshake();
        }
    }
}
