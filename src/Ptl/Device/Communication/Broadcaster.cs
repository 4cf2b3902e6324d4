/*
 * Wraps one communication client and sends configuration and addressing commands to devices
 * through it. Each public method builds a new protocol object, sets at most one value on it, and
 * hands it to the client's Execute. Most commands are broadcast. CollectSuggestAddress instead
 * sends an acknowledgement request to one mapped address. Only CollectSuggestAddress and
 * SetXIOPortAddress return the client's boolean result; the other methods discard it.
 */
using System;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Broadcast;

namespace Ptl.Device.Communication
{
    /// <summary>
    /// Sends broadcast packets.
    /// </summary>
    public class Broadcaster
    {
        /// <summary>
        /// Set once in the constructor and never reassigned, so every command in this class goes
        /// through the same client.
        /// </summary>
        private readonly ICommunicationClient m_Client;

        public Broadcaster(ICommunicationClient client)
        {
            // Rejecting null here is what lets every method dereference m_Client without its own
            // check.
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            m_Client = client;
        }

        /// <summary>
        /// Executes <see cref="BroadcastNullProtocol"/>.
        /// </summary>
        public void SetAddressZero()
        {
            // The protocol is sent with no fields set; any payload comes from the protocol type
            // itself.
            var command = new BroadcastNullProtocol();

            m_Client.Execute(command);
        }

        /// <summary>
        /// Resets the address collection time when the client is a <see cref="ModbusClient"/>.
        /// </summary>
        public void ResetCollectAdressTimes()
        {
            // The reset exists only on ModbusClient, so for any other client type this method does
            // nothing and raises no error.
            ModbusClient client = m_Client as ModbusClient;
            if (client != null)
            {
                client.ResetCollectAdressTime();
            }
        }
        /// <summary>
        /// Executes <see cref="BroadcastAddressProtocol"/>.
        /// </summary>
        /// <param name="address">Address to assign.</param>
        public void SuggestAddress(byte address)
        {
            var command = new BroadcastAddressProtocol();
            // Any byte value from 0 to 255 is passed to the protocol unchanged; no range check
            // happens here.
            command.Address = address;

            m_Client.Execute(command);
        }

        /// <summary>
        /// Collects the acknowledgement of the device at the specified address.
        /// </summary>
        /// <param name="mappedAddress">The address of a device expected to respond.</param>
        /// <returns>
        /// Returns <c>true</c> as collection succeeds.
        /// Otherwise <c>false</c>.
        /// </returns>
        public bool CollectSuggestAddress(byte mappedAddress)
        {
            // This uses the Execute overload that takes a target address, so only the device at
            // mappedAddress is asked to acknowledge. The client's bool is returned unchanged.
            var command = new AckProtocols.AckProtocol();
            return m_Client.Execute(mappedAddress, command);
        }

        /// <summary>
        /// Executes <see cref="BroadcastAddressReplyProtocol"/>.
        /// </summary>
        /// <param name="address"></param>
        /// <returns>
        /// Returns <c>true</c> If devices got static address.
        /// Otherwise <c>false</c>.
        /// </returns>
        public bool SetXIOPortAddress(byte address)
        {
            var protocol = new BroadcastAddressReplyProtocol();
            protocol.Address = address;

            // This one-argument Execute returns a bool, which is passed to the caller here; the
            // other setters ignore the same result.
            var result = m_Client.Execute(protocol);
            return result;
        }

        /// <summary>
        /// Executes <see cref="BroadcastOkColorAfterPressProtocol"/>.
        /// </summary>
        /// <param name="color"></param>
        public void SetF1OkColorAfterPress(F1OkColorAfterPress color)
        {
            var protocol = new BroadcastOkColorAfterPressProtocol();
            protocol.SetOkColorAfterPress(color);

            m_Client.Execute(protocol);
        }

        /// <summary>
        /// Executes <see cref="BroadcastDelayProtocol"/>.
        /// </summary>
        /// <param name="timeSpanInMilliseconds"></param>
        public void SetF2ProgressBarTimeSpan(int timeSpanInMilliseconds)
        {
            var protocol = new BroadcastDelayProtocol();
            // The millisecond value is handed to SetDelay as is; any scaling or limits are left to
            // the protocol.
            protocol.SetDelay(timeSpanInMilliseconds);

            m_Client.Execute(protocol);
        }

        public void SetF3FnLongPressResult(F3FnLongPressResult result)
        {
            var protocol = new BroadcastFnLongPressProtocol();
            protocol.SetFnLongPressResult(result);

            m_Client.Execute(protocol);
        }

        public void SetF4Display900UCommandType(F4Display900UCommandType commandType)
        {
            var protocol = new BroadcastDisplay900UCommandProtocol();
            protocol.SetDisplay900UCommandType(commandType);

            m_Client.Execute(protocol);
        }

        public void SetF5OkColorBeforePress(F5OkColorBeforePress settings)
        {
            var protocol = new BroadcastOkColorBeforePressProtocol();
            protocol.SetOkColorBeforePress(settings);

            m_Client.Execute(protocol);
        }

        public void SetF6TouchSensitivity(byte sensitivity)
        {
            // The sensitivity byte is carried as the level field of BroadcastLevelProtocol.
            var protocol = new BroadcastLevelProtocol();
            protocol.SetLevel(sensitivity);

            m_Client.Execute(protocol);
        }

        public void SetF7InfraredDistanceSensitivity(byte sensitivity)
        {
            // The sensitivity byte is carried as the volume field of BroadcastVolumeProtocol.
            var protocol = new BroadcastVolumeProtocol();
            protocol.SetVolume(sensitivity);

            m_Client.Execute(protocol);
        }

        public void SetF8BeepAndOkButtonUsability(F8BeepAndOkButtonUsability usability)
        {
            // The F8 and F9 setters take reference-type settings and throw before any protocol is
            // built, so nothing is sent when the argument is null.
            if (usability == null)
            {
                throw new ArgumentNullException("usability");
            }

            var protocol = new BroadcastBeepOkButtonProtocol();
            protocol.SetBeepAndOkButtonUsability(usability);

            m_Client.Execute(protocol);
        }

        public void SetF9InfraredTimeSensitivities(F9InfraredTimeSensitivities sensitivities)
        {
            // This is the same null guard, so a missing sensitivities object never reaches the
            // client.
            if (sensitivities == null)
            {
                throw new ArgumentNullException("sensitivities");
            }

            var protocol = new BroadcastInfraredSensitivityProtocol();
            protocol.SetInfraredTimeSensitivities(sensitivities);

            m_Client.Execute(protocol);
        }

        public void DisplayAll(DisplayAllTextType textType)
        {
            var protocol = new BroadcastDisplayAllTextProtocol();
            protocol.SetDisplayAllTextType(textType);

            m_Client.Execute(protocol);
        }

        public void ClearAll()
        {
            // The command has no parameters to set; it is executed as constructed.
            var protocol = new BroadcastClearProtocol();

            m_Client.Execute(protocol);
        }

        public void SetEPCLength(byte length)
        {
            var protocol = new BroadcastBrightnessProtocol();
            // The length byte is carried as the brightness field of BroadcastBrightnessProtocol
            // through SetBrightness.
            protocol.SetBrightness(length);

            m_Client.Execute(protocol);
        }

        public void SetHRDLength(byte length)
        {
            var protocol = new BroadcastModeProtocol();
            // The length byte is carried as the mode field of BroadcastModeProtocol through
            // SetMode.
            protocol.SetMode(length);

            m_Client.Execute(protocol);
        }
    }
}
