using System;
using System.Collections.Generic;

namespace PortBitmaps
{
    /// <summary>
    /// Holds a decoded port byte in two forms: a list of 0/1 values, one per bit, and the raw byte
    /// in Flags. The list is created with the object and cannot be replaced, only filled.
    /// </summary>
    internal class PortBitmap
    {
        public List<int> Positions
        {
            get
            {
                return listResult;
            }
        }

        public byte Flags
        {
            get
            {
                return m_inputStatus;
            }
            set
            {
                m_inputStatus = value;
            }
        }

        private List<int> listResult = new List<int>();

        private byte m_inputStatus;
    }
}
