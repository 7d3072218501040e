/*
 * Carries the result code and activation code of an activation request.
 */
namespace OpcUaGateway.Entity
{
    /// <summary>
    /// 激活码请求结果
    /// </summary>
    public class ActivationResponse
    {
        public int code { get; set; }

        public string activationcode { get; set; }
    }
}
