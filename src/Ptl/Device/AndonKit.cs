/*
 * Drives an andon kit by queuing light, output and polling commands on an inherited deferred
 * command list and running them one at a time. Display, DisplayOutput and ClearOutput build a
 * command, call RemoveHeartbeat, then append it under the sync root, while QueueHeartbeat inserts
 * its byte command at the head. Each ProcessCommands call tops the list up with read commands
 * according to the two enable flags, executes only the head command, and removes that command once
 * it succeeds. Both events are raised through internal raisers that pass subscriber exceptions to
 * EventSubscriber.ReportUnhandled.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Commands;
using Execution;
using Execution.ByteValue;
using Execution.SetButton;
using Execution.SetOutput;
using Execution.ButtonRead;
using AndonKitCommands;

namespace Ptl.Device
{
    /// <summary>
    /// 安灯套件。
    /// </summary>
    [Serializable]
    public class AndonKit : PtlDevice
    {
        /// <summary>
        /// Secondary type; stored and returned as is, and none of the commands built here read it.
        /// </summary>
        private PtlAndonKitType minorType;
        /// <summary>
        /// Shared by every AndonKit; stays null until SurfaceTextEncoding is first read or set.
        /// </summary>
        private static Encoding asciiEncoding;
        /// <summary>
        /// Backs EnableCollectInput; when true ProcessCommands keeps a CollectAndonKitInput queued,
        /// and when false it strips all of them.
        /// </summary>
        private bool enableCollectInput;
        /// <summary>
        /// Backs EnableCollect; when true ProcessCommands keeps a ButtonReadCommand queued.
        /// </summary>
        private bool lockCollect;

        /// <summary>
        /// 获取或设置安灯套件的次级类型。
        /// </summary>
        public PtlAndonKitType MinorType
        {
            get { return minorType; }
            set { minorType = value; }
        }

        /// <summary>
        /// 获取或设置读写显示曲面 ASCII 码字符串时使用的编码。
        /// </summary>
        public static Encoding SurfaceTextEncoding
        {
            get
            {
                // Resolved on first read: GB2312 is tried, and UTF-8 is used if
                // Encoding.GetEncoding throws ArgumentException because the runtime cannot supply
                // that code page.
                if (asciiEncoding == null)
                {
                    try
                    {
                        asciiEncoding = Encoding.GetEncoding("GB2312");
                    }
                    catch (ArgumentException)
                    {
                        asciiEncoding = Encoding.UTF8;
                    }
                }
                return asciiEncoding;
            }
            set
            {
                // Null is rejected, so after a set the getter returns the caller's encoding and
                // skips the GB2312 lookup.
                if (value == null)
                    throw new ArgumentNullException("value");

                asciiEncoding = value;
            }
        }

        /// <summary>
        /// 获取或设置安灯套件是否启用了采集输入信号输入。
        /// </summary>
        [XmlIgnore()]
        [System.Xml.Serialization.SoapIgnore()]
        public bool EnableCollectInput
        {
            get { return enableCollectInput; }
            set { enableCollectInput = value; }
        }

        /// <summary>
        /// 获取或设置是否启用采集 按钮 信号。
        /// </summary>
        public bool EnableCollect
        {
            get { return lockCollect; }
            set { lockCollect = value; }
        }

        /// <summary>
        /// 初始化<see cref="AndonKit"/>类的新实例。
        /// </summary>
        public AndonKit()
            : base()
        {
            this.MajorType = PtlDeviceType.PtlAndonKit;
        }

        /// <summary>
        /// 清除命令队列。
        /// </summary>
        public override void ClearCommandQueue()
        {
            // Everything runs under the sync root, so ProcessCommands cannot pick a head command
            // while the list is being pruned.
            lock (this.GetSyncRoot())
            {
                // The queued list is emptied outright; the deferred list keeps only its
                // ByteValueCommand entries.
                this.GetQueuedCommands().Clear();
                this.RemoveHeartbeat();

                // Commands are gathered first and removed afterwards, because removing by index
                // during the scan would shift entries and skip the one after each removal.
                List<PtlCommand> remove = new List<PtlCommand>();
                for (int i = 0; i < this.GetDeferredCommands().Count; i++)
                {
                    PtlCommand command = this.GetDeferredCommands()[i];
                    if (!(command is ByteValueCommand))
                        remove.Add(command);
                }

                foreach (PtlCommand command in remove)
                {
                    this.GetDeferredCommands().Remove(command);
                }
            }
        }

        /// <summary>
        /// 初始化安灯套件，关闭所有按钮号、按钮灯光和输出信号。
        /// </summary>
        public override void Initialize()
        {
            // The queue is cleared before the off commands are added so the clear cannot discard
            // them; the deferred list then ends with a light-off for all buttons followed by an
            // output-off for all outputs.
            this.ClearCommandQueue();
            this.ResetCommunicationStatistics();
            this.Clear(AndonKitButtonNumber.All);
            this.ClearOutput(AndonKitOutput.All);
        }

        /// <summary>
        /// 刷新安灯套件状态。
        /// </summary>
        public override void Refresh()
        {
        }

        /// <summary>
        /// 关闭灯光显示。
        /// </summary>
        /// <param name="buttonNumber">按钮号。</param>
        public void Clear(AndonKitButtonNumber buttonNumber = AndonKitButtonNumber.One)
        {
            // Turning a light off is a Display with LightMode.Default, so it queues and runs in
            // order with other light commands.
            this.Display(LightMode.Default, buttonNumber);
        }

        /// <summary>
        /// 将带有指定值的命令插入到待执行命令列表的首位。
        /// </summary>
        /// <param name="value">命令值。</param>
        internal void QueueHeartbeat(byte value)
        {
            // The byte command goes to index 0, ahead of every pending light and output command,
            // so ProcessCommands picks it next.
            ByteValueCommand cmd = new ByteValueCommand();
            cmd.SetValue(value);
            this.RemoveHeartbeat();
            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Insert(0, cmd);
            }
        }

        /// <summary>
        /// 为指定按钮灯显示方案。
        /// </summary>
        /// <param name="color">灯光颜色。</param>
        /// <param name="period">周期。</param>
        /// <param name="ratio">占空比。</param>
        /// <param name="buttonNumber">按钮号。</param>
        public void Display(LightColor color, LightOnOffPeriod period, LightOnOffRatio ratio, AndonKitButtonNumber buttonNumber = AndonKitButtonNumber.One)
        {
            // Builds a LightMode from the three parts and delegates, so both overloads queue the
            // same SetButtonLightCommand.
            LightMode lightMode = new LightMode();
            lightMode.Color = color;
            lightMode.Period = period;
            lightMode.Ratio = ratio;
            this.Display(lightMode, buttonNumber);
        }

        /// <summary>
        /// 为指定按钮灯显示方案。
        /// </summary>
        /// <param name="lightMode">灯光显示方案。</param>
        /// <param name="buttonNumber">按钮号。</param>
        public void Display(LightMode lightMode, AndonKitButtonNumber buttonNumber = AndonKitButtonNumber.One)
        {
            // Light commands are appended, so they run after everything already waiting, in the
            // order Display was called.
            SetButtonLightCommand command = new SetButtonLightCommand(buttonNumber, lightMode);
            this.RemoveHeartbeat();
            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Add(command);
            }
        }

        /// <summary>
        /// 使输出信号拥有者输出电流。
        /// </summary>
        /// <param name="output">输出信号编号。</param>
        public void DisplayOutput(AndonKitOutput output = AndonKitOutput.DO1)
        {
            this.DisplayOutput(LightOnOffPeriod.Period100, LightOnOffRatio.RatioP1V0, output);
        }

        /// <summary>
        /// 使输出信号拥有者按指定的周期和占空比输出电流。
        /// </summary>
        /// <param name="period">电流周期。</param>
        /// <param name="ratio">电流占空比。</param>
        /// <param name="output">输出信号编号。</param>
        public void DisplayOutput(LightOnOffPeriod period, LightOnOffRatio ratio, AndonKitOutput output = AndonKitOutput.DO1)
        {
            // The true flag switches the output on; ClearOutput sends the same command type with
            // false.
            SetOutputCommand command = new SetOutputCommand(output, true, period, ratio);
            this.RemoveHeartbeat();
            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Add(command);
            }
        }

        /// <summary>
        /// 使输出信号拥有者停止输出电流。
        /// </summary>
        /// <param name="output">输出信号编号。</param>
        public void ClearOutput(AndonKitOutput output = AndonKitOutput.DO1)
        {
            // Period and ratio repeat DisplayOutput's defaults; only the false flag differs.
            SetOutputCommand command = new SetOutputCommand(output, false, Ptl.Device.Communication.Command.LightOnOffPeriod.Period100, Ptl.Device.Communication.Command.LightOnOffRatio.RatioP1V0);
            this.RemoveHeartbeat();
            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Add(command);
            }
        }

        /// <summary>
        /// 当检测到按钮按下时发生。
        /// </summary>
        [field: NonSerialized()]
        public event EventHandler<ButtonPressedEventArgs> ButtonPressed;

        /// <summary>
        /// 触发 <see cref="ButtonPressed"/> 事件。
        /// </summary>
        /// <param name="e">事件元数据。</param>
        internal void OnButtonPressed(ButtonPressedEventArgs e)
        {
            try
            {
                // Copying the delegate first means a handler removed on another thread between the
                // check and the call cannot cause a null invocation.
                EventHandler<ButtonPressedEventArgs> handler = ButtonPressed;
                if (handler != null) handler(this, e);
            }
            catch (Exception exception)
            {
                // A throwing subscriber's exception is caught here and handed, with sender and
                // arguments, to EventSubscriber.ReportUnhandled instead of reaching the raiser's
                // caller.
                EventSubscriber.ReportUnhandled(new UnhandledEventExceptionEventArgs(this, e, exception));
            }
        }

        /// <summary>
        /// 当检测到选择信号输入时发生。
        /// </summary>
        [field: NonSerialized()]
        public event EventHandler<AndonKitCollectInputArgs> InputCollect;

        /// <summary>
        /// 触发 <see cref="InputCollect"/> 事件。
        /// </summary>
        /// <param name="e">事件元数据。</param>
        internal void OnInputCollect(AndonKitCollectInputArgs e)
        {
            try
            {
                // Same copy-then-invoke and catch pattern as OnButtonPressed.
                EventHandler<AndonKitCollectInputArgs> handler = InputCollect;
                if (handler != null) handler(this, e);
            }
            catch (Exception exception)
            {
                EventSubscriber.ReportUnhandled(new UnhandledEventExceptionEventArgs(this, e, exception));
            }
        }

        /// <summary>
        /// 在读写器上执行设备数队列中的消息。
        /// </summary>
        /// <param name="communicationClient">用于执行设备数据队列中的消息的通讯客户端。</param>
        /// <returns>返回执行指定数据命令消息过程的统计信息。</returns>
        internal override CommunicationStatistics ProcessCommands(ICommunicationClient communicationClient)
        {
            if (communicationClient == null) throw new ArgumentNullException("communicationClient");
            // Lock commands and heartbeats are queued on the base device.
            base.ProcessCommands(communicationClient);

            // Statistics covers only the one command this call executes; it is created inside the
            // statistics lock, so it is never null when returned.
            CommunicationStatistics statistics = null;
            // The whole pass runs under the statistics lock, so a second caller on the same lock
            // waits until this command has run and been removed.
            lock (this.GetStatisticsLock())
            {
                if (statistics == null) statistics = new CommunicationStatistics();

                PtlCommand command;
                lock (this.GetSyncRoot())
                {
                    // A ButtonReadCommand is added only if none is queued; because a read is
                    // removed after success and re-added on the next call, reads repeat behind
                    // other queued commands.
                    if (EnableCollect)
                    {
                        bool collectHasExecuting = false;
                        for (int i = this.GetDeferredCommands().Count - 1; i >= 0; i--)
                        {
                            if (this.GetDeferredCommands()[i] is ButtonReadCommand)
                            {
                                collectHasExecuting = true;
                                break;
                            }
                        }
                        if (!collectHasExecuting)
                            this.GetDeferredCommands().Add(new ButtonReadCommand());
                    }

                    // Input collection works the same way, except that turning it off removes
                    // every queued CollectAndonKitInput, whereas turning off button collection
                    // leaves a queued read in place.
                    if (this.EnableCollectInput)
                    {
                        bool collectInputHasExecuting = false;
                        for (int i = this.GetDeferredCommands().Count - 1; i >= 0; i--)
                        {
                            if (this.GetDeferredCommands()[i] is CollectAndonKitInput)
                            {
                                collectInputHasExecuting = true;
                                break;
                            }
                        }
                        if (!collectInputHasExecuting)
                        {
                            CollectAndonKitInput cmd = new CollectAndonKitInput();
                            this.GetDeferredCommands().Add(cmd);
                        }
                    }
                    else
                    {
                        // Walking backwards keeps RemoveAt from shifting entries not yet checked.
                        for (int i = this.GetDeferredCommands().Count - 1; i >= 0; i--)
                        {
                            if (this.GetDeferredCommands()[i] is CollectAndonKitInput)
                            {
                                this.GetDeferredCommands().RemoveAt(i);
                            }
                        }
                    }
                }

                // Statistics was just created, so its TotalCount is 0 and the head of a non-empty
                // list is always taken; an empty list yields empty statistics.
                command = null;
                lock (this.GetSyncRoot())
                {
                    if (statistics == null || statistics.TotalCount == 0)
                    {
                        if (this.GetDeferredCommands().Count > 0) command = this.GetDeferredCommands()[0];
                    }
                }

                if (command != null)
                {
                    if (statistics == null) statistics = new CommunicationStatistics();

                    // Execute runs outside the sync root, so other threads can keep queuing while
                    // the device talks to the client.
                    ExecutionResult result = command.Execute(this, communicationClient);
                    statistics.Merge(result.GetStatistics());
                    // Only success removes the command; a failed one stays at index 0 and is
                    // retried on the next call, and commands behind it wait until it succeeds or
                    // is removed.
                    if (result.GetSuccess())
                    {
                        lock (this.GetSyncRoot())
                        {
                            // Removal is by reference, so a command that ClearCommandQueue dropped
                            // during Execute is simply not found.
                            this.GetDeferredCommands().Remove(command);
                        }
                    }
                }
            }

            return statistics;
        }
    }
}
