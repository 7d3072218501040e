/*
 * Holds configuration keys, the saved language codes with their display names, and the localized
 * text shown once the server has started.
 */
namespace OpcUaGateway.Manager
{
    /// <summary>
    /// 配置项的键：每个键与 ConfigViewModel 中保存它的属性同名
    /// </summary>
    public static class Cons
    {
        public const string AnonymousToken = "AnonymousToken";
        public const string UserToken = "UserToken";
        public const string CertToken = "CertToken";
        public const string AnonymousOnlyRead = "AnonymousOnlyRead";
        public const string OpcUaServerPort = "OpcUaServerPort";
        public const string Language = "Language";

        /// <summary> 保存的语言值 </summary>
        public const string Cn = "cn";
        /// <summary>
        /// Saved values are short codes, while LanZhCN and LanEnUS are what the selector shows, so
        /// a choice must be mapped between the two.
        /// </summary>
        public const string En = "en";
        /// <summary> 语言下拉项 </summary>
        public const string LanZhCN = "简体中文";
        public const string LanEnUS = "English";

        /// <summary> 服务启动成功时的状态文字 </summary>
        public static string Started => OpcUaGateway.Language.Strings.ServerViewModel_2;
    }
}
