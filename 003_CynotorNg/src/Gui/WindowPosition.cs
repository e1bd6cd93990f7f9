/*
 * Saves and restores window state, size and position for each window type in the current user's
 * registry, for both WPF windows and Windows Forms forms. One shared instance hooks each window's
 * load and closing events, so settings are read when the window loads and written when it closes.
 * The registry path is built on first use from the application name and instance number and is
 * kept for the life of the instance. On load, stored bounds are applied only if they overlap the
 * working area of some screen, so a window saved on a monitor that is no longer present keeps its
 * default placement.
 */
using System;
using Microsoft.Win32;

namespace Cynotor.Ng.Gui
{
	public sealed class WindowPosition
	{
		private string _baseRegistryKey;
		private string _windowSettingsRegistryKey;

		public string BaseRegistryKey
		{
			get
			{
				if (_baseRegistryKey == null)
				{
					// Computed once on first use and kept, so a later change to the application
					// name or instance number is not picked up. The path starts with the hive
					// name, the form Registry.SetValue and GetValue expect.
					_baseRegistryKey =
                        @"HKEY_CURRENT_USER\Software\Northwind Software\" + cynotor.ng.ApplicationName + @"\" + cynotor.ng.ApplicationInstanceNumber + @"\";
				}
				return _baseRegistryKey;
			}
		}

		private string WindowSettingsRegistryKey
		{
			get
			{
				if (_windowSettingsRegistryKey == null)
				{
					_windowSettingsRegistryKey = BaseRegistryKey + @"Windows\";
				}
				return _windowSettingsRegistryKey;
			}
		}

        /// <summary>
        /// The only instance, since the constructor is private, so the cached keys and the event
        /// handlers are shared by every window.
        /// </summary>
        internal static readonly WindowPosition Instance = new WindowPosition();

        private WindowPosition()
        {
        }

        //
        // Wpf:
        //
        public void EnableWpf(System.Windows.Window Window)
        {
            // Each call adds another pair of handlers, so enabling the same window twice makes
            // load and save each run twice.
            Window.Loaded += new System.Windows.RoutedEventHandler(Window_Loaded);
            Window.Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveWindowSettingsWpf((System.Windows.Window)sender);
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadWindowSettingsWpf((System.Windows.Window)sender);
        }

        public string GetRegKeyWpf(System.Windows.Window Window)
        {
            // Keyed by the window's runtime type name, so all windows of one class share one
            // stored placement. Save and load both build the key here, so they always agree.
            return string.Format(@"{0}\{1}\", WindowSettingsRegistryKey, Window.GetType().Name);
        }

        public void SaveWindowSettingsWpf(System.Windows.Window Window)
        {
            string key = GetRegKeyWpf(Window);

            Registry.SetValue(key, "State", Window.WindowState, RegistryValueKind.DWord);

            // In both cases save the real size
            //
            Registry.SetValue(key, "Width", double.IsNaN(Window.Width) ? Window.ActualWidth : Window.Width, RegistryValueKind.DWord);
            Registry.SetValue(key, "Height", double.IsNaN(Window.Height) ? Window.ActualHeight : Window.Height, RegistryValueKind.DWord);
            Registry.SetValue(key, "Top", Window.Top, RegistryValueKind.DWord);
            Registry.SetValue(key, "Left", Window.Left, RegistryValueKind.DWord);
        }

        public void LoadWindowSettingsWpf(System.Windows.Window Window)
        {
            string key = GetRegKeyWpf(Window);

            // A missing State value reads as 0, the first WindowState value, which is Normal.
            // A stored Minimized state is restored as Normal.
            System.Windows.WindowState state = (System.Windows.WindowState)GetInt(key, "State", 0);
            Window.WindowState = state == System.Windows.WindowState.Minimized ? System.Windows.WindowState.Normal : state;

            // -1 marks a value not found in the registry.
            int width = GetInt(key, "Width", -1);
            int height = GetInt(key, "Height", -1);

            int top = GetInt(key, "Top", -1);
            int left = GetInt(key, "Left", -1);

            // Fix for disappear issue
            if (IsVisibleOnAnyScreen(left, top, width, height))
            {
                if (width > 0)
                {
                    Window.Width = width;
                }

                if (height > 0)
                {
                    Window.Height = height;
                }

                // Top and Left are applied only when zero or more, so a negative stored coordinate
                // is not restored.
                if (top >= 0)
                {
                    Window.Top = top;
                }

                if (left >= 0)
                {
                    Window.Left = left;
                }
            }
        }

        //
        // Windows.Forms:
        //
		public void Enable(System.Windows.Forms.Form Window)
		{
			Window.Load += new EventHandler(Window_Load);
			Window.FormClosing += new System.Windows.Forms.FormClosingEventHandler(Window_FormClosing);
		}

		private void Window_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			SaveWindowSettings((System.Windows.Forms.Form) sender);
		}

		private void Window_Load(object sender, EventArgs e)
		{
			LoadWindowSettings((System.Windows.Forms.Form) sender);
		}

		public void SaveWindowSettings(System.Windows.Forms.Form Window)
		{
			string key = WindowSettingsRegistryKey + @"\" + Window.GetType().Name + @"\";

			// For a maximized form Bounds covers the screen, so RestoreBounds gives the size to
			// return to. A minimized form is stored as Normal so it does not reopen minimized.
			System.Drawing.Rectangle bounds = Window.WindowState == System.Windows.Forms.FormWindowState.Normal ? Window.Bounds : Window.RestoreBounds;
			Registry.SetValue(key, "State", Window.WindowState == System.Windows.Forms.FormWindowState.Minimized ? System.Windows.Forms.FormWindowState.Normal : Window.WindowState, RegistryValueKind.DWord);

			// In both cases save the real size
			//
			Registry.SetValue(key, "Width", bounds.Width, RegistryValueKind.DWord);
			Registry.SetValue(key, "Height", bounds.Height, RegistryValueKind.DWord);
			Registry.SetValue(key, "Top", bounds.Top, RegistryValueKind.DWord);
			Registry.SetValue(key, "Left", bounds.Left, RegistryValueKind.DWord);
		}

		public void LoadWindowSettings(System.Windows.Forms.Form Window)
		{
			string key = WindowSettingsRegistryKey + @"\" + Window.GetType().Name + @"\";

			// Cast without a range check. A missing value gives 0, which is
			// FormWindowState.Normal.
			Window.WindowState = (System.Windows.Forms.FormWindowState) GetInt(key, "State", 0);

            int width = GetInt(key, "Width", -1);
            int height = GetInt(key, "Height", -1);

            int top = GetInt(key, "Top", -1);
            int left = GetInt(key, "Left", -1);

            // Fix for disappear issue
            if (IsVisibleOnAnyScreen(left, top, width, height))
            {
                if (width > 0)
                {
                    Window.Width = width;
                }

                if (height > 0)
                {
                    Window.Height = height;
                }

                if (top >= 0)
                {
                    Window.Top = top;
                }

                if (left >= 0)
                {
                    Window.Left = left;
                }
            }
		}

		private int GetInt(string Key, string Value, int Default)
		{
			// Registry.GetValue returns null when the key itself does not exist, and the given
			// default when only the value is missing, so both cases end as Default.
			object res = Registry.GetValue(Key, Value, Default);
			
            if (res == null)
			{
				return Default;
			}

			// Throws if the stored value is a string that is not a number.
			return Convert.ToInt32(res);
		}

		private bool IsVisibleOnAnyScreen(int Left, int Top, int Width, int Height)
		{
			// Example: a saved rectangle at left 3000, top 50, 800 by 600 does not overlap a
			// single 1920 by 1040 working area at 0,0, so false is returned and nothing is
			// applied. With all values missing, the rectangle is -1,-1,-1,-1. Its right edge at -2
			// lies left of a screen starting at 0, so that case also gives false.
			System.Drawing.Rectangle bounds = new System.Drawing.Rectangle();

			bounds.X = Left;
			bounds.Y = Top;
			bounds.Width = Width;
			bounds.Height = Height;

			foreach (var screen in System.Windows.Forms.Screen.AllScreens)
			{
				if (screen.WorkingArea.IntersectsWith(bounds))
				{
					return true;
				}
			}

			return false;
		}
	}
}
