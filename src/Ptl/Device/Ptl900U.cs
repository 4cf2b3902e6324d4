using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ptl.Device.Communication.Command;
using System.Xml.Serialization;
using Ptl.Device.Communication;
using Ptl.Device.Properties;
using Clear900UCommands;
using Ptl900UCommands;
using EventDispatch;
using StatusProtocols;
using SendText;
using Commands;
using Display900UCommands;

namespace Ptl.Device
{
    /// <summary>
    /// Ptl800U is registered as a known derived type, so XML and SOAP serialization of a Ptl900U
    /// reference can carry one.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Ptl800U))]
    [SoapInclude(typeof(Ptl800U))]
    public class Ptl900U : PtlDevice
    {
        /// <summary>
        /// Static, so every unit shares this encoding, as they share the length limits below. A
        /// change applies process-wide.
        /// </summary>
        private static Encoding surfaceTextEncoding = null;
        /// <summary>
        /// Encoding of surface text.
        /// </summary>
        /// <value>Encoding of surface text.</value>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> is <c>null</c>.</exception>
        public static Encoding SurfaceTextEncoding
        {
            get
            {
                // The encoding is looked up once and cached for the process. The setter may
                // replace it.
                if (surfaceTextEncoding == null)
                {
                    try
                    {
                        // If the configured name is not a known encoding, this falls back to UTF-8
                        // rather than failing.
                        surfaceTextEncoding = Encoding.GetEncoding(Resources.Ptl900USurfaceTextEncoding);
                    }
                    catch (ArgumentException)
                    {
                        surfaceTextEncoding = Encoding.UTF8;
                    }
                }
                return surfaceTextEncoding;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("value");
                }

                surfaceTextEncoding = value;
            }
        }

        private static int maxBatchCodeLength = 12;
        /// <summary>
        /// Max length of batch code.
        /// </summary>
        /// <value>Max length of batch code.</value>
        public static int MaxBatchCodeLength
        {
            get
            {
                return maxBatchCodeLength;
            }
            set
            {
                maxBatchCodeLength = value;
            }
        }

        private static int maxNameLength = 36;
        /// <summary>
        /// Max length of name.
        /// </summary>
        /// <value>Max length of name.</value>
        public static int MaxNameLength
        {
            get
            {
                return maxNameLength;
            }
            set
            {
                maxNameLength = value;
            }
        }

        private static int maxDescriptionLength = 60;
        /// <summary>
        /// Max length of description.
        /// </summary>
        /// <value>Max length of description.</value>
        public static int MaxDescriptionLength
        {
            get
            {
                return maxDescriptionLength;
            }
            set
            {
                maxDescriptionLength = value;
            }
        }

        private static int maxDescriptionLineCount = 3;
        /// <summary>
        /// Max line count of description.
        /// </summary>
        /// <value>Max line count of description.</value>
        public static int MaxDescriptionLineCount
        {
            get
            {
                return maxDescriptionLineCount;
            }
            set
            {
                maxDescriptionLineCount = value;
            }
        }

        private static int fixLongSubLocationLength = 4;
        /// <summary>
        /// Fix length of long sublocation.
        /// </summary>
        /// <value>Fix length of long sublocation.</value>
        public static int FixLongSubLocationLength
        {
            get
            {
                return fixLongSubLocationLength;
            }
            set
            {
                fixLongSubLocationLength = value;
            }
        }

        private static int fixUnitLength = 2;
        /// <summary>
        /// Fix length of unit.
        /// </summary>
        /// <value>Fix length of unit.</value>
        public static int FixUnitLength
        {
            get
            {
                return fixUnitLength;
            }
            set
            {
                fixUnitLength = value;
            }
        }

        private static int maxDeviceStoredItemsCount = 2;
        /// <summary>
        /// Max device stored items count.
        /// This is maximum item count that can be displayed.
        /// </summary>
        /// <value>Max device stored items count.</value>
        public static int MaxDeviceStoredItemsCount
        {
            get
            {
                return maxDeviceStoredItemsCount;
            }
            set
            {
                maxDeviceStoredItemsCount = value;
            }
        }

        private static byte emptySubLocation = 0xFF;
        /// <summary>
        /// Empty sublocation.
        /// </summary>
        /// <value>Empty sublocation.</value>
        public static byte EmptySubLocation
        {
            get
            {
                return emptySubLocation;
            }
            set
            {
                emptySubLocation = value;
            }
        }

        /// <summary>
        /// Defaults to P24. The DisplayP6R6 methods do nothing unless this is changed to P06.
        /// </summary>
        private Ptl900UType minorType = Ptl900UType.P24;

        private readonly Ptl900UAppearance currentAppearance = new Ptl900UAppearance();

        public Ptl900U()
        {
            this.MajorType = PtlDeviceType.Ptl900U;
        }

        public Ptl900U(byte address)
            : this()
        {
            this.Address = address;
        }

        public Ptl900U(byte address, Ptl900UType minorType)
            : this(address)
        {
            this.MinorType = minorType;
        }

        public Ptl900UType MinorType
        {
            get { return this.minorType; }
            set { this.minorType = value; }
        }

        private F1OkColorAfterPress f1OkColorAfterPress;
        public F1OkColorAfterPress F1OkColorAfterPress
        {
            get { return this.f1OkColorAfterPress; }
            set { this.f1OkColorAfterPress = value; }
        }

        private bool enableCollectWithoutDisplay = false;
        /// <summary>
        /// Not serialized, so a deserialized unit starts with collect-without-display off.
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        public bool EnableCollectWithoutDisplay
        {
            get { return this.enableCollectWithoutDisplay; }
            set
            {
                // The change event is raised only on an actual change, so setting the same value
                // again is silent.
                if (this.enableCollectWithoutDisplay != value)
                {
                    this.enableCollectWithoutDisplay = value;
                    this.OnEnableCollectWithoutDisplayChanged(EventArgs.Empty);
                }
            }
        }

        public Ptl900UAppearance CurrentAppearance
        {
            get { return this.currentAppearance; }
        }

        /// <summary>
        /// Event subscribers are kept out of binary serialization, so handlers are not written out
        /// with the unit.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler EnableCollectWithoutDisplayChanged;

        protected virtual void OnEnableCollectWithoutDisplayChanged(EventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the raise cannot leave a null delegate. The same pattern is used by the other
            // raisers here.
            EventHandler enableCollectWithoutDisplayChanged = this.EnableCollectWithoutDisplayChanged;
            if (enableCollectWithoutDisplayChanged != null)
            {
                EventDispatcher.Instance().RaiseEvent(enableCollectWithoutDisplayChanged, this, e);
            }
        }

        [field: NonSerialized]
        public event EventHandler<Ptl900UPressedEventArgs> Pressed;

        protected virtual void OnPressed(Ptl900UPressedEventArgs e)
        {
            EventHandler<Ptl900UPressedEventArgs> pressed = this.Pressed;
            if (pressed != null)
            {
                EventDispatcher.Instance().RaiseGenericEvent<Ptl900UPressedEventArgs>(pressed, this, e);
            }
        }

        [field: NonSerialized]
        public event EventHandler FnPressed;

        protected virtual void OnFnPressed()
        {
            EventHandler fnPressed = this.FnPressed;
            if (fnPressed != null)
            {
                EventDispatcher.Instance().RaiseEvent(fnPressed, this, EventArgs.Empty);
            }
        }

        internal void RaisePressed(Ptl900UPressedEventArgs e)
        {
            this.OnPressed(e);
        }

        internal void RaiseFnPressed()
        {
            this.OnFnPressed();
        }

        /// <summary>
        /// 在设备上取消显示（短按取消）后触发。
        /// </summary>
        [field: NonSerialized]
        public event EventHandler Cancelled;

        protected virtual void OnCancelled()
        {
            EventHandler cancelled = this.Cancelled;
            if (cancelled != null)
            {
                EventDispatcher.Instance().RaiseEvent(cancelled, this, EventArgs.Empty);
            }
        }

        internal void RaiseCancelled()
        {
            this.OnCancelled();
        }

        [field: NonSerialized]
        public event EventHandler PressedWithoutDisplay;

        [field: NonSerialized]
        public event EventHandler FnPressedWithoutDisplay;

        protected virtual void OnPressedWithoutDisplay(EventArgs e)
        {
            EventHandler pressedWithoutDisplay = this.PressedWithoutDisplay;
            if (pressedWithoutDisplay != null)
            {
                EventDispatcher.Instance().RaiseEvent(pressedWithoutDisplay, this, e);
            }
        }

        protected virtual void OnFnPressedWithoutDisplay(EventArgs e)
        {
            EventHandler fnPressedWithoutDisplay = this.FnPressedWithoutDisplay;
            if (fnPressedWithoutDisplay != null)
            {
                EventDispatcher.Instance().RaiseEvent(fnPressedWithoutDisplay, this, e);
            }
        }

        internal void RaisePressedWithoutDisplay()
        {
            this.OnPressedWithoutDisplay(EventArgs.Empty);
        }

        internal void RaiseFnPressedWithoutDisplay()
        {
            this.OnFnPressedWithoutDisplay(EventArgs.Empty);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="lightColor">Color of light.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(LightColor lightColor)
        {
            this.Display(lightColor, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(LightColor lightColor, bool mustCollect)
        {
            this.Display(lightColor, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(LightColor lightColor,
            bool mustCollect, bool enableF1OkColorAfterPress)
        {
            LightMode lightMode = new LightMode();
            lightMode.Color = lightColor;
            this.Display(lightMode, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="lightMode">Mode of light.</param>
        public void Display(LightMode lightMode)
        {
            this.Display(lightMode, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        public void Display(LightMode lightMode, bool mustCollect)
        {
            this.Display(lightMode, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        public void Display(LightMode lightMode,
            bool mustCollect, bool enableF1OkColorAfterPress)
        {
            Display900UItem item = new Display900UItem();
            this.Display(item, lightMode, mustCollect, enableF1OkColorAfterPress);
        }


        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(ushort count, LightColor lightColor)
        {
            this.Display(count, lightColor, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(ushort count, LightColor lightColor, bool mustCollect)
        {
            this.Display(count, lightColor, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(ushort count, LightColor lightColor,
            bool mustCollect, bool enableF1OkColorAfterPress)
        {
            LightMode lightMode = new LightMode();
            lightMode.Color = lightColor;
            this.Display(count, lightMode, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        [CLSCompliant(false)]
        public void Display(ushort count, LightMode lightMode)
        {
            this.Display(count, lightMode, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        [CLSCompliant(false)]
        public void Display(ushort count, LightMode lightMode, bool mustCollect)
        {
            this.Display(count, lightMode, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        [CLSCompliant(false)]
        public void Display(ushort count, LightMode lightMode,
            bool mustCollect, bool enableF1OkColorAfterPress)
        {
            Display900UItem item = new Display900UItem();
            item.Count = count;
            this.Display(item, lightMode, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display. For only Ptl900U-P06/Ptl800P-Q06R06.
        /// </summary>
        public void DisplayP6R6(int count, LightMode lightMode, bool mustCollect)
        {
            // This is silently ignored on any minor type other than P06; nothing is queued.
            if (this.MinorType != Ptl900UType.P06)
            {
                return;
            }

            this.DisplayP6R6(count, lightMode, mustCollect, false, 1);
        }

        /// <summary>
        /// Display. For only Ptl900U-P06/Ptl800P-Q06R06.
        /// </summary>
        public void DisplayP6R6(int count, LightMode lightMode, bool mustCollect,
            bool enableF1OkColorAfterPress, int itemCount)
        {
            // Silently ignored unless the minor type is P06. An itemCount of zero or less builds
            // an empty list, so CheckAndCreateDisplay throws ArgumentNullException. Over 255
            // throws ArgumentOutOfRangeException.
            if (this.MinorType != Ptl900UType.P06)
            {
                return;
            }

            List<Display900UItem> items = new List<Display900UItem>();
            for (int i = 0; i < itemCount; i++)
            {
                Display900UItem item = new Display900UItem();
                // Only BigCount is set, and every item gets the same count.
                item.BigCount = count;
                items.Add(item);
            }
            this.Display(items, lightMode, SoundMode.Silent, SurfaceBackground.Default,
                mustCollect, enableF1OkColorAfterPress, 0);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="subLocation">Sub-location.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(byte subLocation, ushort count, LightColor lightColor)
        {
            this.Display(subLocation, count, lightColor, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="subLocation">Sub-location.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(byte subLocation, ushort count, LightColor lightColor,
            bool mustCollect)
        {
            this.Display(subLocation, count, lightColor, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="subLocation">Sub-location.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(byte subLocation, ushort count, LightColor lightColor,
            bool mustCollect, bool enableF1OkColorAfterPress)
        {
            LightMode lightMode = new LightMode();
            lightMode.Color = lightColor;
            this.Display(subLocation, count, lightMode, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="subLocation">Sub-location.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        [CLSCompliant(false)]
        public void Display(byte subLocation, ushort count, LightMode lightMode)
        {
            this.Display(subLocation, count, lightMode, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="subLocation">Sub-location.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        [CLSCompliant(false)]
        public void Display(byte subLocation, ushort count, LightMode lightMode,
            bool mustCollect)
        {
            this.Display(subLocation, count, lightMode, mustCollect, false);
        }
        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="subLocation">Sub-location.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        [CLSCompliant(false)]
        public void Display(byte subLocation, ushort count, LightMode lightMode,
            bool mustCollect, bool enableF1OkColorAfterPress)
        {
            Display900UItem item = new Display900UItem();
            item.SubLocation = subLocation;
            item.Count = count;
            this.Display(item, lightMode, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="subLocationText">Sub-location text.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string subLocationText, ushort count, LightColor lightColor)
        {
            this.Display(subLocationText, count, lightColor, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="subLocationText">Sub-location text.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string subLocationText, ushort count,
            LightColor lightColor, bool mustCollect)
        {
            this.Display(subLocationText, count, lightColor, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="subLocationText">Sub-location text.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string subLocationText, ushort count, LightColor lightColor,
            bool mustCollect, bool enableF1OkColorAfterPress)
        {
            LightMode lightMode = new LightMode();
            lightMode.Color = lightColor;
            this.Display(subLocationText, count, lightMode, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="subLocationText">Sub-location text.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        [CLSCompliant(false)]
        public void Display(string subLocationText, ushort count, LightMode lightMode)
        {
            this.Display(subLocationText, count, lightMode, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="subLocationText">Sub-location text.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        [CLSCompliant(false)]
        public void Display(string subLocationText, ushort count,
            LightMode lightMode, bool mustCollect)
        {
            this.Display(subLocationText, count, lightMode, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="subLocationText">Sub-location text.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        [CLSCompliant(false)]
        public void Display(string subLocationText, ushort count,
            LightMode lightMode, bool mustCollect, bool enableF1OkColorAfterPress)
        {
            Display900UItem item = new Display900UItem();
            item.SubLocationText = subLocationText;
            item.Count = count;
            this.Display(item, lightMode, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="batchCode">Batch code.</param>
        /// <param name="subLocation">Sub-location.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="batchCode" /> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string batchCode, byte subLocation, ushort count,
            LightColor lightColor)
        {
            this.Display(batchCode, subLocation, count, lightColor, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="batchCode">Batch code.</param>
        /// <param name="subLocation">Sub-location.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="batchCode" /> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string batchCode, byte subLocation, ushort count,
            LightColor lightColor, bool mustCollect)
        {
            this.Display(batchCode, subLocation, count, lightColor, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="batchCode">Batch code.</param>
        /// <param name="subLocation">Sub-location.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="batchCode" /> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string batchCode, byte subLocation, ushort count, LightColor lightColor,
            bool mustCollect, bool enableF1OkColorAfterPress)
        {
            LightMode lightMode = new LightMode();
            lightMode.Color = lightColor;

            this.Display(batchCode, subLocation, count, lightMode, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="batchCode">Batch code.</param>
        /// <param name="subLocation">Sub-location.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="batchCode" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string batchCode, byte subLocation, ushort count,
            LightMode lightMode)
        {
            this.Display(batchCode, subLocation, count, lightMode, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="batchCode">Batch code.</param>
        /// <param name="subLocation">Sub-location.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="batchCode" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string batchCode, byte subLocation, ushort count,
            LightMode lightMode, bool mustCollect)
        {
            this.Display(batchCode, subLocation, count, lightMode, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="batchCode">Batch code.</param>
        /// <param name="subLocation">Sub-location.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="batchCode" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string batchCode, byte subLocation, ushort count,
            LightMode lightMode, bool mustCollect, bool enableF1OkColorAfterPress)
        {
            Display900UItem item = new Display900UItem();
            item.BatchCode = batchCode;
            item.SubLocation = subLocation;
            item.Count = count;
            this.Display(item, lightMode, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="batchCode">Batch code.</param>
        /// <param name="subLocationText">Sub-location text.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="batchCode" /> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string batchCode, string subLocationText, ushort count,
            LightColor lightColor)
        {
            this.Display(batchCode, subLocationText, count, lightColor, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="batchCode">Batch code.</param>
        /// <param name="subLocationText">Sub-location text.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="batchCode" /> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string batchCode, string subLocationText, ushort count,
            LightColor lightColor, bool mustCollect)
        {
            this.Display(batchCode, subLocationText, count, lightColor, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="batchCode">Batch code.</param>
        /// <param name="subLocationText">Sub-location text.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="batchCode" /> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string batchCode, string subLocationText, ushort count,
            LightColor lightColor, bool mustCollect, bool enableF1OkColorAfterPress)
        {
            LightMode lightMode = new LightMode();
            lightMode.Color = lightColor;
            this.Display(batchCode, subLocationText, count, lightMode, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="batchCode">Batch code.</param>
        /// <param name="subLocationText">Sub-location text.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="batchCode" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string batchCode, string subLocationText, ushort count,
            LightMode lightMode)
        {
            this.Display(batchCode, subLocationText, count, lightMode, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="batchCode">Batch code.</param>
        /// <param name="subLocationText">Sub-location text.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="batchCode" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string batchCode, string subLocationText, ushort count,
            LightMode lightMode, bool mustCollect)
        {
            this.Display(batchCode, subLocationText, count, lightMode, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="batchCode">Batch code.</param>
        /// <param name="subLocationText">Sub-location text.</param>
        /// <param name="count">Count.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="batchCode" /> is <c>null</c>.</para>
        /// </exception>
        [CLSCompliant(false)]
        public void Display(string batchCode, string subLocationText, ushort count,
            LightMode lightMode, bool mustCollect, bool enableF1OkColorAfterPress)
        {
            Display900UItem item = new Display900UItem();
            item.BatchCode = batchCode;
            item.SubLocationText = subLocationText;
            item.Count = count;
            this.Display(item, lightMode, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="item" /> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(Display900UItem item, LightColor lightColor)
        {
            this.Display(item, lightColor, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="item" /> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(Display900UItem item, LightColor lightColor, bool mustCollect)
        {
            this.Display(item, lightColor, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="item" /> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(Display900UItem item, LightColor lightColor,
            bool mustCollect, bool enableF1OkColorAfterPress)
        {
            // Overloads without a background use SurfaceBackground.Default. Overloads without a
            // sound, through the chain, use SoundMode.Silent and no display wait.
            this.Display(item, lightColor, SurfaceBackground.Default, mustCollect,
                enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="background">Background color.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="item" /> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(Display900UItem item, LightColor lightColor,
            SurfaceBackground background, bool mustCollect, bool enableF1OkColorAfterPress)
        {
            LightMode lightMode = new LightMode();
            lightMode.Color = lightColor;

            this.Display(item, lightMode, background, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="item" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(Display900UItem item, LightMode lightMode)
        {
            this.Display(item, lightMode, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="item" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(Display900UItem item, LightMode lightMode, bool mustCollect)
        {
            this.Display(item, lightMode, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="item" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(Display900UItem item, LightMode lightMode,
            bool mustCollect, bool enableF1OkColorAfterPress)
        {
            this.Display(item, lightMode, SurfaceBackground.Default, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="background">Background color.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="item" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(Display900UItem item, LightMode lightMode,
            SurfaceBackground background, bool mustCollect, bool enableF1OkColorAfterPress)
        {
            // A single item is wrapped in a one-element array, so it goes through the same checks
            // as a batch. A null item throws ArgumentNullException for "items".
            this.Display(new Display900UItem[] { item }, lightMode, background,
                mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <exception cref="ArgumentNullException">
        /// <para>Count of <paramref name="items" /> is zero.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(ICollection<Display900UItem> items, LightColor lightColor)
        {
            this.Display(items, lightColor, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para>Count of <paramref name="items" /> is zero.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(ICollection<Display900UItem> items, LightColor lightColor, bool mustCollect)
        {
            this.Display(items, lightColor, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para>Count of <paramref name="items" /> is zero.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(ICollection<Display900UItem> items, LightColor lightColor,
             bool mustCollect, bool enableF1OkColorAfterPress)
        {
            this.Display(items, lightColor, SurfaceBackground.Default, mustCollect,
                enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="lightColor">Color of light.</param>
        /// <param name="background">Background color.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para>Count of <paramref name="items" /> is zero.</para>
        /// <para>- or -</para>
        /// <para><paramref name="lightColor" /> is <c>null</c>.</para>
        /// </exception>
        public void Display(ICollection<Display900UItem> items, LightColor lightColor,
            SurfaceBackground background, bool mustCollect, bool enableF1OkColorAfterPress)
        {
            LightMode lightMode = new LightMode();
            lightMode.Color = lightColor;

            this.Display(items, lightMode, background, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <exception cref="ArgumentNullException">
        /// <para>Count of <paramref name="items" /> is zero.</para>
        /// </exception>
        public void Display(ICollection<Display900UItem> items, LightMode lightMode)
        {
            this.Display(items, lightMode, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para>Count of <paramref name="items" /> is zero.</para>
        /// </exception>
        public void Display(ICollection<Display900UItem> items,
            LightMode lightMode, bool mustCollect)
        {
            this.Display(items, lightMode, mustCollect, false);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para>Count of <paramref name="items" /> is zero.</para>
        /// </exception>
        public void Display(ICollection<Display900UItem> items, LightMode lightMode,
             bool mustCollect, bool enableF1OkColorAfterPress)
        {
            this.Display(items, lightMode, SurfaceBackground.Default, mustCollect, enableF1OkColorAfterPress);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="background">Background color.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para>Count of <paramref name="items" /> is zero.</para>
        /// </exception>
        public void Display(ICollection<Display900UItem> items, LightMode lightMode,
            SurfaceBackground background, bool mustCollect, bool enableF1OkColorAfterPress)
        {
            this.Display(items, lightMode, SoundMode.Silent, background,
                mustCollect, enableF1OkColorAfterPress, 0);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="sound">Mode of sounds.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <param name="waitMillisecondsForDisplay">Milliseconds that wait display active.</param>
        /// <exception cref="ArgumentNullException">
        /// <para>Count of <paramref name="items" /> is zero.</para>
        /// </exception>
        public void Display(ICollection<Display900UItem> items, LightMode lightMode,
            SoundMode sound, bool mustCollect, bool enableF1OkColorAfterPress,
            int waitMillisecondsForDisplay)
        {
            this.Display(items, lightMode, sound, SurfaceBackground.Default, mustCollect,
                enableF1OkColorAfterPress, waitMillisecondsForDisplay);
        }

        /// <summary>
        /// Display.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="lightMode">Mode of light.</param>
        /// <param name="sound">Mode of sounds.</param>
        /// <param name="background">Background color.</param>
        /// <param name="mustCollect">
        /// <c>true</c> is must collect;
        /// otherwise, <c>false</c>.
        /// </param>
        /// <param name="enableF1OkColorAfterPress">
        /// <c>true</c> is allow light color after press to OK color; <c>false</c> is not.
        /// </param>
        /// <param name="waitMillisecondsForDisplay">Milliseconds that wait display active.</param>
        /// <exception cref="ArgumentNullException">
        /// <para>Count of <paramref name="items" /> is zero.</para>
        /// </exception>
        public virtual void Display(ICollection<Display900UItem> items, LightMode lightMode,
            SoundMode sound, SurfaceBackground background, bool mustCollect, bool enableF1OkColorAfterPress,
            int waitMillisecondsForDisplay)
        {
            // Validation runs before the heartbeat is removed. Bad input therefore throws without
            // changing the queue.
            Display900UBatchCommand displayCommand = CheckAndCreateDisplay(items, lightMode, sound, background,
                mustCollect, enableF1OkColorAfterPress, waitMillisecondsForDisplay);

            // Each enqueue of real work calls RemoveHeartbeat before it adds its command, and the
            // add itself is done under the sync root. ProcessCommands reads and changes the same
            // list under that lock.
            this.RemoveHeartbeat();

            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Add(displayCommand);
            }
        }

        private static Display900UBatchCommand CheckAndCreateDisplay(ICollection<Display900UItem> items,
            LightMode lightMode, SoundMode sound, SurfaceBackground background, bool mustCollect, bool enableF1OkColorAfterPress,
            int waitMillisecondsForDisplay)
        {
            // A null collection and an empty one both throw ArgumentNullException, not
            // ArgumentException.
            if (items == null || items.Count == 0)
            {
                throw new System.ArgumentNullException("items");
            }
            // More than 255 items is rejected; 255 itself is accepted. A collection holding any
            // null item throws ArgumentNullException for the whole "items" argument.
            if (items.Count > 255)
            {
                throw new System.ArgumentOutOfRangeException("items", items.Count, Resources.Display900UItemsCountCanNotBigger255);
            }
            foreach (Display900UItem item in items)
            {
                if (item == null)
                {
                    throw new System.ArgumentNullException("items");
                }
            }

            // A null light mode falls back to LightMode.Default, so the LightMode overloads accept
            // null.
            Display900UBatchCommand message = new Display900UBatchCommand(items,
                lightMode ?? LightMode.Default, sound,
                background, mustCollect, enableF1OkColorAfterPress, waitMillisecondsForDisplay);
            return message;
        }

        internal void EnqueueSingleDisplay(Display900UItem item, LightMode lightMode, SoundMode sound,
            SurfaceBackground background, bool mustCollect, bool enableF1OkColorAfterPress)
        {
            Display900UBatchCommand displayCommand = CheckAndCreateDisplay(new Display900UItem[] { item },
                lightMode, sound, background, mustCollect, enableF1OkColorAfterPress, 0);
            // The single-item batch is marked with MoveToStored(1) before it is queued. This is
            // unlike the public Display path, which queues the batch as built.
            displayCommand.MoveToStored(1);

            this.RemoveHeartbeat();

            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Add(displayCommand);
            }
        }

        /// <summary>
        /// The text is queued as-is, with no null or length check here.
        /// </summary>
        public void DisplayQRCode(string qrCode)
        {
            SendTextCommand textCommand = new SendTextCommand(qrCode);
            this.RemoveHeartbeat();

            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Add(textCommand);
            }
        }
        public override void Initialize()
        {
            base.Initialize();
            // The screen is cleared after base initialization. The clear is queued, not sent, and
            // goes out on a later ProcessCommands call.
            this.Clear();
        }

        public void Clear()
        {
            this.Clear(false);
        }

        /// <summary>
        /// When clearCommandQueue is true, pending commands are dropped first. The clear is then
        /// appended at the tail, so with false it runs only after everything already queued.
        /// </summary>
        public virtual void Clear(bool clearCommandQueue)
        {
            if (clearCommandQueue)
            {
                this.ClearCommandQueue();

            }

            Clear900UCommand clearMessage = new Clear900UCommand(new StatusProtocol());
            this.RemoveHeartbeat();

            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Add(clearMessage);
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            lock (this.GetStatisticsLock())
            {
                // Count being null means the last successful command was a clear, or nothing has
                // been shown yet. Then only a clear is put at the head of the queue. Otherwise the
                // current view is rebuilt and re-sent after a clear.
                if (this.CurrentAppearance.Count != null)
                {
                    lock (this.GetSyncRoot())
                    {
                        Display900UItem item = new Display900UItem();
                        item.BatchCode = this.CurrentAppearance.BatchCode;
                        item.Name = this.CurrentAppearance.Name;
                        item.Description = this.CurrentAppearance.Description;
                        item.Direction = this.CurrentAppearance.Direction;
                        item.Unit = this.CurrentAppearance.Unit;
                        // A null cached sublocation is sent as EmptySubLocation, which defaults to
                        // 0xFF, rather than as zero.
                        item.SubLocation = this.CurrentAppearance.SubLocation ?? Ptl900U.EmptySubLocation;
                        item.LongSubLocation = this.CurrentAppearance.LongSubLocation;
                        // Count and BigCount are both read with .Value. This branch relies on
                        // BigCount being non-null whenever Count is, since after a clear both are
                        // set to null together.
                        item.Count = this.CurrentAppearance.Count.Value;
                        item.BigCount = this.CurrentAppearance.BigCount.Value;
                        item.LeftDown = this.CurrentAppearance.LeftDown;
                        item.RightDown = this.CurrentAppearance.RightDown;

                        // Refresh always re-sends with mustCollect false and no display wait,
                        // whatever the original display asked for.
                        Display900UBatchCommand displayCommand = Ptl900U.CheckAndCreateDisplay(new Display900UItem[] { item },
                            this.CurrentAppearance.Light.Clone(), this.CurrentAppearance.Sound,
                            this.CurrentAppearance.Background.GetValueOrDefault(), false,
                            this.CurrentAppearance.EnableF1OkColorAfterPress, 0);

                        // If the head of the queue is a batch display that still has pending work,
                        // it is removed and replaced by its merged batch. This takes the place of
                        // the display rebuilt from the cached appearance, so newer queued display
                        // content wins over the cached view.
                        if (this.GetDeferredCommands().Count > 0)
                        {
                            Display900UBatchCommand msg = this.GetDeferredCommands()[0] as Display900UBatchCommand;
                            if (msg != null && msg.HasPendingWork())
                            {
                                this.GetDeferredCommands().RemoveAt(0);
                                displayCommand = msg.MergeBatch();
                            }
                        }

                        this.RemoveHeartbeat();
                        // Both inserts go at index 0, and the clear is inserted last. The result
                        // is that the clear runs first and the redisplay runs right after it,
                        // ahead of anything already queued.
                        this.GetDeferredCommands().Insert(0, displayCommand);

                        Clear900UCommand clearMessage = new Clear900UCommand(new StatusProtocol());
                        this.GetDeferredCommands().Insert(0, clearMessage);
                    }
                }
                else
                {
                    Clear900UCommand clearMessage = new Clear900UCommand(new StatusProtocol());
                    this.RemoveHeartbeat();

                    lock (this.GetSyncRoot())
                    {
                        this.GetDeferredCommands().Insert(0, clearMessage);
                    }
                }
            }
        }

        internal override CommunicationStatistics ProcessCommands(ICommunicationClient communicationClient)
        {
            if (communicationClient == null)
            {
                throw new System.ArgumentNullException("communicationClient");
            }

            CommunicationStatistics cs = null;
            lock (this.GetStatisticsLock())
            {
                // Base processing runs first, under the statistics lock. Its result decides below
                // whether the deferred queue may send anything on this call.
                CommunicationStatistics baseCs = base.ProcessCommands(communicationClient);
                if (baseCs != null)
                {
                    if (cs == null)
                    {
                        cs = new CommunicationStatistics();
                    }
                    cs.Merge(baseCs);
                }

                lock (this.GetSyncRoot())
                {
                    bool findCollectCommand = false;
                    bool notFindCollectCommand = false;
                    // Scans from the end of the deferred queue backward. findCollectCommand is set
                    // only if a collect command is met before any other kind;
                    // notFindCollectCommand is set as soon as any other command is met. With queue
                    // [Clear, Collect], findCollectCommand is true and notFindCollectCommand stays
                    // false. With [Collect, Clear], only notFindCollectCommand becomes true.
                    for (int i = this.GetDeferredCommands().Count - 1; i >= 0; i--)
                    {
                        if (this.GetDeferredCommands()[i] is Collect900UCommand)
                        {
                            findCollectCommand = true;
                            break;
                        }
                        else
                        {
                            notFindCollectCommand = true;
                        }
                    }

                    // A collect command is kept or added only when collect-without-display is on
                    // and every command from the tail back to the first collect is a collect. This
                    // holds for an empty queue or one that ends in a collect. When any other
                    // command is at the tail, every collect command is removed, so real display
                    // work is never held up behind a collect.
                    if (this.EnableCollectWithoutDisplay && !notFindCollectCommand)
                    {
                        // An empty queue gets one new collect command. A queue whose tail is
                        // already a collect gets no second one, so a pending collect is not
                        // duplicated on each pass.
                        if (!findCollectCommand)
                        {
                            Collect900UCommand msg =
                                new Collect900UCommand();
                            this.RemoveHeartbeat();
                            this.GetDeferredCommands().Add(msg);
                        }

                    }
                    else
                    {

                        // This walks backward because RemoveAt shifts later items down. A forward
                        // walk would skip the element that follows each removed one.
                        for (int i = this.GetDeferredCommands().Count - 1; i >= 0; i--)
                        {
                            if (this.GetDeferredCommands()[i] is Collect900UCommand)
                            {
                                this.GetDeferredCommands().RemoveAt(i);
                            }
                        }
                    }
                }

                PtlCommand m = null;
                lock (this.GetSyncRoot())
                {
                    // A deferred command runs only when the base pass reported no traffic, or
                    // returned no statistics at all. So at most one class of work goes over the
                    // link on each call. A nonzero TotalCount from the base defers the queue to
                    // the next call.
                    if (cs == null || cs.TotalCount == 0)
                    {

                        if (this.GetDeferredCommands().Count > 0)
                        {
                            m = this.GetDeferredCommands()[0];
                        }
                    }

                }

                if (m != null)
                {

                    //Get current message to send.
                    if (cs == null)
                    {
                        cs = new CommunicationStatistics();
                    }
                    // The head command is run outside the sync lock, so other threads can keep
                    // enqueueing while the link is busy. That is why removal below uses Remove(m)
                    // rather than RemoveAt(0). Refresh may have inserted commands ahead of m in
                    // the meantime.
                    var result = m.Execute(this, communicationClient);
                    cs.Merge(result.GetStatistics());
                    // On failure the command stays at the head of the queue and is retried on a
                    // later call. The statistics from the failed attempt are still merged.
                    if (result.GetSuccess())
                    {
                        lock (this.GetSyncRoot())
                        {
                            this.GetDeferredCommands().Remove(m);
                        }

                        Clear900UCommand clearMessage = m as Clear900UCommand;
                        // After a clear succeeds, the cached appearance is reset to match the
                        // blank screen. Count becomes null, which Refresh reads as "nothing shown"
                        // and so it will only re-send a clear.
                        if (m is Clear900UCommand)
                        {
                            this.CurrentAppearance.BatchCode = string.Empty;
                            this.CurrentAppearance.Name = string.Empty;
                            this.CurrentAppearance.Description = string.Empty;
                            this.CurrentAppearance.Direction = Direction.None;
                            this.CurrentAppearance.Unit = string.Empty;
                            this.CurrentAppearance.Background = null;
                            this.CurrentAppearance.SubLocation = null;
                            this.CurrentAppearance.LongSubLocation = string.Empty;
                            this.CurrentAppearance.Count = null;
                            this.CurrentAppearance.BigCount = null;
                            this.CurrentAppearance.Light = LightMode.Default;
                            this.CurrentAppearance.Sound = SoundMode.Silent;
                            this.CurrentAppearance.EnableF1OkColorAfterPress = false;

                            this.CurrentAppearance.LeftDown = string.Empty;
                            this.CurrentAppearance.RightDown = string.Empty;
                            this.OnAppearanceChanged(EventArgs.Empty);
                        }


                        // After a clear succeeds, processing recurses at once, so the command
                        // queued behind it (for example the redisplay that Refresh inserts) goes
                        // out in the same call. The recursion goes deeper only through successive
                        // successful clears.
                        if (clearMessage != null)
                        {
                            CommunicationStatistics nextCs = this.ProcessCommands(communicationClient);
                            cs.Merge(nextCs);
                        }
                    }
                }
            }

            return cs;
        }
    }
}
