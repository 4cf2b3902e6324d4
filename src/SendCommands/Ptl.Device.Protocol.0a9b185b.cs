using System;
using System.Collections.Generic;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;
using Commands;
using Execution;
using BinaryStrings;
using BinaryLists;
using BinaryStatuses;
using BinaryBytes;
using HexIdentifiers;
using RfidReaders;
using ResponseModels;


namespace SendCommands
{
    [Serializable]
    internal class SendBytePairCommand : PtlCommand
    {
        private byte firstValue;
        private byte secondValue;

        #region Getter and Setters

        public byte FirstValue
        {
            get { return firstValue; }
            set { firstValue = value; }
        }

        public byte SecondValue
        {
            get { return secondValue; }
            set { secondValue = value; }
        }

        #endregion

        #region Excute

        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            // A device that is not a PtlEleLock throws InvalidCastException here, before the try
            // block, so the caller gets that exception directly and not through the result.
            PtlEleLock unicastDevice = (PtlEleLock)device;
            string str = string.Concat(communicationClient.Name, "-", device.Address.ToString());
            CommunicationStatistics cOperationStatistics = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                // Both clocks restart right before the exchange, so the setup above is not
                // included in the measured time. DateTime values give the wall-clock times for the
                // event, and the Stopwatch gives the elapsed time for the statistics.
                start = DateTime.Now;
                sw.Reset();
                sw.Start();

                ParameterPairProtocol cs = new ParameterPairProtocol();

                // The two values are copied into the protocol object just before sending. Changing
                // the properties later does not affect a command that has already been sent.
                cs.SetFirstValue(this.FirstValue);
                cs.SetSecondValue(this.SecondValue);

                communicationClient.Execute(device.Address, (Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol)cs);

                end = DateTime.Now;
                sw.Stop();
                TimeSpan et = sw.Elapsed;
                cOperationStatistics.Add(true, et);
                // The same elapsed time goes into the per-call statistics and into the device's
                // running totals.
                unicastDevice.CommunicationStatistics.Add(true, et);

                // Update event 
                unicastDevice.RaiseExecuteProtocol(new Ptl.Device.PtlDeviceExecuteProtocolEventArgs(communicationClient,
                                                cs, start, end));

                operationStatus.SetSuccess(true);
                // InError is cleared only on success. The catch never sets it, so a failure leaves
                // whatever value it had before.
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                sw.Stop();

                // A connect failure is left out of the statistics and raises no error event. It is
                // only returned in Error. Every other exception is counted as a failed exchange
                // and raised as an error.
                if (!(ex is CommunicationClientConnectException))
                {
                    TimeSpan et = sw.Elapsed;
                    cOperationStatistics.Add(false, et);
                    unicastDevice.CommunicationStatistics.Add(false, et);
                    unicastDevice.RaiseError(new PtlDeviceErrorEventArgs(communicationClient, ex));
                }
                // The exception is returned in the result rather than rethrown, so callers must
                // check Error to see a failure.
                operationStatus.Error = ex;
            }

            // This runs on both paths. The statistics hold exactly one entry after success or any
            // failure other than a connect failure, and none after a connect failure.
            operationStatus.SetStatistics(cOperationStatistics);
            return operationStatus;
        }

        #endregion

    }
}

namespace ReadStringCommands
{
    internal class ReadLockStringCommand : PtlCommand
    {

        #region Getter and Setters

        #endregion

        #region Excute

        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            PtlEleLock unicastDevice = (PtlEleLock)device;
            string str = string.Concat(communicationClient.Name, "-", device.Address.ToString());
            CommunicationStatistics cOperationStatistics = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                start = DateTime.Now;
                sw.Reset();
                sw.Start();


                // The reply is expected to be a binary string at least eight characters long, as
                // required by the trimming below.
                BinaryStringProtocol cs =
                    new BinaryStringProtocol();
                String status =
                    communicationClient.Execute<string>(device.Address, (Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<string>)cs);

                int length = (int)unicastDevice.MinorType;
                // Keeps the rightmost MinorType characters of the reply, on the assumption the
                // reply is eight characters wide. With MinorType 3 and a reply of "00000101",
                // Substring(5, 3) gives "101". A MinorType above 8, a negative one, or a reply
                // shorter than 8 characters throws ArgumentOutOfRangeException, and the catch
                // reports that as a failed exchange even though the device did answer.
                status = status.Substring(8 - length, length);

                EleLockEventArgs het = new EleLockEventArgs();
                het.AddItem(status);
                // The button status event is raised before the stopwatch stops, so the time spent
                // in event handlers is included in the measured duration.
                unicastDevice.RaiseReadButtonStatus(het);

                end = DateTime.Now;
                sw.Stop();
                TimeSpan et = sw.Elapsed;
                cOperationStatistics.Add(true, et);
                unicastDevice.CommunicationStatistics.Add(true, et);

                // Update event 
                unicastDevice.RaiseExecuteProtocol(new Ptl.Device.PtlDeviceExecuteProtocolEventArgs(communicationClient,
                                                cs, start, end));

                operationStatus.SetSuccess(true);
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                sw.Stop();

                // Connect failures are not counted or raised, and are only returned in Error, as
                // in the other commands.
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

namespace ReadListCommands
{
    internal class ReadLockListCommand : PtlCommand
    {

        #region Getter and Setters

        #endregion

        #region Excute

        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            PtlEleLock unicastDevice = (PtlEleLock)device;
            string str = string.Concat(communicationClient.Name, "-", device.Address.ToString());
            CommunicationStatistics cOperationStatistics = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                start = DateTime.Now;
                sw.Reset();
                sw.Start();

                BinaryListProtocol cs =
                    new BinaryListProtocol();

                List<String> status =
                    communicationClient.Execute<List<string>>(device.Address, (Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<List<string>>)cs);

                EleLockEventArgs het = new EleLockEventArgs();
                int length = (int)unicastDevice.MinorType;

                foreach (string s in status)
                {
                    // Each list entry is cut to its rightmost MinorType characters, the same way
                    // the single-string reads cut theirs. One short entry throws, and then no lamp
                    // status event is raised for any entry, including the ones already added. An
                    // empty list still raises the event, with no items in it.
                    string st = s.Substring(8 - length, length); ;
                    het.AddItem(st);
                }
                // The lamp status event is raised while the stopwatch is still running, so handler
                // time is included in the measured duration.
                unicastDevice.RaiseReadLampStatus(het);

                end = DateTime.Now;
                sw.Stop();
                TimeSpan et = sw.Elapsed;
                cOperationStatistics.Add(true, et);
                unicastDevice.CommunicationStatistics.Add(true, et);

                // Update event 
                unicastDevice.RaiseExecuteProtocol(new Ptl.Device.PtlDeviceExecuteProtocolEventArgs(communicationClient,
                                                cs, start, end));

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

namespace s7L4evosaZ5wOSCRovN
{
    internal class ReadLockStatusCommand : PtlCommand
    {

        #region Excute

        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            PtlEleLock unicastDevice = (PtlEleLock)device;
            string str = string.Concat(communicationClient.Name, "-", device.Address.ToString());
            CommunicationStatistics cOperationStatistics = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                start = DateTime.Now;
                sw.Reset();
                sw.Start();

                BinaryStatusProtocol cs =
                    new BinaryStatusProtocol();
                String status =
                    communicationClient.Execute<string>(device.Address, (Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<string>)cs);

                int length = (int)unicastDevice.MinorType;
                // Same trimming as the other lock reads: an eight-character reply keeps its last
                // MinorType characters. A reply that does not match that width throws, and the
                // exchange is then counted as failed.
                status = status.Substring(8 - length, length);

                EleLockEventArgs het = new EleLockEventArgs();
                het.AddItem(status);
                unicastDevice.RaiseReadStatus1(het);

                end = DateTime.Now;
                sw.Stop();
                TimeSpan et = sw.Elapsed;
                cOperationStatistics.Add(true, et);
                unicastDevice.CommunicationStatistics.Add(true, et);

                // Update event 
                unicastDevice.RaiseExecuteProtocol(new Ptl.Device.PtlDeviceExecuteProtocolEventArgs(communicationClient,
                                                cs, start, end));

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

namespace ReadLineCommands
{
    [Serializable]
    internal class ReadLockLineCommand : PtlCommand
    {

        #region Excute

        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            PtlEleLock unicastDevice = (PtlEleLock)device;
            string str = string.Concat(communicationClient.Name, "-", device.Address.ToString());
            CommunicationStatistics cOperationStatistics = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                start = DateTime.Now;
                sw.Reset();
                sw.Start();

                BinaryByteProtocol cs =
                    new BinaryByteProtocol();
                String status =
                    communicationClient.Execute<string>(device.Address, (Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<string>)cs);

                int length = (int)unicastDevice.MinorType;
                // Same trimming as the other lock reads: an eight-character reply keeps its last
                // MinorType characters. A reply that does not match that width throws, and the
                // exchange is then counted as failed.
                status = status.Substring(8 - length, length);

                EleLockEventArgs het = new EleLockEventArgs();
                het.AddItem(status);
                unicastDevice.RaiseReadStatus(het);

                end = DateTime.Now;
                sw.Stop();
                TimeSpan et = sw.Elapsed;
                cOperationStatistics.Add(true, et);
                unicastDevice.CommunicationStatistics.Add(true, et);

                // Update event 
                unicastDevice.RaiseExecuteProtocol(new Ptl.Device.PtlDeviceExecuteProtocolEventArgs(communicationClient,
                                                cs, start, end));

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

namespace RfidLengthCommands
{
    [Serializable]
    internal class ReadRfidLengthCommand : PtlCommand
    {
        #region Excute

        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            // A device that is not an Rfid throws here, outside the try block, so the exception
            // goes straight to the caller.
            Rfid unicastDevice = (Rfid)device;
            string str = string.Concat(communicationClient.Name, "-", device.Address.ToString());
            CommunicationStatistics cOperationStatistics = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                start = DateTime.Now;
                sw.Reset();
                sw.Start();

                ByteResultProtocol cb = new ByteResultProtocol();
                byte length =
                    communicationClient.Execute<byte>(device.Address, (Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<byte>)cb);


                // The length event is raised while the stopwatch is still running, so handler time
                // is included in the measured duration. An exception thrown by a handler is
                // recorded as a failed exchange.
                unicastDevice.OnReadHRDLengthFinish(new ReadHRDLengthArgs(length));

                end = DateTime.Now;
                sw.Stop();
                TimeSpan et = sw.Elapsed;
                cOperationStatistics.Add(true, et);
                unicastDevice.CommunicationStatistics.Add(true, et);

                // Update event 
                unicastDevice.RaiseExecuteProtocol(new Ptl.Device.PtlDeviceExecuteProtocolEventArgs(communicationClient,
                                                cb, start, end));

                operationStatus.SetSuccess(true);
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                sw.Stop();

                // Connect failures are not counted or raised, and are only returned in Error, as
                // in the other commands.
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

namespace NfcCommands
{
    internal class ReadNfcTagCommand : PtlCommand
    {

        #region Excute

        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            // A device that is not a PtlNFC throws here, outside the try block, so the exception
            // goes straight to the caller.
            PtlNFC unicastDevice = (PtlNFC)device;
            string str = string.Concat(communicationClient.Name, "-", device.Address.ToString());
            CommunicationStatistics cOperationStatistics = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                start = DateTime.Now;
                sw.Reset();
                sw.Start();


                HexIdProtocol cmd = new HexIdProtocol();
                PtlNFCEventArgs nfc = new PtlNFCEventArgs(
                    communicationClient.Execute<String>(device.Address, (Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<String>)cmd));

                // The tag id string from the device goes to the read event without being checked.
                // The event is raised while the stopwatch is still running.
                unicastDevice.RaiseRead(nfc);


                end = DateTime.Now;
                sw.Stop();
                TimeSpan et = sw.Elapsed;
                cOperationStatistics.Add(true, et);
                unicastDevice.CommunicationStatistics.Add(true, et);

                // Update event 
                unicastDevice.RaiseExecuteProtocol(new Ptl.Device.PtlDeviceExecuteProtocolEventArgs(communicationClient,
                                                cmd, start, end));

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

namespace RfidReadCommands
{
    internal class RfidReadCommand : PtlCommand
    {
        #region Getter and Setters
        private byte blockStart = 1;
        public byte BlockStart
        {
            get { return blockStart; }
            // Only 1 to 32 are kept. Any other value is ignored without an error, and the default
            // of 1 or the last accepted value remains.
            set { if (value > 0 && value < 33) blockStart = value; }
        }

        private byte blockCount = 1;
        public byte BlockCount
        {
            get { return blockCount; }
            set
            {
                // The limit is checked against the BlockStart value in effect at this moment. That
                // makes BlockStart + BlockCount at most 33, so with BlockStart 30 the largest
                // accepted count is 3. Because value is a byte, the sum is always positive. A
                // value outside the range is dropped silently and the previous count stays.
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

        private Ptl.Device.PtlRfidType tagType;
        public Ptl.Device.PtlRfidType TagType
        {
            get { return tagType; }
            set { tagType = value; }
        }

        #endregion

        /// <summary>
        /// TagType is not set here, so until a caller assigns it, it keeps the default value of its
        /// type.
        /// </summary>
        public RfidReadCommand(bool isEnabledValue, byte blockStartValue, byte blockCountValue)
        {
            this.IsEnabled = isEnabledValue;
            // BlockStart has to be set before BlockCount, because the BlockCount setter checks the
            // count against the start that has already been stored. Swapping these two lines would
            // check the count against the old start.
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
            string str = string.Concat(communicationClient.Name, "-", device.Address.ToString());
            CommunicationStatistics cOperationStatistics = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                start = DateTime.Now;
                sw.Reset();
                sw.Start();

                RfidTagReader cs = new RfidTagReader();
                cs.StartPosition = this.BlockStart;
                cs.Count = this.BlockCount;
                cs.TagType = this.TagType;
                ProtocolResponse status =
                    communicationClient.Execute<ProtocolResponse>(device.Address, (Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<ProtocolResponse>)cs);

                end = DateTime.Now;
                sw.Stop();
                TimeSpan et = sw.Elapsed;
                cOperationStatistics.Add(true, et);
                unicastDevice.CommunicationStatistics.Add(true, et);

                // Update event 
                unicastDevice.RaiseExecuteProtocol(new Ptl.Device.PtlDeviceExecuteProtocolEventArgs(communicationClient,
                                                cs, start, end));

                // The timing, the statistics and the protocol event have already been recorded
                // before this check. A null response therefore still counts as success, but no
                // read event is raised.
                if (status != null)
                {
                    // The event carries the BlockStart and BlockCount held by this command, not
                    // values echoed back by the device.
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
