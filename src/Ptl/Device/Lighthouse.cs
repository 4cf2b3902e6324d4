/*
 * Drives one output light on a device. Display and Clear add on or off commands to the port's
 * queue. Refresh puts the last confirmed state back at the front of the queue.
 * GetCommunicationStatistics sends the command at the head of the queue and records its effect.
 * CurrentAppearance changes only after a command executes successfully, so it follows what the
 * device accepted rather than what was requested. Queue access takes the sync root; Refresh and
 * execution take the state lock first, always in the order state lock, then sync root.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using ClearCommands;
using ClearLighthouseCommands;
using Commands;
using DisplayLighthouseCommands;
using Execution;
using LightOnOffProtocols;

namespace Ptl.Device
{
	/// <summary>
	/// 亮灯点。
	/// </summary>
    [Serializable]
    public class Lighthouse : IOPort
    {
        /// <summary>
        /// Created once and changed in place, so callers holding CurrentAppearance see later
        /// updates; it is written only in GetCommunicationStatistics after a successful command.
        /// </summary>
        private readonly LighthouseAppearance appearance = new LighthouseAppearance();
        
        /// <summary>
        /// 获取 <see cref="Lighthouse"/> 的当前外观。
        /// </summary>
        public LighthouseAppearance CurrentAppearance
        {
            get { return appearance; }
        }

        /// <summary>
        /// 使用 <see cref="LightOnOffPeriod.Period100"/> 和 <see cref="LightOnOffRatio.RatioP1V0"/> 开灯亮灯。
        /// </summary>
        public void Display()
        {
            Display(LightOnOffPeriod.Period100, LightOnOffRatio.RatioP1V0, 1);
        }

        /// <summary>
        /// 开灯亮灯。
        /// </summary>
        /// <param name="period">亮灯的周期。</param>
        /// <param name="ratio">明灭的比率。</param>
        /// <param name="music">指定音响编号。</param>
        public virtual void Display(LightOnOffPeriod period, LightOnOffRatio ratio, byte music = 1)
        {
            // The channel is this port's Index, so the command addresses this light under the
            // owner's device type.
            LightOnOffProtocol protocol = new LightOnOffProtocol();
            protocol.DeviceType = Owner.MajorType;
            protocol.Channel = Index;
            protocol.Period = period;
            protocol.Ratio = ratio;
            // Sound numbers above 15 are clamped, e.g. music 20 is sent as 15, while lower values
            // pass unchanged; the number travels in the protocol's Address field.
            if (music > 15)
            {
                music = 15;
            }
            protocol.Address = music;
            DisplayLighthouseCommand command = new DisplayLighthouseCommand(protocol);

            // Each enqueue path calls the owner's RemoveHeartbeat before touching the queue; Clear
            // and Refresh follow the same order.
            Owner.RemoveHeartbeat();
            lock (GetSyncRoot())
            {
                // Appended at the end, so it runs after anything already queued;
                // GetCommunicationStatistics sends it later.
                GetCommands().Add(command);
            }
        }

        /// <summary>
        /// 关灯灭灯。
        /// </summary>
        public virtual void Clear()
        {
            // Clear addresses the light through Offset instead of Channel, using the same Index
            // value.
            PortAddressCommand protocol = new PortAddressCommand();
            protocol.DeviceType = Owner.MajorType;
            protocol.Offset = Index;
            ClearLighthouseCommand command = new ClearLighthouseCommand(protocol);

            Owner.RemoveHeartbeat();
            lock (GetSyncRoot())
            {
                GetCommands().Add(command);
            }
        }

        /// <summary>
        /// 刷新外观。
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            lock (GetStateLock())
            {
                PtlCommand command;
                // Rebuilt from CurrentAppearance, the state the device last confirmed, not from
                // the latest Display or Clear request.
                if (CurrentAppearance.ON)
                {
                    LightOnOffProtocol protocol = new LightOnOffProtocol();
                    protocol.DeviceType = Owner.MajorType;
                    protocol.Channel = Index;
                    protocol.Period = CurrentAppearance.Period;
                    protocol.Ratio = CurrentAppearance.Ratio;
                    command = new DisplayLighthouseCommand(protocol);
                }
                else
                {
                    PortAddressCommand protocol = new PortAddressCommand();
                    protocol.DeviceType = Owner.MajorType;
                    protocol.Offset = Index;
                    command = new ClearLighthouseCommand(protocol);
                }

                Owner.RemoveHeartbeat();
                lock (GetSyncRoot())
                {
                    // Inserted at the front, so the resend goes out before any queued Display or
                    // Clear, which still run afterwards in their order.
                    GetCommands().Insert(0, command);
                }
            }
        }

        /// <summary>
        /// 将端口恢复到初始状态。
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // After the base reset, this queues an off command; the light turns off only once
            // GetCommunicationStatistics sends it.
            Clear();
        }

        internal override CommunicationStatistics GetCommunicationStatistics(ICommunicationClient communicationClient)
        {
            if (communicationClient == null)
            {
                throw new ArgumentNullException("communicationClient");
            }

            CommunicationStatistics statistics = null;

            lock (GetStateLock())
            {
                // Base statistics come first; if they show any traffic (TotalCount above zero),
                // this port sends none of its own commands in this call.
                CommunicationStatistics baseStatistics = base.GetCommunicationStatistics(communicationClient);
                if (baseStatistics != null)
                {
                    if (statistics == null)
                    {
                        statistics = new CommunicationStatistics();
                    }
                    statistics.Merge(baseStatistics);
                }

                PtlCommand command = null;

                lock (GetSyncRoot())
                {
                    // Only the head command is taken, so each call sends at most one command.
                    if (statistics == null || statistics.TotalCount == 0)
                    {
                        if (GetCommands().Count > 0)
                        {
                            command = GetCommands()[0];
                        }
                    }
                }

                if (command != null)
                {
                    if (statistics == null)
                    {
                        statistics = new CommunicationStatistics();
                    }

                    // Runs outside the sync root, so Display and Clear can still append while it
                    // executes; the held state lock keeps Refresh out.
                    ExecutionResult lightOnOffResult = command.Execute(this, communicationClient);
                    statistics.Merge(lightOnOffResult.GetStatistics());

                    // On failure the command stays at the head and is retried on the next call,
                    // and the appearance is left unchanged.
                    if (lightOnOffResult.GetSuccess())
                    {
                        lock (GetSyncRoot())
                        {
                            // Removed by reference, not by position, so commands appended during
                            // execution are untouched.
                            GetCommands().Remove(command);
                        }

                        DisplayLighthouseCommand lightOnCommand = command as DisplayLighthouseCommand;
                        ClearLighthouseCommand lightOffCommand = command as ClearLighthouseCommand;

                        if (lightOnCommand != null)
                        {
                            LightOnOffProtocol onProtocol = (LightOnOffProtocol)lightOnCommand.Protocol;
                            CurrentAppearance.ON = true;
                            CurrentAppearance.Period = onProtocol.Period;
                            CurrentAppearance.Ratio = onProtocol.Ratio;
                            OnAppearanceChanged(EventArgs.Empty);
                        }
                        else if (lightOffCommand != null)
                        {
                            CurrentAppearance.ON = false;
                            OnAppearanceChanged(EventArgs.Empty);
                        }
                    }
                }
            }

            // Null when neither the base call nor a command produced statistics.
            return statistics;
        }
    }
}
