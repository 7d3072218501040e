/*
 * Backs an editor for one ModbusInfo record that either adds a new record or updates an existing
 * one, depending on IsAdd. SaveModbus checks the fields that the selected ModbusType needs, then
 * calls ModbusManager. After a successful add it flips IsAdd, so the next save updates the same
 * record. After an add or an update it refreshes NodeManageViewModel's list of enabled Modbus
 * entries, and an add also appends the record to ModbusConfigurationViewModel's list. Each outcome
 * is reported through a snackbar.
 */
using Microsoft.Extensions.Logging;
using OpcUaGateway.Entity;
using OpcUaGateway.Manager;
using System;
using System.IO.Ports;
using System.Windows.Input;
using Wpf.Ui.Controls;
using Wpf.Ui;
using Wpf.Ui.Extensions;
using console = System.Console;

namespace OpcUaGateway.ViewModel
{
    public class ModbusViewModel : ViewModelBase
    {
        private ModbusInfo m_modbusInfo;
        private bool m_isAdd = true;
        /// <summary>
        /// This view model creates its own SnackbarService, separate from the instance that
        /// NodeManageViewModel gets from the service locator.
        /// </summary>
        internal SnackbarService _snackbarService = new SnackbarService();
        internal ContentDialogService _contentDialogService = new ContentDialogService();
        public ModbusViewModel(ModbusInfo modbus, bool isAdd = true)
        {
            IsAdd = isAdd;
            ModbusInfo = modbus;
        }

        public ModbusInfo ModbusInfo { get => m_modbusInfo; set => SetProperty(ref m_modbusInfo, value); }

        /// <summary>
        /// 是否是新增
        /// </summary>
        public bool IsAdd { get => m_isAdd; set => SetProperty(ref m_isAdd, value); }

        /// <summary>
        /// Enum.GetValues runs on every read, so each binding gets a new array. ParityItems and
        /// StopBitsItems work the same way.
        /// </summary>
        public Array ModbusTypeList => Enum.GetValues(typeof(ModbusType));


        public Array ParityItems => Enum.GetValues(typeof(Parity));

        public string[] ModbusEndianTypeList => new string[]
        {
            Resource.ModbusEndianTypeBig,
            Resource.ModbusEndianTypeLittle,
        };

        public Array StopBitsItems => Enum.GetValues(typeof(StopBits));

        /// <summary>
        /// Each read builds a new command that wraps SaveModbus.
        /// </summary>
        public ICommand SaveModbusCommand
        {
            get
            {
                return new AnotherCommandImplementation(SaveModbus);
            }
        }

        private void SaveModbus(object e)
        {
            ModbusManager modbusManager = new ModbusManager();
            // TCP and UDP need an IP and a positive port, and RTU needs a COM port. Any other
            // ModbusType reaches the save with no field checks. Each failed check shows its own
            // warning and returns before any manager call.
            if (m_modbusInfo.ModbusType == ModbusType.ModbusTcp || m_modbusInfo.ModbusType == ModbusType.ModbusUdp)
            {
                if (string.IsNullOrEmpty(m_modbusInfo.IP))
                {
                    _snackbarService.Show(Resource.Warning, Resource.ModbusWarning, ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                    return;
                }
                if (m_modbusInfo.Port <= 0)
                {
                    _snackbarService.Show(Resource.Warning, Resource.ModbusWarning1, ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                    return;
                }
            }

            if (m_modbusInfo.ModbusType == ModbusType.ModbusRtu)
            {
                if (string.IsNullOrEmpty(m_modbusInfo.Com))
                {
                    _snackbarService.Show(Resource.Warning, Resource.ModbusWarning2, ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                    return;
                }
            }
            try
            {
                if (IsAdd)
                {
                    // A result above zero is taken as the new record's id. Zero or less is treated
                    // as a failed add and ends with a warning.
                    int resultId = modbusManager.Add(m_modbusInfo);
                    if (resultId > 0)
                    {
                        m_modbusInfo.Id = resultId;
                        // 已新增，再次保存时改为修改
                        IsAdd = false;
                        ModbusConfigurationViewModel modbusConfigurationViewModel =
                            CommonServiceLocator.ServiceLocator.Current.GetInstance<ModbusConfigurationViewModel>();
                        // The list receives the same ModbusInfo instance that this editor keeps
                        // editing, so later edits here also show in that list.
                        modbusConfigurationViewModel.ModbusInfoList.Add(m_modbusInfo);
                        NodeManageViewModel nodeManageViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<NodeManageViewModel>();
                        // GetEnabledModbuses builds a new collection, and this line swaps the
                        // whole collection in through the property setter.
                        nodeManageViewModel.ModbusItems = nodeManageViewModel.GetEnabledModbuses();
                        _snackbarService.Show(Resource.Success, Resource.ModbusWarning3, ControlAppearance.Success, TimeSpan.FromSeconds(3));
                    }
                    else
                    {
                        _snackbarService.Show(Resource.Warning, Resource.ModbusWarning4, ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                        return;
                    }
                }
                else
                {//修改
                    // The result of Update is not checked; only an exception leads to the failure
                    // message.
                    modbusManager.Update(m_modbusInfo);
                    NodeManageViewModel nodeManageViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<NodeManageViewModel>();
                    nodeManageViewModel.ModbusItems = nodeManageViewModel.GetEnabledModbuses();
                    _snackbarService.Show(Resource.Success, Resource.ModbusWarning5, ControlAppearance.Success, TimeSpan.FromSeconds(3));
                }
            }
            catch (Exception ex)
            {
                _snackbarService.Show(Resource.Warning, Resource.ModbusWarning6 + ex.Message, ControlAppearance.Danger, TimeSpan.FromSeconds(5));
            }
        }
    }
}
