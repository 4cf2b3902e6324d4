/*
 * Writes one mode byte per light after a seven-byte header, for a light count that starts at 100
 * and is clamped to the range 0 through PtlTeraSensor.MaxLightsCount. Callers fill the mode
 * collection through GetLightModes, and it must hold at least the light count in entries, or the
 * indexer throws in ToSendData.
 */
using Ptl.Device.Communication.Protocol.Unicast;
using System;
using System.Collections.ObjectModel;
using Ptl.Device;
using Ptl.Device.Communication.Command;

namespace LightModeBuilding
{
    [Serializable]
    class LightModesProtocol : IUnicastProtocol
    {
        private readonly Collection<LightMode> _subLocationLightStatuses = new Collection<LightMode>();
        
        public Collection<LightMode> GetLightModes()
        {
            return _subLocationLightStatuses;
        }
            
        private int _subLocationCount = 100;
        
        public int GetLightCount()
        {
            return _subLocationCount;
        }
        
        public void SetLightCount(int e)
        {
            if (e < 0)
            {
                e = 0;
            }
            if (e > PtlTeraSensor.MaxLightsCount)
            {
                e = PtlTeraSensor.MaxLightsCount;
            }
            _subLocationCount = e;
        }
        
        public byte[] ToSendData()
        {
            byte[] src = new byte[7 + GetLightCount()];
            src[0] = 16;
            src[1] = 0;
            src[2] = 0;
            src[3] = 0;
            src[4] = 32;
            // The length byte counts the byte at index 6 plus one per light, so 100 lights give
            // 101.
            src[5] = (byte)(1 + GetLightCount());
            src[6] = 3;
            for (int i = 0; i < GetLightCount() && i < PtlTeraSensor.MaxLightsCount; i++)
            {
                src[7 + i] = GetLightModes()[i].ToByte();
            }
            return src;
        }
    }
}
