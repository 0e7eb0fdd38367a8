using System;
using System.Net;
using System.Threading;

using Windroplr.Properties;

namespace Windroplr
{
    /// <summary>
    /// Asks the service for the newest version on a background thread, so the start is not held
    /// up, and tells the listener when it is newer than the running one.
    /// </summary>
    public class UpdateChecker
    {
        private readonly string version;
        private readonly IApplicationUpdateEventListener listener;

        public UpdateChecker(string version, IApplicationUpdateEventListener listener)
        {
            this.version = version;
            this.listener = listener;
        }

        public void CheckForUpdates()
        {
            Thread thread = new Thread(this.Check);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Check()
        {
            string latest;
            try
            {
                using (WebClient wc = new WebClient())
                {
                    latest = wc.DownloadString(Settings.Default.ApiUrl + "version.php").Trim();
                }

                // compared as version numbers, so 1.10 is newer than 1.9
                if (new Version(latest) <= new Version(this.version))
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to check for updates: " + e.Message);
                return;
            }

            this.listener.UpdateAvailable(latest);
        }
    }
}
