/*
 * Holds the content a 600U-type light board shows: text fields, a picture, an optional background,
 * and light and sound modes. There is no logic apart from the defaults. Strings start empty rather
 * than null.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using Ptl.Device.Communication.Command;
using System.ComponentModel;

namespace Ptl.Device
{
    /// <summary>
    /// 表示支持 600U 设备的发光板的外观。
    /// </summary>
    [Serializable]
    public class Ptl600UAppearance
    {
        /// <summary>
        /// Starts empty, but the setter stores null as given; only Light replaces null with a
        /// default.
        /// </summary>
        private string text = string.Empty;

        /// <summary>
        /// 获取发光板显示的文本内容。
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        private string title = string.Empty;

        /// <summary>
        /// 获取发光板显示的标题。
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        private string subTitle = string.Empty;

        /// <summary>
        /// 获取发光板显示的副标题。
        /// </summary>
        public string SubTitle
        {
            get { return subTitle; }
            set { subTitle = value; }
        }

        private string description = string.Empty;

        /// <summary>
        /// 获取发光板显示的描述。
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        private SurfacePicture picture;

        /// <summary>
        /// 获取或设置 <see cref="SurfacePicture"/> 表示发光板显示的图片类型。
        /// </summary>
        public SurfacePicture Picture
        {
            get { return picture; }
            set { picture = value; }
        }

        /// <summary>
        /// Nullable, so null means no background was given, distinct from any enum member.
        /// </summary>
        private SurfaceBackground? background;

        /// <summary>
        /// 获取发光板的背景。
        /// </summary>
        public SurfaceBackground? Background
        {
            get { return background; }
            set { background = value; }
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
                // A null assignment is replaced with LightMode.Default, so Light never returns
                // null; the field starts at that same default.
                value = value ?? LightMode.Default;
                light = value;
            }
        }

        /// <summary>
        /// Starts at the default value of SoundMode, as Picture starts at the default of
        /// SurfacePicture.
        /// </summary>
        private SoundMode sound;

        /// <summary>
        /// 获取或设置发光板触发按键后显示时的声音模式。
        /// </summary>
        public SoundMode Sound
        {
            get { return sound; }
            set { sound = value; }
        }
    }
}
