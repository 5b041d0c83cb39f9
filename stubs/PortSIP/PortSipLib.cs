// Stand-in for the PortSIP VoIP SDK's engine class (PortSipLib), which is not served here.
// It keeps the settings the app gives it and answers as the SDK does.
using System.Collections.Generic;
using PortSIP;

namespace PortSip.AndroidSample
{
    public class PortSipLib
    {
        public readonly List<AUDIOCODEC_TYPE> AudioCodecs = new List<AUDIOCODEC_TYPE>();
        public readonly List<VIDEOCODEC_TYPE> VideoCodecs = new List<VIDEOCODEC_TYPE>();
        public readonly Dictionary<VIDEOCODEC_TYPE, int> VideoPayloadTypes = new Dictionary<VIDEOCODEC_TYPE, int>();

        public void clearAudioCodec()
        {
            AudioCodecs.Clear();
        }

        public int addAudioCodec(AUDIOCODEC_TYPE codecType)
        {
            AudioCodecs.Add(codecType);
            return 0;
        }

        public void clearVideoCodec()
        {
            VideoCodecs.Clear();
        }

        public int addVideoCodec(VIDEOCODEC_TYPE codecType)
        {
            VideoCodecs.Add(codecType);
            return 0;
        }

        public int setVideoCodecPayloadType(VIDEOCODEC_TYPE codecType, int payloadType)
        {
            VideoPayloadTypes[codecType] = payloadType;
            return 0;
        }
    }
}
