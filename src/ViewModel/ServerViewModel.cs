/*
 * View model for the OPC UA server page. The constructor reads the port from config, builds the
 * endpoint text and prepares a background thread that mirrors the application's sessions into
 * SessionList every two seconds. StartServer stops any running server, creates a new
 * SampleApplication and Master on the port, starts a one-second timer that calls PlayRow, starts
 * the session thread the first time only, and then asks MainViewModel to start the gateway. Every
 * change to SessionList's contents is sent through the UI dispatcher.
 */
using CommonServiceLocator;
using Microsoft.Extensions.Logging;
using OpcUaGateway.Common;
using OpcUaGateway.Entity;
using OpcUaGateway.Manager;
using OpcUaGateway.Server;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Extensions;

namespace OpcUaGateway.ViewModel
{
    public class ServerViewModel : ViewModelBase
    {
        #region "Property"
        public string OpcEndpoint { get => opcEndpoint; set => SetProperty(ref opcEndpoint, value); }

        public string OpcUaStatus { get => opcUaStatus; set => SetProperty(ref opcUaStatus, value); }

        public bool IsLogin
        {
            get => isLogin; set => SetProperty(ref isLogin, value);
        }

        public int SubscriptionCount { get => subscriptionCount; set => SetProperty(ref subscriptionCount, value); }

        public string UserName { get => userName; set => SetProperty(ref userName, value); }
        #endregion


        #region "Field"
        private bool isLogin;
        private string opcUaStatus = Language.Strings.ServerViewModel_1;
        private string opcEndpoint;
        private int subscriptionCount = 0;
        private string userName;
        /// <summary>
        /// This port is used when the config has no OpcUaPort value, or one that does not parse.
        /// </summary>
        private int opcUaPort = 7718;
        /// <summary>
        /// The constructor replaces this instance with the logger it is given.
        /// </summary>
        readonly Logger log = new Logger();
        Master server;
        /// <summary>
        /// A new timer is created on each start; ShutdownServer stops the previous one.
        /// </summary>
        System.Timers.Timer timer;
        SampleApplication application;

        ObservableCollection<OpcUaSessionViewModel> opcUaSessions;
        Wpf.Ui.SnackbarService SnackbarService;
        Thread thread;

        #endregion

        /// <summary>
        /// LoadConfig runs before OpcEndpoint is set, so the endpoint text uses the configured
        /// port. The session thread is only created here and is started by StartServer.
        /// </summary>
        public ServerViewModel(Logger _log)
        {
            log = _log;
            SnackbarService = ServiceLocator.Current.GetInstance<Wpf.Ui.SnackbarService>();
            // An exception from ShowOpcUaSessions is logged and the loop goes on, so one failed
            // poll does not end the thread.
            thread =new Thread(() =>
            {
                while(true)
                {
                    try
                    {
                        this.ShowOpcUaSessions();
                    }
                    catch(Exception ex)
                    {
                        log.LogError(Language.Strings.ServerViewModel_3+ ex.Message);
                    }
                    // The two-second pause comes after each poll, whether it succeeded or not.
                    Thread.Sleep(2000);
                }
            }) { IsBackground = true };
            LoadConfig();
            OpcEndpoint = Language.Strings.OpcUaEndpoint + opcUaPort.ToString();
            
        }

        #region "Console"
        /// <summary>
        /// Each read of the property builds a new command, and its parameter is passed on and then
        /// ignored.
        /// </summary>
        public ICommand RestartOpcUaServerCommand
        {
            get
            {
                return new AnotherCommandImplementation(
                    (obj) =>
                    {
                        StartServer(obj);
                    });
            }
        }

        private void StartServer(object obj)
        {
            StartServer();

        }

        internal void StartServer()
        {
            try
            {
                // Stopping first means the old timer and server are halted before their fields are
                // replaced.
                ShutdownServer();
                application = null;
                application = new SampleApplication(log);
                // The status goes back to its starting text while the server starts, and changes
                // to another text only after Start returns without throwing.
                OpcUaStatus = Language.Strings.ServerViewModel_1;
                server = new Master(application, this.opcUaPort, 10, 30, 100, log, 1048576);
                server.Start();
                // Elapsed runs on a thread-pool thread every 1000 ms and calls PlayRow on the new
                // application.
                this.timer = new System.Timers.Timer(1000);
                timer.Elapsed += this.OnTimerElapsed;
                timer.Start();
                OpcUaStatus = Language.Strings.ServerViewModel_2;
                // The session poller keeps running across restarts, so it is started only once.
                if (thread != null && thread.ThreadState.HasFlag(System.Threading.ThreadState.Unstarted))
                {
                    thread.Start();
                }

                Task.Run(() =>
                {
                    // The delay gives the server time to settle before MainViewModel sets up the
                    // gateway from this thread-pool thread.
                    Thread.Sleep(500);
                    MainViewModel mainViewModel = ServiceLocator.Current.GetInstance<MainViewModel>();
                    mainViewModel.StartGateway();
                });
            }
            catch (Exception ex)
            {
                // A failure at any step ends up here, so the timer or the gateway task may not
                // have been started.
                OpcUaStatus = Language.Strings.ServerViewModel_3;
                log.LogError(Language.Strings.ServerViewModel_4 + ex.Message);

                ShowStartError(ex);
            }
        }

        /// <summary>
        /// The snackbar has to be shown on the UI thread, because StartServer may be called from
        /// elsewhere. Kept apart from StartServer, which runs without a window.
        /// </summary>
        private void ShowStartError(Exception ex)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                SnackbarService.Show(Language.Strings.ServerViewModel_5, ex.Message, Wpf.Ui.Controls.ControlAppearance.Danger, TimeSpan.FromSeconds(5));
            });
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Uses the application field as it stands, which StartServer replaces on each restart.
            application.PlayRow();
        }

        /// <summary>
        /// Can be called before the first start, because the null-conditional calls skip a missing
        /// timer or server.
        /// </summary>
        internal void ShutdownServer()
        {
            timer?.Stop();
            server?.Stop();
            OpcUaStatus = Language.Strings.ServerViewModel_6;
        }


        #endregion

        #region "Load Config"
        /// <summary>
        /// Example: a config value of "4840" sets the port to 4840, while an empty value or "abc"
        /// leaves the default 7718.
        /// </summary>
        private void LoadConfig()
        {
            ConfigManager configManager = new ConfigManager();
            var val = configManager.GetConfigValue(Constant.OpcUaPort);
            if (!string.IsNullOrEmpty(val) && int.TryParse(val, out int port))
            {
                opcUaPort = port;
            }
        }
        #endregion

        #region "Session Management"
        public ObservableCollection<OpcUaSessionViewModel> SessionList
        {
            get
            {
                return opcUaSessions;
            }
            set
            {
                SetProperty(ref opcUaSessions, value);
            }
        }


        /// <summary>
        /// Matches sessions by hash code in three passes: mark every row as missing, update or add
        /// a row for each current session, then remove the rows still marked missing. Example: rows
        /// A and B with sessions B and C leads to B being updated, C added and A removed.
        /// </summary>
        private void ShowOpcUaSessions()
        {
            // No application, or no sessions, means the list is emptied, on the UI thread like Add
            // and Remove below.
            if (application == null || application.OpcUaSessions == null || application.OpcUaSessions.Count <= 0)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SessionList?.Clear();
                });
                return;
            }
            if (SessionList == null)
            {
                // The list is created on the polling thread, and assigning it raises
                // PropertyChanged.
                SessionList = new ObservableCollection<OpcUaSessionViewModel>();
            }
            foreach (OpcUaSessionViewModel item in SessionList)
            {
                item.IsExist = false;
            }

            for (int i = 0; i < application.OpcUaSessions.Count; i++)
            {
                var session = application.OpcUaSessions[i];


                bool isExist = false;
                foreach (OpcUaSessionViewModel item in SessionList)
                {
                    if (item.HashCode == session.GetHashCode())
                    {
                        isExist = true;
                        item.SessionName = session.SessionName;
                        item.DisplayName = session.UserIdentityTokenType.ToString();
                        item.CientEndpoint = session.Endpoint;
                        // The contact time is formatted as year-month-day and 24-hour time, or
                        // left null when the session has none.
                        item.ClientLastContactTime = session.LastContactTime.HasValue ? session.LastContactTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : null;
                        item.IsExist = true;
                    }
                }
                if (!isExist)
                {
                    var item = new OpcUaSessionViewModel
                    {
                        HashCode = session.GetHashCode(),
                        SessionName = session.SessionName,
                        DisplayName = session.UserIdentityTokenType.ToString(),
                        CientEndpoint = session.Endpoint,
                        ClientLastContactTime = session.LastContactTime.HasValue ? session.LastContactTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : null,
                        IsExist = true
                    };
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SessionList.Add(item);
                    });
                }
            }

            // ToList takes a snapshot, so rows can be removed while this loop goes over them.
            foreach (OpcUaSessionViewModel item in SessionList.ToList())
            {
                if (item.IsExist == false)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SessionList.Remove(item);
                    });

                }
            }
        }
        #endregion
    }
}
