/*
 * Lets the user write a note and sends it to the upload queue as a text upload. GetOrCreate keeps
 * at most one composer open, reusing and raising it if it is already shown, and its text overload
 * replaces the note's content. Upload refuses an empty note by marking the box red, and the next
 * edit restores the saved border. A successful submit closes the window, and closing clears the
 * instance so the next call builds a new one.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Windroplr {
    /// <summary>
    /// Interaction logic for ComposerWindow.xaml. One composer at a time; its note goes to the
    /// upload queue as a text upload.
    /// </summary>
    public partial class ComposerWindow : Window {
        private static readonly object MUTEX = new object();
        private static ComposerWindow INSTANCE;

        private Thickness originalTextThickness;
        private Brush originalTextBoxBrush;

        public static ComposerWindow GetOrCreate() {
            lock(MUTEX) {
                if(INSTANCE == null) {
                    INSTANCE = new ComposerWindow();
                }

                INSTANCE.Show();
                INSTANCE.Activate();
                return INSTANCE;
            }
        }

        /// <summary>
        /// Opens the composer filled with the text.
        /// </summary>
        public static ComposerWindow GetOrCreate(string text) {
            ComposerWindow wnd = GetOrCreate();
            // Overwrites whatever the open composer held; setting Text also raises TextChanged,
            // which clears any red border.
            wnd.noteTextbox.Text = text;
            return wnd;
        }

        private ComposerWindow() {
            InitializeComponent();

            // kept to restore the border after an empty note marked it red
            originalTextThickness = noteTextbox.BorderThickness;
            originalTextBoxBrush = noteTextbox.BorderBrush;
            noteTextbox.Focus();
        }

        private void Window_Closed(object sender, EventArgs e) {
            lock(MUTEX) {
                INSTANCE = null;
            }
        }

        private void UploadButton_Click(object sender, RoutedEventArgs e) {
            // Only a zero-length note is refused; a note made only of spaces is sent.
            if(noteTextbox.Text.Length == 0) {
                noteTextbox.BorderThickness = new Thickness(2);
                noteTextbox.BorderBrush = Brushes.Red;
                return;
            }

            App.UPLOAD_QUEUE.SubmitUpload(new TextUploadContext(noteTextbox.Text));
            Close();
        }

        private void NoteTextbox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            noteTextbox.BorderThickness = originalTextThickness;
            noteTextbox.BorderBrush = originalTextBoxBrush;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Escape) {
                Close();
            }
        }
    }
}
