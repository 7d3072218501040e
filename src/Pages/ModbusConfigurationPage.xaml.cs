/*
 * Code-behind for the Modbus configuration page; it numbers the task grid's rows starting from
 * one.
 */
using System.Windows.Controls;

namespace OpcUaGateway.Pages;

public partial class ModbusConfigurationPage : Page
{
    public ModbusConfigurationPage()
    {
        InitializeComponent();
    }

    private void ModbusTask_LoadingRow(object sender, DataGridRowEventArgs e)
    {
        // GetIndex is zero-based, so the row at index 0 shows 1.
        e.Row.Header = e.Row.GetIndex() + 1;
    }
}
