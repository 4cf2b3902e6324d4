/*
 * Contract for a connection that sends protocols to devices. Broadcast and multicast protocols go
 * out without an address, while unicast ones take a target address byte; each kind has a void form
 * and a form that returns a parsed result. Connected is a nullable bool, so it has a third state,
 * null, beside true and false. The client is disposable.
 */
using System;
using Ptl.Device.Communication.Protocol.Broadcast;
using Ptl.Device.Communication.Protocol.Multicast;
using Ptl.Device.Communication.Protocol.Unicast;

namespace Ptl.Device.Communication
{
    public interface ICommunicationClient : IDisposable
    {
        string Name { get; }
        bool? Connected { get; }
        event EventHandler ConnectedChanged;
        event EventHandler<ConnectionErrorEventArgs> ConnectionError;
        void Execute(IBroadcastProtocol protocol); 
        TResult Execute<TResult>(IBroadcastProtocol<TResult> protocol);
        void Execute(IMulticastProtocol protocol);
        TResult Execute<TResult>(IMulticastProtocol<TResult> protocol);
        /// <summary>
        /// SpecialAddress sets the unicast range at 0x01 to 0xf7.
        /// </summary>
        void Execute(byte address, IUnicastProtocol protocol);
        TResult Execute<TResult>(byte address, IUnicastProtocol<TResult> protocol);
    }
}
