/*
 * Holds Chinese log texts about device connection, loss and recovery, plus three English fragments
 * used to recognise kinds of communication failure.
 */
namespace OpcUaGateway.SCADA
{
    /// <summary>
    /// 设备采集的日志文字，以及用来识别通信异常的消息片段
    /// </summary>
    public static class Strings
    {
        public const string Device = "设备";
        public const string ConnectedSuccess = "连接成功";
        public const string LostConnect = "断开连接";
        public const string CollectionNode = "采集节点";
        public const string Recover = "恢复";
        /// <summary>
        /// Ends with a colon, so the exception text is meant to follow it.
        /// </summary>
        public const string Exception = "异常：";

        /// <summary> 应答超时的异常消息所含文字 </summary>
        public const string TimeOutException = "timed out";
        /// <summary> 应答字节不足的异常消息所含文字 </summary>
        public const string NotReadUsefulNumberOfBytesException = "useful number of bytes";
        /// <summary> 连接被对方关闭的异常消息所含文字 </summary>
        public const string ForciblyClosed = "forcibly closed";
    }
}
