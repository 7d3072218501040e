/*
 * Hosts the main gateway window, which starts the OPC UA server on load only when the machine is
 * activated or the trial still has days left. On load, the machine information is encrypted and
 * MD5-hashed, and the hash is compared with the registration key that ConfigManager holds, after
 * that key is decrypted. Without a match, GetRemainingDays reads or creates an encrypted first-run
 * time under the current user's registry to count down a seven-day trial. An expired trial shows a
 * dialog that can open ActivePage and then close this window three seconds later. Closing the
 * window only hides it, while the exit menu item shuts the server down and ends the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.IO.Ports;
using OpcUaGateway.Common;
using OpcUaGateway.Manager;
using System.Net.Sockets;
using OpcUaGateway.ViewModel;
using System.Windows.Controls.Primitives;
using Wpf.Ui;
using OpcUaGateway.Pages;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using Microsoft.Win32;

namespace OpcUaGateway
{
    public partial class MainWindow : Wpf.Ui.Controls.FluentWindow
    {
        public MainWindow()
        {
            Wpf.Ui.Appearance.SystemThemeWatcher.Watch(this, Wpf.Ui.Controls.WindowBackdropType.Mica, true);

            InitializeComponent();

            // Visual studio bug - the Frame doesn't display the first page right after the the creation.
            // Page is there, but component is waiting to force display - it will appear after the first navigation.
            // We want to display something right after the window is shown, so we execute navigation manually.
            Loaded += (sender, args) => RootNavigation.Navigate(typeof(Pages.ServerPage));

            // The dialog and snackbar services show their content in this window: dialogs in
            // RootContentDialog, snackbars in SnackbarPresenter.

            CommonServiceLocator.ServiceLocator.Current.GetInstance<ContentDialogService>().SetDialogHost(RootContentDialog);
            CommonServiceLocator.ServiceLocator.Current.GetInstance<SnackbarService>().SetSnackbarPresenter(SnackbarPresenter);
        }

        //检查是否合法
        private bool CheckComputer(string key)
        {
            // The string passed in is hashed with a default-key EncryptionHelper, and CheckMD5
            // decides the result by comparing that hash with the stored registration key.
            EncryptionHelper encryptionHelper = new EncryptionHelper();
            string md5String = encryptionHelper.GetMD5String(key);
            return CheckMD5(md5String);
        }

        //从配置中获取注册码，看看是否激活过
        private bool CheckMD5(string MD5String)
        {
            string key = string.Empty;
            ConfigManager configManager = new ConfigManager();

            key = configManager.GetRegistKey();

            // With no stored registration key, the machine counts as not activated, so
            // Window_Loaded takes the trial path.
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            // The stored key is decrypted with KeyA, not the default key used for the computer
            // info, and it must equal the MD5 text exactly.
            EncryptionHelper encryptionHelper = new EncryptionHelper(EncryptionKeyEnum.KeyA);
            string decryptKey = encryptionHelper.DecryptString(key);
            if (MD5String == decryptKey)
            {
                return true;
            }
            return false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string computerInfo = ComputerInfo.GetComputerInfo();
            EncryptionHelper encryptionHelper = new EncryptionHelper();
            // The value that gets hashed is the encrypted computer info, not the raw text, so a
            // registration key can only match this encrypted form.
            string value = encryptionHelper.EncryptString(computerInfo);
            AboutViewModel aboutViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<AboutViewModel>();
            ServerViewModel serverViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<ServerViewModel>();
            //如果没激活过
            if (!CheckComputer(value))
            {
                //读取试用期剩余时间
                aboutViewModel.CanUseDay = GetRemainingDays();
                // Any positive count starts the server and reports the days left, while zero falls
                // through to the activation prompt and the server is never started.
                if (aboutViewModel.CanUseDay > 0)
                {
                    serverViewModel.StartServer();
                    //如果试用期未过,则显示试用剩余天数提示
                    Dispatcher.Invoke(() => ExpireWarning(aboutViewModel.CanUseDay));
                    return;
                }
                //弹出激活窗口

                Dispatcher.Invoke(ActiveWarn);
            }
            else
            {
                //激活了则直接自动启动OPCUA服务/
                aboutViewModel.IsActive = true;
                serverViewModel.StartServer();
            }
        }

        /// <summary>
        /// 获取本地license剩余天数,共获取试用天数7天
        /// </summary>
        /// <returns></returns>
        private int GetRemainingDays()
        {
            //打开写注册表句柄
            RegistryKey registryKeyreg = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PribeTia", true);
            RegistryKey registryKeyreg2;
            DateTime toDay = DateTime.Now;

            EncryptionHelper encryptionHelper = new EncryptionHelper(EncryptionKeyEnum.KeyA);

            // On first run the UsingTime subkey is created and the current time is stored
            // encrypted, which grants the full 7 days.
            if ((registryKeyreg2 = registryKeyreg.OpenSubKey(@"UsingTime", true)) == null)
            {
                registryKeyreg.CreateSubKey(@"UsingTime");//查询不到则创建文件夹
                registryKeyreg2 = registryKeyreg.OpenSubKey(@"UsingTime", true);
                string today = toDay.ToString("yyyy-MM-dd HH:mm:ss");
                registryKeyreg2.SetValue("StartingTime", encryptionHelper.EncryptString(today));//写的时候把时间加密
                return 7;
            }

            string strTime = (string)registryKeyreg2.GetValue("StartingTime");//获取启动时间,注册表获取值
            DateTime instalTime;
            // If the stored value does not decrypt to a parseable date, the trial restarts from
            // now.
            if (!DateTime.TryParse(encryptionHelper.DecryptString(strTime), out instalTime))
            {
                string today = toDay.ToString("yyyy-MM-dd HH:mm:ss");
                registryKeyreg2.SetValue("StartingTime", encryptionHelper.EncryptString(today));//自定义值，表示安装的时间
                return 7;
            }
            // Days truncates toward zero. A start time 2 days 20 hours ago gives 2, so 7 - 2 = 5
            // days remain.
            int differcount = (int)(toDay - instalTime).Days;
            if (differcount < 0) //如果是负天数，表示电脑日期修改了
            {
                string today = toDay.ToString("yyyy-MM-dd HH:mm:ss");
                registryKeyreg2.SetValue("StartingTime", encryptionHelper.EncryptString(today));//自定义值，表示安装的时间
                return 7;
            }

            // Exactly 7 elapsed days already gives 0 through the last line, so this branch only
            // handles 8 days or more. Both cases end the trial.
            if (differcount > 7)
            {
                return 0;
            }
            return 7 - differcount;
        }

        /// <summary>
        /// 0天过期激活界面
        /// </summary>
        /// <returns></returns>
        private async Task ActiveWarn()
        {
            var messageBox = new Wpf.Ui.Controls.MessageBox
            {
                Title = Resource.Warning,
                Content = Resource.ExpireWarning3,
                IsPrimaryButtonEnabled = true,
                PrimaryButtonText = Resource.Activation,
                CloseButtonText = Resource.Close
            };
            // The dialog is awaited, so the branches below run only after the user has responded.
            var result = await messageBox.ShowDialogAsync();
            if (result == Wpf.Ui.Controls.MessageBoxResult.Primary)
            {
                //跳转激活页面
                var activeForm = new ActivePage();
                activeForm.Show();
                // The main window is collapsed rather than closed while the activation window is
                // shown.
                this.Visibility = Visibility.Collapsed;

                // ExitAfter3S runs on a pool thread, so its sleep does not block the UI thread
                // that the activation window needs.
                Task.Run(ExitAfter3S);
            }
            else if (result == Wpf.Ui.Controls.MessageBoxResult.None)
            {
                // A None result ends the whole process at once with exit code 0.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// 显示激活倒计时界面
        /// </summary>
        /// <returns></returns>
        private async Task ExpireWarning(int canUseDay)
        {
           
            // Resource.ExpireWarning serves as a format string whose single argument is the
            // remaining day count.
            await new Wpf.Ui.Controls.MessageBox
            {
                Title = Resource.Warning,
                Content = string.Format(Resource.ExpireWarning, canUseDay),
                CloseButtonText = Resource.Close
            }.ShowDialogAsync();
        }
        private void ExitAfter3S()
        {
            // The three-second wait blocks only the pool thread that Task.Run started.
            Thread.Sleep(3000);
            // 更新UI需要在主线程中进行
            Dispatcher.Invoke(ExitProgram);
        }

        /// <summary>
        /// 程序退出
        /// </summary>
        private void ExitProgram()
        {
            // Close raises the Closing event, so the final outcome depends on the Closing handler
            // attached to this window.
            Close();
        }

        /// <summary>
        /// 点击后打开界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleWindow_Click(object sender, RoutedEventArgs e)
        {
            // 打开主窗口
            this.Show();
        }
        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            //断开OPC服务
            ServerViewModel serverViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<ServerViewModel>();
            // The server is shut down and the tray icon is disposed before Environment.Exit, which
            // ends the process without raising this window's Closing event.
            serverViewModel.ShutdownServer();
            if (_taskbarIcon != null)
            {
                _taskbarIcon.Dispose();
            }
            // 退出程序
            Environment.Exit(0);
        }
        /// <summary>
        /// Cancelling the close keeps the window object alive, so ToggleWindow_Click can bring it
        /// back with Show.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //拦截关闭事件，
            this.Hide();
            //隐藏后可通过任务栏图标打开
            e.Cancel = true;
        }
    }
}
