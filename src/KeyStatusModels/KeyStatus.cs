/*
 * Holds one decoded key reading: a list of scan values, an Fn long-press flag, a pressed flag and
 * the reply rendered as text.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace KeyStatusModels
{
    [Serializable]
    internal class KeyStatus
    {
        /// <summary>
        /// The collection is created once and exposed only through a getter, so callers add to it
        /// rather than replace it.
        /// </summary>
        private readonly Collection<int> scanValues = new Collection<int>();

        public Collection<int> ScanValues
        {
            get
            {
                return this.scanValues;
            }
        }

        private bool fnLongPressed;
        public bool FnLongPressed
        {
            get { return fnLongPressed; }
            set { fnLongPressed = value; }

        }
        
        private bool pressed;
        public bool Pressed
        {
            get { return pressed; }
            set { pressed = value; }
        }

        private string raw;
        public string Raw
        {
            get { return raw; }
            set { raw = value; }
        }
        
    }

}
