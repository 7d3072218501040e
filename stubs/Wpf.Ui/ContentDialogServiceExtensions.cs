// Stand-in for the WPF UI (Wpf.Ui) control library (not served by any registry here): plain-WPF versions of the members the gateway calls.
// This file: ShowSimpleDialogAsync. It stays free of WPF types so that it returns None without WPF when no host is set.
using System.Threading.Tasks;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Extensions
{
    public static class ContentDialogServiceExtensions
    {
        /// <summary>
        /// Shows a dialog with the options' title, content and buttons over the service's host; Primary for the
        /// primary button, None for the close button. None at once when no host is set.
        /// </summary>
        public static Task<ContentDialogResult> ShowSimpleDialogAsync(this ContentDialogService service, SimpleContentDialogCreateOptions options)
        {
            object host = service?.Host;
            if (host == null || options == null)
            {
                return Task.FromResult(ContentDialogResult.None);
            }
            return ContentDialogService.ShowIn(host, options);
        }
    }
}
