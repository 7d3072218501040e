/*
 * Presents gateway settings to the view and saves each change. The constructor loads every value
 * through ConfigManager, then subscribes to its own PropertyChanged so later edits are written
 * back one key at a time. Flags are stored as "1" or "0" and the port as decimal text. The
 * language is stored as Cons.Cn or Cons.En, while the view shows Cons.LanZhCN or Cons.LanEnUS.
 * Because the subscription comes last, the initial assignments through the setters do not write
 * the loaded values straight back.
 */
using System.Windows.Input;
using OpcUaGateway.Entity;
using OpcUaGateway.Manager;
using System.ComponentModel;
using System;

namespace OpcUaGateway.ViewModel
{
    public class ConfigViewModel : ViewModelBase
    {
        private ConfigManager _manager;
        /// <summary>
        /// Default used when no port is stored; it is also the out target of the TryParse below.
        /// </summary>
        private int _opcUaServerPort = 7718;

        public ConfigViewModel()
        {
            _manager = new ConfigManager();
            // A flag counts as enabled only when its stored value is exactly "1"; any other value,
            // such as "0" or "true", reads as false.
            AnonymousToken = _manager.GetConfigValue(Cons.AnonymousToken) == "1";
            UserToken = _manager.GetConfigValue(Cons.UserToken) == "1";
            CertToken = _manager.GetConfigValue(Cons.CertToken) == "1";
            AnonymousOnlyRead = _manager.GetConfigValue(Cons.AnonymousOnlyRead) == "1";
            var serverPort = _manager.GetConfigValue(Cons.OpcUaServerPort);
            if (!string.IsNullOrEmpty(serverPort))
            {
                // On text that is not a valid integer, TryParse writes 0 into the field: "77a8"
                // leaves the port at 0, not 7718. The assignment bypasses the property, so no
                // notification is raised.
                int.TryParse(serverPort, out _opcUaServerPort);
            }
            var tmpLanguage = _manager.GetConfigValue(Cons.Language);

            // A stored Cons.Cn selects Cons.LanZhCN and any other stored value selects
            // Cons.LanEnUS. With nothing stored, a culture name that contains "cn" once lowercased
            // picks Chinese.
            if (string.IsNullOrEmpty(tmpLanguage))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name.ToLower().Contains("cn"))
                {
                    Language =Cons.LanZhCN;
                }
                else
                {
                    Language = Cons.LanEnUS;
                }
            }
            else
            {
                if (tmpLanguage == Cons.Cn)
                {
                    Language = Cons.LanZhCN;
                }
                else
                {
                    Language = Cons.LanEnUS;
                }
            }

            PropertyChanged += ConfigViewModel_PropertyChanged;
        }

        public int OpcUaServerPort
        {
            get { return _opcUaServerPort; }
            set
            {
                this.SetProperty(ref _opcUaServerPort, value);
            }
        }

        bool _anonymousToken;

        public bool AnonymousToken
        {
            get { return _anonymousToken; }
            set
            {
                SetProperty(ref _anonymousToken, value);
            }
        }

        bool _userToken;

        public bool UserToken
        {
            get { return _userToken; }
            set
            {
                SetProperty(ref _userToken, value);
            }
        }

        bool _certToken;

        public bool CertToken
        {
            get { return _certToken; }
            set
            {
                SetProperty(ref _certToken, value);
            }
        }

        bool _anonymousOnlyRead;

        public bool AnonymousOnlyRead
        {
            get { return _anonymousOnlyRead; }
            set
            {
                SetProperty(ref _anonymousOnlyRead, value);
            }
        }

        string _language;

        public string Language
        {
            get { return _language; }
            set
            {
                SetProperty(ref _language, value);
            }
        }

        /// <summary>
        /// A new array is returned on each read; these two entries are the values the Language
        /// handler below maps back to storage.
        /// </summary>
        public string[] LanguageItems
        {
            get
            {
                return new string[] { Cons.LanZhCN, Cons.LanEnUS };
            }
        }

        /// <summary>
        /// 属性配置项修改后改变数据库的值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfigViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched against Cons constants, so a setting is saved only when
            // the constant's text equals the name raised by SetProperty; Language is matched
            // through nameof.
            if (e.PropertyName == Cons.AnonymousToken)
            {
                Config config = _manager.GetConfig(Cons.AnonymousToken);

                // A missing row is created in memory with only its Key set and is then passed to
                // Update like an existing one; each branch below repeats this get-or-create step.
                if (config == null)
                {
                    config = new Config
                    {
                        Key = Cons.AnonymousToken
                    };
                }

                config.Value = AnonymousToken ? "1" : "0";
                _manager.Update(config);

            } else if (e.PropertyName == Cons.UserToken)
            {
                Config config = _manager.GetConfig(Cons.UserToken);

                if (config == null)
                {
                    config = new Config
                    {
                        Key = Cons.UserToken
                    };
                }

                config.Value = UserToken ? "1" : "0";
                _manager.Update(config);
            }
            else if (e.PropertyName == Cons.CertToken)
            {
                Config config = _manager.GetConfig(Cons.CertToken);
                if (config == null)
                {
                    config = new Config
                    {
                        Key = Cons.CertToken
                    };
                }
                config.Value = CertToken ? "1" : "0";
                _manager.Update(config);
            }
            else if (e.PropertyName == Cons.AnonymousOnlyRead)
            {
                Config config = _manager.GetConfig(Cons.AnonymousOnlyRead);
                if (config == null)
                {
                    config = new Config
                    {
                        Key = Cons.AnonymousOnlyRead
                    };
                }
                config.Value = AnonymousOnlyRead ? "1" : "0";
                _manager.Update(config);
            }
            else if (e.PropertyName == Cons.OpcUaServerPort)
            {
                Config config = _manager.GetConfig(Cons.OpcUaServerPort);
                if (config == null)
                {
                    config = new Config
                    {
                        Key = Cons.OpcUaServerPort
                    };
                }
                // Stored as decimal text, so 7718 becomes "7718", which the constructor reads back
                // with int.TryParse.
                config.Value = OpcUaServerPort.ToString();
                _manager.Update(config);
            }
            else if (e.PropertyName == nameof(Language))
            {
                Config config = _manager.GetConfig(Cons.Language);
                if (config == null)
                {
                    config = new Config
                    {
                        Key = Cons.Language
                    };
                }
                // Cons.LanZhCN is stored as Cons.Cn and any other display value as Cons.En, the
                // reverse of the mapping in the constructor.
                config.Value = Language == Cons.LanZhCN ? Cons.Cn : Cons.En;
                _manager.Update(config);
            }
        }
    }
}
