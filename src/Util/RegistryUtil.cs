/*
 * Turns start-with-Windows on or off through a value named windroplr under the current user's Run
 * key.
 */
using Microsoft.Win32;

namespace Windroplr.Util {
	public class RegistryUtil {
		private static readonly string RUN_LOCATION = @"Software\Microsoft\Windows\CurrentVersion\Run";
		private static readonly string KEY_NAME = "windroplr";

		private RegistryUtil() {
		}

		public static bool IsAutoStartEnabled() {
			// The key is opened writable, although this method only reads the value.
			using(RegistryKey rk = Registry.CurrentUser.OpenSubKey(RUN_LOCATION, true)) {
				return rk.GetValue(KEY_NAME) != null;
			}
		}

		public static void SetAutoStart(string entryPath) {
			using(RegistryKey rk = Registry.CurrentUser.OpenSubKey(RUN_LOCATION, true)) {
				rk.SetValue(KEY_NAME, entryPath);
			}
		}

		public static void UnsetAutoStart() {
			using(RegistryKey rk = Registry.CurrentUser.OpenSubKey(RUN_LOCATION, true)) {
				// Checked first because DeleteValue with a single argument throws when the value is
				// missing.
				if(rk.GetValue(KEY_NAME) != null) {
					rk.DeleteValue(KEY_NAME);
				}
			}
		}
	}
}
