namespace DataConverter.Core.Model
{
    /// <summary>
    /// 转换结果
    /// </summary>
    public class TransResponse
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string Message { get; set; }
    }
}
