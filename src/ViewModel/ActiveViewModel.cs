/*
 * Drives the activation view. EquipKey reads the machine key from the shared MainViewModel and, as
 * a side effect, rebuilds the two payment URL properties. ActivationCommand hands the entered code
 * to Activation, which accepts it only when the decrypted code equals an MD5 of the machine key.
 * On a match, the raw code and an encrypted expiry stamp are written under the current user's
 * SOFTWARE\OblaRexLib registry key. On the first activation, AboutViewModel is then marked active,
 * StartServer is called when ServerViewModel reports Started, and IsViewOpen is cleared.
 */
using System;
using System.Windows.Input;
using Microsoft.Win32;
using CommonServiceLocator;
using Wpf.Ui;
using Wpf.Ui.Controls;
using OpcUaGateway.Manager;
using OpcUaGateway.Common;

namespace OpcUaGateway.ViewModel
{
    /// <summary>
    /// Activation view model: validates an activation code against the machine key and, on success,
    /// writes the code and an encrypted expiry time to HKCU\SOFTWARE\OblaRexLib.
    /// </summary>
    public class ActiveViewModel : ViewModelBase
    {
        /// <summary>
        /// The getter rebuilds PayPalUrl and AliPayUrl on every read, so those two hold values only
        /// after something has read EquipKey; the command's call to Activation is one such read.
        /// </summary>
        public string EquipKey
        {
            get
            {
                var main = ServiceLocator.Current.GetInstance<MainViewModel>();
                // The machine key replaces the literal {0} left in _barCodeUrl, so it lands in the
                // data query parameter.
                PayPalUrl = string.Format(_barCodeUrl, main.EquipKey);
                // Plain concatenation with no separators: the platform key text, then the machine
                // key, then the app id.
                AliPayUrl = $"{_aliPayPlatformPublicKey}{main.EquipKey}{_aliPayAppId}";
                return main.EquipKey;
            }
            
        }
        private string _activationCode;
        public string ActivationCode
        {
            get { return _activationCode; }
            set
            {
                this.SetProperty(ref _activationCode, value);
            }
        }

        /// <summary>
        /// A stored Language entry wins and gives true only when its value equals Cons.Cn. With no
        /// stored entry the culture decides: "zh-CN" lowercases to "zh-cn", which contains "cn" and
        /// gives true, while "en-US" gives false. Each read creates a new ConfigManager and queries
        /// it again.
        /// </summary>
        public bool IsChinese
        {
            get
            {
                try
                {
                    ConfigManager manager = new ConfigManager();
                    var config = manager.GetConfig(Cons.Language);
                    if (config != null)
                    {
                        if (config.Value == Cons.Cn)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (System.Globalization.CultureInfo.CurrentCulture.Name.ToLower().Contains("cn"))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    // Any exception while reading the config or the culture falls back to Chinese.
                    return true;
                }
            }
        }
        /// <summary>
        /// Always the negation of IsChinese, so every read repeats the full config lookup.
        /// </summary>
        public bool IsEnglish
        {
            get
            {
                return !IsChinese;
            }
        }

        /// <summary>
        /// Starts true; the only place in this class that sets it false is the end of a successful
        /// first activation.
        /// </summary>
        private bool _isViewOpen = true;
        public bool IsViewOpen
        {
            get { return _isViewOpen; }
            set
            {
                this.SetProperty(ref _isViewOpen, value);
            }
        }

        /// <summary>
        /// The doubled braces escape interpolation, leaving a literal {0} for the string.Format
        /// call in EquipKey.
        /// </summary>
        private readonly string _barCodeUrl = $"http://qrcode.example:82/index.php?data={{0}}&level=2&size=3";

        private readonly string _aliPayPlatformPublicKey = "YOUR_ALIPAY_PLATFORM_PUBLIC_KEY";

        private readonly string _aliPayAppId = "YOUR_ALIPAY_APP_ID";

        private string _payPalUrl;

        public string PayPalUrl
        {
            get { return _payPalUrl; }
            set
            {
                SetProperty(ref _payPalUrl, value);
            }
        }


        private string _aliPayUrl;

        public string AliPayUrl
        {
            get { return _aliPayUrl; }
            set
            {
                SetProperty(ref _aliPayUrl, value);
            }
        }

        public ActiveViewModel()
        {
            
        }

        /// <summary>
        /// A new command object is built on every read of this property. The handler is an async
        /// lambda passed as Action&lt;object&gt;, so Execute returns at the first await rather than
        /// when activation finishes.
        /// </summary>
        public ICommand ActivationCommand { get { return new AnotherCommandImplementation(
            async(obj) =>
            {
                //判断用户有无授权
                var aboutVM = ServiceLocator.Current.GetInstance<AboutViewModel>();
                var snackbar = ServiceLocator.Current.GetInstance<SnackbarService>();

                // Null and empty input both stop here with a warning, before any decryption or
                // registry access.
                if (string.IsNullOrEmpty(this.ActivationCode))
                {
                    MessageBox uiMessageBox = new MessageBox()
                    {
                        Title = Resource.Warning,
                        Content = Resource.Warning1,
                        CloseButtonText = Resource.Close
                    };
                    await uiMessageBox.ShowDialogAsync(); return;
                }

                try
                {
                    // When Activation returns true it has already written both registry values;
                    // the region below then overwrites OblaRexAction using a time taken a moment
                    // later.
                    if (this.Activation(this.EquipKey, this.ActivationCode))
                    {
                        #region 写入授权时间

                        var key = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);
                        EncryptionHelper encipher = new EncryptionHelper(EncryptionKeyEnum.KeyA);
                        var serverTime = DateTime.Now;
                        // The expiry is 100 years after the current local time. It is formatted as
                        // a zero-padded, 24-hour, 14-character string, so stamps compare in time
                        // order as text.
                        serverTime=serverTime.AddYears(100);
                        var serverTiemStr = serverTime.ToString("yyyyMMddHHmmss");
                        RegistryKey aKey;
                        aKey = key.OpenSubKey("OblaRexLib", true);
                        // CreateSubKey's result is discarded, so the key is opened again with
                        // write access before the value is set; when the key already exists, the
                        // value is simply replaced.
                        if (aKey == null)
                        {
                            key.CreateSubKey("OblaRexLib");
                            aKey = key.OpenSubKey("OblaRexLib", true);
                            aKey.SetValue("OblaRexAction", encipher.EncryptString(serverTiemStr));
                        }
                        else
                        {
                            aKey.SetValue("OblaRexAction", encipher.EncryptString(serverTiemStr));
                        }

                        #endregion

                        // The success dialog, the StartServer call and closing the view happen
                        // only on the change from inactive to active; a valid code entered while
                        // already active just updates the registry.
                        if (!aboutVM.IsActive)
                        {
                            aboutVM.IsActive = true;
                            ServerViewModel vm = ServiceLocator.Current.GetInstance<ServerViewModel>();
                            // When the server reports started, StartServer is called again so it
                            // runs under the activated state.
                            if (vm.OpcUaStatus == Cons.Started)
                            {
                                vm.StartServer();
                            }

                            MessageBox msgBox = new MessageBox()
                            {
                                Title = Resource.Success,
                                Content = Resource.Warning2,
                                CloseButtonText = Resource.Close
                            };

                            await msgBox.ShowDialogAsync();
                            IsViewOpen = false;
                        }
                    }
                    else
                    {

                        MessageBox uiMessageBox = new MessageBox()
                        {
                            Title = Resource.Warning,
                            Content = Resource.Warning3,
                            CloseButtonText = Resource.Close
                        };
                        await uiMessageBox.ShowDialogAsync();

                    }
                }
                catch (Exception ex)
                {
                    // Exceptions raised inside the try block, from Activation, the registry writes
                    // or the dialogs, are shown with their message instead of propagating.
                    MessageBox uiMessageBox = new MessageBox()
                    {
                        Title = Resource.Warning,
                        Content = $"{Resource.Errmsg}:{ex.Message}",
                        CloseButtonText = Resource.Close
                    };
                    await uiMessageBox.ShowDialogAsync();
                }
            }
            ); } }
        /// <summary>
        /// 校验激活码，成功时写入序列号和授权时间
        /// </summary>
        /// <param name="userKey"></param>
        /// <param name="activationCode"></param>
        /// <returns></returns>
        private bool Activation(string userKey, string activationCode)
        {
            new ConfigManager();

            // The check passes only when DecryptString of the entered code returns exactly the
            // text GetMD5String produces for the machine key, both using KeyA. The comparison is
            // ordinal and case-sensitive, and a mismatch returns false with nothing written.
            EncryptionHelper encipher = new EncryptionHelper(EncryptionKeyEnum.KeyA);
            string currentUseKey = encipher.GetMD5String(userKey);
            string currentUseCode = encipher.DecryptString(activationCode);

            if (currentUseKey == currentUseCode)
            {
                var key = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);
                RegistryKey aKey;
                #region 写入序列号

                // The raw activation code, not its decrypted form, is stored as OblaRex.
                aKey = key.OpenSubKey("OblaRexLib", true);
                if (aKey == null)
                {
                    key.CreateSubKey("OblaRexLib");
                    aKey = key.OpenSubKey("OblaRexLib", true);
                    aKey.SetValue("OblaRex", activationCode);
                }
                else
                {
                    aKey.SetValue("OblaRex", activationCode);
                }

                #endregion

                #region 写入授权时间

                key = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);
                var serverTime = DateTime.Now;
                // Same 100-year yyyyMMddHHmmss expiry that the command writes, encrypted with KeyA
                // into OblaRexAction.
                var serverTiemStr = serverTime.AddYears(100).ToString("yyyyMMddHHmmss");
                aKey = key.OpenSubKey("OblaRexLib", true);
                if (aKey == null)
                {
                    key.CreateSubKey("OblaRexLib");
                    aKey = key.OpenSubKey("OblaRexLib", true);
                    aKey.SetValue("OblaRexAction", encipher.EncryptString(serverTiemStr));
                }
                else
                {
                    aKey.SetValue("OblaRexAction", encipher.EncryptString(serverTiemStr));
                }

                #endregion

                return true;
            }
            else
            {
                return false;
            }

        }

    }
}
