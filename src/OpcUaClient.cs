/*
 * Wraps an OPC UA client connection in a session-level API for the gateway. ConnectServer opens
 * the channel, discovers endpoints, and creates and activates a session either anonymously or with
 * UserIdentity. It then re-creates the monitored items remembered in MonitoredItemCreateList.
 * AddSubscription registers a node with a callback under a sequential client handle, and
 * NotifyDataChangeNotifications routes incoming values back to that callback by handle. Read and
 * Write turn node strings into NodeIds and map status codes to values, booleans or exceptions, and
 * Disconnect deletes the subscription before closing.
 */
using App.Localization;

namespace OpcUaGateway
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using OpcUaGateway.Core;
    using System.Security.Cryptography.X509Certificates;

    public class OpcUaClient : Client, IDisposable
    {
        /// <summary>
        /// Subscription id returned by CreateSubscription and used when creating monitored items.
        /// It stays 0 until a subscription is created, and Disconnect only deletes a subscription
        /// when the id is non-zero.
        /// </summary>
        private uint subscriptionId;

        /// <summary>
        /// 用户名和密码
        /// </summary>
        private UserIdentity userIdentity;
        /// <summary>
        /// Maps each client handle to its callback and serves as the lookup table for data-change
        /// notifications. It is null until the first subscription is set up on this client.
        /// </summary>
        private IDictionary<uint, Action<object>> MonitoredItemCreateResultList;
        /// <summary>
        /// Remembered requests with their callbacks, which CreateSubscribe replays after each
        /// successful connect so that subscriptions are restored on reconnect.
        /// </summary>
        public IDictionary<MonitoredItemCreateRequest, Action<object>> MonitoredItemCreateList;


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="target">目标地址</param>
        /// <param name="port">目标端口</param>
        /// <param name="timeout">超时时间</param>
        public OpcUaClient(String target, int port, int timeout = 200): base(target, port, timeout, 262144)
        {
        }

        #region 属性
        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool IsConnected
        {
            // Checks the transport first, then reads the Value attribute of one fixed node in
            // namespace 0. Only a Good service result counts as connected, and any exception
            // reports false.
            get
            {
                try
                {
                    if (!base.IsConnected)
                    {
                        return false;
                    }
                    //创建ReadValue类型的数组
                    ReadValueId[] ReadValueIds =
                    {
                        new ReadValueId(new NodeId((ushort) 0, 2256), NodeAttribute.Value, null,
                            new QualifiedName((ushort) 0, (string)null))
                    };
                    DataValue[] results;
                    if (Read(ReadValueIds, out results) == StatusCode.Good)
                    {
                        return true;
                    }
                    return false;
                }
                catch(Exception)
                {
                    return false;
                }
            }
        }

        public UserIdentity UserIdentity { set { userIdentity = value; } get { return userIdentity; } }

        #endregion

        #region 用于客户端连接OPC服务器使
        /// <summary>
        /// 连接Opc服务器
        /// </summary>
        /// <returns>状态代码</returns>
        public StatusCode Connect()
        {
            // A true result maps to Good and false (session creation failed) maps to
            // BadNotConnected; exceptions from ConnectServer pass through unchanged.
            return ConnectServer() ? StatusCode.Good : StatusCode.BadNotConnected;
        }

        /// <summary>
        /// 连接服务器
        /// </summary>
        /// <returns>连接成功为true否则为false</returns>
        public bool ConnectServer()
        {
            //设置应用所需信息
            ApplicationDescription ClientDescription = new ApplicationDescription(
                StringTable.CachedString1329(),
                StringTable.CachedString1330(),
                new LocalizedText("Session0"),   //应用名称
                ApplicationType.Client, //客户端类型是Client
                null,
                null,
                null);


            ApplicationDescription[] Servers = null;
            EndpointDescription[] EndpointDescriptions = null;
            //连接到远程指定IP地址和端口号的terminal，如果已经连接则断开连接
            if (base.IsConnected)
                base.Disconnect();

            // Each connect starts from a fresh transport because an existing one was disconnected
            // above. Channel setup and server and endpoint discovery then run with no message
            // security.
            StatusCode result = base.Connect();
            if (result == StatusCode.Good)
            {
                #region 获取服务信息
                //安全会话
                OpenSecureChannel(MessageSecurityMode.None, SecurityPolicy.None, null);
                //获取服务器描述信息对象
                FindServers(out Servers, new string[] { "none" });
                //获取终端描述信息对象
                GetEndpoints(out EndpointDescriptions, new string[] { "none" });
                #endregion
            }
            else
            {
                // A transport failure throws, while a failed CreateSession below returns false, so
                // callers must handle both outcomes.
                throw new Exception("服务器连接错误：" + result.ToString());
            }
            #region 建立会话
            //创建会话，获取会话句柄
            result = CreateSession(ClientDescription, "Session0", 120);
            // Activation needs the policy id of an endpoint that offers the matching token type,
            // taken from EndpointDescriptions filled by GetEndpoints. First throws
            // InvalidOperationException when no endpoint offers that token type.
            if (result == StatusCode.Good)
            {
                #region 激活会话
                //会话有两种模式：1、匿名会话；2、已知用户会话
                if (UserIdentity == null)
                {
                    //匿名会话
                    //User identity on session creation
                    //获取数组中第一个终端描述信息，满足具有匿名用户令牌
                    EndpointDescription endpoint = EndpointDescriptions.Where(e => e.UserIdentityTokens.Any(userTokenPolicy =>
                    userTokenPolicy.TokenType == UserTokenType.Anonymous)).First();
                    //获取匿名用户令牌的策略ID
                    String policyId = endpoint.UserIdentityTokens.Where(x => x.TokenType == UserTokenType.Anonymous).First().PolicyId;
                    //激活会话
                    result =
                        ActivateSession(new UserIdentityAnonymousToken(
                            policyId), new string[] { "none" });
                }
                else
                {
                    //已知用户会话
                    //获取数组中第一个终端描述信息，满足具有用户名令牌
                    EndpointDescription endpoint = EndpointDescriptions.Where(e => e.UserIdentityTokens.Any(userTokenPolicy =>
                    userTokenPolicy.TokenType == UserTokenType.UserName)).First();

                    //获取用户名令牌的策略ID
                    String policyId = endpoint.UserIdentityTokens.First(x => x.TokenType == UserTokenType.UserName).PolicyId;


                    //使用当前用户创建身份令牌激活会话
                    result =
                        ActivateSession(new UserIdentityUsernameToken(policyId,
                            UserIdentity.UserName,
                            new UTF8Encoding().GetBytes(UserIdentity.Password), null),
                            new string[] { "none" });
                }
                // Subscriptions are rebuilt only after activation succeeds, because
                // CreateSubscribe issues its service calls on the active session.
                if(result == StatusCode.Good)
                {
                    CreateSubscribe();
                    return true;
                }
                else
                {
                    throw new Exception("服务器连接错误：" + result.ToString());
                }
                #endregion
            }
            else
            {
                return false;
            }
            #endregion
        }
        
        /// <summary>
        /// 创建订阅
        /// </summary>
        private void CreateSubscribe()
        {
            // When nothing is remembered, no subscription is created here, and AddSubscription
            // creates one lazily instead.
            if (MonitoredItemCreateList != null && MonitoredItemCreateList.Count > 0)
            {
                MonitoredItemCreateResultList = new Dictionary<uint, Action<object>>();
                IDictionary<MonitoredItemCreateRequest, Action<object>> newMonitoredItemCreateList = new Dictionary<MonitoredItemCreateRequest, Action<object>>();
                // Runs the same create, enable-publishing and modify sequence as AddSubscription,
                // which yields a new subscriptionId for this session.
                CreateSubscription(0, 1000, true, 0, out subscriptionId);

                uint[] subscriptionIds;
                SetPublishingMode(true, new uint[] { subscriptionId }, out subscriptionIds);

                uint revisedTimeout;
                ModifySubscription(subscriptionId, 0, 100, true, 0, out revisedTimeout);

                MonitoredItemCreateResult[] results;
                foreach (KeyValuePair<MonitoredItemCreateRequest, Action<object>> monitoredItem in MonitoredItemCreateList)
                {
                    // Handles are numbered 1, 2, 3 in enumeration order, so the third remembered
                    // request gets handle 3. This matches the handle AddSubscription stored in its
                    // MonitoringParameters when entries come back in the order they were added.
                    uint clientHandle = (uint)(MonitoredItemCreateResultList.Count + 1);
                    CreateMonitoredItems(subscriptionId, TimestampsToReturn.Both, new MonitoredItemCreateRequest[] { monitoredItem.Key }, out results);

                    this.MonitoredItemCreateResultList.Add(clientHandle, monitoredItem.Value);
                    newMonitoredItemCreateList.Add(monitoredItem.Key, monitoredItem.Value);
                }
                // Replaces the list with a copy that holds the same requests and callbacks.
                MonitoredItemCreateList = newMonitoredItemCreateList;
            }
        }

        /// <summary>
        /// 添加订阅
        /// </summary>
        public void AddSubscription(string tag, Action<object> callback)
        {
            // TryParse yields null for a tag it cannot parse, and such a tag is rejected before
            // any service call.
            NodeId nodeId = NodeId.TryParse(tag);

            if (nodeId == null)
            {
                throw new Exception(tag + "变量无法解析");
            }
            // A null handle table means no subscription exists on this client yet, so one is
            // created first; later calls reuse subscriptionId.
            if (this.MonitoredItemCreateResultList == null)
            {
                CreateSubscription(0, 1000, true, 0, out subscriptionId);

                uint[] subscriptionIds;
                SetPublishingMode(true, new uint[] { subscriptionId }, out subscriptionIds);

                uint revisedTimeout;
                ModifySubscription(subscriptionId, 0, 100, true, 0, out revisedTimeout);
            }
            if (this.MonitoredItemCreateResultList == null)
            {
                this.MonitoredItemCreateResultList = new Dictionary<uint, Action<object>>();
            }
            if (this.MonitoredItemCreateList == null)
            {
                this.MonitoredItemCreateList = new Dictionary<MonitoredItemCreateRequest, Action<object>>();
            }
            // Takes the next sequential handle: with two items already registered, the new one
            // gets 3. The same number goes into both the request and the lookup table, so
            // notifications can be matched back to the callback.
            uint clientHandle = (uint)(this.MonitoredItemCreateResultList.Count + 1);
            MonitoredItemCreateRequest monitoredItemCreate = new MonitoredItemCreateRequest(
                new ReadValueId(nodeId, NodeAttribute.Value, null, new QualifiedName()),
                MonitoringMode.Reporting, // 监控模式（采样和报告）  
                new MonitoringParameters(
                    clientHandle,
                    100,  // 采样间隔
                    null,
                    2,
                    true
                ));

            MonitoredItemCreateResult[] results;
            CreateMonitoredItems(subscriptionId, TimestampsToReturn.Both, new MonitoredItemCreateRequest[] { monitoredItemCreate }, out results);
           
            // Stored twice: by handle for dispatch, and with its request so that CreateSubscribe
            // can replay it after a reconnect.
            this.MonitoredItemCreateResultList.Add(clientHandle, callback);
            this.MonitoredItemCreateList.Add(monitoredItemCreate, callback);

        }

        /// <summary>
        /// 数据改变订阅事件回调
        /// </summary>
        /// <param name="subscrId">订阅ID</param>
        /// <param name="clientHandles">订阅变量客户端句柄</param>
        /// <param name="notifications">改变的变量</param>
        public override void NotifyDataChangeNotifications(uint subscrId, uint[] clientHandles, DataValue[] notifications)
        {
            // clientHandles and notifications are parallel arrays. Each value is passed to the
            // callback registered under its handle, and handles with no entry are ignored.
            for (int index = 0; index < clientHandles.Length; index++)
            {
                if (MonitoredItemCreateResultList.ContainsKey(clientHandles[index]))
                {
                    MonitoredItemCreateResultList[clientHandles[index]]?.Invoke(notifications[index].Value);
                }
            }
        }

        /// <summary>
        /// 事件订阅（开发专享）（暂时没什么用）
        /// </summary>
        /// <param name="subscrId">订阅ID</param>
        /// <param name="clientHandles">订阅事件客户端句柄</param>
        /// <param name="notifications">改变的事件</param>
        public override void NotifyEventNotifications(uint subscrId, uint[] clientHandles, object[][] notifications)
        {
            for (int index = 0; index < clientHandles.Length; index++)
            {
                // Writes one console line per handle, with that event's fields joined by commas.
                Console.WriteLine("订阅号：{0} / 事件：{1} / {2}", subscrId, clientHandles[index], string.Join(",", notifications[index]));
            }
        }
        #endregion

        #region 用于客户端读取服务器变量
        /// <summary>
        /// 根据变量名读取变量
        /// </summary>
        /// <param name="stringIdentity">变量名称</param>
        /// <returns>变量的值</returns>
        public object Read(String stringIdentity)
        {
            ReadValueId[] ReadValueIds =
            {
                new ReadValueId(NodeId.TryParse(stringIdentity), NodeAttribute.Value, null,
                    new QualifiedName((ushort) 0, (string)null))
            };
            DataValue[] results;
            StatusCode result = Read(ReadValueIds, out results);
            // Status is checked at two levels: a non-Good service result throws as a read error,
            // and a value whose own StatusCode is neither null nor Good throws as a data-quality
            // error.
            if (result == StatusCode.Good)
            {
                if (results[0].StatusCode == null
                    || results[0].StatusCode == StatusCode.Good)
                {
                    return results[0].Value;
                }
                else
                {
                    throw new Exception("数据质量问题：" + ((StatusCode)results[0].StatusCode).ToString());
                }
            }
            else
            {
                throw new Exception("读取错误：" + result.ToString());
            }
        }

        /// <summary>
        /// 根据变量名数组读取数组
        /// </summary>
        /// <param name="stringIdentityArr">变量名称</param>
        /// <returns>变量值的数组，读取失败为null</returns>
        public object[] Read(String[] stringIdentityArr)
        {
            // Values come back in the same order as the names. Unlike the single-name overload,
            // per-value status codes are not checked, and a failed service call returns null
            // instead of throwing.
            ReadValueId[] ReadValueIds = new ReadValueId[stringIdentityArr.Length];
            int index = 0;
            foreach (string element in stringIdentityArr)
            {
                ReadValueIds[index] = new ReadValueId(NodeId.TryParse(element), NodeAttribute.Value, null,
                    new QualifiedName((ushort) 0, (string)null));
                index = index + 1;
            }
            DataValue[] results = null;
            StatusCode result = Read(ReadValueIds, out results);
            if (result == StatusCode.Good)
            {
                object[] datavalueArr = new object[results.Length];
                for (int i = 0; i < results.Length; i++)
                {
                    datavalueArr[i] = results[i].Value;
                }
                return datavalueArr;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 用于客户端写服务器变量
        /// <summary>
        /// 改写单值节点
        /// </summary>
        /// <param name="stringIdentity">变量名称</param>
        /// <param name="value">改写的值</param>
        /// <returns>状态码</returns>
        public StatusCode Write(string stringIdentity, object value)
        {
            // The written value carries a Good status and the local time as its timestamp.
            WriteValue[] WriteValues =
            {
                new WriteValue(NodeId.TryParse(stringIdentity), NodeAttribute.Value, null,
                    new DataValue(value, StatusCode.Good, DateTime.Now))
            };
            uint[] results;
            StatusCode result = Write(WriteValues, out results);
            // When the call itself succeeds, the first per-item status code replaces the service
            // result, so a rejected write surfaces even though the service result was Good.
            if (result == StatusCode.Good && results != null && results.Length > 0)
            {
                result = (StatusCode)results[0];
            }
            return result;
        }

        /// <summary>
        /// 改写多值节点
        /// </summary>
        /// <param name="stringIdentityArr">变量名称数组</param>
        /// <param name="value">改写的值的数组</param>
        /// <returns>bool类型，true表示改写成功</returns>
        public bool Write(String[] stringIdentityArr, Object[] value)
        {
            // value is indexed by the same position as the names, so it needs at least as many
            // entries. The method returns true only when every per-item result is Good, and a
            // failed service call throws.
            WriteValue[] WriteValues = new WriteValue[stringIdentityArr.Length];
            int index = 0;
            foreach (string element in stringIdentityArr)
            {
                WriteValues[index] = new WriteValue(NodeId.TryParse(element), NodeAttribute.Value, null,
                    new DataValue(value[index], StatusCode.Good, DateTime.Now));
                index = index + 1;
            }
            uint[] results;
            StatusCode result = Write(WriteValues, out results);
            if (result == StatusCode.Good)
                return results.All(x => x == (uint)StatusCode.Good);
            else
                throw new Exception("写入错误：" + result.ToString());
        }
        #endregion

        #region 终止连接
        /// <summary>
        /// 断开连接
        /// </summary>
        /// <returns>状态</returns>
        public StatusCode Disconnect()
        {
            // The subscription is deleted before the transport is closed.
            if (subscriptionId != 0)
            {
                uint[] subscriptionIds;
                DeleteSubscription(new uint[] { subscriptionId }, out subscriptionIds);
            }
            return base.Disconnect();
        }
        /// <summary>
        /// 释放接口
        /// </summary>
        public void Dispose()
        {
            // Disposal does the same as Disconnect.
            Disconnect();
        }
        #endregion
    }

    /// <summary>
    /// 用户身份类
    /// </summary>
    public class UserIdentity
    {
        /// <summary>
        /// Credentials that ConnectServer uses when UserIdentity is set; the password is sent as
        /// UTF-8 bytes in a username token.
        /// </summary>
        private string userName;
        private string password;

        public string UserName { get { return userName; } set { userName = value; } }
        public string Password { get { return password; } set { password = value; } }

        public UserIdentity(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }
    }
}
