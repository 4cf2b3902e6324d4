/*
 * Event data accumulating text items from an electronic lock query.
 */
using System;
using System.Collections.Generic;

namespace Ptl.Device
{
    /// <summary>
    /// 为电子锁查询事件提供数据。
    /// </summary>
    public class EleLockEventArgs : EventArgs
    {
        private List<string> items = new List<string>();

        /// <summary>
        /// 获取电子锁查询返回的数据列表。
        /// </summary>
        public List<string> Items { get { return this.items; } }
        /// <summary>
        /// Only in-assembly code appends here, though subscribers receive the live list through
        /// Items.
        /// </summary>
        internal void AddItem(string item) { this.items.Add(item); }
    }
}
