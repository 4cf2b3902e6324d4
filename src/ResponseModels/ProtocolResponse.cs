/*
 * Carries parsed reply data: a list of decoded strings plus the raw reply bytes, which stay null
 * unless a parser sets them.
 */
using System;
using System.Windows.Forms;

namespace ResponseModels {
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [Serializable]
    internal class ProtocolResponse
    {
        /// <summary>
        /// The list starts empty, but the setter accepts any value, including null, so readers
        /// should not assume it is non-null.
        /// </summary>
        private List<string> strings = new List<string>();
        /// <summary>
        /// 读取到RFID的值
        /// </summary>                    
        public List<string> Strings {
            get {
                return this.strings;
            }
            set {
                this.strings = value;
            }
        }
        /// <summary>
        /// 设备返回的内容码
        /// </summary>
        private byte[] rawData;
        public byte[] RawData {
            get {
                return this.rawData;
            }
            set {
                this.rawData = value;
            }
        }
     
    }

}
