/*
 * Registers system-wide hotkeys and raises an event when one is pressed. Each RegisterHotKey call
 * takes the next id and binds the key to a hidden native window. Windows then sends WM_HOTKEY to
 * that window, whose WndProc decodes the key and modifiers and raises its own event; KeyboardHook
 * re-raises that event with itself as sender. Dispose unregisters every id handed out and destroys
 * the window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Windroplr
{
    /// <summary>
    /// Windows' MOD_ values for RegisterHotKey.
    /// </summary>
    [Flags]
    public enum KeyModifiers : uint
    {
        /// <summary>
        /// These are bit flags that combine, so Control | Shift is 0x6.
        /// </summary>
        Alt = 0x1,
        Control = 0x2,
        Shift = 0x4,
        Win = 0x8
    }

    public class KeyPressedEventArgs : EventArgs
    {
        private KeyModifiers modifier;
        private Keys key;

        public KeyPressedEventArgs(KeyModifiers modifier, Keys key)
        {
            this.modifier = modifier;
            this.key = key;
        }

        public KeyModifiers Modifier
        {
            get { return this.modifier; }
        }

        public Keys Key
        {
            get { return this.key; }
        }
    }

    /// <summary>
    /// Global hotkeys: RegisterHotKey ties each one to a hidden window, which reads WM_HOTKEY and
    /// raises KeyPressed.
    /// </summary>
    public sealed class KeyboardHook : IDisposable
    {
        private static readonly int WM_HOTKEY = 0x0312;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private class HotKeyWindow : NativeWindow
        {
            public event EventHandler<KeyPressedEventArgs> KeyPressed;

            public HotKeyWindow()
            {
                // An empty CreateParams has no WS_VISIBLE style, so the window stays hidden and
                // serves only to receive messages.
                this.CreateHandle(new CreateParams());
            }

            protected override void WndProc(ref Message m)
            {
                base.WndProc(ref m);

                if (m.Msg == WM_HOTKEY && KeyPressed != null)
                {
                    // the low word holds the modifiers, the high word the key
                    long param = m.LParam.ToInt64();
                    // For Control+Shift+S the LParam is 0x00530006, which gives modifiers 0x6 and
                    // key 0x53, that is Keys.S.
                    KeyPressed(this, new KeyPressedEventArgs((KeyModifiers)(param & 0xFFFF), (Keys)((param >> 16) & 0xFFFF)));
                }
            }
        }

        private HotKeyWindow window = new HotKeyWindow();
        private int currentId;

        public event EventHandler<KeyPressedEventArgs> KeyPressed;

        public KeyboardHook()
        {
            window.KeyPressed += (sender, e) =>
            {
                if (KeyPressed != null)
                {
                    KeyPressed(this, e);
                }
            };
        }

        /// <summary>
        /// Throws where Windows refuses the key, such as one another program holds.
        /// </summary>
        public void RegisterHotKey(KeyModifiers modifier, Keys key)
        {
            // The id is incremented before the call, so ids run from 1 to currentId with none
            // reused, even when registration fails.
            currentId++;

            if (!RegisterHotKey(window.Handle, currentId, (uint)modifier, (uint)key))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        public void Dispose()
        {
            // Ids were handed out as 1 through currentId, so this loop covers every registration,
            // including any that Windows refused.
            for (int i = currentId; i > 0; i--)
            {
                UnregisterHotKey(window.Handle, i);
            }

            window.DestroyHandle();
        }
    }
}
