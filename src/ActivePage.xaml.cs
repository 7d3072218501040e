using OpcUaGateway.Common;
using OpcUaGateway.Manager;
using OpcUaGateway.ViewModel;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

namespace OpcUaGateway
{
    /// <summary>
    /// ActivePage.xaml 的交互逻辑
    /// </summary>
    public partial class ActivePage : Wpf.Ui.Controls.FluentWindow
    {
        public ActivePage()
        {
            InitializeComponent();
        }
        //跳转超链接
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Open the URL in the default web browser
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        //界面关闭事件
        //当界面取消可用时，关闭页面
        private void Window_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Disabling this window, from wherever IsEnabled is set false, is the signal to close
            // it. Re-enabling does nothing.
            if (!IsEnabled)//不可用
            {
                Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainViewModel mainViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<MainViewModel>();
            // The timer of the shared MainViewModel starts only once this window has loaded, not at
            // construction.
            mainViewModel.timer.Start();
        }
    }
}
