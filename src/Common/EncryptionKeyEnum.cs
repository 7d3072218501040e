namespace OpcUaGateway.Common
{
    /// <summary>
    /// EncryptionHelper 使用的密钥
    /// </summary>
    public enum EncryptionKeyEnum
    {
        KeyA,
        KeyB
    }
}
