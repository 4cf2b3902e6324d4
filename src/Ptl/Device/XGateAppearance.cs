/*
 * Holds a light mode plus editable lists of input and output port statuses for an XGate.
 */
using Ptl.Device.Communication.Command;
using System;
using System.Collections.ObjectModel;

namespace Ptl.Device {
    [Serializable]
    public class XGateAppearance {
        private LightMode _light = LightMode.Default;
        public LightMode Light {
            get {
                return this._light;
            }
            set {
                // A null assignment is replaced with LightMode.Default, so Light never returns
                // null.
                value = value ?? LightMode.Default;
                this._light = value;
            }
        }

        /// <summary>
        /// The lists are readonly and exposed without setters: callers change their contents but
        /// cannot replace them, and input entries may be null.
        /// </summary>
        private readonly Collection<InputPortStatus?> _inputPortStatuses = new Collection<InputPortStatus?>();
        public Collection<InputPortStatus?> InputPortStatuses {
            get {
                return this._inputPortStatuses;
            }
        }

        private readonly Collection<OutputPortStatus> _outputPortStatuses = new Collection<OutputPortStatus>();
        public Collection<OutputPortStatus> OutputPortStatuses {
            get {
                return this._outputPortStatuses;
            }
        }

        public XGateAppearance() { }
    }
}
