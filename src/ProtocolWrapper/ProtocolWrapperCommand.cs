/*
 * Wraps an EnableCommand in a unicast protocol command, and all of its execution is inherited from
 * the base class.
 */
using System;
using EnableCommands;
using UnicastCommands;

namespace ProtocolWrapper
{
    [Serializable]
    class ProtocolWrapperCommand : UnicastProtocolCommand
    {
        ProtocolWrapperCommand()
        {

        }
        public ProtocolWrapperCommand(EnableCommand protocol)
            : base(protocol)
        {

        }

    }
}
