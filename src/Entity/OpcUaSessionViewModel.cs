/*
 * Holds the details of one session as bindable properties for display. Every property except
 * IsExist writes through the base class's SetProperty, while IsExist uses a plain field setter.
 * The last contact time is kept as text rather than as a date value.
 */
using OpcUaGateway.ViewModel;
using System;

namespace OpcUaGateway.Entity
{
    public class OpcUaSessionViewModel: ViewModelBase
    {
        private int hashCode;
        /// <summary>
        /// hashcode
        /// </summary>
        public  int HashCode
        {
            get { return hashCode; }
            set { SetProperty(ref hashCode, value); }
        }
        private string sessionName;
        /// <summary>
        /// 会话名称
        /// </summary>
        public  string SessionName
        {
            get { return sessionName; }
            set { SetProperty(ref sessionName, value); }
        }

        private string displayName;
        /// <summary>
        /// 显示名称
        /// </summary>
        public  string DisplayName
        {
            get { return displayName; }
            set { SetProperty(ref displayName, value); }
        }
        private string clientId;
        /// <summary>
        /// 客户端Id
        /// </summary>
        public  string ClientId
        {
            get { return clientId; }
            set { SetProperty(ref clientId, value); }
        }

        private string cientEndpoint;

        /// <summary>
        /// 客户端地址
        /// </summary>
        public  string CientEndpoint
        {
            get { return cientEndpoint; }
            set { SetProperty(ref cientEndpoint, value); }
        }
        /// <summary>
        /// Kept as a string, so any time formatting has to happen before it is assigned.
        /// </summary>
        private string clientLastContactTime;
        /// <summary>
        /// 客户端最后一次连接时间
        /// </summary>
        public  string ClientLastContactTime
        {
            get { return clientLastContactTime; }
            set { SetProperty(ref clientLastContactTime, value); }
        }

        private bool isExist;

        /// <summary>
        /// 是否存在
        /// </summary>
        public bool IsExist
        {
            get { return isExist; }
            set { isExist = value; }
        }
    }
}
