namespace OpcUaGateway.Core
{
    /// <summary>
    /// OPC UA标准定义的用户验证类型（ID值不可更改）
    /// </summary>
    public enum UserIdentityTokenType : uint
    {
        /// <summary> 匿名登录 </summary>
        Anonymous = 321,
        /// <summary> 账号密码登录 </summary>
        UserNameIdentityToken = 324,
    }
}
