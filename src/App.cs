/*
 * Runs startup for the WPF application. A named mutex keyed by Constants.UniqueString lets only
 * the first running instance proceed, and a later instance shows a warning and shuts down. Startup
 * then creates the database tables through SugarDao before any configuration is read. It picks the
 * UI culture from the stored language setting, or from the operating system culture when none is
 * stored. Exit ends the whole process.
 */
using System;
using System.Windows;
using System.Threading;
using System.Globalization;
using OpcUaGateway.Common;
using OpcUaGateway.Dao;
using OpcUaGateway.Manager;
using OpcUaGateway.Entity;

namespace OpcUaGateway
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held in a static field for the application's lifetime, so the named mutex stays owned
        /// while this instance runs.
        /// </summary>
        private static Mutex Mutex;
        protected override void OnStartup(StartupEventArgs e)
        {
            Mutex = new Mutex(true, Constants.UniqueString);
            // A zero timeout tests ownership without blocking, and it fails when another process
            // already holds the named mutex.
            if (Mutex.WaitOne(0, false))
            {
                base.OnStartup(e);
            }
            else
            {
                MessageBox.Show(Resource.Warning4, Resource.Warning);
                this.Shutdown();
            }
            // The tables must exist before ConfigManager reads the language row. Any exception
            // here is swallowed, so startup continues with the default UI culture.
            try
            {
                //建表，之后才读取配置
                SugarDao.CreateTable();
                SugarDao.CreateModbusTable();
                #region 从配置文件读取语言并按最先执行的语言设置执行。
                ConfigManager manager = new ConfigManager();
                Config model = manager.GetConfig(Constants.ConfigCodeLanguage);
                if (model != null)
                {
                    if (model.Value == Constants.Chinese)
                    {
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(Constants.ZHCN);
                    }
                    else
                    {
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(Constants.EN);
                    }
                }
                else
                {
                    // With no stored language, a system culture name containing Constants.Chinese
                    // selects Chinese, and every other culture gets English.
                    if (CultureInfo.CurrentCulture.Name.ToLower().Contains(Constants.Chinese))
                    {
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(Constants.ZHCN);
                    }
                    else
                    {
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(Constants.EN);
                    }
                }
                #endregion
            }
            catch (Exception)
            {
            }
        }
        protected override void OnExit(ExitEventArgs e)
        {
            // Terminates the process with exit code 0, which also ends any foreground threads
            // still running.
            System.Environment.Exit(0);
            base.OnExit(e);
        }
    }
}
