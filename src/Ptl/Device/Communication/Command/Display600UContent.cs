using System;

namespace Ptl.Device.Communication.Command
{
	/// <summary>
	/// 600U 显示内容：普通型号显示 RowIndex 行的 Text，Surface 型号显示标题、副标题、描述、图片和背景。
	/// </summary>
	[Serializable]
	public class Display600UContent
	{
		private string text = string.Empty;
		private string title = string.Empty;
		private string subTitle = string.Empty;
		private string description = string.Empty;

		/// <summary>
		/// 行索引，从 0 开始
		/// </summary>
		public byte RowIndex { get; set; }

		/// <summary>
		/// 文本
		/// </summary>
		public string Text
		{
			get { return text; }
			set { text = value ?? string.Empty; }
		}

		/// <summary>
		/// 标题
		/// </summary>
		public string Title
		{
			get { return title; }
			set { title = value ?? string.Empty; }
		}

		/// <summary>
		/// 副标题
		/// </summary>
		public string SubTitle
		{
			get { return subTitle; }
			set { subTitle = value ?? string.Empty; }
		}

		/// <summary>
		/// 描述
		/// </summary>
		public string Description
		{
			get { return description; }
			set { description = value ?? string.Empty; }
		}

		/// <summary>
		/// 图片
		/// </summary>
		public SurfacePicture Picture { get; set; }

		/// <summary>
		/// 背景
		/// </summary>
		public SurfaceBackground Background { get; set; }
	}
}
