/*
 * Backs the Modbus configuration list. It loads every saved configuration into an observable list
 * for the UI and exposes commands to add, edit and delete entries. Add and edit open ModbusPage.
 * Delete asks for confirmation, removes the entry from storage and from the list, then refreshes
 * NodeManageViewModel's device list. MainViewModel also writes each device's connection status
 * into this list.
 */
using CommonServiceLocator;
using OpcUaGateway.Common;
using OpcUaGateway.Entity;
using OpcUaGateway.Manager;
using OpcUaGateway.Pages;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Wpf.Ui.Appearance;
using Wpf.Ui.Extensions;

namespace OpcUaGateway.ViewModel
{
    public class ModbusConfigurationViewModel : ViewModelBase
    {
        private ModbusManager modbusManager;
        /// <summary>
        /// Holds every saved configuration, enabled or not, unlike the enabled-only list that the
        /// gateway builds from.
        /// </summary>
        private ObservableCollection<ModbusInfo> _modbusInfoList = new ObservableCollection<ModbusInfo>();
        private Wpf.Ui.SnackbarService snackbarService;

        public ModbusConfigurationViewModel()
        {
            try
            {
                // Resolved first so that the catch below can report a load failure.
                snackbarService = ServiceLocator.Current.GetInstance<Wpf.Ui.SnackbarService>();
                modbusManager = new ModbusManager();
                var modbuses = modbusManager.GetModbuses();
                if (modbuses != null && modbuses.Count > 0)
                {
                    foreach (var modbus in modbuses)
                    {
                        ModbusInfoList.Add(modbus);
                    }
                }

            }
            catch (Exception ex)
            {
                // A load error leaves whatever entries were added before it and shows a danger
                // message for 5 seconds.
                snackbarService.Show(BConstants.Hint, BConstants.LoadModbusFailed + ex.Message, Wpf.Ui.Controls.ControlAppearance.Danger, TimeSpan.FromSeconds(5));

            }

        }

        public ObservableCollection<ModbusInfo> ModbusInfoList
        {
            get { return _modbusInfoList; }
            set { SetProperty(ref _modbusInfoList, value); }
        }

        /// <summary>
        /// Each read returns a new command. Edit opens ModbusPage for the clicked entry with IsAdd
        /// set to false; a parameter that is not a ModbusInfo is ignored.
        /// </summary>
        public ICommand UpdateModbusCommand
        {
            get
            {
                return new AnotherCommandImplementation(
                    (o) =>
                    {
                        if (o is ModbusInfo)
                        {
                            var page = new ModbusPage(o as ModbusInfo);
                            var viewModel = page.DataContext as ModbusViewModel;
                            viewModel.IsAdd = false;
                            page.Show();
                        }
                    });
            }
        }
        public ICommand DeleteModbusCommand
        {
            get
            {
                // The confirmation dialog is awaited, and only the primary button leads to a
                // delete.
                return new AnotherCommandImplementation(async (o) =>
                {

                    var contentDialogService = ServiceLocator.Current.GetInstance<Wpf.Ui.ContentDialogService>();
                    var result = await contentDialogService.ShowSimpleDialogAsync(new Wpf.Ui.SimpleContentDialogCreateOptions
                    {
                        Title = BConstants.DeleteTitle,
                        Content = BConstants.DeleteConfirm,
                        PrimaryButtonText = BConstants.OK,
                        CloseButtonText = BConstants.Cancel,

                    });
                    switch (result)
                    {
                        case Wpf.Ui.Controls.ContentDialogResult.Primary:
                            {
                                try
                                {
                                    if (o is ModbusInfo)
                                    {
                                        var modbus = o as ModbusInfo;
                                        if (modbus != null)
                                        {
                                            // Storage is updated before the list, so a storage
                                            // error leaves the entry visible and is reported in
                                            // the snackbar.
                                            modbusManager.Delete(modbus);
                                            ModbusInfoList.Remove(modbus);
                                        }
                                        var viewModel = ServiceLocator.Current.GetInstance<NodeManageViewModel>();
                                        // Reloads the node page's ModbusItems from
                                        // GetEnabledModbuses after the delete.
                                        viewModel.ModbusItems = viewModel.GetEnabledModbuses();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    snackbarService.Show(BConstants.Hint, BConstants.DeleteModbusFailed + ex.Message, Wpf.Ui.Controls.ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                                }
                            }
                        break;
                        default:
                            break;
                    }
                });
            }
        }
        public ICommand AddModbusCommand
        {
            get
            {
                return new AnotherCommandImplementation(
                    (o) =>
                    {
                        // Opens a blank ModbusPage; IsAdd is not set here, unlike in the edit
                        // command.
                        var page = new ModbusPage();
                        page.Show();
                    });
            }
        }
    }
}
