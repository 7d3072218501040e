/*
 * Code-behind for the node management page, using the NodeManageViewModel from the service
 * locator. Construction loads the node XML. When the page loads, it selects the first tree item
 * and makes the first node current. A mouse press on the tree shows the context menu only while an
 * item is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommonServiceLocator;
using OpcUaGateway.ViewModel;

namespace OpcUaGateway.Pages;

public partial class NodeManagePage : Page
{
    public NodeManagePage()
    {
        InitializeComponent();
        var vm = ServiceLocator.Current.GetInstance<NodeManageViewModel>();
        vm.LoadNodeXml();
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        //只要产生Page就做 页面加载完成 设置选中父节点
        var vm = ServiceLocator.Current.GetInstance<NodeManageViewModel>();
        // With an empty tree, or no container generated yet, nothing is selected.
        var firstNode = tree.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
        if (firstNode != null)
            firstNode.IsSelected = true;
        // This is set apart from the visual selection above and is guarded against a null or empty
        // node list, so an empty tree leaves CurrentNode unchanged.
        if (vm.Nodes != null && vm.Nodes.Count > 0)
            vm.CurrentNode = vm.Nodes[0];
    }

    private void tree_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // This is checked again on every mouse press, so the menu follows whatever the selection
        // is at that moment.
        if (tree.SelectedItem == null)
            (Resources["ContextMenuResources"] as ContextMenu).Visibility = Visibility.Collapsed;
        else
            (Resources["ContextMenuResources"] as ContextMenu).Visibility = Visibility.Visible;
    }
}
