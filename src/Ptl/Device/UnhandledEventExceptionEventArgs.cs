/*
 * Carries the sender, the original event arguments and the exception thrown while that event was
 * being handled. The public constructor and the setters reject null arguments and a null
 * exception; only the sender may be null.
 */
using System;
using System.Xml.Serialization;

namespace Ptl.Device
{
    /// <summary>
    /// 处理事件过程中出现（用户代码未处理）异常的事件参数类型。
    /// </summary>
    [Serializable]
    public class UnhandledEventExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// The only field that accepts null, either through the constructor or through its setter.
        /// </summary>
        private object sourceSender;
        /// <summary>
        /// 发生事件的对象。
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        public object SourceSender
        {
            get { return this.sourceSender; }
            set { this.sourceSender = value; }
        }

        private EventArgs sourceEventArgs;
        /// <summary>
        /// 发生事件时传递的参数。
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        public EventArgs SourceEventArgs
        {
            get { return this.sourceEventArgs; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                this.sourceEventArgs = value;
            }
        }

        private Exception exception;
        /// <summary>
        /// 处理事件过程中出现（用户代码未处理）的异常。
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        public Exception Exception
        {
            get { return this.exception; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                this.exception = value;
            }
        }

        /// <summary>
        /// Leaves all three fields null, which the public constructor and the setters do not allow.
        /// </summary>
        private UnhandledEventExceptionEventArgs() { }

        /// <summary>
        /// 使用发生事件的对象、事件参数、异常信息初始化类型的新实例。
        /// </summary>
        public UnhandledEventExceptionEventArgs(object sourceSender, EventArgs sourceEventArgs, Exception exception)
        {
            if (sourceEventArgs == null) throw new ArgumentNullException("sourceEventArgs");
            if (exception == null) throw new ArgumentNullException("exception");

            this.sourceSender = sourceSender;
            this.sourceEventArgs = sourceEventArgs;
            this.exception = exception;
        }
    }
}
