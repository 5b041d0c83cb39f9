/*
 * Pairs one video codec type with whether it is enabled, as one stored entry.
 */
using PortSIP;

namespace Tallelio.Shared
{
    public class VideoCodecItem
    {
        public VIDEOCODEC_TYPE CodecType;
        public bool Enabled;

        public VideoCodecItem(VIDEOCODEC_TYPE type, bool enabled)
        {
            CodecType = type;
            Enabled = enabled;
        }
    }
}
