// Stand-in for the WPF UI (Wpf.Ui) control library (not served by any registry here): plain-WPF versions of the members the gateway calls.
// This file: SnackbarService. Its public surface must run without WPF (the view models use it in tests on Linux),
// so the presenter is kept as object and every WPF-touching statement sits in methods called only once a presenter is set.
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Wpf.Ui.Controls;

namespace Wpf.Ui
{
    /// <summary>Shows a title and a message in a SnackbarPresenter for a while.</summary>
    public class SnackbarService
    {
        // Typed object, not SnackbarPresenter, so that an unset service never makes the runtime load WPF.
        private object presenter;

        public SnackbarService()
        {
        }

        public void SetSnackbarPresenter(SnackbarPresenter snackbarPresenter)
        {
            presenter = snackbarPresenter;
        }

        /// <summary>Shows the snackbar for the time-out, then removes it. Does nothing when no presenter is set. Any thread.</summary>
        public void Show(string title, string message, ControlAppearance appearance, TimeSpan timeout)
        {
            object target = presenter;
            if (target == null)
            {
                return;
            }
            ShowIn(target, title, message, appearance, timeout);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowIn(object target, string title, string message, ControlAppearance appearance, TimeSpan timeout)
        {
            var snackbarPresenter = (SnackbarPresenter)target;
            snackbarPresenter.Dispatcher.BeginInvoke(new Action(() => Present(snackbarPresenter, title, message, appearance, timeout)));
        }

        private static void Present(SnackbarPresenter snackbarPresenter, string title, string message, ControlAppearance appearance, TimeSpan timeout)
        {
            var text = new StackPanel();
            text.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap });
            text.Children.Add(new TextBlock { Text = message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });
            var snackbar = new Border
            {
                Background = BackgroundOf(appearance),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(12, 8, 12, 8),
                Margin = new Thickness(8),
                Child = text
            };

            // A newer snackbar replaces the current one; each removes only itself when its time is up.
            snackbarPresenter.Content = snackbar;
            var timer = new DispatcherTimer(DispatcherPriority.Normal, snackbarPresenter.Dispatcher) { Interval = timeout };
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                if (ReferenceEquals(snackbarPresenter.Content, snackbar))
                {
                    snackbarPresenter.Content = null;
                }
            };
            timer.Start();
        }

        private static Brush BackgroundOf(ControlAppearance appearance)
        {
            switch (appearance)
            {
                case ControlAppearance.Success:
                    return new SolidColorBrush(Color.FromRgb(0x0F, 0x7B, 0x0F));
                case ControlAppearance.Danger:
                    return new SolidColorBrush(Color.FromRgb(0xC4, 0x2B, 0x1C));
                default:
                    return new SolidColorBrush(Color.FromRgb(0x00, 0x5F, 0xB8));
            }
        }
    }
}
