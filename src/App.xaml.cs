using System.Windows;

using Windroplr.Properties;

namespace Windroplr
{
    /// <summary>
    /// Interaction logic for App.xaml. Opens MainWindow, the drop target with its tray icon.
    /// </summary>
    public partial class App : Application
    {
        public static readonly string VERSION = "1.0";

        /// <summary>
        /// The one upload queue, started with the API key saved in the settings.
        /// </summary>
        public static readonly UploadQueue UPLOAD_QUEUE = new UploadQueue(Settings.Default.DroplrApiKey);
    }
}
