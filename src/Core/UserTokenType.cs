namespace OpcUaGateway.Core
{
    /// <summary> 用户登录类型（和 OpcUAClient包中保持一致！） </summary>
    public enum UserTokenType
    {
        /// <summary> 匿名登录 </summary>
        Anonymous = 0,
        /// <summary> 账号密码登录 </summary>
        UserName = 1,
        /// <summary> Ca证书登录 </summary>
        Certificate = 2,
        /// <summary> Token登录 </summary>
        IssuedToken = 3,
    }
}
