/*
 * Code-behind for the about page: its button opens a new ActivePage window on every click, and its
 * hyperlink opens the address in the system's default handler.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using OpcUaGateway.ViewModel;

namespace OpcUaGateway.Pages;

public partial class AboutPage : Page
{
    public AboutPage()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        var activePage = new ActivePage();
        activePage.Show();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        // Marking the event handled keeps the page itself from navigating.
        e.Handled = true;
    }
}
