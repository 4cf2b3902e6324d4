using System;

namespace Ptl.Device.Communication
{
    /// <summary>
    /// 协议响应附加数据事件参数
    /// </summary>
    public class ProtocolInterceptorResponseAdditionalDataEventArgs : EventArgs
    {
        /// <summary>
        /// 请求数据前后附加数据
        /// </summary>
        private readonly ProtocolInterceptorRequestWrapDatas requestWrapDatas;

        /// <summary>
        /// 响应附加数据
        /// </summary>
        private readonly byte[] additionalData;

        /// <summary>
        /// 请求数据前后附加数据
        /// </summary>
        public ProtocolInterceptorRequestWrapDatas RequestWrapDatas
        {
            get { return this.requestWrapDatas; }
        }

        /// <summary>
        /// 响应附加数据
        /// </summary>
        public byte[] AdditionalData
        {
            get { return this.additionalData; }
        }

        /// <summary>
        /// 初始化协议响应附加数据事件参数
        /// </summary>
        /// <param name="requestWrapDatas">
        /// 请求数据前后附加数据
        /// </param>
        /// <param name="additionalData">
        /// 响应附加数据
        /// </param>
        public ProtocolInterceptorResponseAdditionalDataEventArgs(ProtocolInterceptorRequestWrapDatas requestWrapDatas, byte[] additionalData)
        {
            // Both values are stored as given, with no null checks. The wrap datas are the same
            // object the interceptor prepared for the matching request.
            this.requestWrapDatas = requestWrapDatas;
            this.additionalData = additionalData;
        }
    }

    /// <summary>
    /// 协议请求包裹数据
    /// </summary>
    public class ProtocolInterceptorRequestWrapDatas
    {
        /// <summary>
        /// 前缀数据
        /// </summary>
        private byte[] prefix;

        /// <summary>
        /// 后缀数据
        /// </summary>
        private byte[] suffix;

        /// <summary>
        /// 内部数据
        /// </summary>
        private object tag;

        /// <summary>
        /// 前缀数据
        /// </summary>
        public byte[] Prefix
        {
            // DoExecute treats a null Prefix as no prefix and adds nothing before the frame.
            get { return this.prefix; }
            set { this.prefix = value; }
        }

        /// <summary>
        /// 后缀数据
        /// </summary>
        public byte[] Suffix
        {
            // DoExecute treats a null Suffix as no suffix and adds nothing after the frame.
            get { return this.suffix; }
            set { this.suffix = value; }
        }

        /// <summary>
        /// 内部数据
        /// </summary>
        public object Tag
        {
            // Tag travels with this object, which is handed back to the response length queries
            // and events, so it can tie a response to its request.
            get { return this.tag; }
            set { this.tag = value; }
        }
    }
}
