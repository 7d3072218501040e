// Stand-in for the WPF UI (Wpf.Ui) control library (not served by any registry here): plain-WPF versions of the members the gateway calls.
// This file: SystemThemeWatcher.
using System.Windows;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Appearance
{
    public static class SystemThemeWatcher
    {
        /// <summary>
        /// The real one applies a system backdrop and follows the system's light/dark theme and accent colour.
        /// Plain WPF has neither backdrop nor system theme to follow, so this stand-in leaves the window as it is.
        /// </summary>
        public static void Watch(Window window, WindowBackdropType backdrop, bool updateAccents)
        {
        }
    }
}
