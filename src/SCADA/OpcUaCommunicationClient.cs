/*
 * Adapts OpcUaClient to ICommunicationClient for Node objects, addressing every read, write and
 * subscription by the node's StringIdentifier. Reads and subscription callbacks store results
 * through Node.Value, so change notifications follow from them. Writes check the array shape first
 * and turn any non-Good status into an exception. The constructor sets up user-name authentication
 * when asked, Connect opens the session, and Dispose releases the underlying client.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using OpcUaGateway.Core;

namespace OpcUaGateway.SCADA;

public class OpcUaCommunicationClient : ICommunicationClient, IDisposable
{
    private readonly OpcUaClient _client;

    /// <summary>
    ///     重连间隔
    /// </summary>
    private int _reconnect_time;

    public OpcUaCommunicationClient(string ip, int port,bool isUserToken,string username=null,string password=null)
    {
        // The third argument, 200, is OpcUaClient's timeout, the same as its default.
        _client = new OpcUaClient(ip, port, 200);

        if (isUserToken)
        {
            // User-token mode needs both a user name and a password; if either is null or empty,
            // construction fails.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                throw new Exception("身份验证模式：用户名\\密码，配置不能为空！");
            }
            _client.UserIdentity=new UserIdentity(username,password);
        }
        
    }

    public bool Connected => _client.IsConnected;

    public int ReconnectTime
    {
        get => _reconnect_time;
        set => _reconnect_time = value;
    }

    public void Connect()
    {
        _client.ConnectServer();
    }

    public void Dispose()
    {
        _client.Dispose();
    }

    public void ReadValue(Node node)
    {
        // Only StringIdentifier is used to address the node; NodeIdentifierType and
        // NumericIdentifier play no part here.
        if (string.IsNullOrEmpty(node.StringIdentifier))
        {
            throw new ArgumentNullException("节点名称为空");
        }

        // The value is assigned through the Value setter, so a reading equal to the stored value
        // raises no notification.
        node.Value = _client.Read(node.StringIdentifier);
    }

    /// <summary>
    ///     按节点id读取值，args 不使用
    /// </summary>
    public T ReadValue<T>(string stringIdentifier, int[] args)
    {
        // A T that does not match the boxed result fails the cast, so a boxed short requested as
        // int throws InvalidCastException.
        return (T)_client.Read(stringIdentifier);
    }

    /// <summary>
    ///     接收订阅通知 由事件驱动处理
    /// </summary>
    /// <param name="nodes"></param>
    public void ReceiveNotifications(List<Node> nodes)
    {
        // Nodes with any other CollectDataType are skipped.
        foreach (var node in nodes)
            if (node.CollectDataType == CollectDataType.Subscribe)
            {
                _client.AddSubscription(node.StringIdentifier, e =>
                {
                    // Each callback captures its own loop node, so notifications land on the
                    // matching Node and pass through its change detection.
                    node.Value = e;
                });
            }
    }

    /// <summary>
    ///     写入值到服务端
    /// </summary>
    /// <param name="node"></param>
    /// <param name="value"></param>
    /// <typeparam name="T"></typeparam>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="Exception"></exception>
    public void Write<T>(Node node, T value)
    {
        if (string.IsNullOrEmpty(node.StringIdentifier))
        {
            throw new ArgumentNullException("节点名称为空");
        }

        if (node.IsArrary)
        {
            // A null value makes GetType throw here, before anything is written.
            var type = value.GetType();

            if (!type.IsArray) throw new Exception("非数组类型");

            //判断数组长度是否一致
            var length = type.InvokeMember("Length", BindingFlags.GetProperty, null, value, null);
            // Length is read by reflection because T has no constraint. An ArraryLength of 4 with
            // an int[3] fails here without contacting the server.
            if (!(length is int) || (int)length != node.ArraryLength) throw new Exception("数组长度不一致");
        }

        // Non-array nodes reach the write directly, with no type or length checks.
        var status = _client.Write(node.StringIdentifier, value);

        // Any status other than Good becomes an exception naming the node.
        if (status != StatusCode.Good) throw new Exception($"{node.Name} 写入失败" + $":{status}");
    }
}
