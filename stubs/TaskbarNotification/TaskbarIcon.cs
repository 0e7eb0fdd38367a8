/*
 * Stand-in for the tray icon library Hardcodet.Wpf.TaskbarNotification, which NuGet does not serve.
 * It holds only the members MainWindow calls and hands on to the served H.NotifyIcon.Wpf, whose
 * TaskbarIcon already has Icon, ToolTipText, ContextMenu, the tray events and Dispose.
 */
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        /// <summary>
        /// A tray icon made in code shows only once it is created.
        /// </summary>
        public TaskbarIcon()
        {
            ForceCreate(false);
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            ShowNotification(title, message, (NotificationIcon)symbol);
        }
    }
}
