namespace OpcUaGateway.SCADA
{
    /// <summary>
    /// 数据节点处理任务
    /// </summary>
    public interface IDataJob
    {
        /// <summary>
        /// Handles the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        void Handle(Node node);
    }
}
