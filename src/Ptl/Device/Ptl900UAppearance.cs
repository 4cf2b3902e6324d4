/*
 * Holds the fields a 900U-type light board shows: batch code, name, description, unit, location,
 * quantity, direction arrow, corner texts, light and sound modes, and an F1 color flag. It only
 * holds values; the one piece of setter logic is the null-to-default substitution in Light. Most
 * strings start empty, but LongSubLocation starts null.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using Ptl.Device.Communication.Command;
using System.ComponentModel;

namespace Ptl.Device
{
    /// <summary>
    /// 表示支持 900U 设备的发光板的外观。
    /// </summary>
    [Serializable]
    public class Ptl900UAppearance
    {
        /// <summary>
        /// Like every string here except LongSubLocation, this starts empty; the setters store null
        /// as given.
        /// </summary>
        private string batchCode = string.Empty;

        /// <summary>
        /// 获取发光板显示的批播码。
        /// </summary>
        public string BatchCode
        {
            get { return batchCode; }
            set { batchCode = value; }
        }

        private string name = string.Empty;

        /// <summary>
        /// 获取发光板显示的商品名称。
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string description = string.Empty;

        /// <summary>
        /// 获取发光板显示的规格。
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        private Direction direction;

        /// <summary>
        /// 获取发光板显示的指向箭头。
        /// </summary>
        public Direction Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        private string unit = string.Empty;

        /// <summary>
        /// 获取发光板显示的单位。
        /// </summary>
        public string Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        private SurfaceBackground? background;

        /// <summary>
        /// 获取发光板的背景。
        /// </summary>
        public SurfaceBackground? Background
        {
            get { return background; }
            set { background = value; }
        }

        /// <summary>
        /// SubLocation (a byte) and LongSubLocation (a string) are separate fields; null in either
        /// means unset, and setting one does not clear the other.
        /// </summary>
        private byte? subLocation;

        /// <summary>
        /// 获取发光板显示的货位。
        /// </summary>
        public byte? SubLocation
        {
            get { return subLocation; }
            set { subLocation = value; }
        }

        /// <summary>
        /// Has no initializer, so unlike the other strings this starts null.
        /// </summary>
        private string longSubLocation;

        /// <summary>
        /// 获取发光板显示的货位。
        /// </summary>
        public string LongSubLocation
        {
            get { return longSubLocation; }
            set { longSubLocation = value; }
        }

        /// <summary>
        /// Count is limited to 0–65535 by ushort and BigCount to the int range; both are nullable
        /// and independent of each other.
        /// </summary>
        private ushort? count;

        /// <summary>
        /// 获取发光板显示的数量。
        /// </summary>
        [CLSCompliant(false)]
        public ushort? Count
        {
            get { return count; }
            set { count = value; }
        }

        private int? bigCount;

        /// <summary>
        /// 获取发光板显示的大数量。
        /// </summary>
        [CLSCompliant(false)]
        public int? BigCount
        {
            get { return bigCount; }
            set { bigCount = value; }
        }

        private LightMode light = LightMode.Default;

        /// <summary>
        /// 获取或设置发光板触发按键后显示时可选参数发光模式。
        /// </summary>
        public LightMode Light
        {
            get { return light; }
            set
            {
                // Null becomes LightMode.Default, so Light is never null after an assignment.
                value = value ?? LightMode.Default;
                light = value;
            }
        }

        private SoundMode sound;

        /// <summary>
        /// 获取或设置发光板触发按键后显示时的声音模式。
        /// </summary>
        public SoundMode Sound
        {
            get { return sound; }
            set { sound = value; }
        }

        /// <summary>
        /// Defaults to false until it is set.
        /// </summary>
        private bool enableF1OkColorAfterPress;

        /// <summary>
        /// 获取或设置指示是否启用播放时 F1 亮蓝色的 Boolean 值。
        /// </summary>
        public bool EnableF1OkColorAfterPress
        {
            get { return enableF1OkColorAfterPress; }
            set { enableF1OkColorAfterPress = value; }
        }

        /// <summary>
        /// LeftDown and RightDown both start empty.
        /// </summary>
        private string leftDown = string.Empty;

        /// <summary>
        /// 获取或设置发光板左下方显示的文本。
        /// </summary>
        public string LeftDown
        {
            get { return leftDown; }
            set { leftDown = value; }
        }

        private string rightDown = string.Empty;

        /// <summary>
        /// 获取或设置发光板右下方显示的文本。
        /// </summary>
        public string RightDown
        {
            get { return rightDown; }
            set { rightDown = value; }
        }
    }
}
