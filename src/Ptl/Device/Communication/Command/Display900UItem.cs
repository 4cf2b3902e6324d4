/*
 * Holds the text and number fields of one display item and normalizes each string on assignment to
 * fit the Ptl900U limits. Most string setters turn null into empty, strip single quotes and cut
 * the value, logging the new and old text when they do. Name, Description and Unit are measured in
 * Ptl900U.SurfaceTextEncoding bytes and LongSubLocation in ASCII bytes, not in characters. Unit
 * and LongSubLocation are also space-padded to a fixed byte length, and LeftDown and RightDown to
 * exactly 10 characters.
 */
using System;
using System.Xml.Serialization;
using System.Text;
using System.Globalization;
using Ptl.Device.Properties;
using Ptl.Device.Log;

#region Ptl.Device.Communication.Command
namespace Ptl.Device.Communication.Command
{
	/// <summary>
	/// 指定的位置的数字显示项
	/// </summary>
	[Serializable]
	public class Display900UItem
	{
		#region Tag
		/// <summary>
		/// NonSerialized keeps binary serialization from storing the tag, and the property's
		/// attributes keep it out of XML and SOAP output.
		/// </summary>
		[NonSerialized]
		private Object tag;
		/// <summary>
		/// 用户自定义 Tag
		/// </summary>
		[SoapIgnore]
		[XmlIgnore]
		public Object Tag
		{
			get { return tag; }
			set
			{
				tag = value;
			}
		}
		#endregion

		#region BatchCode
		private String batchCode = String.Empty;
		/// <summary>
		/// 批次代码
		/// </summary>
		public String BatchCode
		{
			get
			{
				return batchCode;
			}
			set
			{
				value = value ?? String.Empty;
				value = value.Replace("\'", String.Empty);
				// This limit counts characters, unlike Name and Description, which count encoded
				// bytes.
				if(value.Length > Ptl900U.MaxBatchCodeLength) {
					var oldValue = value;
					value = value.Substring(0, Ptl900U.MaxBatchCodeLength);
					Logger.Instance.Write(GetType().Name, String.Format(CultureInfo.CurrentCulture, Resources.StringOutOfRangeFormat, value, oldValue), LogLevel.Information);
				}
				batchCode = value;
			}
		}
		#endregion

		#region Name
		private String name = String.Empty;
		/// <summary>
		/// 名称
		/// </summary>
		public String Name
		{
			get{ return name; }
			set
			{
				value = value ?? String.Empty;
				value = value.Replace("\'", String.Empty);
				// Tries ever shorter prefixes from the full string down until one encodes within
				// MaxNameLength bytes; an empty value skips the loop, and if no non-empty prefix
				// fits, value is left unchanged.
				for(var i = value.Length; i > 0; i--) {
					var v = value.Substring(0, i);
					if(Ptl900U.SurfaceTextEncoding.GetByteCount(v) <= Ptl900U.MaxNameLength) {
						if(v.Length < value.Length) {
							var oldValue = value;
							value = v;
							Logger.Instance.Write(GetType().Name, String.Format(CultureInfo.CurrentCulture, Resources.StringOutOfRangeFormat, value, oldValue), LogLevel.Information);
						}
						break;
					}
				}
				name = value;
			}
		}
		#endregion

		#region Description
		private String description = String.Empty;
		/// <summary>
		/// 备注
		/// </summary>
		public String Description
		{
			get{ return description; }
			set
			{
				String lineBreak = Environment.NewLine;
				value = value ?? String.Empty;
				// Line breaks are normalized first, so CRLF, LFCR and a lone LF each become one
				// CRLF before the byte limit is checked.
				value = value.Replace("\r\n", "\n")
					.Replace("\n\r", "\n")
					.Replace("\n", "\r\n")
					.Replace("\'", String.Empty);
				for(var i = value.Length; i > 0; i--) {
					var v = value.Substring(0, i);
					if(Ptl900U.SurfaceTextEncoding.GetByteCount(v) <= Ptl900U.MaxDescriptionLength) {
						// Splitting on '\n' leaves a '\r' at the end of each line, which Trim
						// removes; the kept lines are rejoined with Environment.NewLine and the
						// final Trim drops the trailing separator. With a line limit of 2,
						// "a\r\nb\r\nc" becomes "a", NewLine, "b".
						var lines = v.Split('\n');
						if(lines.Length > Ptl900U.MaxDescriptionLineCount) {
							v = String.Empty;
							for(int line = 0; line < Ptl900U.MaxDescriptionLineCount; line++) {
								v += lines[line].Trim() + lineBreak;
							}
							v = v.Trim();
						}
						// Dropping lines can shorten a prefix that already passed the byte check,
						// so this also logs values cut only by the line limit.
						if(v.Length < value.Length) {
							var oldValue = value;
							value = v;
							Logger.Instance.Write(GetType().Name, String.Format(CultureInfo.CurrentCulture, Resources.StringOutOfRangeFormat, value, oldValue), LogLevel.Information);
						}
						break;
					}
				}
				description = value;
			}
		}
		#endregion

		#region Direction
		private Direction direction;
		/// <summary>
		/// 传感方向
		/// </summary>
		public Direction Direction
		{
			get{ return direction; }
			set
			{
				direction = value;
			}
		}
		#endregion

		#region Unit
		private String unit = new String(' ', Ptl900U.FixUnitLength);
		/// <summary>
		/// 单位
		/// </summary>
		public String Unit
		{
			get{ return unit; }
			set
			{
				value = value ?? String.Empty;
				value = value.Replace("\'", String.Empty);
				// Unlike Name, the loop goes down to i = 0, so the empty prefix is the last
				// candidate.
				for(var i = value.Length; i >= 0; i--) {
					var v = value.Substring(0, i);
					var l = Ptl900U.SurfaceTextEncoding.GetByteCount(v);
					if(l <= Ptl900U.FixUnitLength) {
						if(v.Length < value.Length) {
							var oldValue = value;
							value = v;
							Logger.Instance.Write(GetType().Name, String.Format(CultureInfo.CurrentCulture, Resources.StringOutOfRangeFormat, value, oldValue), LogLevel.Information);
						}
						// Pads by encoded byte count, not characters: with FixUnitLength 4 and
						// a 2-byte character, two spaces are added. A truncated value is padded too.
						for(int s = l; s < Ptl900U.FixUnitLength; s++) {
							v += " ";
						}
						value = v;
						break;
					}
				}
				unit = value;
			}
		}
		#endregion

		#region SubLocation
		private byte subLocation = Ptl900U.EmptySubLocation;
		/// <summary>
		/// 位置编号
		/// </summary>
		public byte SubLocation
		{
			get{ return subLocation; }
			set
			{
				subLocation = value;
			}
		}

		/// <summary>
		/// SubLocation
		/// </summary>
		public String SubLocationText
		{
			get
			{
				// EmptySubLocation maps to an empty string; any other value becomes two uppercase
				// hex digits, for example 10 becomes "0A".
				if(SubLocation == Ptl900U.EmptySubLocation) {
					return String.Empty;
				} else {
					return SubLocation.ToString("X2", CultureInfo.InvariantCulture);
				}
			}
			set
			{
				if(String.IsNullOrEmpty(value)) {
					SubLocation = Ptl900U.EmptySubLocation;
				} else {
					// Parsed as hexadecimal, so "0A" gives 10; non-hex text or a value above FF
					// makes Convert.ToByte throw.
					SubLocation = Convert.ToByte(value, 16);
				}
			}
		}
		#endregion

		#region LongSubLocation
		private String longSubLocation = new String(' ', Ptl900U.FixLongSubLocationLength);
		/// <summary>
		/// 长位置编号
		/// </summary>
		public String LongSubLocation
		{
			get{ return longSubLocation; }
			set
			{
				value = value ?? String.Empty;
				value = value.Replace("\'", String.Empty);
				for(var i = value.Length; i >= 0; i--) {
					var v = value.Substring(0, i);
					var l = Encoding.ASCII.GetByteCount(v);
					if(l <= Ptl900U.FixLongSubLocationLength) {
						if(v.Length < value.Length) {
							var oldValue = value;
							value = v;
							Logger.Instance.Write(GetType().Name, String.Format(CultureInfo.CurrentCulture, Resources.StringOutOfRangeFormat, value, oldValue), LogLevel.Information);
						} else {
							for(int s = l; s < Ptl900U.FixLongSubLocationLength; s++) {
								v += " ";
							}
							value = v;
						}
						break;
					}
				}
				longSubLocation = value;
			}
		}
		#endregion

		#region Count
		private UInt16 count;
		/// <summary>
		/// 数量
		/// </summary>
		[CLSCompliant(false)]
		public UInt16 Count
		{
			get{ return count; }
			set
			{
				count = value;
			}
		}
		#endregion

		#region BigCount
		private Int32 bigCount;
		/// <summary>
		/// 大数量
		/// </summary>
		public Int32 BigCount
		{
			get{ return bigCount; }
			set
			{
				bigCount = value;
			}
		}
		#endregion

		#region LeftDown
		private String leftDown = String.Empty;
		/// <summary>
		/// 左下显示
		/// </summary>
		public String LeftDown
		{
			get { return leftDown; }
			set
			{
				// Unlike the other string setters, null is not replaced here, so Length throws on
				// null. The value is cut or right-padded to exactly 10 characters, so "ABC"
				// becomes "ABC" plus seven spaces.
				if(value.Length > 10) {
					leftDown = value.Substring(0, 10);
				} else if(value.Length < 10) {
					leftDown = value.PadRight(10, ' ');
				} else {
					leftDown = value;
				}
			}
		}
		#endregion

		#region RightDown
		private String rightDown = String.Empty;
		/// <summary>
		/// 右下显示
		/// </summary>
		public String RightDown
		{
			get { return rightDown; }
			set
			{
				// Applies the same 10-character cut-or-pad rule as LeftDown, including throwing on
				// null.
				if(value.Length > 10) {
					rightDown = value.Substring(0, 10);
				} else if(value.Length < 10) {
					rightDown = value.PadRight(10, ' ');
				} else {
					rightDown = value;
				}
			}
		}
		#endregion
	}
}
#endregion
