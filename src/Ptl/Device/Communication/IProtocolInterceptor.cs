/*
 * PrepareRequestWrapDatas is called with the request length first, because its result is an
 * argument to both the response prefix and suffix length queries.
 */
namespace Ptl.Device.Communication
{
    public interface IProtocolInterceptor
    {
        ProtocolInterceptorRequestWrapDatas PrepareRequestWrapDatas(int requestDataLength);
        int GetResponsePrefixLength(int requestDataLength, ProtocolInterceptorRequestWrapDatas requestWrapDatas);
        int GetResponseSuffixLength(int requestDataLength, ProtocolInterceptorRequestWrapDatas requestWrapDatas);
    }
}
