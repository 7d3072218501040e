/*
 * Code-behind for the server page; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace OpcUaGateway.Pages;

public partial class ServerPage : Page
{
    public ServerPage()
    {
        InitializeComponent();
    }
}
