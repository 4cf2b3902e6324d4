/*
 * Reads a range of tag blocks through an Rfid device and raises OnReaded with the returned strings
 * and raw data. The block range is checked in the property setters. For each call, Execute copies
 * BlockStart, BlockCount and TagType into a new RfidTagReader, times the exchange into per-call
 * and device statistics, and raises RaiseExecuteProtocol before the read event.
 */
using System;
using Ptl.Device;
using Ptl.Device.Communication;
using Commands;
using Execution;
using RfidReaders;
using ResponseModels;

namespace RfidReadCommands
{
    internal class RfidReadCommand : PtlCommand
    {
        #region Getter and Setters
        private byte blockStart = 1;
        public byte BlockStart
        {
            get { return blockStart; }
            // Values outside 1 to 32 are ignored and the previous start is kept, which is 1 by
            // default.
            set { if (value > 0 && value < 33) blockStart = value; }
        }

        private byte blockCount = 1;
        public byte BlockCount
        {
            get { return blockCount; }
            set
            {
                // The sum is computed as int, so it cannot wrap, and it is always above 0, which
                // leaves only the upper bound. With BlockStart 30, a count of 3 gives 33 and is
                // kept, a count of 4 gives 34 and is ignored, and 0 is accepted. Later changes to
                // BlockStart do not recheck the count.
                if (((blockStart + value) > 0) &&
                    ((blockStart + value) < 34))
                    blockCount = value;
            }
        }

        private bool isEnabled;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        /// <summary>
        /// The constructor does not set it, so it holds the enum's default until assigned.
        /// </summary>
        private Ptl.Device.PtlRfidType tagType;
        public Ptl.Device.PtlRfidType TagType
        {
            get { return tagType; }
            set { tagType = value; }
        }

        #endregion

        public RfidReadCommand(bool isEnabledValue, byte blockStartValue, byte blockCountValue)
        {
            this.IsEnabled = isEnabledValue;
            // The start must be set before the count, because the count check reads the start
            // already stored.
            this.BlockStart = blockStartValue;
            this.BlockCount = blockCountValue;
        }

        #region Excute
        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            Rfid unicastDevice = (Rfid)device;
            CommunicationStatistics cOperationStatistics = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                start = DateTime.Now;
                sw.Reset();
                sw.Start();

                RfidTagReader protocol = new RfidTagReader();
                protocol.StartPosition = this.BlockStart;
                protocol.Count = this.BlockCount;
                protocol.TagType = this.TagType;
                ProtocolResponse status =
                    communicationClient.Execute<ProtocolResponse>(device.Address, protocol);

                // Timing stops before OnReaded, so read handlers are not counted in the elapsed
                // time, though an exception from one still makes the call a failure.
                end = DateTime.Now;
                sw.Stop();
                TimeSpan et = sw.Elapsed;
                cOperationStatistics.Add(true, et);
                unicastDevice.CommunicationStatistics.Add(true, et);

                // Update event 
                unicastDevice.RaiseExecuteProtocol(new Ptl.Device.PtlDeviceExecuteProtocolEventArgs(communicationClient,
                                                protocol, start, end));

                // A null response raises no read event but still counts as a success.
                if (status != null)
                {
                    // Carries the command's current BlockStart and BlockCount, not values taken
                    // from the response.
                    Ptl.Device.RfidReadEventargs args = new Ptl.Device.RfidReadEventargs(status.Strings, BlockStart, BlockCount, status.RawData);
                    unicastDevice.OnReaded(args);
                }

                operationStatus.SetSuccess(true);
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                sw.Stop();

                if (!(ex is CommunicationClientConnectException))
                {
                    TimeSpan et = sw.Elapsed;
                    cOperationStatistics.Add(false, et);
                    unicastDevice.CommunicationStatistics.Add(false, et);
                    unicastDevice.RaiseError(new PtlDeviceErrorEventArgs(communicationClient, ex));
                }
                operationStatus.Error = ex;
            }

            operationStatus.SetStatistics(cOperationStatistics);
            return operationStatus;

        }
        #endregion
    }
}
