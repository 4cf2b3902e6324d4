namespace Counters
{
    /// <summary>
    /// 循环计数器(1~65535)
    /// </summary>
    internal class WrappingCounter
    {
        /// <summary>
        /// 当前值
        /// </summary>
        private ushort value;

        /// <summary>
        /// 计数锁
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// 重置计数
        /// </summary>
        public void Reset()
        {
            lock (this.lockObject)
            {
                this.value = 0;
            }
        }

        /// <summary>
        /// 获取下一个计数值
        /// </summary>
        /// <returns>
        /// 下一个计数值
        /// </returns>
        public ushort Next()
        {
            lock (this.lockObject)
            {
                // When value is 65535 it restarts at 0, so the increment yields 1. Next never
                // returns 0, even right after Reset.
                if (this.value == ushort.MaxValue)
                {
                    this.value = 0;
                }
                this.value++;

                return this.value;
            }
        }
    }
}
