/*
 * Supplies the About view with the assembly version and an expiry message. Setting CanUseDay, or
 * setting IsActive to true, rewrites ExpireWarning from localized resources, so whichever of these
 * is set last decides the message shown. IsExpire is stored without side effects.
 */
namespace OpcUaGateway.ViewModel
{
    public class AboutViewModel : ViewModelBase
    {
        private bool isActive;
        public string Version
        {
            get
            {
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return version.Major + "."
                    + version.Minor + "."
                    + version.Build;
            }
        }

        private string expireWarning;
        /// <summary>
        /// 激活状态变化后提示信息改变
        /// </summary>
        public bool IsActive
        {
            set
            {
                // Setting false leaves the current message untouched.
                if (value)
                {
                    ExpireWarning = Resource.ExpireWarning3;
                }
                SetProperty(ref isActive, value);
            }
            get
            {
                return isActive;
            }
        }

        /// <summary>
        /// 过期提醒信息Propertiy
        /// </summary>
        public string ExpireWarning
        {
            set
            {
                SetProperty(ref expireWarning, value);
            }
            get
            {
                return expireWarning;
            }
        }
        private int canUseDay;
        /// <summary>
        /// 剩余使用时间，改变说明信息
        /// </summary>
        public int CanUseDay
        {
            set
            {
                // Zero days selects its own message. Any other count, for example 15, is formatted
                // into ExpireWarning1 as 15.
                if (value == 0)
                {
                    ExpireWarning = Resource.ExpireWarning2;
                }
                else
                {
                    ExpireWarning = string.Format(Resource.ExpireWarning1, value);
                }
                // The message changes before the day count is stored.
                SetProperty(ref canUseDay, value);
            }
            get
            {
                return canUseDay;
            }
        }
        private bool isExpire;
        /// <summary>
        /// 软件是否过期
        /// </summary>
        public bool IsExpire
        {
            set
            {
                SetProperty(ref isExpire, value);
            }
            get
            {
                return isExpire;
            }
        }
    }
}
