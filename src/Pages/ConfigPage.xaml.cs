/*
 * Code-behind for the server configuration page; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace OpcUaGateway.Pages;

public partial class ConfigPage : Page
{
    public ConfigPage()
    {
        InitializeComponent();
    }
}
