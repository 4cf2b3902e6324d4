/*
 * Carries the outcome of an RFID read: the result strings, the channel range that was read and the
 * raw bytes.
 */
using System;
using System.Collections.Generic;

namespace Ptl.Device
{
    public class RfidReadEventargs : EventArgs
    {
        private List<string> _result;

        private byte _startChannel;

        private byte _channelNumbers;

        private byte[] _data;

        /// <summary>
        /// Stores the list and array references as given, so later changes made by the raising code
        /// are visible to handlers.
        /// </summary>
        public RfidReadEventargs(List<string> args, byte startChannel, byte channelNumbers, byte[] data)
        {
            Result = args;
            StartChannel = startChannel;
            ChannelNumbers = channelNumbers;
            Data = data;
        }

        public List<string> Result
        {
            get { return _result; }
            private set { _result = value; }
        }

        public byte StartChannel
        {
            get { return _startChannel; }
            private set { _startChannel = value; }
        }

        public byte ChannelNumbers
        {
            get { return _channelNumbers; }
            private set { _channelNumbers = value; }
        }

        public byte[] Data
        {
            get { return _data; }
            private set { _data = value; }
        }
    }
}
