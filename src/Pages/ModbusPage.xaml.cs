using OpcUaGateway.Entity;
using OpcUaGateway.ViewModel;
using Wpf.Ui.Controls;

namespace OpcUaGateway.Pages;

/// <summary>
///     ModbusPage.xaml 的交互逻辑
/// </summary>
public partial class ModbusPage : FluentWindow
{
    public ModbusPage()
    {
        InitializeComponent();
        // The new record starts empty, and true turns logging on by default.
        var modbusVm = new ModbusViewModel(new ModbusInfo(), true);
        //新增的时候 默认记录日志
        DataContext = modbusVm;
        // The dialog and snackbar hosts must be set after DataContext, or the view model's
        // services have nowhere to show.
        modbusVm._contentDialogService.SetDialogHost(MyContentPresenter); //为viewmodel服务初始化
        modbusVm._snackbarService.SetSnackbarPresenter(MySnackbarPresenter);
    }

    public ModbusPage(ModbusInfo modbus)
    {
        InitializeComponent();
        // A null record is replaced by an empty one, so this works the same as adding a new one.
        var modbusVm = new ModbusViewModel(modbus == null ? new ModbusInfo() : modbus, true);
        //新增的时候 默认记录日志
        DataContext = modbusVm;
        modbusVm._contentDialogService.SetDialogHost(MyContentPresenter); //为viewmodel服务初始化
        modbusVm._snackbarService.SetSnackbarPresenter(MySnackbarPresenter);
    }
}
