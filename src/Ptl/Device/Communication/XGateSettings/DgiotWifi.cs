/*
 * Plain mutable holder of an SSID and a PWD string, returned from reads and sent in writes by the
 * settings executor; values are stored unchecked.
 */
namespace Ptl.Device.Communication.XGateSettings
{
    public class DgiotWifi
    {
        private string _SSID;
        public string SSID
        {
            get
            {
                return this._SSID;
            }
            set
            {
                this._SSID = value;
            }
        }
        private string _PWD;
        public string PWD
        {
            get
            {
                return this._PWD;
            }
            set
            {
                this._PWD = value;
            }
        }
    }
}
