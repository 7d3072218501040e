/*
 * Shows a message as a five-second information snackbar, fetching the SnackbarService from the
 * service locator on each call and using the message type's name as the title.
 */
using CommonServiceLocator;
using System;
using Wpf.Ui;
using Wpf.Ui.Controls;

namespace SCADA.Communication.CommunicationClient
{
    /// <summary>
    /// 消息类型
    /// </summary>
    public enum MessageBoxType
    {
        Info
    }

    /// <summary>
    /// 向用户显示设备通信的消息：通过主窗口的提示条显示，采集线程中也可调用
    /// </summary>
    public class MessageBoxWindow
    {
        private readonly MessageBoxType type;

        public MessageBoxWindow(MessageBoxType type)
        {
            this.type = type;
        }

        public void ShowMessage(string message)
        {
            ServiceLocator.Current.GetInstance<SnackbarService>().Show(type.ToString(), message, ControlAppearance.Info, TimeSpan.FromSeconds(5));
        }
    }
}
