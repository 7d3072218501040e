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
        // The new record starts empty, and true marks it as a new record (IsAdd).
        var modbusVm = new ModbusViewModel(new ModbusInfo(), true);
        //新增记录：isAdd 为 true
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
        //isAdd 为 true；编辑时调用方随后把 IsAdd 设为 false
        DataContext = modbusVm;
        modbusVm._contentDialogService.SetDialogHost(MyContentPresenter); //为viewmodel服务初始化
        modbusVm._snackbarService.SetSnackbarPresenter(MySnackbarPresenter);
    }
}
