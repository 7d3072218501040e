// Stand-in for the WPF UI (Wpf.Ui) control library (not served by any registry here): plain-WPF versions of the members the gateway calls.
// This file: the enums, FluentWindow, HyperlinkButton and SnackbarPresenter.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Wpf.Ui.Controls
{
    /// <summary>How a dialog shown by ContentDialogService was closed.</summary>
    public enum ContentDialogResult
    {
        None,
        Primary
    }

    /// <summary>How a MessageBox was closed.</summary>
    public enum MessageBoxResult
    {
        None,
        Primary
    }

    /// <summary>The look of a snackbar; SnackbarService picks a background colour per member.</summary>
    public enum ControlAppearance
    {
        Info,
        Success,
        Danger
    }

    /// <summary>The system backdrop a window asks for. Plain WPF draws none of them.</summary>
    public enum WindowBackdropType
    {
        None,
        Mica
    }

    /// <summary>A plain WPF window; the real one extends its content into a themed title bar.</summary>
    public class FluentWindow : Window
    {
    }

    /// <summary>A button drawn as an underlined, link-coloured text with a hand cursor.</summary>
    public class HyperlinkButton : Button
    {
        private static readonly ControlTemplate LinkTemplate = (ControlTemplate)XamlReader.Parse(
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'>"
            + "<Border Background='Transparent' Padding='{TemplateBinding Padding}'>"
            + "<ContentPresenter><ContentPresenter.Resources><Style TargetType='TextBlock'>"
            + "<Setter Property='TextDecorations' Value='Underline'/></Style></ContentPresenter.Resources>"
            + "</ContentPresenter></Border></ControlTemplate>");

        public HyperlinkButton()
        {
            Template = LinkTemplate;
            Foreground = new SolidColorBrush(Color.FromRgb(0x00, 0x66, 0xCC));
            Cursor = Cursors.Hand;
            Padding = new Thickness(2);
        }
    }

    /// <summary>The place where SnackbarService shows its current snackbar (empty when none is shown).</summary>
    public class SnackbarPresenter : ContentControl
    {
        public SnackbarPresenter()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Bottom;
        }
    }
}
